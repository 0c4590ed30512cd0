// Stand-in for the contact web service (php-bin/app_ContactDorvinex.php) that the contact form
// posts to. It listens on loopback and is reached as the HTTP proxy (http_proxy), so the form keeps
// its address; it appends each request it receives (request line, headers and body: the form post,
// the file upload) to its record file and answers 200 OK.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ContactService
{
	public static class Program
	{
		/// <summary>
		/// ContactService [port] [record file]: port 0 takes a free one; the record file defaults to
		/// contact-service.log in the current folder.
		/// </summary>
		public static void Main(string[] args)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, args.Length > 0 ? int.Parse(args[0]) : 8080);
			string record = Path.GetFullPath(args.Length > 1 ? args[1] : "contact-service.log");
			listener.Start();
			Console.WriteLine("Listening on http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/, recording to " + record);
			Serve(listener, record);
		}

		/// <summary>
		/// Answers one request per connection until the listener is stopped.
		/// </summary>
		public static void Serve(TcpListener listener, string record)
		{
			while (true)
				using (TcpClient client = listener.AcceptTcpClient())
					Receive(client.GetStream(), record);
		}

		private static void Receive(NetworkStream stream, string record)
		{
			// The head ends at the first blank line; the body is Content-Length bytes after it.
			StringBuilder head = new StringBuilder();
			while (!head.ToString().EndsWith("\r\n\r\n"))
			{
				int b = stream.ReadByte();
				if (b < 0)
					return;
				head.Append((char)b);
			}
			int length = 0;
			foreach (string line in head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
					length = int.Parse(line.Substring(15).Trim());
				else if (line.StartsWith("Expect:", StringComparison.OrdinalIgnoreCase) && line.Contains("100-continue"))
					Answer(stream, "HTTP/1.1 100 Continue\r\n\r\n");
			}
			byte[] body = new byte[length];
			for (int read = 0; read < length; )
			{
				int n = stream.Read(body, read, length - read);
				if (n == 0)
					return;
				read += n;
			}
			using (FileStream file = new FileStream(record, FileMode.Append, FileAccess.Write))
			{
				byte[] text = Encoding.ASCII.GetBytes(head.ToString());
				file.Write(text, 0, text.Length);
				file.Write(body, 0, body.Length);
				file.Write(new byte[] { 13, 10 }, 0, 2);
			}
			Answer(stream, "HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
		}

		private static void Answer(NetworkStream stream, string text)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
		}
	}
}
