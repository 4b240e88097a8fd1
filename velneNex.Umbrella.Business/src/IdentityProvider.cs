/*
 * Stores the identity on Thread.CurrentPrincipal. The setter wraps it in a GenericPrincipal with
 * no roles, so IsInRole returns false for every role.
 */
using System.Security.Principal;
using System.Threading;

namespace velneNex.Umbrella.Business
{
    public class IdentityProvider : IIdentityProvider
    {
        public virtual IIdentity Current
        {
            get
            {
                return Thread.CurrentPrincipal.Identity;
            }
            set
            {
                Thread.CurrentPrincipal = new GenericPrincipal( value, null );
            }
        }
    }
}
