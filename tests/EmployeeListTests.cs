/*
 * Checks the employee-list calls of the BrowserDuplex and Duplex services, and the lists they push
 * after a row is inserted. Each test inserts rows with dates of birth in years that no other test
 * uses. The database is cleared only once, when the fixture starts, so the queried date range
 * picks out only that test's own rows. Client queues every list pushed to it, and WaitFor passes
 * over pushes until one holds the expected name.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using SLDuplexDependency.Web.Duplex;
using wcfDuplex;
using wcfDuplex.Model;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Shares the one Server process and database with NotificationTests, so rows inserted by one
    /// test remain for the later tests.
    /// </summary>
    [Collection("server")]
    public class EmployeeListTests
    {
        readonly Server server;

        public EmployeeListTests(Server server)
        {
            this.server = server;
        }

        [Fact]
        public void AuditListHoldsTheRowsInRange()
        {
            DateTime dob1 = new DateTime(2010, 3, 4), dob2 = new DateTime(2010, 11, 30);
            int id1 = server.Insert("Ann", dob1), id2 = server.Insert("Bob", dob2);
            server.Insert("Cid", new DateTime(2011, 1, 1));
            IBrowserDuplex audit = server.Audit();
            var employees = audit.GetEmployeeList(new DateTime(2010, 1, 1), new DateTime(2010, 12, 31));
            ((ICommunicationObject)audit).Abort();
            // Insert derives the other columns from the first name, so "Ann" becomes "Ann Ann
            // Second Ann Road" plus the date. Cid, born in 2011, falls outside the range. The rows
            // are sorted by ID because the service's order is not part of the check.
            Assert.Equal(new[] { id1 + " Ann Ann Second Ann Road " + dob1, id2 + " Bob Bob Second Bob Road " + dob2 },
                employees.OrderBy(e => e.ID).Select(e => e.ID + " " + e.FirstName + " " + e.SecondName + " " + e.Address + " " + e.DOB));
        }

        [Fact]
        public void DuplexListHoldsTheRowsInRangeWithShortDates()
        {
            DateTime dob = new DateTime(2012, 6, 7);
            int id = server.Insert("Dan", dob);
            server.Insert("Eve", new DateTime(2013, 1, 1));
            Client client = new Client(server);
            // The Duplex service gives DOB as a short date string, unlike the audit list's
            // DateTime. Eve, born in 2013, is excluded.
            Assert.Equal(new[] { id + " Dan Dan Second Dan Road " + dob.ToShortDateString() },
                client.Service.GetEmployeeList(new DateTime(2012, 1, 1), new DateTime(2012, 12, 31)).Select(a => a.ID + " " + a.FirstName + " " + a.SecondName + " " + a.Address + " " + a.DOB));
            // A range whose start falls after its end gives an empty list.
            Assert.Empty(client.Service.GetEmployeeList(new DateTime(2012, 12, 31), new DateTime(2012, 1, 1)));
            ((ICommunicationObject)client.Service).Abort();
        }

        [Fact]
        public void AuditChangeSendsTheReloadedListToSubscribers()
        {
            using (Subscriber subscriber = new Subscriber(server))
            {
                IBrowserDuplex audit = server.Audit();
                // The list is read before the insert, so the insert is a change that comes after
                // the read.
                audit.GetEmployeeList(new DateTime(2014, 1, 1), new DateTime(2014, 12, 31));
                ((ICommunicationObject)audit).Abort();
                // A Guid in the name keeps a push from an earlier insert from matching.
                string name = "Fay" + Guid.NewGuid().ToString("N");
                server.Insert(name, new DateTime(2015, 5, 5));
                string xml = subscriber.WaitFor(d => d.Contains(name));
                Assert.Contains("<FirstName>" + name + "</FirstName>", xml);
                Assert.StartsWith("<?xml", xml, StringComparison.Ordinal);
                Assert.Contains("<ArrayOfEmployee", xml);
            }
        }

        [Fact]
        public void DuplexChangeSendsTheReloadedListToConnectedClients()
        {
            // This client connects and then drops its channel without telling the service. The
            // live client that connects next must still get the pushes.
            Client gone = new Client(server);
            gone.Service.Connect("gone");
            Thread.Sleep(500); // Connect is one-way: this gives the service time to take it.
            ((ICommunicationObject)gone.Service).Abort();
            Thread.Sleep(500); // Mono's service host can lose a connection made while it drops one.
            Client client = new Client(server);
            client.Service.Connect("test");
            client.Service.GetEmployeeList(new DateTime(2016, 1, 1), new DateTime(2016, 12, 31));
            // The second insert checks that a later change is also pushed, not only the first one.
            foreach (string name in new[] { "Gus", "Hal" })
            {
                DateTime dob = new DateTime(2017, 2, 3);
                int id = server.Insert(name, dob);
                Author author = client.WaitFor(name);
                // The pushed author carries the inserted row's id and its date as a short date
                // string.
                Assert.Equal(id + " " + dob.ToShortDateString(), author.ID + " " + author.DOB);
            }
            ((ICommunicationObject)client.Service).Abort();
        }

        /// <summary>
        /// Callbacks do not wait for the test thread's context, and they may run concurrently, so
        /// pushes can arrive while the test thread is blocked.
        /// </summary>
        [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
        class Client : IDuplexServiceClient
        {
            readonly BlockingCollection<List<Author>> received = new BlockingCollection<List<Author>>();

            public readonly IDuplexService Service;

            public Client(Server server)
            {
                Service = new DuplexChannelFactory<IDuplexService>(this, Server.Binding, server.Address("Duplex")).CreateChannel();
            }

            public void SendTrainDelay(List<Author> delayInfo)
            {
                received.Add(delayInfo);
            }

            public Author WaitFor(string firstName)
            {
                // Single throws if the matching list holds the name more than once.
                return Server.WaitFor(received, authors => authors.Any(a => a.FirstName == firstName)).Single(a => a.FirstName == firstName);
            }
        }
    }
}
