/*
 * Turns a gzip policy assertion found in imported service metadata into a
 * GZipMessageEncodingBindingElement. During policy import, the binding's assertions are scanned
 * for one whose namespace and local name match the gzip policy constants. The first match is
 * removed from the collection, which marks it as handled, and a new gzip binding element is added
 * to the context.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.Security.Permissions;
using System.Xml;

namespace velneNex.Umbrella.Services.Encoding
{
    public class GZipMessageEncodingBindingElementImporter : IPolicyImportExtension
    {

        public GZipMessageEncodingBindingElementImporter()
        { }

        void IPolicyImportExtension.ImportPolicy(MetadataImporter importer,
                                                   PolicyConversionContext context)
        {
            if (importer == null)
            {
                throw new ArgumentNullException("importer");
            }
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            ICollection<XmlElement> assertions =
                context.GetBindingAssertions();
            foreach (XmlElement assertion in assertions)
            {
                if (assertion.NamespaceURI == GZipMessageEncodingPolicyConstants.GZipEncodingNamespace &&
                    assertion.LocalName == GZipMessageEncodingPolicyConstants.GZipEncodingName)
                {
                    assertions.Remove(assertion);
                    context.BindingElements.Add(new GZipMessageEncodingBindingElement());
                    // The loop must stop here because the collection was just modified, and
                    // continuing to enumerate it would fail. It also means only one matching
                    // assertion is handled.
                    break;
                }
            }
        }
    }
}
