/*
 * Delivers each tracking batch over a new TCP connection to the host and port given at
 * construction, adding one trailing newline. Nothing is sent in the editor or when the device
 * reports no network. Any exception during connect or write is caught and ignored, so tracking
 * calls never throw to the game.
 */
using System;
using System.IO;
using System.Net.Sockets;
using UnityEngine;

namespace Assets.Cysavan.AdventureFramework.RealTimeLogger
{
	public class RealTimeTcpLogger : RealTimeLoggerBase
	{
		private string host;
		private int port;
		
		public RealTimeTcpLogger(string host, int port)
		{
			this.host = host;
			this.port = port;
		}

		protected override void TrySend(string trackingingString)
		{
			if(Application.isEditor)
				return;
			
			if(Application.internetReachability == NetworkReachability.NotReachable)
				return;
			
			try
			{
				// Connect to Server.
				TcpClient clientSocket = new TcpClient(host, port);
				NetworkStream dataStream = clientSocket.GetStream();
				StreamWriter writer = new StreamWriter(dataStream);
				
				// The writer is flushed before the socket is closed so the buffered text is
				// written to the stream.
				writer.Write(string.Format("{0}\n",trackingingString));
				writer.Flush();
				
				// Clean up
				clientSocket.Close();
				writer.Close();
			}
			catch(Exception)
			{
			}
		}
	}
}
