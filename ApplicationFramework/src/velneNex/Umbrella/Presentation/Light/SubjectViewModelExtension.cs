/*
 * Lazily attaches one SubjectViewModelProvider to a view model through its extension lookup,
 * resolving the schedulers from the view model's service locator. It ties the provider's disposal
 * to the view model's subscriptions and announces each newly built provider on a static stream.
 */
using System;
using System.Reactive.Subjects;
using ApplicationFramework.Presentation.SVM;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Light;

namespace velneNex.Umbrella.Presentation.Light
{
    public static class SubjectViewModelExtension
    {
        /// <summary>
        /// Static and shared by all view models. A plain Subject does not replay, so subscribers
        /// miss providers built before they subscribe.
        /// </summary>
        private static Subject<SubjectViewModelProvider> _createdProviders = new Subject<SubjectViewModelProvider>();

        public static IObservable<SubjectViewModelProvider> CreatedProviders
        {
            get { return _createdProviders; }
        }

        public static SubjectViewModelProvider SubjectViewModelProvider(this ViewModelBase viewModel)
        {
            return ((IViewModelExtensionProvider)viewModel).FindOrCreateExtension(() => BuildProvider(viewModel));
        }

        private static SubjectViewModelProvider BuildProvider(ViewModelBase viewModel)
        {
            var provider = new SubjectViewModelProvider(viewModel, viewModel.ServiceLocator.GetInstance<velneNex.Umbrella.Concurrency.ISchedulers>());
            provider.DisposeWith(viewModel.Subscriptions);

            _createdProviders.OnNext(provider);
            return provider;
        }
    }
}
