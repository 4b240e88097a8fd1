/*
 * Registers a new account with one unauthenticated POST to the endpoint named by the username. The
 * result comes back wrapped with its response status as an EntityQueryResponse of BradatroUser.
 */
namespace Bradatro.Client.Services
{
    #region Using Directives

    using System;
    using System.Globalization;
    using System.Reactive.Linq;
    using Bradatro.Client.Contracts;
    using Bradatro.Client.Extensions;
    using Bradatro.Entities;
    using velneNex.Umbrella;
    using velneNex.Umbrella.Web.Query;

    #endregion

    public class RegisterService : IRegisterService
    {
        public IRepository Repository { get; set; }

        public  RegisterService(IRepository repository)
        {
            Repository = repository;
        }

        public IAsyncValue<EntityQueryResponse<BradatroUser>> Register(string username, string password, string email, DateTime birthDate,
                                                                          string gender, string country, string firstName, string lastName)
        {
            // The birth date is split into separate fields using invariant culture; for example,
            // month 3 and day 5 send birthmonth=3 and birthday=5. The tosaccepted parameter is
            // always sent as "True". The firstname and lastname parameters are left out when null,
            // empty or whitespace.
            return Repository
                .Post()
                .Endpoint(username)
                .Param("password", password)
                .Param("email", email)
                .Param("birthmonth", birthDate.Month.ToString(CultureInfo.InvariantCulture))
                .Param("birthyear", birthDate.Year.ToString(CultureInfo.InvariantCulture))
                .Param("birthday", birthDate.Day.ToString(CultureInfo.InvariantCulture))
                .Param("gender", gender)
                .Param("country", country)
                .Param("tosaccepted", true.ToString(CultureInfo.InvariantCulture))
                .Param("firstname", firstName, () => !string.IsNullOrWhiteSpace(firstName))
                .Param("lastname", lastName, () => !string.IsNullOrWhiteSpace(lastName))
                .Json()
                .NotAuthenticated("POST", true)
                .ToQuery()
                .ToResponseWithStatusEntity<BradatroUser>()
                .AsAsyncValue();
        }
    }
}
