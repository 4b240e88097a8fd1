/*
 * Reply metadata (status, format, method and timestamp), all kept as strings.
 */
namespace Bradatro.Entities
{
    public class BradatroResponse
    {
        public string Status { get; set; }
        public string Format { get; set; }
        public string Method { get; set; }
        public string Timestamp { get; set; }
    }
}
