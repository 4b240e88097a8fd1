namespace velneNex.Umbrella.Services.Encoding
{
    /// <summary>
    /// WCF related constants
    /// </summary>
    public static class GZipMessageEncodingPolicyConstants
    {
        /// <summary>
        /// The name of the encoding
        /// </summary>
        public const string GZipEncodingName = "GZipEncoding";

        /// <summary>
        /// The namespace of the encoding
        /// </summary>
        public const string GZipEncodingNamespace = "http://schemas.microsoft.com/ws/06/2004/mspolicy/netgzip1";

        /// <summary>
        /// The prefix of the encoding
        /// </summary>
        public const string GZipEncodingPrefix = "gzip";
    }
}
