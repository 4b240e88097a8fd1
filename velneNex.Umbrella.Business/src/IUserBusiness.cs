/*
 * Contract for checking a user name and password pair.
 */
namespace velneNex.Umbrella.Business
{
    
    public interface IUserBusiness
    {
        void Authenticate( string userName, string password );
    }
}
