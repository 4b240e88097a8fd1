/*
 * Mutable error-reporting settings: callers add to the two collections and assign the message and
 * the display window.
 */
using System;
using System.Collections.Generic;

namespace ApplicationFramework.Utilities.Status
{
    /// <summary>
    /// Collects how a status aggregator reports errors.
    /// </summary>
    public interface IStatusAggregatorBuilder
    {
        /// <summary>
        /// Each entry turns an exception into message text.
        /// </summary>
        ICollection<Func<Exception, ErrorMessageText>> ErrorActions { get; }

        ICollection<Type> NoMessageBoxExceptions { get; }

        ErrorMessageText GenericMessage { get; set; }

        TimeSpan DefaultErrorDisplayWindow { get; set; }
    }
}
