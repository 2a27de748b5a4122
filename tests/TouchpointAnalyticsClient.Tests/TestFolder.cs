/*
 * Builds a temporary folder that serves as the WMI repository, with the data folder inside, and
 * gives tests helpers: WriteDevices replaces the Win32_PnPEntity.json instance list, Collect runs
 * one provider collection and parses what ConsoleDataClassCollector printed, and WaitFor polls a
 * condition. The constructor sets the process-wide WMI_REPOSITORY variable and
 * PnPMonitorHelper.DataFolder, which is why tests cannot run in parallel; Dispose deletes the
 * whole folder.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Helper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.PnPDevice;
using IXVEVO.TouchpointAnalyticsClient.Providers.PnPDevice;
using IXVEVO.TouchpointAnalyticsClient.Service;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

// The provider and the monitor keep static state, and the WMI repository is an environment variable.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXVEVO.TouchpointAnalyticsClient.Tests
{
    /// <summary>
    /// A temporary WMI repository, with the program's data folder inside it.
    /// </summary>
    internal sealed class TestFolder : IDisposable
    {
        /// <summary>
        /// Hub has a hardware ID list, most specific first, and a parent; Mouse's parent is the
        /// hub.
        /// </summary>
        public const string Hub = @"{""Name"":""Hub"",""DeviceID"":""USB\\HUB"",""Status"":""OK"",""HardwareID"":[""USB\\HUB&REV_1"",""USB\\HUB""],""DEVPKEY_Device_Parent"":""PCI\\ROOT""}";
        public const string Mouse = @"{""Name"":""Mouse"",""DeviceID"":""USB\\MOUSE"",""Status"":""Unplugged"",""DEVPKEY_Device_Parent"":""USB\\HUB""}";
        /// <summary>
        /// No Name, so the collection leaves this device out.
        /// </summary>
        public const string Unnamed = @"{""DeviceID"":""ROOT\\BEEP""}";

        private readonly string _root = Directory.CreateTempSubdirectory().FullName;

        public TestFolder(params string[] devices)
        {
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", _root);
            PnPMonitorHelper.DataFolder = Directory.CreateDirectory(Path.Combine(_root, "data")).FullName;
            WriteDevices(devices);
        }

        public string DataFile(string name) => Path.Combine(PnPMonitorHelper.DataFolder, name);

        public void WriteDevices(params string[] devices)
        {
            File.WriteAllText(Path.Combine(_root, "Win32_PnPEntity.json"), "[" + string.Join(",", devices) + "]");
        }

        /// <summary>One collection as the start runs it, returning what the collector printed.</summary>
        public List<PnPDeviceDataClass> Collect()
        {
            var output = new StringWriter();
            // Each Collect swaps in a fresh writer, so only this run's lines are parsed.
            Console.SetOut(output);
            new PnPDeviceProvider().CollectNewDataClasses(new ProviderStateFile(DataFile("PnPDevice.state")), new ConsoleDataClassCollector());
            return output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries).Select(line =>
            {
                // Each line must start with key 7.3 and a space; the remaining text is the
                // record's JSON.
                Assert.StartsWith("7.3 ", line);
                return JsonConvert.DeserializeObject<PnPDeviceDataClass>(line.Substring(4));
            }).ToList();
        }

        public string ReadDataFile(string name) => File.Exists(DataFile(name)) ? File.ReadAllText(DataFile(name)) : string.Empty;

        /// <summary>Waits for what the watcher or the timer does, a few seconds at most.</summary>
        public static void WaitFor(Func<bool> condition)
        {
            // Up to 50 checks 100 ms apart, about five seconds, then one last check that fails the
            // test if still false.
            for (var i = 0; i < 50 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }
    }
}
