// Stand-in for the outside FlawlessCode single-instance library (not served by any registry).
// The first instance of a program holds a loopback port derived from its Guid; a later instance
// finds the port taken, so it knows it is not first, and hands its arguments over that port.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace FlawlessCode
{
	public class ArgumentsReceivedEventArgs : EventArgs
	{
		public string[] Args { get; set; }
	}

	public class SingleInstance : IDisposable
	{
		private readonly int _Port;
		private TcpListener _Listener;

		public event EventHandler<ArgumentsReceivedEventArgs> ArgumentsReceived;

		public SingleInstance(Guid identifier)
		{
			// 20000-31999 stays below the range the system hands out for port 0 and outgoing connections.
			_Port = 20000 + (int)((uint)identifier.GetHashCode() % 12000);
			try
			{
				_Listener = new TcpListener(IPAddress.Loopback, _Port);
				_Listener.Start();
			}
			catch (SocketException)
			{
				_Listener = null;
			}
		}

		public bool IsFirstInstance
		{
			get { return _Listener != null; }
		}

		public void ListenForArgumentsFromSuccessiveInstances()
		{
			TcpListener listener = _Listener;
			Thread thread = new Thread(() =>
			{
				try
				{
					while (true)
					{
						using (TcpClient client = listener.AcceptTcpClient())
						using (StreamReader reader = new StreamReader(client.GetStream()))
						{
							List<string> args = new List<string>();
							string line;
							while ((line = reader.ReadLine()) != null)
								args.Add(line);
							EventHandler<ArgumentsReceivedEventArgs> handler = ArgumentsReceived;
							if (handler != null)
								handler(this, new ArgumentsReceivedEventArgs { Args = args.ToArray() });
						}
					}
				}
				catch (SocketException) { }
				catch (ObjectDisposedException) { }
				catch (InvalidOperationException) { }
			});
			thread.IsBackground = true;
			thread.Start();
			// At exit Mono would tear the socket down under the blocked Accept, which then throws;
			// stopping the listener first ends the thread cleanly.
			AppDomain.CurrentDomain.ProcessExit += (sender, e) => Dispose();
		}

		public void PassArgumentsToFirstInstance(string[] arguments)
		{
			using (TcpClient client = new TcpClient())
			{
				client.Connect(IPAddress.Loopback, _Port);
				using (StreamWriter writer = new StreamWriter(client.GetStream()))
					foreach (string argument in arguments)
						writer.WriteLine(argument);
			}
		}

		public void Dispose()
		{
			if (_Listener != null)
				_Listener.Stop();
			_Listener = null;
		}
	}
}
