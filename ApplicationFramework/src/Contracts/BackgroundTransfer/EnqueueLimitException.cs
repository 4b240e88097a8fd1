/*
 * Exception for an enqueue that hit a capacity limit. It keeps the limit and builds the message
 * from it on every read.
 */
namespace ApplicationFramework.Contracts.BackgroundTransfer
{
    using System;
    using System.Globalization;

    [Serializable]
    public class EnqueueLimitException : Exception
    {
        private readonly int _limit;

        public EnqueueLimitException(int limit)
        {
            this._limit = limit;
        }

        public override string Message
        {
            // Invariant culture keeps the number's formatting independent of the user's locale.
            get { return string.Format(CultureInfo.InvariantCulture, "Cannot enqueue item. Limit of {0} was reached.", _limit); }
        }

        /// <summary>
        /// Returns only the message, leaving out the type name and stack trace.
        /// </summary>
        public override string ToString()
        {
            return this.Message;
        }
    }
}
