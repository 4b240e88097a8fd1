/*
 * Lists the types in the module's Assembly that carry ServiceContractAttribute; the property is
 * virtual, so subclasses can change that list.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

#endregion

namespace velneNex.Umbrella.Services.Contract
{
  public class ModuleBase : Composite.ModuleBase
  {
    public virtual IEnumerable< Type > ServiceContractTypes
    {
      get
      {
        return Assembly
          .GetTypes()
          .Where( x => Attribute.IsDefined( x, typeof (ServiceContractAttribute) ) );
      }
    }
  }
}
