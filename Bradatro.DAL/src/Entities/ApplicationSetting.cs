/*
 * A persisted name/value pair; its mapping requires both parts.
 */
using Bradatro.Entities;

namespace Bradatro.DAL.Entities
{
    public class ApplicationSetting : Entity
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
