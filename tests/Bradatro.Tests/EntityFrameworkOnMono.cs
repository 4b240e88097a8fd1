using System;
using System.Linq;
using System.Reflection;
using HarmonyLib;

namespace Bradatro.Tests
{
    /// <summary>
    /// Test-only: EF6 lists the model assembly's types through Assembly.DefinedTypes, which Mono yields lazily, so the
    /// load error of Bradatro.Core's WPF-derived types escapes EF's own catch; this gives EF the types that do load.
    /// </summary>
    static class EntityFrameworkOnMono
    {
        public static void Patch()
        {
            var target = typeof(System.Data.Entity.DbContext).Assembly
                .GetType("System.Data.Entity.Utilities.AssemblyExtensions", true)
                .GetMethod("GetAccessibleTypes", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            new Harmony("Bradatro.Tests.EntityFrameworkOnMono").Patch(target, prefix: new HarmonyMethod(typeof(EntityFrameworkOnMono), nameof(GetAccessibleTypes)));
        }

        static bool GetAccessibleTypes(Assembly assembly, ref System.Collections.Generic.IEnumerable<Type> __result)
        {
            try
            {
                __result = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                __result = e.Types.Where(t => t != null).ToArray();
            }
            return false;
        }
    }
}
