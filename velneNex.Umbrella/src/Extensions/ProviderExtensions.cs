using System;
using System.Reactive.Disposables;
using CommonServiceLocator;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Presentation;

namespace velneNex.Umbrella.Extensions
{
    public static class ProviderExtensions
    {
        /// <summary>
        /// The disposable side of the provider, which releases what it registered; a provider that
        /// holds nothing to release gives an empty disposable.
        /// </summary>
        public static IDisposable Extensions(this ICommandProvider provider)
        {
            return provider as IDisposable ?? Disposable.Empty;
        }

        /// <summary>
        /// The service locator injected into the builder.
        /// </summary>
        public static IServiceLocator ServiceLocation<TFrom, TTo>(this ICollectionViewModelBuilder<TFrom, TTo> builder)
        {
            return builder.ServiceLocator;
        }
    }
}
