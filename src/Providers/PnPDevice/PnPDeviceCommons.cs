/*
 * Shared static helpers for the PnP monitor and provider. They enumerate Win32_PnPEntity over WMI
 * into data classes, append single-event JSON entries through a file helper, and keep a baseline
 * snapshot both in memory and on disk. _baseline and _hash are process-wide state written by
 * SaveBaseLine(list). _hash is the file hash taken right after the last save, which lets
 * IsSnapshotDirty notice when the file no longer matches what this code wrote.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Helper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.PnPDevice;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.PnPDevice
{
    internal static class PnPDeviceCommons
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(PnPDeviceCommons));

        public static string Name = "PnPDevice";

        private const string _wmiMethodName = "GetDeviceProperties";

        /// <summary>
        /// Lower-case set of accepted WMI status strings; any status outside it is stored as null.
        /// </summary>
        private static readonly List<string> VALID_STATUS = new List<string> { "ok", "degraded", "stressed", "unknown", "error", "pred error", "starting", "stopping", "service", "nonrecover", "no contact", "lost comm" };

        internal const string _parentPropertyKey = "DEVPKEY_Device_Parent";

        private static PnPMonitorHelper _filehelper = new PnPMonitorHelper(Name);

        private static string _hash;
        /// <summary>
        /// Starts as an empty list, and SaveBaseLine(list) never assigns null, so BASELINE returns
        /// this in-memory list rather than reading the file.
        /// </summary>
        private static List<PnPDeviceDataClass> _baseline = new List<PnPDeviceDataClass>();

        /// <summary>
        /// Returns the shared list itself, not a copy, so callers that remove items change the
        /// baseline for everyone.
        /// </summary>
        public static List<PnPDeviceDataClass> BASELINE => _baseline ?? GetBaseLine();

        public static bool IsSnapshotDirty
        {
            get
            {
                // Null maps to empty on both sides. Before any save, a file with a hash reads as
                // dirty, while a missing file or null helper reads as clean.
                return (_hash ?? string.Empty) != (_filehelper?.GetFileHash() ?? string.Empty);
            }
        }

        /// <summary>
        /// Calls the WMI method on the current row with a one-key array; the output array comes
        /// back in parameters[1]. The Data value of its first element is used only when the return
        /// code is 0. Any other code or an exception gives an empty string, while a null Data gives
        /// null.
        /// </summary>
        public static string GetPropertyFromQuery(ProviderDataQuery wmiResult, string property)
        {
            var PropertyValue = string.Empty;
            object[] parameters = { new[] { property }, null };
            try
            {
                if ((uint)wmiResult.InvokeMethod(_wmiMethodName, parameters) == 0)
                    PropertyValue = ((ManagementBaseObject[])parameters[1])[0].GetPropertyValue("Data")?.ToString();
            }
            catch (Exception ex)
            {
                LOG.Info("Error getting property value : " + ex.Message);
            }
            return PropertyValue;
        }

        public static List<PnPDeviceDataClass> GetNowDataClass()
        {
            // A fresh list per call; a failed query returns it empty instead of throwing.
            var _dclasslist = new List<PnPDeviceDataClass>();
            ProviderDataQuery _pnpData;

            try
            {
                _pnpData = GetWmiQueryResult();
            }
            catch (Exception ex)
            {
                LOG.Warn("Error while fetching values from WMI: " + ex.Message, ex);
                return _dclasslist;
            }

            try
            {
                LOG.Info("Enumerating all attached devices using WMI");
                // A failure on one device skips just that device. A failure in MoveNext ends the
                // loop but keeps the records already gathered.
                while (_pnpData.MoveNext())
                {
                    try
                    {
                        var name = _pnpData.ReadString("Name");
                        // Rows without a name are dropped entirely.
                        if (string.IsNullOrEmpty(name))
                            continue;

                        var status = _pnpData.ReadString("Status")?.ToLower();

                        // Every enumerated device is marked "detected" and stamped with local
                        // time, not with an event time.
                        _dclasslist.Add(new PnPDeviceDataClass
                        {
                            Detected = "detected",
                            DeviceName = name,
                            DevicePnPID = _pnpData.ReadString("DeviceID"),
                            DeviceService = _pnpData.ReadString("Service"),
                            DeviceConfigurationError = _pnpData.ReadInt("ConfigManagerErrorCode"),
                            DeviceStatus = VALID_STATUS.Contains(status) ? status : null,
                            HardwareID = PnPMonitorHelper.GetDeviceHardwareId(_pnpData.ReadStringArray("HardwareID")),
                            Manufacturer = _pnpData.ReadString("Manufacturer"),
                            PnPDeviceClass = _pnpData.ReadString("PNPClass"),
                            ClassGuid = _pnpData.ReadString("ClassGuid"),
                            ParentPnPID = GetPropertyFromQuery(_pnpData, _parentPropertyKey),
                            DateTime = DateTime.Now
                        });
                    }
                    catch (Exception ex)
                    {
                        LOG.Warn("Could not parse PnP Device", ex);
                        continue;
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.WarnFormat(
                    "Error iterating on PnPDevices. Fetched {0} records. Exception is: {1}",
                    _dclasslist.Count, ex.ToString()
                   );
            }

            return _dclasslist;
        }

        public static void SaveRTEntry(PnPDeviceDataClass deviceDC)
        {
            try
            {
                // One serialized record per call, using the numeric JSON keys; serialization or
                // write errors are logged and swallowed.
                var _str = JsonConvert.SerializeObject(deviceDC);
                if (!string.IsNullOrEmpty(_str))
                {
                    _filehelper?.SaveEntry(_str);
                }
            }
            catch (Exception ex)
            {
                LOG.Error("error saving pnp notification : " + ex.Message);
            }
        }

        public static List<PnPDeviceDataClass> GetRealtimeDataClass(bool forCollection = true)
        {
            LOG.Info("Gathering collected dataclass");

            var _dataclasslist = new List<PnPDeviceDataClass>();
            // A separate local helper built with a date pattern hides the static _filehelper
            // inside this method.
            var _filehelper = new PnPMonitorHelper(Name, "yyyyMMdd");

            foreach (var ent in _filehelper.GetEntries(forCollection) ?? Enumerable.Empty<string>())
            {
                try
                {
                    // Entries that fail to deserialize are skipped, so one bad entry does not lose
                    // the rest.
                    _dataclasslist.Add(JsonConvert.DeserializeObject<PnPDeviceDataClass>(ent));
                }
                catch (Exception ex)
                {
                    LOG.Info("skip collecting package entry. Cause - " + ex.Message);
                }
            }

            return _dataclasslist;
        }

        /// <summary>
        /// Devices that are in the saved baseline but absent from the current enumeration are
        /// written as "missing" entries stamped with the current time. This must run before the
        /// baseline is overwritten, because the comparison reads the old file. An empty
        /// enumeration, like a failed WMI query, reports no device missing.
        /// </summary>
        public static void SaveBaseLine()
        {
            LOG.Debug("Getting current snapshot");
            var _nowList = GetNowDataClass();

            LOG.Debug("Getting old (file) snapshot");
            // Reads the saved file, not the in-memory BASELINE, so the comparison is against what
            // was last persisted.
            var _bl = GetBaseLine();
            LOG.Info($"stat : [new/old]=[{_nowList.Count}/{_bl.Count}]");

            foreach (var old in _bl ?? Enumerable.Empty<PnPDeviceDataClass>())
            {
                if (_nowList?.Count > 0 && _nowList.Find(n => n.ID == old.ID) == null)
                {
                    //device miss-match
                    old.DateTime = DateTime.Now;
                    old.Detected = "missing";
                    LOG.Info("Found [" + old.ID + "] missing on comparison");
                    SaveRTEntry(old);
                }
            }

            // An empty enumeration leaves the file and in-memory baseline untouched.
            SaveBaseLine(_nowList);
        }

        public static void SaveBaseLine(List<PnPDeviceDataClass> snapshot)
        {
            LOG.Info("Saving snapshot");
            // Returns before changing _baseline or _hash, so an empty or failed scan never wipes
            // the stored snapshot.
            if (snapshot == null || snapshot.Count == 0)
            {
                LOG.Warn("Nothing to save ... ");
                return;
            }

            // Memory is updated before the file write. If the write throws, _baseline holds the
            // new list while _hash still holds the old hash, and the exception reaches the caller.
            _baseline = snapshot;

            _filehelper.SaveBaseLine(snapshot);
            // Taken after the write, so IsSnapshotDirty stays false until the file changes again.
            _hash = _filehelper.GetFileHash();

            LOG.Info($"Saving [{snapshot.Count}] baseline");
        }

        public static List<PnPDeviceDataClass> GetBaseLine()
        {
            // Reads from disk on every call.
            return _filehelper.GetBaseLine<PnPDeviceDataClass>();
        }

        private static ProviderDataQuery GetWmiQueryResult()
        {
            // Selects every column because the enumeration reads many of them, including
            // HardwareID as an array.
            return new ProviderDataQuery("SELECT * FROM Win32_PnPEntity");
        }
    }
}
