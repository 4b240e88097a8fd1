/*
 * Account levels; BradatroUser.AccountLevel parses names into these case-insensitively, defaulting
 * to Free.
 */
namespace Bradatro.Entities
{
    public enum AccountLevel
    {
        Free,
        Pro,
        HighProPickAPlan,
        HighPro,
        MediumPro,
        LowPro,
        CorporatePro,
        BandwidthPro,
        DemoPro
    }
}
