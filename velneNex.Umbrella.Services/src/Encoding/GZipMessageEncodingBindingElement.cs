/*
 * A binding element that makes a binding's transport encode with GZipMessageEncoder over a text
 * encoder, through a GZipMessageEncoderFactory built from the inner element's factory.
 * MessageVersion reads and writes the inner element, and Clone clones it, so copies of a binding
 * keep separate encoder settings. On metadata export it adds a gzip assertion to the binding's
 * policy.
 */
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Xml;

namespace velneNex.Umbrella.Services.Encoding
{
    /// <summary>
    /// Message encoding element that wraps a text encoder in a GZipMessageEncoder, and announces
    /// itself in the policy that GZipMessageEncodingBindingElementImporter reads back.
    /// </summary>
    public class GZipMessageEncodingBindingElement : MessageEncodingBindingElement, IPolicyExportExtension
    {
        private readonly MessageEncodingBindingElement _innerBindingElement;

        public GZipMessageEncodingBindingElement()
            : this(new TextMessageEncodingBindingElement())
        {
        }

        /// <summary>
        /// Private so that Clone can wrap a cloned inner element; the public constructor always
        /// starts from a new text encoding element.
        /// </summary>
        private GZipMessageEncodingBindingElement(MessageEncodingBindingElement innerBindingElement)
        {
            _innerBindingElement = innerBindingElement;
        }

        public override MessageVersion MessageVersion
        {
            get { return _innerBindingElement.MessageVersion; }
            set { _innerBindingElement.MessageVersion = value; }
        }

        public override MessageEncoderFactory CreateMessageEncoderFactory()
        {
            return new GZipMessageEncoderFactory(_innerBindingElement.CreateMessageEncoderFactory());
        }

        public override BindingElement Clone()
        {
            return new GZipMessageEncodingBindingElement((MessageEncodingBindingElement)_innerBindingElement.Clone());
        }

        /// <summary>
        /// The transport finds its encoder among the binding parameters.
        /// </summary>
        public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext context)
        {
            // Added before the inner factory is built, because the layers below read the binding
            // parameters while they are being built.
            context.BindingParameters.Add(this);
            return context.BuildInnerChannelFactory<TChannel>();
        }

        public override IChannelListener<TChannel> BuildChannelListener<TChannel>(BindingContext context)
        {
            context.BindingParameters.Add(this);
            return context.BuildInnerChannelListener<TChannel>();
        }

        void IPolicyExportExtension.ExportPolicy(MetadataExporter exporter, PolicyConversionContext context)
        {
            // Prefix, local name and namespace come from GZipMessageEncodingPolicyConstants, so
            // the importer can match the assertion when it reads the policy back.
            context.GetBindingAssertions().Add(new XmlDocument().CreateElement(
                GZipMessageEncodingPolicyConstants.GZipEncodingPrefix,
                GZipMessageEncodingPolicyConstants.GZipEncodingName,
                GZipMessageEncodingPolicyConstants.GZipEncodingNamespace));
        }
    }
}
