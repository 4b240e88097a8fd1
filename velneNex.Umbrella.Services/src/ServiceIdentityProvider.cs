/*
 * Reports the identity of the caller in the current service operation when one is available, and
 * otherwise falls back to the base provider.
 */
using System.Security.Principal;
using System.ServiceModel;
using velneNex.Umbrella.Business;

namespace velneNex.Umbrella.Services
{
    public class ServiceIdentityProvider : IdentityProvider
    {
        public OperationContext Context
        {
            get { return OperationContext.Current; }
        }
        public override IIdentity Current
        {
            get
            {
                // Setting Current only changes the base value, so during a secured call the
                // operation's primary identity still wins over a value that was set.
                if( Context != null && Context.ServiceSecurityContext != null &&
                    Context.ServiceSecurityContext.PrimaryIdentity != null )
                {
                    return Context.ServiceSecurityContext.PrimaryIdentity;
                }

                return base.Current;
            }
            set { base.Current = value; }
        }

    }
}
