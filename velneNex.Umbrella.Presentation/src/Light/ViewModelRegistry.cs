/*
 * Maps each view type's full name to a view-model type name and a navigation page, and builds a
 * wired view model when a view asks for one. Register records the page with the navigation
 * controller and stores the registration under the view name. GetViewModel looks that registration
 * up, creates the instance through a cached compiled constructor, injects a service locator and
 * the view, applies the registered extension builders to child models, and disposes the instance
 * the first time its page is left. A NavigatedTo handler added in the constructor logs navigations
 * and, only while debug logging is on, records visited pages for GenerateNavigationReport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Reflection;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Presentation.Navigation;
using velneNex.Umbrella.Services.Diagnostics;
using System.Text;
using CommonServiceLocator;
using Microsoft.Practices.Composite.Presentation.Commands;

namespace velneNex.Umbrella.Presentation.Light
{
	public class ViewModelRegistry<T> : Injectable, IViewModelRegistry<T>
	{
		#region Fields


        /// <summary>
        /// Keyed by view type full name; because Register uses Add, registering the same view twice
        /// throws ArgumentException.
        /// </summary>
        private readonly Dictionary<string, Registration> _registrations = new Dictionary<string, Registration>();
        /// <summary>
        /// RegisterExtensions runs each builder, in the order they were added, on every view model
        /// it is handed, and ignores what the builder returns.
        /// </summary>
        private readonly List<Func<ViewModelBase, IViewModelExtension>> _extensionBuilders = new List<Func<ViewModelBase, IViewModelExtension>>();
        /// <summary>
        /// Only the keys are read, as the set of visited pages; the lists are created empty and
        /// never filled.
        /// </summary>
        private readonly Dictionary<T, List<string>> _history = new Dictionary<T, List<string>>();

        private readonly INavigationController<T> _navigationController;
        private readonly Func<string, Func<ViewModelBase>> _getInstanceBuilder;
        private readonly string _viewAssembly;
        private static readonly ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #endregion

        #region Constructors
        public ViewModelRegistry(INavigationController<T> navigationController, string viewAssembly)
        {
            _navigationController = navigationController;
            _viewAssembly = viewAssembly;

            _getInstanceBuilder = GetInstanceBuilder;
            // GetInstanceBuilder compiles an expression tree on each call, so every lookup goes
            // through the wrapped delegate from AsLockedMemoized instead.
            _getInstanceBuilder = _getInstanceBuilder.AsLockedMemoized();

            RegisterNavigationEvents();
        }

        #endregion

        #region Methods

        /// <inheritdoc />
        public void Register(string viewModel, string view, T page, string uri)
        {
            // The page is registered with the controller before the view key is added, so a
            // duplicate view throws after the controller already holds the page.
            _navigationController.Register(page, uri);
            _registrations.Add(view, new Registration { ViewModel = viewModel, Page = page });
        }

        /// <inheritdoc />
        public void RegisterExtension(Func<ViewModelBase, IViewModelExtension> extensionBuilder)
        {
            _extensionBuilders.Add(extensionBuilder);
        }

        /// <inheritdoc />
        public object GetViewModel(string viewTypeFullName, IView view, IServiceLocator serviceLocator = null)
        {
            // For view "App.Views.Home" this gives
            // "ViewModelRegistry<T>.GetViewModel<App.Views.Home>", which is also the prefix of
            // each timed sub-step below.
            var measureName = "ViewModelRegistry<T>.GetViewModel<{0}>".InvariantCultureFormat(viewTypeFullName);

            using (Performance.Measure(measureName))
            {
                var registration = _registrations.GetValueOrDefault(viewTypeFullName);
                if (registration != null)
                {
                    ViewModelBase viewModel = null;
                    // The steps run in order: the instance must exist before the locator, the view
                    // and the extensions are set on it.
                    Performance.Measure(measureName + ".GetInstance", () => viewModel = _getInstanceBuilder(registration.ViewModel)());
                    // A locator passed by the caller wins; otherwise the registry's own
                    // ServiceLocator is used.
                    Performance.Measure(measureName + ".Inject", () => viewModel.ServiceLocator = serviceLocator ?? ServiceLocator);
                    Performance.Measure(measureName + ".SetView", () => viewModel.View = view);
                    Performance.Measure(measureName + ".RegisterExtChildren", () => viewModel.RegisterExtensionBuilderForChildModels(RegisterExtensions));
                    Performance.Measure(measureName + ".RegisterExt", () => view.ViewModel.RegisterExtensionBuilderForChildModels(RegisterExtensions));
                    // Take(1) disposes the view model only on the first page-left event for this
                    // registration's page.
                    Performance.Measure(measureName + ".AsPageLeft", () => _navigationController.AsPageLeftHistory(registration.Page).Take(1).Subscribe(_ => viewModel.Dispose()));

                    return viewModel;
                }

                // Throwing inside the using block still ends the performance measurement.
                throw new KeyNotFoundException("The view [{0}] has not been registered".InvariantCultureFormat(viewTypeFullName));
            }
        }

        /// <inheritdoc />
        public string GenerateNavigationReport()
        {
            var builder = new StringBuilder();

            // The report stays empty unless debug logging is enabled and at least one navigation
            // has been recorded.
            if (_history.Count != 0 && _log.IsDebugEnabled)
            {
                builder.AppendLineInvariant("Navigation report :");
                builder.AppendLineInvariant("Visited pages : {0}", string.Join(", ", _history.Keys));
                // Registered pages that were never visited, compared with T's default equality and
                // printed with ToString.
                var missingPages = _navigationController.Registrations.Select(r => r.Page).Except(_history.Keys).Select(b => b.ToString());
                builder.AppendLineInvariant("Missing pages : {0}", string.Join(", ", missingPages));
            }

            return builder.ToString();
        }

        private void RegisterExtensions(ViewModelBase viewModel)
        {
            _extensionBuilders.ForEach(builder => builder(viewModel));
        }

        private void RegisterNavigationEvents()
        {
            _navigationController.NavigatedTo += (s, e) =>
            {
                if(_log.IsDebugEnabled)
                {
                    _log.DebugFormat
                        (
                        "Navigated from:{0} to:{1} Mode:{2} ({3})"
                        , e.Source
                        , e.Page
                        , e.NavigationMode
                        , _navigationController.CurrentRequest.SelectOrDefault(r => r.AsUri())
                        );

                    // FindOrCreate adds the page key only if it is absent, so repeated visits
                    // leave one entry.
                    _history.FindOrCreate(e.Page, () => new List<string>());
                }
            };
        }

        /// <summary>
        /// If the name does not resolve, Type.GetType returns null and GetConstructor throws. A
        /// type without a public parameterless constructor, or one not assignable to ViewModelBase,
        /// makes building the expression throw.
        /// </summary>
        private static Func<ViewModelBase> GetInstanceBuilder(string type)
        {
            var target = Type.GetType(type);
            var newExp = Expression.New(target.GetConstructor(Type.EmptyTypes));
            var constructorDelegate = Expression.Lambda(typeof(Func<ViewModelBase>), newExp);
            return (Func<ViewModelBase>)constructorDelegate.Compile();
        }

		private class Registration
		{
			public string ViewModel
			{
				get;
				set;
			}
			public T Page
			{
				get;
				set;
			}
		}

		#endregion
	}
}
