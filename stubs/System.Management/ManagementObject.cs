// Stand-in for Windows' WMI (System.Management): an instance of a WMI class.
using System.Collections.Generic;
using System.Linq;

namespace System.Management
{
    public class ManagementObject : ManagementBaseObject
    {
        public ManagementObject(IDictionary<string, object> properties) : base(properties)
        {
        }

        /// <summary>
        /// GetDeviceProperties: args[0] holds the keys; args[1] is set to one object per key with
        /// KeyName and Data, the instance's property of that key's name.
        /// </summary>
        public object InvokeMethod(string methodName, object[] args)
        {
            if (methodName != "GetDeviceProperties")
                throw new NotSupportedException(methodName);

            args[1] = ((string[])args[0]).Select(key => new ManagementBaseObject(new Dictionary<string, object>
            {
                ["KeyName"] = key,
                ["Data"] = GetPropertyValue(key)
            })).ToArray();
            return (uint)0;
        }
    }
}
