/*
 * XmlSerializer root that maps an rss element's channel child to RssChannel.
 */
using System.Xml.Serialization;

namespace WelveRio.Models.DataControllerModels
{
    [XmlRoot("rss")]
    public class Rss
    {
        [XmlElement("channel")]
        public RssChannel Channel { get; set; }
    }
}
