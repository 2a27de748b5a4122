/*
 * Runs whole collections through TestFolder and checks the printed records, baseline and state
 * file: unnamed devices are left out, a real-time entry prints once and moves to the dated
 * .collected file, a broken real-time line is skipped, and an empty device list keeps the old
 * baseline.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.PnPDevice;
using IXVEVO.TouchpointAnalyticsClient.Providers.PnPDevice;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace IXVEVO.TouchpointAnalyticsClient.Tests
{
    public class PnPDeviceProviderTests
    {
        [Fact]
        public void CollectionPrintsNamedDevicesAndEachRealtimeEntryOnce()
        {
            using var folder = new TestFolder(TestFolder.Hub, TestFolder.Mouse, TestFolder.Unnamed);
            PnPDeviceCommons.SaveRTEntry(new PnPDeviceDataClass { Detected = "missing", DevicePnPID = "USB\\GONE", DateTime = DateTime.Now });

            var first = folder.Collect();

            Assert.Equal(new[] { "USB\\GONE", "USB\\HUB", "USB\\MOUSE" }, first.Select(d => d.ID));
            var hub = first[1];
            // Hub's Status "OK" becomes "ok" and its HardwareID is the first entry of its list;
            // Mouse's "Unplugged" gives null next.
            Assert.Equal(("detected", "ok", "PCI\\ROOT", "USB\\HUB&REV_1"), (hub.Detected, hub.DeviceStatus, hub.ParentPnPID, hub.HardwareID));
            Assert.Null(first[2].DeviceStatus);
            // Two of the three devices, the unnamed one left out.
            Assert.Equal(2, PnPDeviceCommons.GetBaseLine().Count);
            Assert.Equal(first.Max(d => d.DateTime), new ProviderStateFile(folder.DataFile("PnPDevice.state")).LastCollected);

            var second = folder.Collect();

            Assert.Equal(new[] { "USB\\HUB", "USB\\MOUSE" }, second.Select(d => d.ID));
            // Devices print again with newer times; the real-time entry, moved out by the first
            // run, does not.
            Assert.All(second, d => Assert.True(d.DateTime > first.Max(f => f.DateTime)));
        }

        [Fact]
        public void MalformedRealtimeLineIsSkippedAndEntriesAreMovedOutForCollection()
        {
            using var folder = new TestFolder();
            PnPDeviceCommons.SaveRTEntry(new PnPDeviceDataClass { Detected = "detected", DevicePnPID = "USB\\NEW" });
            // A cut-off line between two valid ones: reading skips it, yet it still moves to the
            // collected file, three lines in all.
            File.AppendAllLines(folder.DataFile("PnPDevice.rt"), new[] { "{\"2\":\"detec" });
            PnPDeviceCommons.SaveRTEntry(new PnPDeviceDataClass { Detected = "missing", DevicePnPID = "USB\\OLD" });

            Assert.Equal(new[] { "USB\\NEW", "USB\\OLD" }, PnPDeviceCommons.GetRealtimeDataClass().Select(d => d.ID));
            // The first read was for collection and deleted the real-time file.
            Assert.Empty(PnPDeviceCommons.GetRealtimeDataClass());
            Assert.Equal(3, File.ReadAllLines(folder.DataFile($"PnPDevice.{DateTime.Now:yyyyMMdd}.collected")).Length);
        }

        [Fact]
        public void EmptyEnumerationKeepsThePreviousBaseline()
        {
            using var folder = new TestFolder(TestFolder.Hub);
            folder.Collect();
            var baseline = File.ReadAllText(folder.DataFile("PnPDevice.baseline"));

            folder.WriteDevices();

            Assert.Empty(folder.Collect());
            Assert.Equal(baseline, File.ReadAllText(folder.DataFile("PnPDevice.baseline")));
        }
    }
}
