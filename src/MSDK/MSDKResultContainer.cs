/*
 * Pools MSDKResult objects: Get returns the first unlocked one, or adds and returns a new one when
 * none is free. It never locks what it returns; the caller does that.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MSDK
{
    public class MSDKResultContainer
    {
        private List<MSDKResult> _results = new List<MSDKResult>();

        public MSDKResult Get
        {
            get
            {
                if (_results.Count <= 0 || _results.Count(l => !l.IsLock()) <= 0)
                {
                    var result = new MSDKResult();
                    _results.Add(result);
                    return result;
                }
                return _results.Find(l => !l.IsLock());
            }
        }
    }
}
