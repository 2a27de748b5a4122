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

        private IDisposable _unsubscriber;

        public abstract string Name { get; }

        /// <summary>
        /// When AfterSubscribe throws, the subscription is taken back and the exception rethrown.
        /// </summary>
        public void Subscribe(IObservable<T> provider)
        {
            _unsubscriber = provider.Subscribe(this);
            try
            {
                AfterSubscribe();
            }
            catch
            {
                Unsubscribe();
                throw;
            }
        }

        private void Unsubscribe()
        {
            _unsubscriber?.Dispose();
            _unsubscriber = null;
        }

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
            Unsubscribe();
        }

        public virtual void OnError(Exception error)
        {
            LOG.Error($"{Name} : {error.Message}", error);
        }
    }
}
