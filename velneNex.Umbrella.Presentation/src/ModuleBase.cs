/*
 * On initialization, finds the service-contract module whose assembly full name equals this
 * module's with "Presentation" replaced by "Services.Contract", and registers each of its contract
 * types with ServiceRegistry.
 */
namespace velneNex.Umbrella.Presentation
{
	using System;
	using System.Linq;
	using System.Reflection;
	using Client.Services;
	using Composite;
	using Composite.Navigation;
	using Entities;
	using Extensions;
	using Microsoft.Practices.Composite.Events;
	using global::Unity;

	public class ModuleBase : Composite.ModuleBase
	{
		[Dependency]
		public IServiceRegistry ServiceRegistry { get; set; }

		[Dependency]
		public IEventAggregator EventAggregator { get; set; }

		[Dependency]
		public INavigationManager NavigationManager { get; set; }

		public override void Initialize()
		{
			base.Initialize();

			// SingleOrDefault throws if two modules match; with no match, registration is skipped.
			var serviceContractModule = ModuleRegistry.Modules.OfType<Services.Contract.ModuleBase>().SingleOrDefault(x => x.Assembly.FullName == ServiceContractAssemblyName);

			if (serviceContractModule != null)
			{
				serviceContractModule.ServiceContractTypes.ForEach(x => ServiceRegistry.Register(x, true));
			}
		}

		public Assembly Assembly
		{
			get { return GetType().Assembly; }
		}

		private string ServiceContractAssemblyName
		{
			// Replace acts on every occurrence, so "Shop.Presentation, Version=..." becomes
			// "Shop.Services.Contract, Version=...".
			get { return Assembly.FullName.Replace("Presentation", "Services.Contract"); }
		}
	}
}
