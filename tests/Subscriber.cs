using System;
using System.Collections.Concurrent;
using System.ServiceModel;
using System.Threading;
using SLDuplexDependency.Web.DBNotificationService;

namespace Backend.Tests
{
    /// <summary>
    /// A DBNotification client that keeps what the service pushes to it.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class Subscriber : IDBNotificationCallbackContract, IDisposable
    {
        public readonly BlockingCollection<string> Received = new BlockingCollection<string>();

        public readonly IDBNotificationService Service;

        public Subscriber(Server server)
        {
            Service = new DuplexChannelFactory<IDBNotificationService>(this, Server.Binding, server.Address("DBNotificationService")).CreateChannel();
            Subscribe();
        }

        public void SendNotificationToClients(string data)
        {
            Received.Add(data);
        }

        // The calls are one-way: this gives the service time to take them.
        public void Subscribe()
        {
            Service.SubscribeToNotifications();
            Thread.Sleep(500);
        }

        public void Unsubscribe()
        {
            Service.UnsubscribeToNotifications();
            Thread.Sleep(500);
        }

        public string WaitFor(Func<string, bool> match)
        {
            return Server.WaitFor(Received, match);
        }

        /// <summary>
        /// Unsubscribes, since the service is not told of a dropped channel, then drops it.
        /// </summary>
        public void Dispose()
        {
            Unsubscribe();
            ((ICommunicationObject)Service).Abort();
        }
    }
}
