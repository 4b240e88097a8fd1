using System;
using System.Collections.Generic;

namespace ApplicationFramework.Utilities.Status
{
    /// <summary>
    /// Starts with empty error actions and exception lists, whose entries AddBehavior then adds to
    /// the aggregator's lists.
    /// </summary>
    public class StatusAggregatorBuilder : IStatusAggregatorBuilder
    {
        public StatusAggregatorBuilder()
        {
            ErrorActions = new List<Func<Exception, ErrorMessageText>>();
            NoMessageBoxExceptions = new List<Type>();
            // Errors are shown for 45 seconds unless a behavior changes it.
            DefaultErrorDisplayWindow = TimeSpan.FromSeconds(45);
        }

        public ICollection<Func<Exception, ErrorMessageText>> ErrorActions { get; private set; }

        public ICollection<Type> NoMessageBoxExceptions { get; private set; }

        public ErrorMessageText GenericMessage { get; set; }

        public TimeSpan DefaultErrorDisplayWindow { get; set; }
    }
}
