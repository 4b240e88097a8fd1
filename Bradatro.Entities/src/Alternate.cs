/*
 * An alternate text entry with its type, listed by a FindStuffCategory.
 */
namespace Bradatro.Entities
{
    public class Alternate
    {
        public string Text { get; set; }
        public string Type { get; set; }
    }
}
