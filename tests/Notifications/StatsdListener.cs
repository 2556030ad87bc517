/*
 * Collects StatsD lines sent over TCP to the loopback port. The constructor starts listening and
 * hands accepting to a background task, which reads each client's stream line by line into a
 * shared list. Has searches that list under the same lock. Dispose stops the listener, which makes
 * the pending accept throw and so ends the task.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Tests.Notifications
{
    /// <summary>
    /// Listens where the game's StatsD loggers write (127.0.0.1:8125, AppSettings' StatsdServer) and keeps every
    /// line received.
    /// </summary>
    public sealed class StatsdListener : IDisposable
    {
        /// <summary>
        /// The port is fixed, so only one listener can run at a time; a second Start on the same
        /// port fails with a socket error.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 8125);
        private readonly List<string> lines = new List<string>();

        public StatsdListener()
        {
            listener.Start();
            Task.Run(Accept);
        }

        public bool Has(string line)
        {
            return Has(l => l == line);
        }

        public bool Has(Predicate<string> match)
        {
            // The lock is needed because Accept adds lines from another thread while a test polls.
            lock (lines)
            {
                return lines.Exists(match);
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }

        private async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    // Any accept failure ends the loop, including the one Stop causes.
                    return;
                }
                // Clients are read one at a time, so the next accept waits until this client
                // closes its stream.
                using (StreamReader reader = new StreamReader(client.GetStream()))
                {
                    string line;
                    while ((line = await reader.ReadLineAsync()) != null)
                    {
                        lock (lines)
                        {
                            lines.Add(line);
                        }
                    }
                }
                client.Dispose();
            }
        }
    }
}
