using System;
using System.Reactive.Subjects;
using velneNex.Umbrella.Presentation.Light;
using ApplicationFramework.Presentation.OVM.Behaviors;

namespace ApplicationFramework.Presentation.OVM
{
    public static class ObservableViewModelBuilderExtensions
    {
        /// <summary>
        /// Gives a source selector for the observable view model provider.
        /// </summary>
        public static IObservableViewModelBuilder<TValue> Source<TValue>(this IObservableViewModelBuilder<TValue> builder, Func<IObservable<TValue>> selector)
        {
            // The selector is only stored here, and is run later when the view model subscribes.
            builder.SourceSelector = selector;
            return builder;
        }        
    }
}
