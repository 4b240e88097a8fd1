/*
 * Defines an exception type with no message or payload of its own.
 */
namespace Bradatro.Business.Exceptions
{
    using System;

    public class DualMonitoringException : Exception
    {
        public DualMonitoringException() { }
    }
}
