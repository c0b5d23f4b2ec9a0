// Stand-in for Portable.Licensing.LicenseAttributes (package Portable.Licensing): the named values of a licence
// (<ProductFeatures><Feature name="..">value</Feature></ProductFeatures>).
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Portable.Licensing
{
    public class LicenseAttributes
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        internal LicenseAttributes(XElement container)
        {
            if (container == null)
                return;
            foreach (var item in container.Elements("Feature"))
            {
                var name = (string)item.Attribute("name");
                if (string.IsNullOrEmpty(name))
                    throw new FormatException("A <Feature> of the licence has no name.");
                values.Add(name, item.Value); // a repeated name throws: the licence is malformed
            }
        }

        /// <summary>The value of the named entry, or null when the licence has none.</summary>
        public string Get(string key)
        {
            return values.TryGetValue(key, out var value) ? value : null;
        }
    }
}
