namespace velneNex.Umbrella.Composite
{
	using System;
	using System.Linq;
	using System.Reflection;
	using global::Unity;
	using global::Unity.Lifetime;

	/// <summary>
	/// Base of the modules of each layer: Initialize adds the module to the ModuleRegistry.
	/// </summary>
	public class ModuleBase : Injectable
	{
		public Assembly Assembly
		{
			get { return GetType().Assembly; }
		}

		public virtual void Initialize()
		{
			ModuleRegistry.Register(this);
		}

		/// <summary>
		/// Maps each concrete type of this module's assembly that derives from a closed form of the
		/// open generic implementation to the same closed form of the open generic contract, e.g.
		/// UserBusiness : Business&lt;User&gt; to IBusiness&lt;User&gt;, each with a new lifetime manager.
		/// </summary>
		protected void RegisterTypes(Type implementation, Type contract, Func<ITypeLifetimeManager> lifetime)
		{
			foreach (var type in Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition))
			{
				for (var baseType = type.BaseType; baseType != null; baseType = baseType.BaseType)
				{
					if (baseType.IsGenericType && baseType.GetGenericTypeDefinition() == implementation)
					{
						Container.RegisterType(contract.MakeGenericType(baseType.GetGenericArguments()), type, lifetime());
						break;
					}
				}
			}
		}
	}
}
