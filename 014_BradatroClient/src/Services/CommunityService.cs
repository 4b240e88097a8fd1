namespace Bradatro.Client.Services
{
    #region Using Directives

    using Bradatro.Client.Contracts;
    using velneNex.Umbrella;
    using velneNex.Umbrella.Web.Query;

    #endregion

    /// <summary>
    /// Holds only its repository and issues no requests.
    /// </summary>
    public class CommunityService : ICommunityService
    {
        public IRepository Repository { get; set; }


        public CommunityService(IRepository repository)
        {
            Repository = repository;
        }
    }
}
