/*
 * Builds multipart/form-data POST bodies from two sources: named parts supplied as stream
 * factories, and the inherited PayloadParameters, which are written as plain form fields.
 * Everything goes into one in-memory stream, separated by a boundary string. The method and
 * content type are fixed, so their setters only accept matching values, and a content type setter
 * replaces the boundary. GetRequestStream refuses a preset RequestStream and writes each part in
 * the order it was added, then each payload parameter, then the closing boundary. It then rewinds
 * the stream.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Globalization;
using CommonServiceLocator;

namespace velneNex.Umbrella.Web.Query
{
    internal class MultipartQueryBuilder : QueryBuilder, IMultipartQueryBuilder
    {
        private const string MultipartContentTypeBase = "multipart/form-data; boundary=";
        /// <summary>
        /// Holds the boundary from a content type setter, or a GUID string created on the first
        /// read.
        /// </summary>
        private string _boundary;
        /// <summary>
        /// Parts in insertion order; AddPart keeps their names unique.
        /// </summary>
        private readonly List<MultipartHelper> _parts = new List<MultipartHelper>();

        public MultipartQueryBuilder(Uri uri, IServiceLocator serviceLocator)
            : base(uri, serviceLocator) { }

        public override string ContentType
        {
            get
            {
                // Reading this fixes the boundary, so the header and the delimiters that
                // GetRequestStream writes share the same value.
                return MultipartContentTypeBase + Boundary;
            }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentNullException("value", "Invalid ContentType, MultiPartQueryBuilder only support 'multipart/form-data; boundary=[token]' ContentType");
                if (!value.StartsWith(MultipartContentTypeBase))
                    throw new ArgumentException("Invalid ContentType, MultiPartQueryBuilder only support 'multipart/form-data; boundary=[token]' ContentType", "value");

                // For example, 'multipart/form-data; boundary=abc' sets the boundary to 'abc'. A
                // value with nothing after '=' is rejected by the Boundary setter.
                Boundary = value.Substring(MultipartContentTypeBase.Length);
            }
        }

        private string Boundary
        {
            // Generated once and cached, so every later read returns the same value.
            get { return _boundary ?? (_boundary = Guid.NewGuid().ToString()); }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentNullException("value", "Invalid null/empty boundary");

                _boundary = value;
            }
        }

        public override string Method
        {
            get
            {
                return "POST";
            }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentNullException("value", "MultiPartQueryBuilder only support 'POST' Method.");
                // string.Equals is ordinal and case-sensitive, so 'post' is rejected. A valid
                // value is not stored, because the getter returns the constant "POST".
                if (!value.Equals("POST"))
                    throw new ArgumentException("MultiPartQueryBuilder only support 'POST' Method.", "value");
            }
        }

        public override Stream GetRequestStream()
        {
            if (RequestStream != null)
                throw new InvalidOperationException("Cannot specify a request stream for multipart requests, must use PayloadParameters and/or Parts.");

            var boundary = Boundary;
            // Each delimiter is CRLF, two dashes, the boundary and CRLF. The closing one adds two
            // dashes after the boundary.
            var startBoundaryBytes = Encoding.UTF8.GetBytes("\r\n--" + boundary + "\r\n");
            var endBoundaryBytes = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");

            var requestStream = new MemoryStream();

            var first = true;
            foreach (var part in _parts)
            {
                // The first delimiter skips its leading CRLF (2 bytes), so the body starts
                // directly with '--boundary'. Later delimiters keep that CRLF, which ends the
                // previous part's content.
                var startIndex = first ? 2 : 0;
                first = false;
                requestStream.Write(startBoundaryBytes, startIndex, startBoundaryBytes.Length - startIndex);
                var headerBuilder = new StringBuilder();
                headerBuilder.AppendFormat(CultureInfo.InvariantCulture, "Content-Disposition: form-data; name=\"{0}\"", part.PartName);
                if (!string.IsNullOrWhiteSpace(part.Filename))
                    headerBuilder.AppendFormat(CultureInfo.InvariantCulture, "; filename=\"{0}\"", part.Filename);
                headerBuilder.AppendFormat(CultureInfo.InvariantCulture, "\r\nContent-Type: {0}\r\n\r\n", part.ContentType);
                var headerBytes = Encoding.UTF8.GetBytes(headerBuilder.ToString());
                requestStream.Write(headerBytes, 0, headerBytes.Length);
                // The stream factory is only called here, when the body is built. The stream is
                // copied from its current position, and this method does not dispose it.
                part.GetStream().CopyTo(requestStream);
            }

            // Payload parameters follow all parts and get no Content-Type line. Because first
            // carries over from the parts loop, when there are no parts the first parameter also
            // omits the leading CRLF.
            foreach (var param in PayloadParameters)
            {
                var startIndex = first ? 2 : 0;
                first = false;
                requestStream.Write(startBoundaryBytes, startIndex, startBoundaryBytes.Length - startIndex);
                var parameterBuilder
                    = string.Format(CultureInfo.InvariantCulture,
                                    "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}", param.Key, param.Value);
                var parameterBytes = Encoding.UTF8.GetBytes(parameterBuilder);
                requestStream.Write(parameterBytes, 0, parameterBytes.Length);
            }

            // With no parts and no parameters, the body is only the closing delimiter.
            requestStream.Write(endBoundaryBytes, 0, endBoundaryBytes.Length);
            // Rewound so the caller copies the whole body from the start.
            requestStream.Position = 0;
            return requestStream;
        }

        /// <summary>
        /// Rejects blank and duplicate names. getStream is stored without being called.
        /// </summary>
        public void AddPart(string partName, Func<Stream> getStream, string contentType = "application/octet-stream", string filename = null)
        {
            if (string.IsNullOrWhiteSpace(partName))
                throw new ArgumentNullException("partName");
            if (_parts.Any(part => part.PartName == partName))
                throw new ArgumentException("A part with the name '" + partName + "' already exists in the MultipartQueryBuilder.", "partName");
            _parts.Add(new MultipartHelper { PartName = partName, ContentType = contentType, GetStream = getStream, Filename = filename });
        }

        /// <summary>
        /// Holds one part's settings until GetRequestStream writes it.
        /// </summary>
        private class MultipartHelper
        {
            public string PartName { get; set; }
            public string Filename { get; set; }
            public Func<Stream> GetStream { get; set; }
            public string ContentType { get; set; }
        }
    }
}
