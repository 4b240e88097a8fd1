/*
 * A named participant in activity, with icon, type, timestamp and address; it is used as actor or
 * target.
 */
namespace Bradatro.Entities
{
    public class SocialEntity
    {
        public string Icon { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public long Timestamp { get; set; }
        public string Url { get; set; }
    }
}
