/*
 * Runs the publisher and monitor against a TestFolder device file and checks the real-time entries
 * for arrivals and removals, the missing entry found against the previous baseline on subscribe,
 * and the baseline rewrite on ticks and on Stop.
 */
using IXVEVO.TouchpointAnalyticsClient.Providers.PnPDevice;
using IXVEVO.TouchpointAnalyticsClient.Service.EventMonitor;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace IXVEVO.TouchpointAnalyticsClient.Tests
{
    public class PnPDeviceMonitorTests
    {
        private static PnPEntityPublisher StartMonitor(TimeSpan interval)
        {
            var publisher = new PnPEntityPublisher(new PnPDeviceProvider(), interval);
            new PnPDeviceMonitor().Subscribe(publisher);
            publisher.Start();
            return publisher;
        }

        /// <summary>
        /// One entry per line of PnPDevice.rt; a missing file counts 0.
        /// </summary>
        private static int EntryCount(TestFolder folder) => folder.ReadDataFile("PnPDevice.rt").Count(c => c == '\n');

        [Fact]
        public void AttachedAndRemovedDevicesAreCollectedWithTheirParent()
        {
            using var folder = new TestFolder(TestFolder.Hub);
            // A one-hour interval keeps ticks out, so only watcher events write entries.
            var publisher = StartMonitor(TimeSpan.FromHours(1));

            folder.WriteDevices(TestFolder.Hub, TestFolder.Mouse);
            TestFolder.WaitFor(() => EntryCount(folder) == 1);
            folder.WriteDevices(TestFolder.Hub);
            TestFolder.WaitFor(() => EntryCount(folder) == 2);
            publisher.Stop();

            var collected = folder.Collect();
            // Real-time entries come first, oldest first, then the enumerated hub; the mouse is
            // gone and appears only through its entries.
            Assert.Equal(new[] { ("detected", "USB\\MOUSE"), ("missing", "USB\\MOUSE"), ("detected", "USB\\HUB") }, collected.Select(d => (d.Detected, d.ID)));
            Assert.Equal("USB\\HUB", collected[0].ParentPnPID);
            Assert.Equal("USB\\HUB", collected[1].ParentPnPID);
        }

        [Fact]
        public void DeviceOfTheLastBaselineGoneAtStartIsMissing()
        {
            using var folder = new TestFolder(TestFolder.Hub, TestFolder.Mouse);
            folder.Collect();
            folder.WriteDevices(TestFolder.Hub);

            // Subscribing alone, without Start, must record the mouse as missing: it is in the
            // collected baseline but not in the device file.
            new PnPDeviceMonitor().Subscribe(new PnPEntityPublisher(new PnPDeviceProvider(), TimeSpan.FromHours(1)));

            Assert.Equal(new[] { ("missing", "USB\\MOUSE"), ("detected", "USB\\HUB") }, folder.Collect().Select(d => (d.Detected, d.ID)));
        }

        [Fact]
        public void SnapshotIsRefreshedOnATickAfterItsFileChangedAndSavedOnStop()
        {
            using var folder = new TestFolder(TestFolder.Hub);
            var publisher = StartMonitor(TimeSpan.FromSeconds(1));
            folder.WriteDevices(TestFolder.Hub, TestFolder.Mouse);
            TestFolder.WaitFor(() => EntryCount(folder) == 1);

            // Emptying the baseline changes its file, so the next tick writes the current devices
            // back.
            File.WriteAllText(folder.DataFile("PnPDevice.baseline"), "[]");
            TestFolder.WaitFor(() => folder.ReadDataFile("PnPDevice.baseline").Contains("USB\\\\MOUSE"));

            folder.WriteDevices(TestFolder.Hub, TestFolder.Mouse, TestFolder.Unnamed);
            TestFolder.WaitFor(() => EntryCount(folder) == 2);
            publisher.Stop();

            // The unnamed device is kept in the monitor's baseline.
            Assert.Equal(new[] { "USB\\HUB", "USB\\MOUSE", "ROOT\\BEEP" }, PnPDeviceCommons.GetBaseLine().Select(d => d.ID));
        }
    }
}
