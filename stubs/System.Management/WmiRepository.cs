// Stand-in for Windows' WMI (System.Management): instances of a WMI class are read from
// $WMI_REPOSITORY/<Class>.json, a JSON array of objects.
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    internal static class WmiRepository
    {
        /// <summary>The instances of a class, each as its JSON text; no file, no instances.</summary>
        public static List<string> ReadInstances(string className)
        {
            var folder = Environment.GetEnvironmentVariable("WMI_REPOSITORY")
                ?? throw new InvalidOperationException("WMI_REPOSITORY is not set");
            var path = Path.Combine(folder, className + ".json");
            if (!File.Exists(path))
                return new List<string>();
            return JArray.Parse(File.ReadAllText(path)).Select(i => i.ToString(Newtonsoft.Json.Formatting.None)).ToList();
        }

        /// <summary>
        /// Strings and numbers keep their value, an array becomes a string[]. Property names are
        /// case-insensitive, as in WMI.
        /// </summary>
        public static ManagementObject ToObject(string instance)
        {
            return new ManagementObject(JObject.Parse(instance).Properties().ToDictionary(
                p => p.Name,
                p => p.Value is JArray a ? a.Select(v => (string)v).ToArray() : ((JValue)p.Value).Value,
                StringComparer.OrdinalIgnoreCase));
        }
    }
}
