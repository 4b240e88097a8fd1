/*
 * Fluent setters for ISubjectViewModelBuilder. Each stores one configuration delegate and returns
 * the same builder so calls can be chained.
 */
using System;
using System.Collections.Concurrent;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using velneNex.Umbrella.Extensions;
using ApplicationFramework.Presentation.OVM;
using velneNex.Umbrella;

namespace ApplicationFramework.Presentation.SVM
{
    public static class SubjectViewModelBuilderExtensions
    {
        /// <summary>
        /// Gives the observable side of the ViewModel.
        /// </summary>
        public static ISubjectViewModelBuilder<TValue> Observable<TValue>(this ISubjectViewModelBuilder<TValue> builder, Func<IObservableViewModelBuilder<TValue>, IObservableViewModelBuilder<TValue>> observableBuilder)
        {
            // This only stores the delegate and builds nothing. A repeated call replaces the
            // earlier delegate.
            builder.ObservableBuilder = observableBuilder;
            return builder;
        }

        /// <summary>
        /// Gives an InitialValueSelector.
        /// </summary>
        public static ISubjectViewModelBuilder<TValue> InitialValue<TValue>(this ISubjectViewModelBuilder<TValue> builder, Func<IAsyncValue<TValue>> selector)
        {
            // The selector is stored as a factory and is not invoked here.
            builder.InitialValueSelector = selector;
            return builder;
        }
    }
}
