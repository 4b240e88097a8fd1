/*
 * Exception for a cancelled transfer. Its message is fixed, and ToString returns only that
 * message, with no type name or stack trace.
 */
namespace ApplicationFramework.Contracts.BackgroundTransfer
{
    using System;

    [Serializable]
    public class CancelException : Exception
    {
        public override string Message
        {
            get { return "Transfer was cancelled."; }
        }

        public override string ToString()
        {
            return this.Message;
        }
    }
}
