/*
 * Contract for exchanging a username and password for a BradatroLogin.
 */
using Bradatro.Entities;
using velneNex.Umbrella;

namespace Bradatro.Client.Contracts
{
    public interface IAccountService
    {
        IAsyncValue<BradatroLogin> Login(string login, string password);
    }
}
