// Stand-in for Portable.Licensing.LicenseAttributes (package Portable.Licensing): the named values of a licence
// (<ProductFeatures><Feature name="..">value</Feature></ProductFeatures> and <AdditionalAttributes><Attribute name="..">).
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Portable.Licensing
{
    public class LicenseAttributes
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        internal LicenseAttributes(XElement container, string itemName)
        {
            if (container == null)
                return;
            foreach (var item in container.Elements(itemName))
            {
                var name = (string)item.Attribute("name");
                if (string.IsNullOrEmpty(name))
                    throw new FormatException(string.Format("A <{0}> of the licence has no name.", itemName));
                values.Add(name, item.Value); // a repeated name throws: the licence is malformed
            }
        }

        /// <summary>The value of the named entry, or null when the licence has none.</summary>
        public string Get(string key)
        {
            return values.TryGetValue(key, out var value) ? value : null;
        }

        /// <summary>All entries in licence order.</summary>
        public IDictionary<string, string> GetAll()
        {
            return new Dictionary<string, string>(values);
        }
    }
}
