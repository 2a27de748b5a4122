/*
 * Subscriber that turns PnP entity events into stored device records. AfterSubscribe clears the
 * captured list and runs the baseline save, which first records missing devices. Each non-timer
 * event is saved as a realtime entry; "detected" devices are also held in _captured until a timer
 * event or completion merges them into the baseline. Any other event type looks up the device's
 * parent in _captured, then in the baseline, and removes the match so it is not merged later.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Helper;
using IXVEVO.TouchpointAnalyticsClient.Commons.MonitorModels;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.PnPDevice;
using IXVEVO.TouchpointAnalyticsClient.Service.EventMonitor;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.PnPDevice
{
    internal class PnPDeviceMonitor : Subscriber<PnPEntityModel>
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(PnPDeviceMonitor));

        public override string Name => PnPDeviceCommons.Name;

        /// <summary>
        /// Detected devices since the last merge. It is created only in AfterSubscribe, so
        /// ProcessMessage relies on that having run first.
        /// </summary>
        private List<PnPDeviceDataClass> _captured;

        public override void AfterSubscribe()
        {
            try
            {
                _captured = new List<PnPDeviceDataClass>();
                PnPDeviceCommons.SaveBaseLine();
            }
            catch (Exception ex)
            {
                var m = "cannot start subscriber : " + ex.Message;
                LOG.Info(m);
                // Rethrows with the message only, so the subscriber fails to start and the
                // original exception object is not attached.
                throw new Exception(m);
            }
        }

        public override void ProcessMessage(PnPEntityModel msg)
        {
            try
            {
                // A timer event only merges when the file hash no longer matches the last save.
                if (msg.EventType == "timetriggered")
                {
                    UpdateSnapshot();
                }
                else
                {
                    var dclass = GetDevice(msg);

                    // When the message carries no device, this empty record, all nulls and zero,
                    // is still saved as an entry.
                    var cdevice = new PnPDeviceDataClass();
                    if (dclass != null)
                    {
                        cdevice.Detected = msg.EventType;
                        cdevice.DeviceName = dclass.GetPropertyValue("Name")?.ToString();
                        cdevice.DevicePnPID = dclass.GetPropertyValue("DeviceID")?.ToString();
                        cdevice.DeviceService = dclass.GetPropertyValue("Service")?.ToString();
                        cdevice.DeviceConfigurationError = GetConfigurationError(dclass);
                        cdevice.DeviceStatus = GetStatus(dclass.GetPropertyValue("Status")?.ToString());
                        cdevice.DateTime = msg.EventTime;
                        cdevice.ClassGuid = dclass.GetPropertyValue("ClassGuid")?.ToString();
                        // DevicePnPID must already be set, since ID reads it. Non-"detected"
                        // events consume the cached record, so a second removal of the same device
                        // finds no parent and gets an empty string.
                        cdevice.ParentPnPID = msg.EventType == "detected" ? msg.DeviceParentParent : GetMissingParent(cdevice.ID);
                        cdevice.Manufacturer = dclass.GetPropertyValue("Manufacturer")?.ToString();
                        cdevice.HardwareID = PnPMonitorHelper.GetDeviceHardwareId(dclass.GetPropertyValue("HardwareID"));
                        cdevice.PnPDeviceClass = dclass.GetPropertyValue("PnpClass")?.ToString();

                        if (cdevice.Detected == "detected")
                        {
                            _captured.Add(cdevice);
                        }
                    }

                    PnPDeviceCommons.SaveRTEntry(cdevice);
                }
            }
            catch (Exception ex)
            {
                LOG.Warn("Cannot add event to file : " + ex.Message);
            }
        }

        public override void OnCompleted()
        {
            LOG.Info("Saving snapshot at end ...");
            // Forced, so captured devices are merged even when the file looks unchanged.
            UpdateSnapshot(true);
            base.OnCompleted();
        }

        private void UpdateSnapshot(bool forced = false)
        {
            try
            {
                bool isDirty = PnPDeviceCommons.IsSnapshotDirty;
                LOG.Info($"Refreshing file {isDirty}");

                if (forced || isDirty)
                {
                    // Baseline first, then captured, appended with no de-duplication by ID.
                    var all = new List<PnPDeviceDataClass>();
                    all.AddRange(PnPDeviceCommons.BASELINE);
                    all.AddRange(_captured);

                    // This list becomes the new in-memory BASELINE; if it is empty nothing is
                    // saved, but _captured is cleared either way.
                    PnPDeviceCommons.SaveBaseLine(all);
                    _captured.Clear();
                }
            }
            catch (Exception ex)
            {
                LOG.Warn("Exception " + ex.Message + " on updating snapshot");
            }
        }

        private int GetConfigurationError(ManagementBaseObject device)
        {
            try
            {
                // A missing property becomes Convert.ToInt32(null), which is 0; a non-numeric
                // value throws and also yields 0.
                return Convert.ToInt32(device.GetPropertyValue("ConfigManagerErrorCode")?.ToString());
            }
            catch (Exception)
            {
                return 0;
            }
        }

        private ManagementBaseObject GetDevice(PnPEntityModel value)
        {
            try
            {
                return value?.Message;
            }
            catch (Exception ex)
            {
                LOG.Info("error extracting device from message : " + ex.Message);
                return null;
            }
        }

        private string GetStatus(string status)
        {
            // For example "OK" becomes "ok", while "Unplugged" becomes null.
            var VALID_STATUS = new List<string> {"ok", "degraded", "stressed", "unknown", "error", "pred error", "starting", "stopping", "service", "nonrecover", "no contact", "lost comm"};

            if (string.IsNullOrEmpty(status))
                return null;

            return VALID_STATUS.Contains(status.ToLower()) ? status.ToLower() : null;
        }

        /// <summary>
        /// Returns an empty string when the device is in neither the captured list nor the
        /// baseline.
        /// </summary>
        private string GetMissingParent(string pnpDeviceID)
        {
            var result = string.Empty;
            //look on real-time cache
            var _prc = _captured.Find(cp => cp.ID == pnpDeviceID);
            if (_prc != null)
            {
                result = _prc.ParentPnPID;
                _captured.Remove(_prc);
                LOG.Debug($"{pnpDeviceID} found in real-time, removing");
            }
            else
            {
                //look on base-line
                var _blc = PnPDeviceCommons.BASELINE.Find(bl => bl.ID == pnpDeviceID);
                if (_blc != null)
                {
                    result = _blc.ParentPnPID;
                    // Edits the shared in-memory baseline only; the file changes at the next save.
                    PnPDeviceCommons.BASELINE.Remove(_blc);
                    LOG.Debug($"{pnpDeviceID} found in snapshot, removing");
                }
            }
            LOG.Debug($"Found parent {result}");
            return result;
        }
    }
}
