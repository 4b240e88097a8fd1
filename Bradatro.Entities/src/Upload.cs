/*
 * One upload event: actor, object, time and a type string.
 */
namespace Bradatro.Entities
{
    public class Upload
    {
        public SocialEntity Actor { get; set; }
        public SocialEntity Object { get; set; }
        public long Time { get; set; }
        public string Type { get; set; }
    }
}
