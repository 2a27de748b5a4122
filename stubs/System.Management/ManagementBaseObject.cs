// Stand-in for Windows' WMI (System.Management): a WMI object is a set of named properties.
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementBaseObject
    {
        private readonly IDictionary<string, object> _properties;

        public ManagementBaseObject(IDictionary<string, object> properties)
        {
            _properties = properties;
        }

        public object this[string propertyName] => GetPropertyValue(propertyName);

        /// <summary>An absent property is null.</summary>
        public object GetPropertyValue(string propertyName)
        {
            return _properties.TryGetValue(propertyName, out var value) ? value : null;
        }
    }
}
