/*
 * Reports that an item could not be enqueued because a limit was reached. The limit given to the
 * constructor is formatted with invariant culture into Message, and ToString returns only that
 * message.
 */
#region

using System;
using System.Globalization;

#endregion

namespace velneNex.Umbrella.Services.Contract.BackgroundTransfer
{
  public class EnqueueLimitException : Exception
  {
    private readonly int _limit;

    public EnqueueLimitException( int limit )
    {
      _limit = limit;
    }

    public override string Message
    {
      get { return string.Format( CultureInfo.InvariantCulture, "Cannot enqueue item. Limit of {0} was reached.", _limit ); }
    }

    public override string ToString()
    {
      return Message;
    }
  }
}
