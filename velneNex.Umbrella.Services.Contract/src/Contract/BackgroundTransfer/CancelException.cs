/*
 * Reports a cancelled transfer; ToString returns only the fixed message.
 */
#region

using System;

#endregion

namespace velneNex.Umbrella.Services.Contract.BackgroundTransfer
{
  public class CancelException : Exception
  {
    public override string Message
    {
      get { return "Transfer was cancelled."; }
    }

    public override string ToString()
    {
      return Message;
    }
  }
}
