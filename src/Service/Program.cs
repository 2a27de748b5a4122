/*
 * Console entry point: after checking its two arguments it logs to standard error, sets the data
 * folder, starts the device monitor and runs one collection at once and then one per interval
 * until Ctrl+C, with records on standard output. A monitor that cannot start is logged and
 * collection goes on without it; a failed collection is logged and the loop continues.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Helper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Providers.PnPDevice;
using IXVEVO.TouchpointAnalyticsClient.Service.EventMonitor;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using System;
using System.IO;
using System.Reflection;
using System.Threading;

namespace IXVEVO.TouchpointAnalyticsClient.Service
{
    public static class Program
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(Program));

        /// <summary>
        /// Monitors the devices and collects them at once and every interval until Ctrl+C.
        /// </summary>
        public static int Main(string[] args)
        {
            // Exit code 2 for wrong usage, 0 after Ctrl+C.
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: TouchpointAnalyticsClient <data folder> <interval in seconds>");
                return 2;
            }

            // The log goes to the console's error stream, the collected records to its output.
            BasicConfigurator.Configure(LogManager.GetRepository(Assembly.GetEntryAssembly()),
                new ConsoleAppender { Layout = new PatternLayout("%date %-5level %logger - %message%newline"), Target = ConsoleAppender.ConsoleError });

            // Creates the folder if needed; the full path goes to the static DataFolder that every
            // PnPMonitorHelper uses.
            PnPMonitorHelper.DataFolder = Directory.CreateDirectory(args[0]).FullName;
            var interval = TimeSpan.FromSeconds(int.Parse(args[1]));

            var provider = new PnPDeviceProvider();
            var providerStateFile = new ProviderStateFile(Path.Combine(PnPMonitorHelper.DataFolder, provider.Name + ".state"));
            var collector = new ConsoleDataClassCollector();

            // The monitor compares the previous run's baseline with the devices before the first
            // collection replaces it.
            var publisher = new PnPEntityPublisher(provider, interval);
            try
            {
                new PnPDeviceMonitor().Subscribe(publisher);
                publisher.Start();
            }
            catch (Exception ex)
            {
                LOG.Error("The device monitor does not run : " + ex.Message);
            }

            using var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                // Cancel keeps the process alive so the loop ends normally and the publisher is
                // stopped.
                e.Cancel = true;
                stop.Set();
            };

            // The first collection runs before any wait; Wait returns true once Ctrl+C sets the
            // event, otherwise false after the interval, which loops again.
            do
            {
                try
                {
                    provider.CollectNewDataClasses(providerStateFile, collector);
                }
                catch (Exception ex)
                {
                    LOG.Error($"{provider.DefaultErrorCode} : {ex.Message}", ex);
                }
            } while (!stop.Wait(interval));

            publisher.Stop();

            return 0;
        }
    }
}
