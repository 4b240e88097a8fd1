/*
 * Storage capacity states; SoftLimitOverflow aliases ApproachingCapacity, while HardLimitOverflow
 * and Full alias AtCapacity, so they share its value.
 */
namespace Bradatro.Business.Services.AccountStorageStatus
{
    public enum StorageStatus
    {
        ApproachingCapacity,
        AtCapacity,
        WithinCapacity,
        SoftLimitOverflow = ApproachingCapacity,
        HardLimitOverflow = AtCapacity,
        Full = AtCapacity
    }
}
