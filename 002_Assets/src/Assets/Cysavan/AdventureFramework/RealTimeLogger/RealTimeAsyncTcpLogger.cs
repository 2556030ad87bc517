/*
 * Sends each tracking string over its own short-lived TCP connection, using only asynchronous
 * socket calls. TrySend first resolves the configured host through DNS, unless an address was
 * preset with SetTrackingServer. It caches the first IPv4 address in a static field shared by all
 * instances, and doSend then connects. ConnectCallback sends the string with a trailing newline,
 * and SendCallback shuts down and closes the socket. State passes between the callbacks through
 * their AsyncState objects. Failures are swallowed and are written to the browser console only
 * when verbose is true.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

namespace Assets.Cysavan.AdventureFramework.RealTimeLogger
{
    /// <remarks>
    /// dont move, this class will be used in unity webplayer
    /// </remarks>
    class RealTimeAsyncTcpLogger : RealTimeLoggerBase
    {
        readonly string host;
        readonly int port;
        /// <summary>
        /// This flag is static, so it turns browser-console logging on or off for every instance at
        /// once. Messages are logged through Application.ExternalCall.
        /// </summary>
        private static bool verbose = false; //Set to true for debugging output in the browser console

        /// <summary>
        /// Presets the address used by every instance, so TrySend skips the DNS lookup. Passing
        /// null makes the next send resolve the host again.
        /// </summary>
        public static void SetTrackingServer(IPAddress host)
        {
            trackingServer = host;
        }

        private static IPAddress trackingServer = null;

        object trackingLock = new object();

        /// <summary>
        /// host is used only while no address is cached, whereas port is used on every connect.
        /// </summary>
        public RealTimeAsyncTcpLogger(int port, string host)
        {
            this.port = port;
            this.host = host;
        }

        protected override void TrySend(string trackingString)
        {
            // Each call made while no address is cached starts its own lookup. The tracking string
            // travels as AsyncState so that HostCallback can send it once the lookup finishes.
            if (trackingServer == null)
            {
                Dns.BeginGetHostEntry(host, new AsyncCallback(HostCallback), trackingString);
            }
            else
            {
                doSend(trackingString);
            }
        }

        void doSend(string trackingString)
        {
            try
            {
                if (verbose)
                {
                    Application.ExternalCall("console.log", string.Format("RealTimeAsyncTcpLogger - TrySend: {0}", trackingString));
                }

                // If the lookup returned no IPv4 address, trackingServer is null and this
                // constructor throws. The catch below drops the message, and the next TrySend
                // resolves the host again.
                var _endPoint = new IPEndPoint(trackingServer, port);

                // Create the TCP/IP socket.
                Socket _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                // Connect to the remote endpoint.
                var _clientData = new AsyncClientData();
                // The socket and the message travel together so that ConnectCallback can finish
                // the connect and then send.
                _clientData.Client = _socket;
                _clientData.Data = trackingString;

                _socket.BeginConnect(_endPoint, new AsyncCallback(ConnectCallback), _clientData);
            }
            catch (Exception e)
            {
                if (verbose)
                {
                    Application.ExternalCall("console.log", string.Format("RealTimeAsyncTcpLogger - TrySend: Error - {0}", e.ToString()));
                }
            }
        }

        void HostCallback(IAsyncResult ar)
        {
            try
            { 
                // Only the first IPv4 address returned is used.
                trackingServer = Array.Find(Dns.EndGetHostEntry(ar).AddressList, a => a.AddressFamily == AddressFamily.InterNetwork);

                if (verbose)
                {
                    Application.ExternalCall("console.log", "found ip for tracking server " + trackingServer);
                }

                // Sends the message that triggered the lookup, using the address just stored.
                doSend((string)ar.AsyncState);
            }
            catch (Exception e)
            {
                if (verbose)
                {
                    Application.ExternalCall("console.log", "something broke while trying to get dns entry for trackingserver " + e.ToString());
                }
            }
        }

        void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the socket from the state object.
                var _clientData = (AsyncClientData)ar.AsyncState;
                // After the connect completes, Data is sent with "\n" appended, giving one line
                // per connection.
                var _client = _clientData.Client;

                // Complete the connection.
                _client.EndConnect(ar);

                // Send the tracking data to the remote device.
                Send(_client, string.Format("{0}\n", _clientData.Data));
            }
            catch (Exception e)
            {
                if (verbose)
                {
                    Application.ExternalCall("console.log", string.Format("RealTimeAsyncTcpLogger - ConnectCallback: ERROR - {0}", e.ToString()));
                }
            }
        }

        private static void Send(Socket client, String data)
        {
            // Encoding.ASCII replaces any non-ASCII character with '?', so a message of n
            // characters always becomes n bytes.
            byte[] _byteData = Encoding.ASCII.GetBytes(data);

            client.BeginSend(_byteData, 0, _byteData.Length, 0, new AsyncCallback(SendCallback), client);
        }

        /// <summary>
        /// Completes the send and then ends the connection, since no reply is read. Any error is
        /// only logged.
        /// </summary>
        private static void SendCallback(IAsyncResult ar)
        {
            try
            {
                Socket _client = (Socket)ar.AsyncState;
                int _bytesSent = _client.EndSend(ar);

                // optional for our purpose..no recieval logic needed
                _client.Shutdown(SocketShutdown.Send);
                _client.Close();
            }
            catch (Exception e)
            {
                if (verbose)
                {
                    Application.ExternalCall("console.log", string.Format("RealTimeAsyncTcpLogger - SendCallback: ERROR - {0}", e.ToString()));
                }
            }
        }
    }
}
