using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace velneNex.Umbrella.Services.Encoding
{
    /// <summary>
    /// Adds the GZipInspector to the endpoint's dispatcher, so replies to clients that accept gzip
    /// are marked for compression.
    /// </summary>
    public class GZipBehavior : IEndpointBehavior
    {
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(new GZipInspector());
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }
}
