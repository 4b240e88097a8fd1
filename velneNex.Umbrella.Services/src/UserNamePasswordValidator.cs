/*
 * Checks WCF user name and password credentials by calling the user business Authenticate inside a
 * read unit of work, with both services resolved from the service locator; an
 * AuthenticationException is swallowed and turned into a FaultException.
 */
namespace velneNex.Umbrella.Services
{
    using System;
    using System.IdentityModel.Selectors;
    using System.Security.Authentication;
    using System.ServiceModel;
    using Business;
    using DAL;
    using CommonServiceLocator;

    public class UserNamePasswordValidator : System.IdentityModel.Selectors.UserNamePasswordValidator
    {
        public override void Validate(string userName, string password)
        {
            
            Boolean isAuthenticated = false;

            try
            {
                UnitOfWorkFactory.Read(() =>
                {
                    UserBusiness.Authenticate(userName, password);
                    // Reached only if Authenticate returns without throwing, so the flag stays
                    // false whenever it throws AuthenticationException or the delegate never runs.
                    isAuthenticated = true;
                });
            }
            catch (AuthenticationException)
            {
            }

            if (isAuthenticated == false)
            {
                // The same fixed code is sent for every rejected login, so the client learns
                // nothing about which part failed.
                throw new FaultException("SECURITY_INVALID_USERNAME");
            }
        }

        /// <summary>
        /// Resolved from the locator on every get, so each Validate call uses whatever instance the
        /// container hands out then.
        /// </summary>
        public IUnitOfWorkFactory UnitOfWorkFactory
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IUnitOfWorkFactory>();
            }
        }

        public IUserBusiness UserBusiness
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IUserBusiness>();
            }
        }
    }
}
