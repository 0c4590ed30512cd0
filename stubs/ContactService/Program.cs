// Stand-in for the contact web service (php-bin/app_ContactDorvinex.php) that the contact form
// posts to. It listens on loopback and is reached as the HTTP proxy (http_proxy), so the form keeps
// its address; the form's HTTPS request comes as a CONNECT, which it answers as that host over TLS
// with its own certificate. It appends each request it receives (request line, headers and body:
// the form post, the file upload) to its record file and answers 200 OK.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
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
			Console.WriteLine("Answering TLS as " + Certificate.Subject + " with contact-service.crt beside the stand-in");
			Serve(listener, record);
		}

		private static X509Certificate2 _Certificate;

		/// <summary>
		/// The certificate for www.contact-service.example that TLS is answered with: made by openssl
		/// beside the stand-in on first use, as contact-service.crt (to be trusted by the client) and
		/// contact-service.pfx (with its key).
		/// </summary>
		public static X509Certificate2 Certificate
		{
			get
			{
				string folder = Path.GetDirectoryName(typeof(Program).Assembly.Location);
				if (_Certificate == null && !File.Exists(Path.Combine(folder, "contact-service.pfx")))
				{
					OpenSsl(folder, "req -x509 -newkey rsa:2048 -nodes -days 3650 -keyout contact-service.key -out contact-service.crt " +
					                "-subj /CN=www.contact-service.example -addext subjectAltName=DNS:www.contact-service.example");
					OpenSsl(folder, "pkcs12 -export -in contact-service.crt -inkey contact-service.key -out contact-service.pfx " +
					                "-passout pass:contact-service -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
				}
				return _Certificate ?? (_Certificate = new X509Certificate2(Path.Combine(folder, "contact-service.pfx"), "contact-service"));
			}
		}

		private static void OpenSsl(string folder, string arguments)
		{
			ProcessStartInfo start = new ProcessStartInfo("openssl", arguments) { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardError = true };
			using (Process openssl = Process.Start(start))
			{
				string error = openssl.StandardError.ReadToEnd();
				openssl.WaitForExit();
				if (openssl.ExitCode != 0)
					throw new InvalidOperationException("openssl " + arguments + ": " + error);
			}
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

		private static void Receive(Stream stream, string record)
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
			if (head.ToString().StartsWith("CONNECT "))
			{
				// A tunnel to the service's HTTPS port: the request comes inside it, over TLS.
				Answer(stream, "HTTP/1.1 200 Connection established\r\n\r\n");
				using (SslStream tls = new SslStream(stream))
				{
					tls.AuthenticateAsServer(Certificate);
					Receive(tls, record);
				}
				return;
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

		private static void Answer(Stream stream, string text)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
		}
	}
}
