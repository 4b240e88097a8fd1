using System.ComponentModel;
using System.ServiceModel.Description;

namespace velneNex.Umbrella.Client.Security
{
    /// <summary>
    /// Interface which provides the service credentials for Umbrella's implementation of account management.
    /// </summary>
    public interface ICredentialsService : INotifyPropertyChanged
    {
        /// <summary>
        /// Puts the user name and password on the client credentials before a call.
        /// </summary>
        void Fill(ClientCredentials credentials);
    }
}
