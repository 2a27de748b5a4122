/*
 * Turns WMI device arrivals and removals, plus a message on every interval tick, into
 * PnPEntityModel messages for its observers. Start hooks the watcher to OnEventArrived and starts
 * the timer; both paths end in Publish, which calls the observers under the list lock, so a
 * watcher event and a tick never reach observers at once. An arrival first looks up its parent
 * through GetParent. Stop ends both sources and completes every observer.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.MonitorModels;
using IXVEVO.TouchpointAnalyticsClient.Providers.PnPDevice;
using log4net;
using System;
using System.Collections.Generic;
using System.Management;
using System.Threading;

namespace IXVEVO.TouchpointAnalyticsClient.Service.EventMonitor
{
    /// <summary>
    /// Sends the device arrivals ("detected") and removals ("missing") that WMI reports, and a
    /// "timetriggered" message every interval, to its subscribers one at a time.
    /// </summary>
    public class PnPEntityPublisher : IObservable<PnPEntityModel>
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(PnPEntityPublisher));

        /// <summary>
        /// WITHIN 1 polls for changes every second; __InstanceOperationEvent also covers
        /// modifications, which OnEventArrived drops.
        /// </summary>
        private const string Query = "SELECT * FROM __InstanceOperationEvent WITHIN 1 WHERE TargetInstance ISA 'Win32_PnPEntity'";

        private readonly List<IObserver<PnPEntityModel>> _observers = new List<IObserver<PnPEntityModel>>();
        private readonly ManagementEventWatcher _watcher = new ManagementEventWatcher(Query);
        private readonly PnPDeviceProvider _provider;
        private readonly TimeSpan _interval;
        private Timer _timer;

        public PnPEntityPublisher(PnPDeviceProvider provider, TimeSpan interval)
        {
            _provider = provider;
            _interval = interval;
        }

        public IDisposable Subscribe(IObserver<PnPEntityModel> observer)
        {
            lock (_observers)
                _observers.Add(observer);
            // Disposing the result removes this observer; disposing again removes nothing.
            return new Unsubscriber(() =>
            {
                lock (_observers)
                    _observers.Remove(observer);
            });
        }

        public void Start()
        {
            _watcher.EventArrived += OnEventArrived;
            _watcher.Start();
            // The first tick comes one interval after Start, not at once; its message carries no
            // device.
            _timer = new Timer(_ => Publish(new PnPEntityModel { EventType = "timetriggered", EventTime = DateTime.Now }), null, _interval, _interval);
        }

        /// <summary>
        /// Ends the timer and the watcher, then completes each subscriber.
        /// </summary>
        public void Stop()
        {
            _timer?.Dispose();
            _watcher.Stop();
            // Observers stay in the list; a Subscriber unsubscribes itself in OnCompleted, which
            // the copy in ForEachObserver allows.
            ForEachObserver(observer => observer.OnCompleted());
        }

        private void OnEventArrived(object sender, EventArrivedEventArgs e)
        {
            var msg = new PnPEntityModel
            {
                EventTime = DateTime.Now,
                Message = (ManagementBaseObject)e.NewEvent["TargetInstance"]
            };
            // Only a string equal to a case label matches; any other class returns without a
            // message.
            switch (e.NewEvent["__CLASS"])
            {
                case "__InstanceCreationEvent":
                    msg.EventType = "detected";
                    msg.DeviceParentParent = GetParent(msg.Message["DeviceID"]?.ToString());
                    break;
                case "__InstanceDeletionEvent":
                    msg.EventType = "missing";
                    break;
                default:
                    return;
            }
            Publish(msg);
        }

        /// <summary>
        /// Walks the provider's device query for this exact, case-sensitive DeviceID and reads its
        /// parent; no match, or any failure, which is logged, gives null, and the arrival is still
        /// published.
        /// </summary>
        private string GetParent(string deviceId)
        {
            try
            {
                var devices = _provider.GetWmiQueryResult();
                while (devices.MoveNext())
                {
                    if (devices.ReadString("DeviceID") == deviceId)
                        return PnPDeviceCommons.GetPropertyFromQuery(devices, PnPDeviceCommons._parentPropertyKey);
                }
            }
            catch (Exception ex)
            {
                LOG.Warn("Cannot get the parent of " + deviceId + " : " + ex.Message);
            }
            return null;
        }

        private void Publish(PnPEntityModel msg)
        {
            ForEachObserver(observer => observer.OnNext(msg));
        }

        /// <summary>One message at a time: the subscribers' lists are not thread-safe.</summary>
        private void ForEachObserver(Action<IObserver<PnPEntityModel>> action)
        {
            lock (_observers)
            {
                // The copy lets an observer unsubscribe during the loop, and the lock is
                // reentrant, so that removal does not deadlock.
                foreach (var observer in _observers.ToArray())
                    action(observer);
            }
        }

        /// <summary>
        /// Runs the removal it was given on each Dispose.
        /// </summary>
        private sealed class Unsubscriber : IDisposable
        {
            private readonly Action _unsubscribe;

            public Unsubscriber(Action unsubscribe)
            {
                _unsubscribe = unsubscribe;
            }

            public void Dispose()
            {
                _unsubscribe();
            }
        }
    }
}
