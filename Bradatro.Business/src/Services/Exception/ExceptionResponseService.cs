/*
 * Turns an exception into the server's error response body. It searches the exception and its
 * inner exceptions for a web exception that carries a response payload, then deserializes that
 * payload with the injected serializer.
 */
namespace Bradatro.Business.Services.Exception
{
    using System.IO;
    using System.Linq;
    using System.Text;
    using ApplicationFramework.Extensions;
    using Entities;
    using velneNex.Umbrella.Extensions;
    using velneNex.Umbrella.Patterns.Serialization;
    using velneNex.Umbrella.Web;

    public class ExceptionResponseService : Business.Contracts.IExceptionResponseService
    {
        private readonly ISerializer _serializer;

        public ExceptionResponseService(ISerializer serializer)
        {
            _serializer = serializer;
        }

        public BradatroErrorResponse GetUserReadableErroMessage(System.Exception exception)
        {
            // The first WebExceptionWithResponse found along the InnerException chain is used. Its
            // ResponsePayload string is encoded as UTF-8 into a memory stream, because Deserialize
            // reads from a stream rather than a string.
            return exception
                    .Traverse(e => e.InnerException)
                    .OfType<WebExceptionWithResponse>()
                    .FirstOrDefault()
                    .SelectOrDefault(e => _serializer.Deserialize<BradatroErrorResponse>(new MemoryStream(Encoding.UTF8.GetBytes(e.ResponsePayload))));
        }
    }
}
