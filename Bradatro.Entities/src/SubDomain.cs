/*
 * Host names for album, image, API and feed, as strings.
 */
namespace Bradatro.Entities
{
    public class SubDomain
    {
        public string Album { get; set; }
        public string Image { get; set; }
        public string Api { get; set; }
        public string Feed { get; set; }
    }
}
