/*
 * On Initialize, registers each type in the module's assembly that matches Is<KnownData>; Registry
 * must be injected before that call.
 */
using System.Linq;
using Unity;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Data.Contract
{
    public class ModuleBase : Composite.ModuleBase
    {
        [Dependency]
        public IKnownTypeRegistry Registry { get; set; }

        public virtual void Initialize()
        {
            this.Assembly.GetTypes()
                .Where(x => x.Is<KnownData>())
                .ForEach(x => this.Registry.Register(x));
        }
    }
}
