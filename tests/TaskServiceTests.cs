/*
 * Drives the background task service end to end. Each test hands RunTasks one task code with a
 * pipe-separated settings string, or starts and stops the service through its non-public lifecycle
 * methods by reflection. It then checks the effects in the database, in the trace output or in the
 * mail caught by the shared SMTP listener. Markers from EmailRows make each test's rows and mail
 * findable among those of other tests that share the database and the listener. The Email
 * collection keeps these tests from running in parallel with other tests in that collection.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using TALNENOR.DOT.TaskService;
using TALNENOR.DOT.TaskService.Task;
using Xunit;

namespace TALNENOR.Tests
{
	[Collection("Email")]
	public class TaskServiceTests
	{
		/// <summary>
		/// One listener is shared by every test, so mail is always looked up by a marker rather
		/// than by count.
		/// </summary>
		private static readonly SmtpListener Smtp = SmtpListener.Default;
		/// <summary>
		/// A settings suffix that starts with the pipe separating settings, so it must follow a
		/// task's own settings. It names a recipient, a sender and the loopback SMTP server.
		/// </summary>
		private const string Mail = "|EMAIL=ops@localhost|FROMEMAIL=ts@localhost|EMAILSERVER=127.0.0.1";

		/// <summary>
		/// The task code is the collection key and its settings string is the value. The assertions
		/// after each Run rely on RunTasks having finished the task when it returns.
		/// </summary>
		private static void Run(string code, string settings)
		{
			new BackgroundTaskService().RunTasks(new NameValueCollection { { code, settings } });
		}

		/// <summary>
		/// Finds a non-public instance method by name and invokes it. A misspelt name makes
		/// GetMethod return null, so the call fails with NullReferenceException. An exception
		/// thrown inside the method arrives wrapped in TargetInvocationException.
		/// </summary>
		private static void Call(BackgroundTaskService service, string method, params object[] args)
		{
			typeof(BackgroundTaskService).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, args);
		}

		[Fact]
		public void Start_EachTickRunsTheConfiguredTasks_AndAFailingTaskDoesNotStopTheNext()
		{
			// The count of tick rows is the evidence that a tick ran: the count taken before start
			// is compared with the count after stop.
			EmailRows.Sql("CREATE TABLE IF NOT EXISTS TaskServiceTick (TickDt DATETIME NOT NULL)");
			Func<int> ticks = () => Convert.ToInt32(EmailRows.Sql("SELECT COUNT(*) FROM TaskServiceTick"));
			int before = ticks();
			// Trace output is captured so that the failures of the other tasks in the tick can be
			// checked after the service stops.
			StringTraceListener log = new StringTraceListener();
			Trace.Listeners.Add(log);
			BackgroundTaskService service = new BackgroundTaskService();
			try
			{
				// OnStart takes the service's argument array; an empty one is passed.
				Call(service, "OnStart", new object[] { new string[0] });
				// Polls every 200 ms for at most 100 rounds, about 20 seconds, and leaves as soon
				// as a new tick row appears.
				for (int i = 0; i < 100 && ticks() == before; i++) Thread.Sleep(200);
				Call(service, "OnStop");
			}
			finally { Trace.Listeners.Remove(log); }

			Assert.True(ticks() > before);
			// A task whose SMTP send fails and a task with no settings are each logged with their
			// reason, yet the tick still reached the tick table, so one failure does not stop the
			// tasks after it.
			Assert.Contains("[BackgroundTask] Background Task Error: Task SQLwithEmail.Unreachable failed", log.Text);
			Assert.Contains("System.Net.Mail.SmtpException", log.Text);
			Assert.Contains("[BackgroundTask] Background Task Error: Task ServiceCheck.NoSettings failed", log.Text);
			Assert.Contains("One or more required setting are missing; Server, Services, Email", log.Text);
		}

		[Fact]
		public void MAIL_SendsTheQueueAndRecordsEachRecipientAndMessage()
		{
			// Only the first message carries the marker searched for below. The second message
			// only checks how IsSent is set when every recipient succeeds.
			string marker = EmailRows.Marker();
			// The recipient rows read below come back in the order given here: the row for the
			// string that is not an address fails with an error message, and the last row is sent
			// without one.
			int id = EmailRows.Message("s " + marker, "HTML", "<b>b</b>", "not an address", "", "a@localhost");
			int allSent = EmailRows.Message("s " + EmailRows.Marker(), "TEXT", "b", "b@localhost");

			Run("MAIL", "");

			// Only one real address reaches the server, so exactly one marked message arrives. Its
			// sender is TaskService@localhost although this test names no sender.
			SmtpListener.Message sent = Assert.Single(Smtp.Received(marker));
			Assert.Equal(new[] { "a@localhost" }, sent.To);
			Assert.Equal("TaskService@localhost", sent.From);
			Assert.Contains("text/html", sent.Data);
			// Recipient rows are read back through the email subsystem's manager.
			DataTable r = new DOT.EmailSubSystem.Model.EmailManager().GetEmailRecipientsForEmail(id).Tables[0];
			Assert.False(Convert.ToBoolean(r.Rows[0]["IsSent"]));
			Assert.NotEqual("", r.Rows[0]["ErrorMsg"]);
			Assert.True(Convert.ToBoolean(r.Rows[1]["IsSent"]));
			Assert.True(Convert.ToBoolean(r.Rows[2]["IsSent"]));
			Assert.Equal("", r.Rows[2]["ErrorMsg"]);
			// A message is marked sent only when no recipient failed, whichever came last.
			Assert.Equal(0, Convert.ToInt32(EmailRows.Sql("SELECT IsSent FROM EmailMessage WHERE Email_ID = @p0 AND ProcessedDt IS NOT NULL", id)));
			Assert.Equal(1, Convert.ToInt32(EmailRows.Sql("SELECT IsSent FROM EmailMessage WHERE Email_ID = @p0 AND ProcessedDt IS NOT NULL", allSent)));
		}

		[Fact]
		public void PURG_RunsThePurgeSqlOnTheTaskDatabase()
		{
			string marker = EmailRows.Marker();
			// A soft-deleted template tagged with the marker, so the purge statement below touches
			// only this row.
			EmailRows.Sql("INSERT INTO EmailTemplate (Title, Type, SubjectText, DelDt) VALUES (@p0, 'X', 's', NOW())", marker);

			// PurgeUSP holds the SQL text the task runs on its database. The marker is written
			// into the text so that the statement matches the row inserted above.
			Run("PURG", "PurgeUSP=DELETE FROM EmailTemplate WHERE DelDt IS NOT NULL AND Title = '" + marker + "'");

			Assert.Equal(0, Convert.ToInt32(EmailRows.Sql("SELECT COUNT(*) FROM EmailTemplate WHERE Title = @p0", marker)));
		}

		[Fact]
		public void SQLwithEmail_MailsTheQueryResultOnlyWhenRowZeroSaysSo()
		{
			string yes = EmailRows.Marker(), no = EmailRows.Marker();

			// Row zero holds the condition, the subject and the body. Here 1 = 1 is true, and the
			// two comma-separated recipients receive one message addressed to both.
			Run("SQLwithEmail", "SQL=SELECT 1 = 1, 'subject " + yes + "', '<p>a=b</p>'|EMAIL=a@localhost,b@localhost|FROMEMAIL=ts@localhost|EMAILSERVER=127.0.0.1");
			// 1 = 0 is false, so no mail with the second marker may arrive.
			Run("SQLwithEmail", "SQL=SELECT 1 = 0, 'subject " + no + "', 'b'" + Mail);

			SmtpListener.Message sent = Assert.Single(Smtp.Received(yes));
			Assert.Equal(new[] { "a@localhost", "b@localhost" }, sent.To);
			Assert.Contains("<p>a=b</p>", sent.Data);
			Assert.Empty(Smtp.Received(no));
		}

		[Fact]
		public void HTTPWakeUp_RequestsTheUrlAndLogsTheResponse()
		{
			string marker = EmailRows.Marker(), requested = null;
			// The port comes from ClosedPort and is then taken by the HTTP listener.
			int port = SmtpListener.ClosedPort();
			HttpListener http = new HttpListener();
			http.Prefixes.Add("http://127.0.0.1:" + port + "/");
			http.Start();
			// Serves exactly one request. It records the path and answers with a five-byte body,
			// which is why the log line below shows Length = 5.
			Thread server = new Thread(() =>
			{
				HttpListenerContext ctx = http.GetContext();
				requested = ctx.Request.Url.AbsolutePath;
				byte[] body = Encoding.UTF8.GetBytes("awake");
				ctx.Response.ContentLength64 = body.Length;
				ctx.Response.OutputStream.Write(body, 0, body.Length);
				ctx.Response.Close();
			});
			server.Start();
			StringTraceListener log = new StringTraceListener();
			Trace.Listeners.Add(log);
			// The whole settings string is the URL, with no key name. The finally block waits up
			// to 5 seconds for the server thread so that requested is set before it is read.
			try { Run("HTTPWakeUp", "http://127.0.0.1:" + port + "/" + marker); }
			finally { Trace.Listeners.Remove(log); server.Join(5000); http.Close(); }

			Assert.Equal("/" + marker, requested);
			Assert.Contains("[TALNENOR.DOT.Model.TaskService.Task.HTTPWakeUpTask] HTTPWakeUpTask Response: ResponseSwitch = Off\nLength = 5", log.Text);
		}

		[Fact]
		public void EventLogCheck_MailsTemplate27PerEntry_AndTemplate28OncePastTheLimit()
		{
			// The source name is T plus the first 12 marker characters, and the event store is a
			// fresh temporary directory, so no entries from earlier runs are seen.
			string marker = EmailRows.Marker(), source = "T" + marker.Substring(0, 12), store = Path.Combine(Path.GetTempPath(), "eventlog-" + marker);
			// This variable points the runtime's event log at a local store in that directory.
			Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + store);
			EventLog.CreateEventSource(source, "Application");
			// Four errors and one warning are written. With TYPE=Error the warning must not be
			// mailed.
			for (int i = 1; i <= 4; i++) EventLog.WriteEntry(source, "entry " + i + " " + marker, EventLogEntryType.Error);
			EventLog.WriteEntry(source, "warning " + marker, EventLogEntryType.Warning);

			// RETURNLIMIT=2 caps the per-entry mails at two and adds one mail saying that the
			// limit was passed, three messages in all.
			Run("EventLogCheck", "EVENTLOG=Application|SERVER=.|SOURCE=" + source + "|TYPE=Error|CATEGORY=Any|RETURNLIMIT=2" + Mail);
			// The store is removed before the asserts, so a failing assert does not leave it
			// behind.
			Directory.Delete(store, true);

			// The subject is read from the fourth line of each message's raw data, which depends
			// on the order in which the SMTP client writes its headers.
			string[] subjects = Array.ConvertAll(Smtp.Received(marker).ToArray(), m => m.Data.Split('\n')[3].Trim());
			Assert.Equal(new[] { "Subject: Error from " + source + " in Application on .", "Subject: Error from " + source + " in Application on .", "Subject: More than 2 entries in Application on ." }, subjects);
			// Entries are mailed newest first: the second mail holds entry 3, and the limit mail
			// carries entry 2.
			Assert.Contains("entry 3 " + marker, Smtp.Received(marker)[1].Data);
			Assert.Contains("entry 2 " + marker, Smtp.Received(marker)[2].Data);
		}

		[Fact]
		public void EventLogCheck_ListsWithSpacesAfterCommas_AndNoFromEmail()
		{
			string marker = EmailRows.Marker(), source = "T" + marker.Substring(0, 12), store = Path.Combine(Path.GetTempPath(), "eventlog-" + marker);
			Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + store);
			EventLog.CreateEventSource(source, "Application");
			EventLog.WriteEntry(source, "warning " + marker, EventLogEntryType.Warning);

			// Lists with a space after each comma must still match. SOURCE names another source
			// and then this one, and TYPE includes Warning, so the one warning is mailed. No
			// FROMEMAIL is given.
			Run("EventLogCheck", "EVENTLOG=Application|SERVER=.|SOURCE=Other, " + source + "|TYPE=Error, Warning|CATEGORY=Any|EMAIL=ops@localhost|EMAILSERVER=127.0.0.1");
			Directory.Delete(store, true);

			// Without FROMEMAIL the sender falls back to TaskService@localhost.
			Assert.Equal("TaskService@localhost", Assert.Single(Smtp.Received(marker)).From);
		}

		[Fact]
		public void ServiceCheck_MailsTemplate26ForAServiceThatDoesNotRunHere()
		{
			string marker = EmailRows.Marker();

			// A service named from the marker does not exist on this machine, so it is reported
			// Stopped. The other listed service is expected to be running here, so only one
			// message arrives.
			Run("ServiceCheck", "SERVER=host" + marker + "|SERVICES=mariadbd,svc" + marker + Mail);

			SmtpListener.Message sent = Assert.Single(Smtp.Received(marker));
			Assert.Contains("Subject: svc" + marker + " is Stopped (task server All on ", sent.Data);
			Assert.Contains("The service svc" + marker + " (svc" + marker + ") on host" + marker + " is Stopped.", sent.Data);
		}

		[Fact]
		public void ServiceCheck_ListWithSpacesAfterCommas_AndNoFromEmail()
		{
			string marker = EmailRows.Marker();

			// The missing service comes first and is followed by ", ". If the space were kept in
			// the second name, that name would also be reported, and Assert.Single would fail.
			Run("ServiceCheck", "SERVER=host" + marker + "|SERVICES=svc" + marker + ", mariadbd|EMAIL=ops@localhost|EMAILSERVER=127.0.0.1");

			SmtpListener.Message sent = Assert.Single(Smtp.Received(marker));
			Assert.Equal("TaskService@localhost", sent.From);
			Assert.Contains("Subject: svc" + marker + " is Stopped", sent.Data);
		}

		[Fact]
		public void AppPoolStatus_MailsTemplate38ForAPoolThatDoesNotRunHere()
		{
			string marker = EmailRows.Marker();

			Run("AppPoolStatus", "SERVER=host" + marker + "|APPPOOLS=mariadbd,pool" + marker + Mail);

			SmtpListener.Message sent = Assert.Single(Smtp.Received(marker));
			Assert.Contains("Subject: Application pool pool" + marker + " on host" + marker + " is Stopped", sent.Data);
			// The mail quotes the whole APPPOOLS setting as written, inside the parentheses after
			// "watching".
			Assert.Contains("(watching mariadbd,pool" + marker + ")", sent.Data);
		}

		[Fact]
		public void AppPoolStatus_ListWithSpacesAfterCommas_AndNoFromEmail()
		{
			string marker = EmailRows.Marker();

			// As with services, an untrimmed second pool name would produce a second mail and fail
			// Assert.Single.
			Run("AppPoolStatus", "SERVER=host" + marker + "|APPPOOLS=pool" + marker + ", mariadbd|EMAIL=ops@localhost|EMAILSERVER=127.0.0.1");

			SmtpListener.Message sent = Assert.Single(Smtp.Received(marker));
			Assert.Equal("TaskService@localhost", sent.From);
			Assert.Contains("Subject: Application pool pool" + marker + " on host" + marker + " is Stopped", sent.Data);
		}

		[Fact]
		public void Tasks_EachObjectGetsItsOwnInstanceID()
		{
			// Two task objects of different types must not share an InstanceID.
			Assert.NotEqual(new SQLTask().InstanceID, new MAILTask().InstanceID);
		}
	}
}
