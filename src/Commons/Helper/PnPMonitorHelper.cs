using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Helper
{
    /// <summary>
    /// The files of one monitor in the data folder: the baseline (&lt;name&gt;.baseline), the
    /// real-time entries (&lt;name&gt;.rt) and the entries already collected
    /// (&lt;name&gt;.&lt;date&gt;.collected).
    /// </summary>
    public class PnPMonitorHelper
    {
        // The real-time file is written by the monitor and moved out by the collection.
        private static readonly object RealtimeLock = new object();

        private readonly string _name;
        private readonly string _dateFormat;

        public PnPMonitorHelper(string name, string dateFormat = "yyyyMMdd")
        {
            _name = name;
            _dateFormat = dateFormat;
        }

        /// <summary>Set by the start.</summary>
        public static string DataFolder { get; set; } = ".";

        private string FilePath(string extension)
        {
            return Path.Combine(DataFolder, $"{_name}.{extension}");
        }

        public void SaveBaseLine<T>(List<T> baseline)
        {
            File.WriteAllText(FilePath("baseline"), JsonConvert.SerializeObject(baseline));
        }

        public List<T> GetBaseLine<T>()
        {
            var path = FilePath("baseline");
            return File.Exists(path) ? JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(path)) : new List<T>();
        }

        public string GetFileHash()
        {
            var path = FilePath("baseline");
            return File.Exists(path) ? Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(path))) : null;
        }

        public void SaveEntry(string json)
        {
            lock (RealtimeLock)
                File.AppendAllLines(FilePath("rt"), new[] { json });
        }

        /// <summary>
        /// For a collection the entries are moved out of the real-time file, so that the next
        /// collection does not return them again.
        /// </summary>
        public IEnumerable<string> GetEntries(bool forCollection)
        {
            lock (RealtimeLock)
            {
                var path = FilePath("rt");
                if (!File.Exists(path))
                    return Enumerable.Empty<string>();

                var entries = File.ReadAllLines(path);
                if (forCollection)
                {
                    File.AppendAllLines(FilePath(DateTime.Now.ToString(_dateFormat) + ".collected"), entries);
                    File.Delete(path);
                }
                return entries;
            }
        }

        /// <summary>The first, most specific, of the hardware IDs; null when there is none.</summary>
        public static string GetDeviceHardwareId(object hardwareIds)
        {
            return (hardwareIds as string[])?.FirstOrDefault();
        }
    }
}
