/*
 * A page of a user's media together with its paging attributes.
 */
namespace Bradatro.Entities
{
    public class UserMedia
    {
        public UserMediaAttributes Attributes { get; set; }
        public Media[] Medias { get; set; }
    }
}
