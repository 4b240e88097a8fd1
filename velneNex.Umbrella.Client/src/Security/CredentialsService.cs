using System;
using System.Linq.Expressions;
using velneNex.Umbrella.Binding;
using System.ServiceModel.Description;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Client.Security
{
    /// <summary>
    /// Default implementation of ICredentialsService which is used to identify the admin.
    /// </summary>
    public class CredentialsService : Bindable, ICredentialsService
    {
        #region Fields
        private String userName;
        private String password;
        #endregion

        #region ICredentialProvider Members
        /// <summary>
        /// Starts with no values; a login must set them before a service call can be made.
        /// </summary>
        public CredentialsService()
        {
            UserName = null;
            Password = null;
        }

        public virtual String UserName
        {
            get {return userName;}
            set {SetValue(()=>UserName, ref userName, value);}
        }

        public virtual String Password
        {
            get {return password;}
            set {SetValue(()=>Password, ref password, value);}
        }

        /// <summary>
        /// Only fills credentials that are still empty, so a user name already set on the channel
        /// is left as is.
        /// </summary>
        public virtual void Fill(ClientCredentials credentials)
        {
            if (credentials.UserName.UserName.IsNullOrEmpty())
            {
                // Throws only when credentials are actually needed and either value is missing.
                if (UserName.IsNullOrEmpty() || Password.IsNullOrEmpty())
                {
                    throw new Exception("Can't call a service if Username and/or Password are not set");
                }
                credentials.UserName.UserName = UserName;
                credentials.UserName.Password = Password;
            }

        } 
        #endregion
    }
}
