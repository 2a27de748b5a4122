/*
 * Checks how PnPDeviceDataClass serializes, compares and orders: its JSON uses numbered keys,
 * equality and hash ignore ParentPnPID, and a later DateTime orders after.
 */
using IXVEVO.TouchpointAnalyticsClient.DataClasses.PnPDevice;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Xunit;

namespace IXVEVO.TouchpointAnalyticsClient.Tests
{
    public class PnPDeviceDataClassTests
    {
        [Fact]
        public void JsonKeysEqualityAndOrdering()
        {
            var device = new PnPDeviceDataClass { Detected = "detected", DeviceName = "Hub", DevicePnPID = "USB\\HUB", ParentPnPID = "PCI\\ROOT", DateTime = DateTime.Now };
            var json = JObject.Parse(JsonConvert.SerializeObject(device));
            // Detected, DeviceName, DevicePnPID and ParentPnPID are expected under the keys 2, 3,
            // 4 and 8, and no ID key appears.
            Assert.Equal(("detected", "Hub", "USB\\HUB", "PCI\\ROOT"), ((string)json["2"], (string)json["3"], (string)json["4"], (string)json["8"]));
            Assert.Null(json["ID"]);

            json["8"] = "PCI\\OTHER";
            var sameButParent = json.ToObject<PnPDeviceDataClass>();
            Assert.Equal(device, sameButParent);
            Assert.Equal(device.GetHashCode(), sameButParent.GetHashCode());

            var later = json.ToObject<PnPDeviceDataClass>();
            later.DateTime = device.DateTime.AddSeconds(1);
            Assert.NotEqual(device, later);
            Assert.True(device.CompareTo((object)later) < 0);
            // An argument that is not a record is expected to compare as -1 rather than throw.
            Assert.Equal(-1, device.CompareTo("USB\\HUB"));
        }
    }
}
