/*
 * Marks replies for gzip compression one request at a time. On receipt, the inspector reads the
 * HTTP Accept-Encoding header and, if it contains "gzip", adds a marker extension to the current
 * OperationContext. Before the reply is sent, it looks for that marker and, if present, attaches
 * an HTTP response property that carries a Content-Encoding: gzip header. The marker is the only
 * state passed between the two calls, so both must run in the same operation context.
 */
using System;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.ServiceModel;
using System.Net;
using System.Linq;

using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Services.Encoding
{
    public class GZipInspector : IDispatchMessageInspector
    {
        public Object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            try
            {
                // A request without the HTTP property fails here and is caught below, so the reply
                // simply goes out unmarked.
                HttpRequestMessageProperty httpReq = request.Properties[HttpRequestMessageProperty.Name] as HttpRequestMessageProperty;
                string acceptEncoding = httpReq.Headers[HttpRequestHeader.AcceptEncoding];
                // The match is a case-sensitive substring test, so a header such as "deflate,
                // gzip" qualifies.
                if (acceptEncoding.HasValue() && acceptEncoding.Contains("gzip"))
                {
                    OperationContext.Current.Extensions.Add(new DoCompressExtension());
                }
            }
            catch { } // swallow exceptions quietly

            return null;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            DoCompressExtension ext = OperationContext.Current.Extensions.OfType<DoCompressExtension>().FirstOrDefault();
            if (ext != null)
            {
                var rsp = new HttpResponseMessageProperty();
                rsp.Headers.Add(HttpRequestHeader.ContentEncoding, "gzip");
                reply.Properties[HttpResponseMessageProperty.Name] = rsp;
            }
        }
    }

    public class DoCompressExtension : IExtension<OperationContext>
    {
        public void Attach(OperationContext owner)
        {
        }

        public void Detach(OperationContext owner)
        {
        }
    }
}
