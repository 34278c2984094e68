using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Configuration;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TALNENOR.Tests
{
	/// <summary>
	/// Test helper: a small SMTP listener on loopback that accepts every message (and any AUTH
	/// LOGIN/PLAIN account) and keeps it, so tests can look for what the code sent.
	/// </summary>
	public sealed class SmtpListener
	{
		public sealed class Message
		{
			public string From, User, Data;
			public readonly List<string> To = new List<string>();
		}

		public readonly int Port;
		private static SmtpListener _default;
		private readonly TcpListener _listener;
		private readonly List<Message> _messages = new List<Message>();

		/// <summary>
		/// The listener on the port of the tests' system.net/mailSettings (the e-mail section names the same).
		/// </summary>
		public static SmtpListener Default
		{
			get
			{
				lock (typeof(SmtpListener))
					return _default ?? (_default = new SmtpListener(((SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp")).Network.Port));
			}
		}

		public SmtpListener(int port)
		{
			Port = port;
			_listener = new TcpListener(IPAddress.Loopback, port);
			_listener.Start();
			new Thread(() => { while (true) { TcpClient c = _listener.AcceptTcpClient(); ThreadPool.QueueUserWorkItem(_ => Serve(c)); } }) { IsBackground = true }.Start();
		}

		/// <summary>
		/// The messages received so far whose text contains marker.
		/// </summary>
		public List<Message> Received(string marker)
		{
			lock (_messages) return _messages.FindAll(m => m.Data.Contains(marker));
		}

		/// <summary>
		/// A loopback port that nothing listens on: a send there is refused.
		/// </summary>
		public static int ClosedPort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		private void Serve(TcpClient client)
		{
			using (client)
			{
				StreamReader r = new StreamReader(client.GetStream(), Encoding.ASCII);
				StreamWriter w = new StreamWriter(client.GetStream(), Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
				w.WriteLine("220 localhost");
				Message m = new Message();
				string line;
				while ((line = r.ReadLine()) != null)
				{
					string cmd = line.ToUpperInvariant();
					if (cmd.StartsWith("EHLO")) { w.WriteLine("250-localhost"); w.WriteLine("250 AUTH LOGIN PLAIN"); }
					else if (cmd.StartsWith("AUTH LOGIN")) { w.WriteLine("334 VXNlcm5hbWU6"); m.User = Decode(r.ReadLine()); w.WriteLine("334 UGFzc3dvcmQ6"); r.ReadLine(); w.WriteLine("235 ok"); }
					else if (cmd.StartsWith("AUTH PLAIN ")) { m.User = Decode(line.Substring(11)).Split('\0')[1]; w.WriteLine("235 ok"); }
					else if (cmd.StartsWith("MAIL FROM:")) { m.From = line.Substring(10).Trim(' ', '<', '>'); w.WriteLine("250 ok"); }
					else if (cmd.StartsWith("RCPT TO:")) { m.To.Add(line.Substring(8).Trim(' ', '<', '>')); w.WriteLine("250 ok"); }
					else if (cmd == "DATA")
					{
						w.WriteLine("354 end with .");
						StringBuilder data = new StringBuilder();
						while ((line = r.ReadLine()) != null && line != ".") data.AppendLine(line);
						m.Data = data.ToString();
						lock (_messages) _messages.Add(m);
						m = new Message { User = m.User };
						w.WriteLine("250 queued");
					}
					else if (cmd == "QUIT") { w.WriteLine("221 bye"); break; }
					else w.WriteLine("250 ok");
				}
			}
		}

		private static string Decode(string s)
		{
			return Encoding.UTF8.GetString(Convert.FromBase64String(s.Trim()));
		}
	}
}
