using log4net;
using System;

namespace IXVEVO.TouchpointAnalyticsClient.Service.EventMonitor
{
    /// <summary>
    /// Receives the messages of an event source and hands each to ProcessMessage.
    /// </summary>
    public abstract class Subscriber<T> : IObserver<T>
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(Subscriber<T>));

        public abstract string Name { get; }

        public virtual void AfterSubscribe()
        {
        }

        public abstract void ProcessMessage(T msg);

        public void OnNext(T value)
        {
            ProcessMessage(value);
        }

        public virtual void OnCompleted()
        {
        }

        public virtual void OnError(Exception error)
        {
            LOG.Error($"{Name} : {error.Message}", error);
        }
    }
}
