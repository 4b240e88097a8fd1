/*
 * Keeps, per WCF service contract type, a flag set at registration and turns it, together with the
 * configured base address, into an endpoint address and a binding. A type counts as secured only
 * when it is flagged and the base address is https. A secured type gets the https address and a
 * shared message-credential binding. Any other type gets an http address and a shared binding
 * named in configuration.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq.Expressions;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using velneNex.Umbrella.Client.Security;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Client.Services
{
    public partial class ServiceRegistry : Injectable, IServiceRegistry
    {

        #region Properties
        /// <summary>
        /// Read from application settings on every access, without caching; the string calls made
        /// on it elsewhere assume the setting exists.
        /// </summary>
        public static string BaseAddress
        {
            get
            {
                return ConfigurationManager.AppSettings["velneNex.Umbrella.Services.BaseAddress"];
            }
        }

        #endregion

        #region Fields
        private BasicHttpBinding defaultBinding;
        /// <summary>
        /// Starts as a BasicHttpBinding and is then replaced by the CustomBinding that wraps it;
        /// one instance serves every secured service type.
        /// </summary>
        private System.ServiceModel.Channels.Binding defaultSecuredBinding;
        private ICredentialsService credentialsService;
        #endregion

        #region Properties
        /// <summary>
        /// Il ne faut pas appeler ce membre lors du OnInjected puisque Container n'est pas encore setté.
        /// </summary>
        public ICredentialsService CredentialsService
        {
            get
            {
                return Lazy.Get(ref this.credentialsService, () => ServiceLocator.GetInstance<ICredentialsService>());
            }
        } 
        #endregion

        #region Lifecycle
        protected override void OnInjected()
        {
            base.OnInjected();
        }
        #endregion

        #region IServiceRegistry Members
        /// <summary>
        /// Clears only the channel factory map; type registrations and both bindings are kept.
        /// </summary>
        public virtual void Invalidate()
        {
            factories.Clear();
        }

        public virtual void Register<T>(Boolean secured)
        {
            types[typeof(T)] = secured;
        }

        public virtual void Register(Type serviceType, Boolean secured)
        {
            // Finds the generic one-parameter Register, closes it over serviceType and invokes it,
            // so both overloads end in the same dictionary write.
            MethodInfo registerMethod = GetType().GetMethod("Register", new Type[] { typeof(bool) });
            MethodInfo genericMethod = registerMethod.MakeGenericMethod(new Type[] { serviceType });
            genericMethod.Invoke(this, new Object[] { secured });
        }

        public virtual System.ServiceModel.Channels.Binding GetBinding<T>()
        {
            if (IsSecured<T>())
            {
                if (defaultSecuredBinding == null)
                {
                    // Size limits are raised before wrapping, because the CustomBinding copies the
                    // binding elements as they stand; the as-casts rely on the field still holding
                    // this BasicHttpBinding.
                    defaultSecuredBinding = new BasicHttpBinding(BasicHttpSecurityMode.TransportWithMessageCredential);
                    (defaultSecuredBinding as BasicHttpBinding).MaxReceivedMessageSize = Int32.MaxValue;
                    (defaultSecuredBinding as BasicHttpBinding).MaxBufferSize = Int32.MaxValue;
                    CustomBinding customBinding = new CustomBinding(defaultSecuredBinding as BasicHttpBinding);
                    // Message credentials guarantee a security element; its timestamp is switched
                    // off before the wrapper replaces the field for all later calls.
                    SecurityBindingElement securityBindingElement = customBinding.Elements.Find<SecurityBindingElement>();
                    securityBindingElement.IncludeTimestamp = false;
                    defaultSecuredBinding = customBinding;
                }
                return defaultSecuredBinding;
            }
            else
            {
                if (defaultBinding == null)
                {
                    defaultBinding = new BasicHttpBinding("DefaultBinding");
                }
                return defaultBinding;
            }
        }
        /// <summary>
        /// Easier help to generate an end point address to a service based on it's naming convention 'I<name>' returns url '<name>.svc'.
        /// Useful for other applications that simply needs to know where to connect to the different service of a common backend.
        /// </summary>
        public virtual EndpointAddress GetAddress<T>()
        {
            String endpoint = typeof(T).Name;
            endpoint = endpoint.Substring(1);
            endpoint += ".svc";
            Uri baseAddressUri = new Uri(GetBaseAddress<T>());
            return new EndpointAddress(new Uri(baseAddressUri, endpoint));
        } 
        #endregion

        #region Helpers
        protected string GetBaseAddress<T>()
        {
            if (IsSecured<T>())
            {
                return BaseAddress;
            }
            else
            {
                return BaseAddress.Replace("https:", "http:");
            }
        }

        protected bool IsSecured<T>()
        {
            // Throws KeyNotFoundException for a type never registered, so Register must run before
            // GetBinding or GetAddress. With an http base address, even a type registered as
            // secured gets the unsecured binding and address.
            bool secured = types[typeof(T)];
            return secured && BaseAddress.StartsWith("https:");
        } 
        #endregion

        #region Fields
        private Dictionary<Type, bool> types = new Dictionary<Type, bool>();
        private Dictionary<Type, ChannelFactory> factories = new Dictionary<Type, ChannelFactory>();
        #endregion
    }
}
