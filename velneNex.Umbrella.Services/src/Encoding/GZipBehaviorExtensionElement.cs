/*
 * Lets a WCF configuration file attach the gzip behavior: the configuration system reads
 * BehaviorType and calls CreateBehavior, which builds a new GZipBehavior each time.
 */
using System;
using System.Text;
using System.Security;
using System.Security.Permissions;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;

namespace velneNex.Umbrella.Services.Encoding
{
    public class GZipBehaviorExtensionElement : BehaviorExtensionElement
    {
        public GZipBehaviorExtensionElement()
        {

        }

        public override Type BehaviorType
        {
            get { return typeof(GZipBehavior); }
        }

        protected override object CreateBehavior()
        {
            return new GZipBehavior();
        }
    }
}
