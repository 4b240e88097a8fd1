using System;

namespace Bradatro.Entities
{
    /// <summary>
    /// Error raised by the client itself, with a message meant for the user.
    /// </summary>
    public class BradatroException : Exception
    {
        public int Code { get; set; }
        public string DisplayMessage { get; set; }
    }
}
