// Stand-in for Microsoft.Web.Administration's applicationHost configuration: only the per-site
// system.webServer/security/access section (sslFlags), stored with the rest of the IIS state.
using System;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public class Configuration
    {
        private readonly ServerManager _manager;

        internal Configuration(ServerManager manager)
        {
            _manager = manager;
        }

        public ConfigurationSection GetSection(string sectionPath, string locationPath)
        {
            var locations = _manager.SiteAccessSections;
            var location = locations.Elements("location").FirstOrDefault(l =>
                (string)l.Attribute("path") == locationPath && (string)l.Attribute("section") == sectionPath);
            if (location == null)
            {
                location = new XElement("location", new XAttribute("path", locationPath), new XAttribute("section", sectionPath));
                locations.Add(location);
            }
            return new ConfigurationSection(location);
        }
    }

    public class ConfigurationSection
    {
        private readonly XElement _element;

        internal ConfigurationSection(XElement element)
        {
            _element = element;
            Attributes = new ConfigurationAttributeCollection(element);
        }

        public ConfigurationAttributeCollection Attributes { get; }

        /// <summary>Sets an attribute; sslFlags given as names ("Ssl,SslNegotiateCert") is stored as its number, as IIS does.</summary>
        public object this[string attributeName]
        {
            // Only a setter here, so values are read back through Attributes, whereas the
            // library's ConfigurationElement indexer can also be read.
            set
            {
                object stored = value;
                if (attributeName == "sslFlags" && value is string names)
                {
                    stored = SslFlagsValue(names);
                }
                _element.SetAttributeValue(attributeName, stored);
            }
        }

        private static int SslFlagsValue(string names)
        {
            int flags = 0;
            foreach (var name in names.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                switch (name.Trim())
                {
                    case "Ssl": flags |= 8; break;
                    case "SslNegotiateCert": flags |= 32; break;
                    case "SslRequireCert": flags |= 64; break;
                    case "Ssl128": flags |= 256; break;
                    case "None": break;
                    default: throw new FormatException("Invalid sslFlags value: " + name);
                }
            }
            return flags;
        }
    }

    public class ConfigurationAttributeCollection
    {
        private readonly XElement _element;

        internal ConfigurationAttributeCollection(XElement element)
        {
            _element = element;
        }

        /// <summary>The attribute; sslFlags defaults to 0 (None) as in IIS's schema.</summary>
        public ConfigurationAttribute this[string name]
        {
            get
            {
                var attribute = _element.Attribute(name);
                if (name == "sslFlags")
                {
                    return new ConfigurationAttribute(attribute == null ? 0 : (int)attribute);
                }
                // Attributes other than sslFlags that were never set give null here, with no
                // default from the IIS schema as the library supplies.
                return attribute == null ? null : new ConfigurationAttribute(attribute.Value);
            }
        }
    }

    public class ConfigurationAttribute
    {
        internal ConfigurationAttribute(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }
}
