/*
 * Runs a WQL query once, when constructed, and walks the results as a cursor: MoveNext advances,
 * and the Read methods and InvokeMethod act on the current object, so MoveNext must have returned
 * true before any of them is called.
 */
using System;
using System.Collections;
using System.Management;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    /// <summary>
    /// The results of a WQL query, read one object at a time.
    /// </summary>
    public class ProviderDataQuery
    {
        private readonly IEnumerator _results;

        /// <exception cref="Exception">WMI cannot be queried.</exception>
        public ProviderDataQuery(string wqlQuery)
        {
            _results = new ManagementObjectSearcher(wqlQuery).Get().GetEnumerator();
        }

        private ManagementObject Current => (ManagementObject)_results.Current;

        public bool MoveNext()
        {
            return _results.MoveNext();
        }

        public string ReadString(string name)
        {
            return Current[name]?.ToString();
        }

        public int ReadInt(string name)
        {
            // An absent, null property converts to 0, so ReadInt cannot tell 0 from missing.
            return Convert.ToInt32(Current[name]);
        }

        public string[] ReadStringArray(string name)
        {
            return (string[])Current[name];
        }

        public object InvokeMethod(string methodName, object[] args)
        {
            return Current.InvokeMethod(methodName, args);
        }
    }
}
