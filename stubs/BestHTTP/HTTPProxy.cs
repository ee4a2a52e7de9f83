// Replacement for the BestHTTP client: an HTTP proxy setting.
using System;
using System.Net;

namespace BestHTTP
{
    public class HTTPProxy
    {
        public Uri Address { get; private set; }
        // The app's own BestHTTP.Authentication.Credentials (in src), kept as it is handed in.
        public object Credentials { get; private set; }

        public HTTPProxy(Uri address, object credentials, bool isTransparent)
        {
            Address = address;
            Credentials = credentials;
        }

        internal WebProxy ToWebProxy()
        {
            return new WebProxy(Address);
        }
    }
}
