using System;

namespace Bradatro.Entities
{
    /// <summary>
    /// Login reply; stored binary-serialized and encrypted, so it stays [Serializable].
    /// </summary>
    [Serializable]
    public class BradatroLogin
    {
        public string SessionToken { get; set; }
        public string SessionTokenSecret { get; set; }
        public string Subdomain { get; set; }
        public string Username { get; set; }

        /// <summary>
        /// Base address of the user's own host, e.g. "http://john.example/".
        /// </summary>
        public string SubDomainUrl
        {
            get { return "http://" + Subdomain + "/"; }
        }
    }
}
