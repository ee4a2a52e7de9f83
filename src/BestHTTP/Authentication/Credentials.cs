using System;

#if NETFX_CORE
using Windows.Storage.Streams;
#endif

#pragma warning disable

namespace BestHTTP.Authentication
{
    /// <summary>
    /// Helper class to represent user authentication credentials.
    /// </summary>
    public sealed class Credentials
    {
        /// <summary>
        /// Type of the credentials.
        /// </summary>
        public AuthenticationTypes Type { get; private set; }

        /// <summary>
        /// UserName part of the credentials.
        /// </summary>
        public string UserName { get; private set; }

        /// <summary>
        /// Password part of the credentials.
        /// </summary>
        public string Password { get; private set; }
        
        public Credentials(string userName, string password)
            :this(AuthenticationTypes.Unknown, userName, password)
        { }
        
        public Credentials(AuthenticationTypes type, string userName, string password)
        {
            this.Type = type;
            this.UserName = userName;
            this.Password = password;
        }
    }
}
