/*
 * Exercises ContactDorvinexForm end to end: the constructor starts ContactService on a loopback
 * listener, points http_proxy at it and trusts that service's certificate, so the form's HTTPS
 * posts are recorded to received.log. Tests fill the form's private controls through Field, press
 * Send through Invoke or a timer-driven click, and collect each message box's caption through
 * WithDialogs, closing it so the form carries on. Dispose puts back the process-wide proxy,
 * certificate callback and environment variable, which is why these tests share the "Dorvinex"
 * collection and do not run in parallel with it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Dorvinex;
using Xunit;
using static AquaLinkRG.Tests.DorvinexFormTests;

namespace AquaLinkRG.Tests
{
	/// <summary>
	/// The contact form against the contact-service stand-in, reached as the http_proxy on a free
	/// loopback port, whose certificate alone is trusted besides the machine's; message boxes are
	/// read and closed from a timer.
	/// </summary>
	[Collection("Dorvinex")]
	public class ContactDorvinexFormTests : IDisposable
	{
		readonly string _Dir = Path.Combine(Path.GetTempPath(), "contact-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Port 0 lets the OS pick a free port, read back once the listener has started.
		/// </summary>
		readonly TcpListener _Service = new TcpListener(IPAddress.Loopback, 0);
		/// <summary>
		/// The proxy variable and default proxy are process-wide, so they are kept here and
		/// restored in Dispose.
		/// </summary>
		readonly string _Proxy = Environment.GetEnvironmentVariable("http_proxy");
		readonly IWebProxy _DefaultProxy = WebRequest.DefaultWebProxy;
		readonly List<Form> _Forms = new List<Form>();

		string Record { get { return Path.Combine(_Dir, "received.log"); } }

		public ContactDorvinexFormTests()
		{
			Directory.CreateDirectory(_Dir);
			_Service.Start();
			// A background thread, so it cannot hold the test process open; the exceptions caught
			// are those a stopped listener can raise, and they end the thread quietly.
			new Thread(() =>
			{
				try { ContactService.Program.Serve(_Service, Record); }
				catch (SocketException) { }
				catch (ObjectDisposedException) { }
				catch (InvalidOperationException) { }
			}) { IsBackground = true }.Start();
			UseProxy(((IPEndPoint)_Service.LocalEndpoint).Port);
			string service = ContactService.Program.Certificate.GetCertHashString();
			// A certificate passes if it validates normally or if its hash equals the service's
			// own.
			ServicePointManager.ServerCertificateValidationCallback = (s, certificate, chain, errors) =>
				errors == SslPolicyErrors.None || certificate.GetCertHashString() == service;
		}

		public void Dispose()
		{
			// Forms are disposed before the listener stops.
			_Forms.ForEach(f => f.Dispose());
			_Service.Stop();
			ServicePointManager.ServerCertificateValidationCallback = null;
			Environment.SetEnvironmentVariable("http_proxy", _Proxy);
			WebRequest.DefaultWebProxy = _DefaultProxy;
			Directory.Delete(_Dir, true);
		}

		static void UseProxy(int port)
		{
			Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port + "/");
			// The system proxy is read again after the variable changes, so new requests go to
			// this port.
			WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
		}

		ContactDorvinexForm Open(bool allowFileUpload)
		{
			var form = new ContactDorvinexForm { AllowFileUpload = allowFileUpload };
			_Forms.Add(form);
			form.Show();
			// Pumps messages so the form's Shown handler runs before the panel is checked.
			Application.DoEvents();
			// Shown asked the wininet stand-in, which counts the proxy as a connection.
			Assert.True(Field<Panel>(form, "_ContactDorvinexPnl").Enabled);
			return form;
		}

		static void Fill(Form form, string name, string message)
		{
			Field<TextBox>(form, "_NameTxt").Text = name;
			Field<TextBox>(form, "_CompanyNameTxt").Text = "Lab Co";
			Field<TextBox>(form, "_EmailTxt").Text = "ann@lab.example";
			// Ten digits; the mask formats them as "(555) 010-0123", which is what gets posted.
			Field<MaskedTextBox>(form, "_TelephoneMsk").Text = "5550100123";
			Field<RichTextBox>(form, "_MessageRTB").Text = message;
		}

		/// <summary>
		/// Presses Send and returns the captions of the message boxes it showed.
		/// </summary>
		static List<string> Send(Form form)
		{
			var captions = new List<string>();
			// Each box is recorded by caption and then closed, so the click handler can return.
			WithDialogs(() => Invoke(form, "SendBtn_Click"), box => { captions.Add(box.Text); box.Close(); }, form);
			return captions;
		}

		[Fact]
		public void MessageAndChosenFileReachTheService()
		{
			string file = Path.Combine(_Dir, "reading.csv");
			File.WriteAllText(file, "aw,0.512");
			var form = Open(true);
			Assert.True(Field<Button>(form, "_BrowseBtn").Visible);
			Fill(form, "Ann Lee", "Readings drift & jump");
			Field<TextBox>(form, "_FileTxt").Text = file;

			// A successful send shows no message box.
			Assert.Empty(Send(form));

			// Split at "POST ": the first request carries the form fields, the second the file.
			string[] requests = File.ReadAllText(Record).Split(new[] { "POST " }, StringSplitOptions.RemoveEmptyEntries);
			Assert.Equal(2, requests.Length);
			// Each came through a tunnel, over TLS: a plain proxy request names the whole address.
			Assert.All(requests, r => Assert.StartsWith("/php-bin/app_ContactDorvinex.php ", r));
			Assert.All(requests, r => Assert.Contains("Host: www.contact-service.example\r\n", r));
			// The body starts after the blank line ending the headers.
			string body = requests[0].Substring(requests[0].IndexOf("\r\n\r\n") + 4).Trim();
			// Form-encoded: '+' is turned into a space before unescaping, and the '&' in the
			// message arrives escaped, so the split on '&' keeps it whole.
			var fields = body.Split('&').Select(p => p.Split('=')).ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1].Replace('+', ' ')));
			Assert.EndsWith(": Give Feedback", fields["EmailSubject"]);
			Assert.Equal("Ann Lee", fields["Name"]);
			Assert.Equal("Lab Co", fields["CompanyName"]);
			Assert.Equal("ann@lab.example", fields["Email"]);
			Assert.Equal("(555) 010-0123", fields["Telephone"]);
			Assert.Equal("No response necessary", fields["RespondVia"]);
			Assert.Equal("Readings drift & jump", fields["Message"]);
			Assert.Contains("filename=\"reading.csv\"", requests[1]);
			Assert.Contains("aw,0.512", requests[1]);
		}

		[Fact]
		public void EmptyNameOrMessageIsRefusedAndTheFormStaysThenSendClosesItWithOK()
		{
			// Opened as a dialog and Send clicked as a user does: each click gets its own fill.
			var form = new ContactDorvinexForm();
			_Forms.Add(form);
			// One fill per click: name empty, message empty, then both set.
			var fills = new Queue<string[]>(new[] { new[] { "", "Hello" }, new[] { "Ann", "" }, new[] { "Ann", "Hello" } });
			var captions = new List<string>();
			var postedBefore = new List<bool>();
			DialogResult result = DialogResult.None;
			using (var clicker = new System.Windows.Forms.Timer { Interval = 100 })
			{
				clicker.Tick += (s, e) =>
				{
					// Clicks only while fills remain and the form is shown with its panel enabled.
					if (fills.Count == 0 || !form.Visible || !Field<Panel>(form, "_ContactDorvinexPnl").Enabled)
						return;
					// Checked before each click, so three falses mean the two refused sends posted
					// nothing.
					postedBefore.Add(File.Exists(Record));
					string[] fill = fills.Dequeue();
					Fill(form, fill[0], fill[1]);
					Field<Button>(form, "_SendBtn").PerformClick();
				};
				clicker.Start();
				// ShowDialog blocks here while the timer clicks, until a send succeeds and closes
				// the form.
				WithDialogs(() => result = form.ShowDialog(), box => { captions.Add(box.Text); box.Close(); }, form);
			}
			Assert.Equal(new[] { "Name field is empty", "Message field is empty" }, captions);
			Assert.Equal(new[] { false, false, false }, postedBefore);
			Assert.Equal(DialogResult.OK, result);
			// One POST only, since no file was chosen.
			Assert.Single(File.ReadAllText(Record).Split(new[] { "POST " }, StringSplitOptions.RemoveEmptyEntries));
		}

		[Fact]
		public void UnreachableServiceShowsTransmissionFailed()
		{
			// Starting and stopping a listener on port 0 yields a loopback port with nothing
			// listening, so connections to the proxy are refused.
			var closed = new TcpListener(IPAddress.Loopback, 0);
			closed.Start();
			int port = ((IPEndPoint)closed.LocalEndpoint).Port;
			closed.Stop();
			UseProxy(port);
			var form = Open(false);
			Fill(form, "Ann", "Hello");
			// The failure yields exactly one box, "Transmission Failed".
			Assert.Equal(new[] { "Transmission Failed" }, Send(form));
		}
	}
}
