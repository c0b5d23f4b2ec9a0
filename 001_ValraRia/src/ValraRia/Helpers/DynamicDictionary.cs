/*
 * Exposes the keys of a caller-supplied dictionary as dynamic properties, reading and writing
 * through that same dictionary instance so its owner sees every change. Only existing keys can be
 * set; an unknown name on get or set returns false, which makes the runtime binder throw.
 */
using System.Collections.Generic;
using System.Dynamic;

namespace ValraRia.Helpers
{
    public sealed class DynamicDictionary : DynamicObject
    {
        private readonly Dictionary<string, object> _properties;

        public DynamicDictionary(Dictionary<string, object> properties)
        {
            _properties = properties;
        }

        public override IEnumerable<string> GetDynamicMemberNames()
        {
            return _properties.Keys;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            if (_properties.ContainsKey(binder.Name))
            {
                result = _properties[binder.Name];
                return true;
            }

            result = null;
            return false;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            if (_properties.ContainsKey(binder.Name))
            {
                _properties[binder.Name] = value;
                return true;
            }

            return false;
        }
    }
}
