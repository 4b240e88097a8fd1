/*
 * Exposes the current identity, readable and replaceable through one property.
 */
using System.Security.Principal;

namespace velneNex.Umbrella.Business
{
    public interface IIdentityProvider
    {
        IIdentity Current { get; set; }
        
    }
    
}
