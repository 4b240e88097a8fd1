/*
 * Adds the open generic Business<>/IBusiness<> registration after the base module's setup, taking
 * a new HierarchicalLifetimeManager from each call of the factory.
 */
using Unity.Lifetime;

namespace velneNex.Umbrella.Business
{
    public class ModuleBase : velneNex.Umbrella.Composite.ModuleBase
    {
        public override void Initialize()
        {
            base.Initialize();
            RegisterTypes( typeof(Business<>), typeof(IBusiness<>), () => new HierarchicalLifetimeManager() );
        }
    }
}
