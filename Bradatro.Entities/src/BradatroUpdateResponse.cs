/*
 * Update information: address, version string and description, as plain strings.
 */
namespace Bradatro.Entities
{
    public class BradatroUpdateResponse
    {
        public string Url { get; set; }
        public string Version { get; set; }
        public string Description { get; set; }
    }
}
