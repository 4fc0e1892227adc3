/*
 * Checks that data sent through BrowserDuplex's SendTriggerAuditData reaches each subscribed
 * DBNotification client exactly once. Each test sends a fresh Guid, so a push left over from
 * another test never matches. The Subscriber objects unsubscribe when they are disposed.
 */
using System;
using System.ServiceModel;
using System.Threading;
using SLDuplexDependency.Web.Duplex;
using Xunit;

namespace Backend.Tests
{
    [Collection("server")]
    public class NotificationTests
    {
        readonly Server server;

        public NotificationTests(Server server)
        {
            this.server = server;
        }

        /// <summary>
        /// Each call opens its own BrowserDuplex channel and aborts it once the call returns.
        /// </summary>
        void SendTriggerAuditData(string data)
        {
            IBrowserDuplex audit = server.Audit();
            audit.SendTriggerAuditData(data);
            ((ICommunicationObject)audit).Abort();
        }

        [Fact]
        public void TriggerAuditDataReachesEverySubscriber()
        {
            string data = Guid.NewGuid().ToString();
            // The service is never told of a dropped channel: it stays listed ahead of at least one of the others.
            ((ICommunicationObject)new Subscriber(server).Service).Abort();
            Thread.Sleep(500); // Mono's service host can lose a connection made while it drops one.
            using (Subscriber first = new Subscriber(server))
            using (Subscriber second = new Subscriber(server))
            {
                SendTriggerAuditData(data);
                Assert.Equal(data, first.WaitFor(d => d == data));
                Assert.Equal(data, second.WaitFor(d => d == data));
            }
        }

        [Fact]
        public void UnsubscribedClientGetsNothingAndSubscribingTwiceGivesOneCopy()
        {
            string data = Guid.NewGuid().ToString();
            using (Subscriber twice = new Subscriber(server))
            using (Subscriber gone = new Subscriber(server))
            {
                twice.Subscribe();
                gone.Unsubscribe();
                SendTriggerAuditData(data);
                twice.WaitFor(d => d == data);
                // WaitFor has already taken the first copy out of Received. This second of waiting
                // lets any duplicate arrive, so a copy still left after it would be a second
                // delivery.
                Thread.Sleep(1000);
                Assert.DoesNotContain(data, twice.Received);
                // The unsubscribed client must get nothing, not even the first copy.
                Assert.DoesNotContain(data, gone.Received);
            }
        }
    }
}
