/*
 * Holds one snapshot of an account's storage figures, profile picture, level and premium flag, and
 * derives how full the storage is as a ratio and as a rounded percentage.
 */
using Bradatro.Entities;

namespace Bradatro.Business.Services.AccountStorageStatus
{
    public class AccountInfo
    {
        public AccountInfo(string accountTypeValue, long capacity, long usage, long remaining, string profilePicture, AccountLevel accountLevel, bool isPremium)
        {
            AccountTypeValue = accountTypeValue;
            Capacity = capacity;
            Usage = usage;
            Remaining = remaining;
            ProfilePicture = profilePicture;
            AccountLevel = accountLevel;
            IsPremium = isPremium;
        }

        public string AccountTypeValue { get; set; }
        public AccountLevel AccountLevel { get; set; }
        public long Capacity { get; set; }
        public long Usage { get; set; }
        public long Remaining { get; set; }
        public string ProfilePicture { get; set; }
        public bool IsPremium { get; set; }

        public double UsagePercentage
        {
            // Rounds the ratio scaled to 100, so a usage of 333 against a capacity of 1000 gives
            // 33.3 and then 33.
            get { return System.Math.Round(100 * GetUsageRatio(Usage, Capacity)); }
        }

        public double UsageRatio
        {
            get { return GetUsageRatio(Usage, Capacity); }
        }

        private double GetUsageRatio(long usage, long capacity)
        {
            // A zero capacity, or usage above capacity, counts as full and returns 1, which avoids
            // dividing by zero and keeps the ratio from going past 100 percent.
            if (capacity == 0 || usage > capacity)
            {
                return 1D;
            }
            return (double)usage / capacity;
        }
    }
}
