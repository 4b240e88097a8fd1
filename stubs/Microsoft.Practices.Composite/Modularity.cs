// Replaces Prism 2's Microsoft.Practices.Composite.Modularity IModule and ModuleAttribute (only the members the code uses).
using System;

namespace Microsoft.Practices.Composite.Modularity
{
    public interface IModule
    {
        void Initialize();
    }

    /// <summary>
    /// Names a module class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ModuleAttribute : Attribute
    {
        public string ModuleName { get; set; }
    }
}
