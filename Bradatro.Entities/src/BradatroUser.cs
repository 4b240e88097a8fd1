/*
 * A user profile with storage use, account flags and picture links; AccountLevel turns the raw
 * account type string into the enum.
 */
using System;

namespace Bradatro.Entities
{
    public class BradatroUser
    {
        public string Username { get; set; }
        public string AlbumUrl { get; set; }
        public long UserId { get; set; }
        public long MBUsed { get; set; }
        public long MBAllowed { get; set; }
        public bool IsPremiumAccount { get; set; }
        public bool IsPublicAccount { get; set; }
        public int PreferredPictureSize { get; set; }
        public string ProfilePicture { get; set; }
        public string ProfilePictureLarge { get; set; }
        public string AccountTypeValue { get; set; }
        public string NextAvailableAccountTypeValue { get; set; }

        /// <summary>
        /// AccountTypeValue read as a level; a value that names no level is Free.
        /// </summary>
        public AccountLevel AccountLevel
        {
            get
            {
                AccountLevel level;
                // The parse is case-insensitive, so "pro" gives Pro. IsDefined rejects numeric
                // strings outside the enum, such as "42", which TryParse accepts. Null or unknown
                // names give Free.
                return Enum.TryParse(AccountTypeValue, true, out level) && Enum.IsDefined(typeof(AccountLevel), level) ? level : AccountLevel.Free;
            }
        }
    }
}
