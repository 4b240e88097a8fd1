/*
 * Exposes the current culture as a settable value and as an observable stream of
 * CultureInfoDecorator values.
 */
using velneNex.Umbrella.Entities;
using velneNex.Umbrella.Services.Contract;
using System;
using System.Reactive.Linq;

namespace velneNex.Umbrella.Presentation.Localization
{
    public interface ICultureProvider
    {
        CultureInfoDecorator Current { get; set; }

        IObservable<CultureInfoDecorator> CultureInfos { get; }
    }
}
