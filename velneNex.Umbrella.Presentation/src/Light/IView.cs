/*
 * Declares a view as observable Loaded and Unloaded signals, per-element load signals looked up by
 * name, a resource dictionary and the ViewModelBase it holds.
 */
using System;
using System.Collections.Generic;
using System.Reactive;

namespace velneNex.Umbrella.Presentation.Light
{
    public interface IView
    {
        IObservable<Unit> Loaded { get; }
        IObservable<Unit> Unloaded { get; }

        IObservable<Unit> GetLoadedForElementName(string name);
        IObservable<Unit> GetUnLoadedForElementName(string name);
        IDictionary<object, object> Resources { get; }

        /// <summary>
        /// The view model the view currently holds.
        /// </summary>
        ViewModelBase ViewModel { get; }
    }
}
