/*
 * Carries two standby facts as string XML attributes; the property aoac is written under the
 * attribute name HasConnectedStandbySupport.
 */
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using Intel.PVT.Common.Exceptions;

namespace Intel.PVT.Detection.Platform.PlatformLib
{
    public class AlwaysOnAlwaysConnected
    {
        [XmlAttribute(AttributeName = "HasConnectedStandbySupport")]
        public string aoac
        {
            get;
            set;
        }

        [XmlAttribute(AttributeName = "HasS3State")]
        public string HasS3State
        {
            get;
            set;
        }
    }
}
