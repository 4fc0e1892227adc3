using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Npgsql;
using SLDuplexDependency.Web.Duplex;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    /// <summary>
    /// The program as its start hosts it, in a process of its own, for all the tests.
    /// </summary>
    public sealed class Server : IDisposable
    {
        readonly Process process;

        readonly string connectionString;

        readonly List<string> addresses = new List<string>();

        public Server()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Backend.exe");
            connectionString = ConfigurationManager.OpenExeConfiguration(exe).ConnectionStrings.ConnectionStrings["dependencyDBConnectionString"].ConnectionString
                + ";Enlist=false"; // Mono's WCF client leaves an ambient transaction that Npgsql would join.
            Execute("DELETE FROM dbo.Credentials");
            process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null && !line.StartsWith("Press Enter")) addresses.Add(line);
            Assert.NotNull(line);
        }

        public static NetTcpBinding Binding
        {
            get { return new NetTcpBinding(SecurityMode.None); }
        }

        /// <summary>
        /// The address that the start printed for the service.
        /// </summary>
        public EndpointAddress Address(string service)
        {
            return new EndpointAddress(addresses.Single(a => a.EndsWith("/" + service)));
        }

        /// <summary>
        /// A client of DBAudit, the contract of BrowserDuplex.
        /// </summary>
        public IBrowserDuplex Audit()
        {
            return new ChannelFactory<IBrowserDuplex>(Binding, Address("BrowserDuplex")).CreateChannel();
        }

        /// <summary>
        /// Waits for the first push that matches, passing over the others.
        /// </summary>
        public static T WaitFor<T>(BlockingCollection<T> received, Func<T, bool> match)
        {
            T item;
            while (received.TryTake(out item, 15000))
                if (match(item)) return item;
            throw new TimeoutException("nothing matching was pushed");
        }

        /// <summary>
        /// Inserts a row into dbo.Credentials, as a user would with psql, and returns its id.
        /// </summary>
        public int Insert(string firstName, DateTime dob)
        {
            return (int)Execute("INSERT INTO dbo.Credentials (FirstName, SecondName, Address1, DOB, Archived) VALUES ($1, $2, $3, $4, false) RETURNING CredentialsId",
                firstName, firstName + " Second", firstName + " Road", dob);
        }

        object Execute(string sql, params object[] values)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(connectionString))
            using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
            {
                foreach (object value in values) command.Parameters.Add(new NpgsqlParameter { Value = value });
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        public void Dispose()
        {
            process.StandardInput.WriteLine();
            if (!process.WaitForExit(5000)) process.Kill();
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<Server>
    {
    }
}
