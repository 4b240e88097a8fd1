/*
 * Gzip-compresses what a wrapped encoder writes, but only while the current WCF operation context
 * holds a DoCompressExtension. Otherwise, and for content type, media type, version and both
 * reads, each call goes to the inner encoder unchanged. The buffered write serializes first and
 * compresses that buffer afterwards. The streamed write puts a gzip stream between the inner
 * encoder and the transport stream. The check runs on every write, so one encoder instance can
 * compress some replies and not others.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace velneNex.Umbrella.Services.Encoding
{
    /// <summary>
    /// Wraps another encoder and gzip-compresses what it writes while the current operation
    /// carries a DoCompressExtension (set by GZipInspector, which also adds the Content-Encoding
    /// header). Reading is left to the inner encoder, since the HTTP layer undoes the
    /// Content-Encoding.
    /// </summary>
    public class GZipMessageEncoder : MessageEncoder
    {
        /// <summary>
        /// Does all the serializing; this class only decides whether its output is compressed.
        /// </summary>
        private readonly MessageEncoder _innerEncoder;

        public GZipMessageEncoder(MessageEncoder innerEncoder)
        {
            _innerEncoder = innerEncoder;
        }

        public override string ContentType
        {
            get { return _innerEncoder.ContentType; }
        }

        public override string MediaType
        {
            get { return _innerEncoder.MediaType; }
        }

        public override MessageVersion MessageVersion
        {
            get { return _innerEncoder.MessageVersion; }
        }

        public override Message ReadMessage(ArraySegment<byte> buffer, BufferManager bufferManager, string contentType)
        {
            return _innerEncoder.ReadMessage(buffer, bufferManager, contentType);
        }

        public override Message ReadMessage(Stream stream, int maxSizeOfHeaders, string contentType)
        {
            return _innerEncoder.ReadMessage(stream, maxSizeOfHeaders, contentType);
        }

        public override ArraySegment<byte> WriteMessage(Message message, int maxMessageSize, BufferManager bufferManager, int messageOffset)
        {
            // Serialized even when compression follows, because the compressed bytes are made from
            // this buffer.
            var buffer = _innerEncoder.WriteMessage(message, maxMessageSize, bufferManager, messageOffset);
            if (!IsCompressionRequested)
                return buffer;

            byte[] compressed;
            using (var memoryStream = new MemoryStream())
            {
                // leaveOpen true keeps the memory stream usable after the gzip stream is disposed.
                // Disposing it flushes the last block, so ToArray is called only after this inner
                // using ends.
                using (var gzip = new GZipStream(memoryStream, CompressionMode.Compress, true))
                {
                    gzip.Write(buffer.Array, buffer.Offset, buffer.Count);
                }
                compressed = memoryStream.ToArray();
            }

            // The compressed copy keeps the offset the transport asked for; the uncompressed buffer
            // goes back to the buffer manager.
            var result = bufferManager.TakeBuffer(messageOffset + compressed.Length);
            // TakeBuffer can return an array longer than asked for, so the segment's count marks
            // the end. With offset 4 and 100 compressed bytes, the message fills indexes 4 to 103.
            Array.Copy(compressed, 0, result, messageOffset, compressed.Length);
            bufferManager.ReturnBuffer(buffer.Array);
            return new ArraySegment<byte>(result, messageOffset, compressed.Length);
        }

        public override void WriteMessage(Message message, Stream stream)
        {
            if (!IsCompressionRequested)
            {
                _innerEncoder.WriteMessage(message, stream);
                return;
            }

            // leaveOpen true keeps the transport stream open; disposing the gzip stream writes the
            // gzip trailer before the flush.
            using (var gzip = new GZipStream(stream, CompressionMode.Compress, true))
            {
                _innerEncoder.WriteMessage(message, gzip);
            }
            stream.Flush();
        }

        private static bool IsCompressionRequested
        {
            get
            {
                var context = OperationContext.Current;
                // Outside a service call there is no operation context, so nothing is compressed.
                return context != null && context.Extensions.OfType<DoCompressExtension>().Any();
            }
        }
    }
}
