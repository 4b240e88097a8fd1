/*
 * Pairs a privacy setting with an optional password; both are fixed at construction and only
 * exposed for reading.
 */
using Bradatro.Entities;

namespace Bradatro.Business.Services
{
    public class Privacy
    {
        private readonly PrivacySetting _privacy;
        private readonly string _password;
        
        public Privacy(PrivacySetting privacy, string password = null)
        {
            _privacy = privacy;
            // Password stays null when the caller passes none.
            _password = password;
        }

        public PrivacySetting PrivacySetting
        {
            get
            {
                return _privacy;
            }
        }

        public string Password
        {
            get
            {
                return _password;
            }
        }
    }
}
