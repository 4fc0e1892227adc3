// Stand-in for SQL Server's query notifications: Start listens on a connection of its own for
// the NOTIFY that schema.sql's trigger on dbo.Credentials sends; a dependency is armed when its
// command executes and fires once, at the next change, on a thread of its own.
using System;
using System.Collections.Generic;
using System.Threading;
using Npgsql;

namespace System.Data.SqlClient
{
    public sealed class SqlDependency
    {
        const string Channel = "sqldependency";

        static readonly object sync = new object();

        static readonly Dictionary<string, CancellationTokenSource> listeners = new Dictionary<string, CancellationTokenSource>();

        static readonly List<SqlDependency> armed = new List<SqlDependency>();

        public event OnChangeEventHandler OnChange;

        public SqlDependency(SqlCommand command)
        {
            command.Dependency = this;
        }

        internal void Arm()
        {
            lock (sync) armed.Add(this);
        }

        public static bool Start(string connectionString)
        {
            lock (sync)
            {
                if (listeners.ContainsKey(connectionString)) return false;
                // Mono's TLS stream reports Wait's timeout as a failed read, so the listener does without TLS.
                NpgsqlConnection connection = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(connectionString) { SslMode = SslMode.Disable }.ConnectionString);
                connection.Open();
                connection.Notification += (sender, e) => Fire(e.Payload);
                using (NpgsqlCommand listen = new NpgsqlCommand("LISTEN " + Channel, connection)) listen.ExecuteNonQuery();
                CancellationTokenSource stop = new CancellationTokenSource();
                listeners.Add(connectionString, stop);
                new Thread(() =>
                {
                    using (connection)
                        while (!stop.IsCancellationRequested) connection.Wait(250);
                }) { IsBackground = true }.Start();
                return true;
            }
        }

        public static bool Stop(string connectionString)
        {
            lock (sync)
            {
                CancellationTokenSource stop;
                if (!listeners.TryGetValue(connectionString, out stop)) return false;
                listeners.Remove(connectionString);
                stop.Cancel();
                return true;
            }
        }

        static void Fire(string operation)
        {
            SqlDependency[] changed;
            lock (sync)
            {
                // Every armed dependency fires on any notification on the channel, whatever query
                // armed it, unlike SQL Server, which notifies only the dependencies whose results
                // the change affects.
                changed = armed.ToArray();
                armed.Clear();
            }
            SqlNotificationEventArgs args = new SqlNotificationEventArgs(SqlNotificationType.Change,
                (SqlNotificationInfo)Enum.Parse(typeof(SqlNotificationInfo), operation, true), SqlNotificationSource.Data);
            foreach (SqlDependency dependency in changed)
                ThreadPool.QueueUserWorkItem(state =>
                {
                    try
                    {
                        OnChangeEventHandler handler = dependency.OnChange;
                        if (handler != null) handler(dependency, args);
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine(ex);
                    }
                });
        }
    }
}
