using Bradatro.Entities;
using velneNex.Umbrella;
using velneNex.Umbrella.Web.Query;
using Bradatro.Client.Contracts;
using Bradatro.Client.Extensions;

namespace Bradatro.Client.Services
{
  /// <summary>
  /// Default implementation of IAccountService.
  /// </summary>
  public class AccountService : IAccountService
  {
    /// <summary>
    /// Constructs an AccountService with the given repository.
    /// </summary>
    /// <param name="repository">IRepository to use for communications.</param>
    public AccountService(IRepository repository)
    {
      // The repository is stored unchecked, and it can also be replaced later through the public
      // setter.
      Repository = repository;
    }

    /// <summary>
    /// The underlying IRepository.
    /// </summary>
    public IRepository Repository { get; set; }

    /// <summary>
    /// Login the specified by login and password.
    /// </summary>
    /// <param name="login">User login.</param>
    /// <param name="password">User password.</param>
    public IAsyncValue<BradatroLogin> Login(string login, string password)
    {
      // The request is built NotAuthenticated because no session exists yet; the login is sent as
      // "aid" and the password in the POST body, and the reply is parsed as BradatroLogin.
      return Repository.Post()
        .Endpoint("direct/!")
        .Param("aid", login)
        .Param("password", password)
        .Json()
        .NotAuthenticated()
        .ToQuery("POST", true)
        .ToResponseEntity<BradatroLogin>()
        .AsAsyncValue();
    }
  }
}
