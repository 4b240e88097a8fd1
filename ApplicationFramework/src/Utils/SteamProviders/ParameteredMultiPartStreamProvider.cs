/*
 * Builds a multipart/form-data request body from a dictionary of form fields plus one file read
 * from storage. The request ContentType carries the provider's Guid Id as the boundary, and every
 * part written later uses the same Id, so Id must not change between setting ContentType and
 * reading the stream. GetStream opens the file through the base class in read mode. It then
 * chains, in order, the field parts, the file part header, the file bytes, a CRLF and the closing
 * boundary into one stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Text;
using ApplicationFramework.Extensions;
using velneNex.Umbrella;
using velneNex.Umbrella.Extensions;
using CommonServiceLocator;
using ApplicationFramework.Storage;
using velneNex.Umbrella.Services.Diagnostics;

namespace ApplicationFramework.Utils.SteamProviders
{
    /// <summary>
    /// Provider for multipart application/form-data.
    /// </summary>
    public class ParameteredMultiPartStreamProvider : FileStreamProvider, IStreamProvider
    {
        #region Const

        private const string _requestContentTypePattern = "multipart/form-data; boundary={0}";
        /// <summary>
        /// Each field becomes the boundary line, a Content-Disposition line naming the key, a blank
        /// line, then the value and CRLF; for example, Parameters {"a":"1"} yields --&lt;Id&gt;,
        /// then name="a", a blank line, then 1.
        /// </summary>
        private const string _parameterItemPattern = "--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n";
        private const string _contentHeaderPattern = "--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\"\r\nContent-Type: {3}\r\n\r\n";
        private const string _contentfooterPattern = "\r\n";
        private const string _requestCompletePattern = "--{0}--\r\n";

        #endregion


        public ParameteredMultiPartStreamProvider()
        {
            this.Parameters = new Dictionary<string, string>();
        }

        /// <summary>
        /// The base class receives a null content type, which is replaced below by the multipart
        /// header built from Id.
        /// </summary>
        public ParameteredMultiPartStreamProvider(IDictionary<string, string> parameters, string path, string fileParamName, string fileContentType = "application/octet-stream", string fileNameValue = null, bool isTempFile = false)
            : base(path, null, isTempFile)
        {
            this.Parameters = parameters;
            this.FileParamName = fileParamName;
            this.FileContentType = fileContentType;
            this.FileNameValue = fileNameValue;

            ContentType = _requestContentTypePattern.InvariantCultureFormat(this.Id);
        }

        #region Properties

        /// <summary>
        /// Gets or sets the file parameters.
        /// </summary>
        public IDictionary<string, string> Parameters { get; set; }

        public string FileParamName { get; set; }

        public string FileContentType { get; set; }

        public string FileNameValue { get; set; }

        /// <summary>
        /// Byte form of Parameters used for storage; the getter serializes the current dictionary
        /// and the setter replaces Parameters with the deserialized one.
        /// </summary>
        public byte[] ParametersValue
        {
            get
            {
                var output = new MemoryStream();
               
                    Parameters.Serialization().Binary(output);
                output.Position = 0;

                return output.ToArray();
            }
            set
            {
                this.Parameters = this.Parameters.Serialization().Binary(value);
            }
        }

        #endregion

        public override IAsyncValue<Stream> GetStream(StreamMode mode, IScheduler scheduler)
        {
            // Only reading is supported, since the body is assembled from generated parts placed
            // around the file.
            if (mode != StreamMode.Read)
                return Observable.Throw<Stream>(new NotSupportedException("Cannot open a ParameteredMultiPartStream in write mode."), scheduler).AsAsyncValue();

            return base.GetStream(mode, scheduler).Select(
                contentStream =>
                {
                    return new Stream[]{
                        GetParametersStream(),
                        GetContentHeaderStream(),
                        contentStream,
                        GetContentFooterStream(),
                        GetRequestCompleteStream()}.ToStream();
                }).AsAsyncValue();


        }

        /// <summary>
        /// Virtual hooks let subclasses supply the fields or change any part while keeping the
        /// order set in GetStream.
        /// </summary>
        protected virtual IDictionary<string, string> GetParameters()
        {
            return this.Parameters;
        }

        protected virtual Stream GetParametersStream()
        {
            var parametersValue = string.Join(string.Empty, this.GetParameters().Select(kvp => _parameterItemPattern.InvariantCultureFormat(this.Id, kvp.Key, kvp.Value)));
            return new MemoryStream(Encoding.UTF8.GetBytes(parametersValue));
        }

        protected virtual Stream GetContentHeaderStream()
        {
            // When FileNameValue is null, the stored file's name is sent, so FileName
            // "uploads/photo.jpg" gives filename="photo.jpg"; the part's Content-Type is
            // FileContentType, not the request's ContentType.
            return new MemoryStream(Encoding.UTF8.GetBytes(_contentHeaderPattern.InvariantCultureFormat(this.Id, this.FileParamName, this.FileNameValue ?? Path.GetFileName(this.FileName), this.FileContentType)));
        }

        protected virtual Stream GetContentFooterStream()
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(_contentfooterPattern));
        }

        protected virtual Stream GetRequestCompleteStream()
        {
            // The closing delimiter is the boundary followed by two hyphens.
            return new MemoryStream(Encoding.UTF8.GetBytes(_requestCompletePattern.InvariantCultureFormat(this.Id)));
        }


    }
}
