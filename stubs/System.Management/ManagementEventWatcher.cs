// Stand-in for Windows' WMI (System.Management): watches the repository's file of the class after
// ISA '...' every WITHIN seconds, and raises an event for each instance that appeared or went.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace System.Management
{
    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class EventArrivedEventArgs : EventArgs
    {
        internal EventArrivedEventArgs(ManagementBaseObject newEvent)
        {
            NewEvent = newEvent;
        }

        public ManagementBaseObject NewEvent { get; }
    }

    public class ManagementEventWatcher
    {
        private readonly string _className;
        private readonly TimeSpan _within;
        private Timer _timer;
        private readonly List<string> _instances = new List<string>();

        public ManagementEventWatcher(string query)
        {
            // Only the ISA class and WITHIN seconds are read; WMI evaluates the whole query.
            _className = Regex.Match(query, @"ISA\s+'(\w+)'", RegexOptions.IgnoreCase).Groups[1].Value;
            _within = TimeSpan.FromSeconds(double.Parse(Regex.Match(query, @"WITHIN\s+([\d.]+)", RegexOptions.IgnoreCase).Groups[1].Value, CultureInfo.InvariantCulture));
        }

        public event EventArrivedEventHandler EventArrived;

        public void Start()
        {
            _instances.AddRange(WmiRepository.ReadInstances(_className));
            _timer = new Timer(_ => Poll(), null, _within, _within);
        }

        public void Stop()
        {
            _timer?.Dispose();
        }

        private void Poll()
        {
            lock (_instances)
            {
                List<string> instances;
                try
                {
                    instances = WmiRepository.ReadInstances(_className);
                }
                catch (Exception)
                {
                    // A file caught while it is written is read again at the next poll.
                    return;
                }
                // Instances are compared as whole JSON text, so a changed device is raised as a
                // deletion and a creation; WMI reports __InstanceModificationEvent for it instead.
                var gone = _instances.Except(instances).ToList();
                var appeared = instances.Except(_instances).ToList();
                _instances.Clear();
                _instances.AddRange(instances);

                gone.ForEach(instance => Raise("__InstanceDeletionEvent", instance));
                appeared.ForEach(instance => Raise("__InstanceCreationEvent", instance));
            }
        }

        private void Raise(string eventClass, string instance)
        {
            EventArrived?.Invoke(this, new EventArrivedEventArgs(new ManagementBaseObject(new Dictionary<string, object>
            {
                ["__CLASS"] = eventClass,
                ["TargetInstance"] = WmiRepository.ToObject(instance)
            })));
        }
    }
}
