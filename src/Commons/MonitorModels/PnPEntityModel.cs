using System.Management;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.MonitorModels
{
    public class PnPEntityModel : MonitorModel
    {
        /// <summary>The device (Win32_PnPEntity) of the event.</summary>
        public ManagementBaseObject Message { get; set; }

        /// <summary>The parent of a "detected" device.</summary>
        public string DeviceParentParent { get; set; }
    }
}
