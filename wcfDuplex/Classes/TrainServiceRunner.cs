/*
 * Keeps one process-wide list of client callback channels and pushes author lists to them.
 * Registering and broadcasting both run under the same lock, and any channel whose push throws is
 * dropped from the list.
 */
using System;
using System.Collections.Generic;
using wcfDuplex.Model;

namespace wcfDuplex.Classes
{
    public static class TrainServiceRunner
    {
        static object myLock;

        static List<IDuplexServiceClient> clients;

        static TrainServiceRunner()
        {
            myLock = new object();
            clients = new List<IDuplexServiceClient>();
        }

        public static void SendToClients(List<Author> authors)
        {
            try
            {
                lock (myLock)
                {
                    // Iterates a copy so a failed channel can be removed from the live list
                    // mid-loop without breaking the enumeration; while a broadcast holds the lock,
                    // Register waits.
                    foreach (IDuplexServiceClient client in clients.ToArray())
                    {
                        try { client.SendTrainDelay(authors); }
                        catch (Exception) { clients.Remove(client); }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Duplicate channels are not filtered; a channel is removed when a push to it fails.
        /// </summary>
        public static void Register(IDuplexServiceClient client)
        {
            lock (myLock)
            {
                clients.Add(client);
            }
        }

        public static void Dispose()
        {
        }
    }
}
