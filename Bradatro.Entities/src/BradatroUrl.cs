/*
 * A user name, a SubDomain set of hosts and a path.
 */
namespace Bradatro.Entities
{
    public class BradatroUrl
    {
        public string Username { get; set; }
        public SubDomain SubDomain { get; set; }
        public string Path { get; set; }
    }
}
