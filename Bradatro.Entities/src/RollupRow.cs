/*
 * One activity entry: actor, target and its owner, a time, and the uploads, with TotalUploads kept
 * apart from the Uploads array.
 */
namespace Bradatro.Entities
{
    public class RollupRow
    {
        public SocialEntity Actor { get; set; }
        public SocialEntity Target { get; set; }
        public SocialEntity TargetOwner { get; set; }
        public long Time { get; set; }
        public int TotalUploads { get; set; }
        public Upload[] Uploads { get; set; }
    }
}
