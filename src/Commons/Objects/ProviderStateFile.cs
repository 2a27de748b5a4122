using System;
using System.Globalization;
using System.IO;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    /// <summary>
    /// A provider's state between collections, kept in one file.
    /// </summary>
    public class ProviderStateFile
    {
        private readonly string _path;

        public ProviderStateFile(string path)
        {
            _path = path;
            if (File.Exists(path))
                LastCollected = DateTime.Parse(File.ReadAllText(path), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        /// <summary>The newest DateTime collected so far.</summary>
        public DateTime LastCollected { get; set; }

        public void Save()
        {
            File.WriteAllText(_path, LastCollected.ToString("o"));
        }
    }
}
