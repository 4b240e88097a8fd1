/*
 * A page of activity rollup rows with their count and a start key.
 */
namespace Bradatro.Entities
{
    public class ActivityRollup
    {
        public int Count { get; set; }
        public RollupRow[] RollupRows { get; set; }
        public string StartKey { get; set; }
    }
}
