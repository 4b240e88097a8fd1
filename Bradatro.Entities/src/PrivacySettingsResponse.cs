/*
 * A privacy reply with a raw privacy name and a password; Privacy parses the name.
 */
using System;

namespace Bradatro.Entities
{
    public class PrivacySettingsResponse
    {
        public string PrivacyValue { get; set; }
        public string Password { get; set; }

        public PrivacySetting Privacy
        {
            get
            {
                PrivacySetting privacy;
                // Same parse as Album.Privacy: case-insensitive, with null or unknown names giving
                // Default.
                return Enum.TryParse(PrivacyValue, true, out privacy) ? privacy : PrivacySetting.Default;
            }
        }
    }
}
