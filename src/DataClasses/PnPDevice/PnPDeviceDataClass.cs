/*
 * Holds one plug-and-play device record, either from a full enumeration or from a single hot-plug
 * event. It is stored as JSON with short numeric keys. Equality uses the identity, service and
 * status fields plus the timestamp, and sorting uses the timestamp alone.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.DataClasses;
using Newtonsoft.Json;
using System;

namespace IXVEVO.TouchpointAnalyticsClient.DataClasses.PnPDevice
{
    [DataClassKey("7.3")]
    public class PnPDeviceDataClass : Commons.Objects.DataClass, IDetectable, IComparable
    {
        public override DateTime DateTime { get; set; }

        public override string ClassVersion => "2.0";

        /// <summary>
        /// Not written to JSON; rebuilt from DevicePnPID on read, and used as the key when baseline
        /// and event records are matched.
        /// </summary>
        [JsonIgnore]
        public string ID => DevicePnPID;

        /// <summary>
        /// The numeric keys are what stored entries contain, so renaming a property is harmless but
        /// renumbering one stops older saved entries from filling it.
        /// </summary>
        [JsonProperty("2")]
        public string Detected { get; set; }

        [JsonProperty("3")]
        public string DeviceName { get; set; }

        [JsonProperty("4")]
        public string DevicePnPID { get; set; }

        [JsonProperty("5")]
        public string DeviceService { get; set; }

        [JsonProperty("6")]
        public int DeviceConfigurationError { get; set; }

        [JsonProperty("7")]
        public string DeviceStatus { get; set; }

        [JsonProperty("8")]
        public string ParentPnPID { get; set; }

        [JsonProperty("9")]
        public string ClassGuid { get; set; }

        [JsonProperty("10")]
        public string PnPDeviceClass { get; set; }

        [JsonProperty("11")]
        public string Manufacturer { get; set; }

        [JsonProperty("12")]
        public string HardwareID { get; set; }

        public override string ToString()
        {
            return $"{ClassVersion}; " +
                   $"{Detected}; " +
                   $"{DeviceName}; " +
                   $"{DevicePnPID}; " +
                   $"{DeviceService}; " +
                   $"{DeviceConfigurationError}; " +
                   $"{DeviceStatus}";
        }
        #region equality

        /// <summary>
        /// Only seven fields take part: parent, class GUID, PnP class, manufacturer and hardware ID
        /// are ignored, so records differing only there compare equal.
        /// </summary>
        protected bool Equals(PnPDeviceDataClass other)
        {
            return string.Equals(Detected, other.Detected) &&
                  string.Equals(DeviceName, other.DeviceName) &&
                   string.Equals(DevicePnPID, other.DevicePnPID) &&
                   DateTime.Equals(DateTime, other.DateTime) &&
                   string.Equals(DeviceService, other.DeviceService) &&
                   DeviceConfigurationError == other.DeviceConfigurationError &&
                   string.Equals(DeviceStatus, other.DeviceStatus);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;

            return Equals((PnPDeviceDataClass) obj);
        }

        /// <summary>
        /// Mixes the same fields as Equals except DateTime, which stays consistent because equal
        /// records also share every hashed field. Each step multiplies by 397 and XORs, and
        /// unchecked lets overflow wrap instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = Detected != null ? Detected.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ (DeviceName != null ? DeviceName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (DevicePnPID != null ? DevicePnPID.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (DeviceService != null ? DeviceService.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ DeviceConfigurationError;
                hashCode = (hashCode * 397) ^ (DeviceStatus != null ? DeviceStatus.GetHashCode() : 0);
                return hashCode;
            }
        }

        /// <summary>
        /// Orders by timestamp only, so an earlier record sorts first whatever its device.
        /// </summary>
        public int CompareTo(PnPDeviceDataClass obj)
        {
            return DateTime.CompareTo(obj.DateTime);
        }

        #endregion

        /// <summary>
        /// Any other runtime type, including a subclass, yields -1. A null argument throws from
        /// GetType before the check.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj.GetType() != typeof(PnPDeviceDataClass)) return -1;

            return CompareTo((PnPDeviceDataClass) obj);
        }
    }
}
