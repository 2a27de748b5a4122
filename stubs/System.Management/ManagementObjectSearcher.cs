// Stand-in for Windows' WMI (System.Management): answers "SELECT * FROM <Class>" with the
// instances of the repository's <Class>.json.
using System.Collections.Generic;
using System.Linq;

namespace System.Management
{
    public class ManagementObjectCollection : List<ManagementObject>
    {
    }

    public class ManagementObjectSearcher
    {
        private const string Select = "SELECT * FROM ";

        private readonly string _query;

        public ManagementObjectSearcher(string queryString)
        {
            _query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            // Only SELECT * FROM <Class> is answered; other WQL, which WMI accepts, throws here.
            if (!_query.StartsWith(Select, StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException(_query);

            var collection = new ManagementObjectCollection();
            collection.AddRange(WmiRepository.ReadInstances(_query.Substring(Select.Length).Trim()).Select(WmiRepository.ToObject));
            return collection;
        }
    }
}
