/*
 * Wraps another encoder factory and builds a GZipMessageEncoder around its encoder once. That same
 * wrapper is returned on every Encoder call, and MessageVersion is taken from it.
 */
using System.ServiceModel.Channels;

namespace velneNex.Umbrella.Services.Encoding
{
    public class GZipMessageEncoderFactory : MessageEncoderFactory
    {
        MessageEncoder encoder;

        public GZipMessageEncoderFactory(MessageEncoderFactory messageEncoderFactory)
        {
            encoder = new GZipMessageEncoder(messageEncoderFactory.Encoder);
        }

        public override MessageEncoder Encoder
        {
            get { return encoder; }
        }

        public override MessageVersion MessageVersion
        {
            get { return encoder.MessageVersion; }
        }

    }
}
