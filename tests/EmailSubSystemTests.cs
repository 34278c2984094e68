/*
 * Tests the e-mail subsystem end to end. Messages go to a local SMTP listener and are found again
 * by a random marker put in their subject, while queue and template rows are set up in the
 * database through EmailRows. The SMTP delivery system is built either from configuration or from
 * a Hashtable of settings. EmailManager sends directly, sends through the configured provider, and
 * manages templates and the send queue. The "Email" collection keeps xUnit from running these
 * tests alongside others in that collection.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Net.Mail;
using System.Security.Principal;
using System.Threading;
using Microsoft.Practices.EnterpriseLibrary.Data;
using TALNENOR.DOT.EmailSubSystem;
using TALNENOR.DOT.EmailSubSystem.Model;
using Xunit;

namespace TALNENOR.Tests
{
	/// <summary>
	/// Rows for the e-mail tables, set up by parameterized SQL (@p0, @p1, ...).
	/// </summary>
	internal static class EmailRows
	{
		public static object Sql(string sql, params object[] values)
		{
			Database db = DatabaseFactory.CreateDatabase("TALNENOR.DOT.EmailDeliverySystem.DBConn");
			DbCommand cmd = db.GetSqlStringCommand(sql);
			for (int i = 0; i < values.Length; i++)
				db.AddInParameter(cmd, "@p" + i, values[i] is int ? DbType.Int32 : values[i] is bool ? DbType.Boolean : DbType.String, values[i]);
			return db.ExecuteScalar(cmd);
		}

		public static int Message(string subject, string format, string body, params string[] recipients)
		{
			// The insert and SELECT LAST_INSERT_ID() run as one command, so ExecuteScalar hands
			// back the new Email_ID, and every recipient row then points at it.
			int id = Convert.ToInt32(Sql("INSERT INTO EmailMessage (FromAddress, Subject, Format, Body) VALUES ('', @p0, @p1, @p2); SELECT LAST_INSERT_ID()", subject, format, body));
			foreach (string to in recipients)
				Sql("INSERT INTO EmailRecipient (Email_ID, EmailAddress) VALUES (@p0, @p1)", id, to);
			return id;
		}

		public static string Marker()
		{
			// Thirty-two hex digits with no dashes, put into a subject so the listener can pick
			// out this one message.
			return Guid.NewGuid().ToString("N");
		}
	}

	[Collection("Email")]
	public class EmailSubSystemTests
	{
		private static readonly SmtpListener Smtp = SmtpListener.Default;

		private static SmtpListener.Message One(string marker)
		{
			// Fails unless exactly one received message carries the marker, which also catches a
			// message sent twice.
			return Assert.Single(Smtp.Received(marker));
		}

		[Fact]
		public void FromConfig_EveryOverloadOfTheSmtpSystemSendsWithTheConfiguredAccount()
		{
			IEmailDeliverySystem es = EmailDeliverySystem.FromConfig();
			Assert.IsType<SMTPEmailDeliverySystem>(es);
			Assert.Equal("TaskService@localhost", es.FromEmailAddr);
			string[] m = { EmailRows.Marker(), EmailRows.Marker(), EmailRows.Marker(), EmailRows.Marker(), EmailRows.Marker(), EmailRows.Marker(), EmailRows.Marker() };

			es.SendMail("to0@localhost", "s " + m[0], "b");
			es.SendMail("to1@localhost", "s " + m[1], "<b>b</b>", "HTML");
			es.SendMail("from2@localhost", "to2@localhost", "s " + m[2], "b", "TEXT");
			es.SendMail("from3@localhost", "to3@localhost", "cc3@localhost", "", "s " + m[3], "b", "TEXT");
			// The final true marks this message urgent. m[6] passes no such flag and must lack the
			// header.
			es.SendMail("from4@localhost", "to4@localhost", "", "bcc4@localhost", "", "s " + m[4], "b", "TEXT", true);
			es.SendMail(new MailMessage("from5@localhost", "to5@localhost", "s " + m[5], "b"));
			es.SendMail("from6@localhost", "to6@localhost", "", "", "reply6@localhost", "s " + m[6], "b", "TEXT");

			// The overloads that take no sender use FromEmailAddr from the configuration, and the
			// others send From exactly as given.
			Assert.Equal("TaskService@localhost", One(m[0]).From);
			Assert.Contains("text/plain", One(m[0]).Data);
			Assert.Contains("text/html", One(m[1]).Data);
			Assert.Equal("from2@localhost", One(m[2]).From);
			// The listener's recipient list holds the CC address, and for m[4] the BCC address,
			// after the To address.
			Assert.Equal(new[] { "to3@localhost", "cc3@localhost" }, One(m[3]).To);
			Assert.Equal(new[] { "to4@localhost", "bcc4@localhost" }, One(m[4]).To);
			Assert.Contains("Priority: urgent", One(m[4]).Data);
			Assert.DoesNotContain("Reply-To:", One(m[4]).Data);
			Assert.Contains("Reply-To: reply6@localhost", One(m[6]).Data);
			Assert.DoesNotContain("Priority: urgent", One(m[6]).Data);
			// Every overload authenticates with the configured account, whatever sender it names.
			for (int i = 0; i < m.Length; i++) Assert.Equal("TALNENOR", One(m[i]).User);
		}

		[Fact]
		public void FromConfig_WithoutTheSection_GivesASystemThatThrowsNotConfigured()
		{
			Exception error = null;
			// The system is cached per thread, so a fresh thread reads the missing section.
			Thread t = new Thread(() =>
			{
				try { EmailDeliverySystem.FromConfig("TALNENOR/NoSuchSection").SendMail("to@localhost", "s", "b"); }
				catch (Exception ex) { error = ex; }
			});
			t.Start();
			t.Join();
			// A missing section does not fail in FromConfig itself; the returned system throws on
			// its first send.
			Assert.IsType<NotImplementedException>(error);
			Assert.Equal("Email Delivery System not configured!", error.Message);
		}

		[Fact]
		public void Settings_ATimeoutAbove32767msIsKept_AndOneThatFailsToConvertThrows()
		{
			string marker = EmailRows.Marker();
			// 60000 is above Int16's 32767, and the test checks that SendTimeOut keeps it
			// unchanged.
			Hashtable settings = new Hashtable { { "EmailServer", "127.0.0.1" }, { "Port", Smtp.Port.ToString() }, { "SendTimeOut", "60000" }, { "FromEmailAddr", "long@localhost" }, { "SysUser", "u" }, { "SysPwd", "p" } };
			SMTPEmailDeliverySystem es = new SMTPEmailDeliverySystem(settings);
			es.SendMail("to@localhost", "s " + marker, "b");
			Assert.Equal(60000, es.SendTimeOut);
			Assert.Equal("long@localhost", One(marker).From);

			settings["Port"] = Smtp.Port;
			// The settings are read as strings, so with Port as a boxed int the constructor throws
			// InvalidCastException.
			Assert.Throws<InvalidCastException>(() => new SMTPEmailDeliverySystem(settings));
		}

		[Fact]
		public void SendToARefusedServer_ThrowsAndLogsTheError()
		{
			string marker = EmailRows.Marker();
			// ClosedPort gives a port with nothing listening, so the connection is refused.
			Hashtable settings = new Hashtable { { "EmailServer", "127.0.0.1" }, { "Port", SmtpListener.ClosedPort().ToString() }, { "SysUser", "u" }, { "SysPwd", "p" } };
			StringTraceListener log = new StringTraceListener();
			// The listener is removed in finally, so later tests don't write into it even when an
			// assert fails.
			Trace.Listeners.Add(log);
			try
			{
				Assert.Throws<SmtpException>(() => new SMTPEmailDeliverySystem(settings).SendMail("to@localhost", marker, "b"));
				Assert.Throws<SmtpException>(() => new EmailManager().SendEmailDirect("127.0.0.1", SmtpListener.ClosedPort(), 0, "", "", new MailMessage("f@localhost", "to@localhost", marker, "b")));
			}
			finally { Trace.Listeners.Remove(log); }
			// The logged line names the recipient of the failed message.
			Assert.Contains("[EmailDelivery]", log.Text);
			Assert.Contains("An Error was encountered sending a email message: support@district.example to to@localhost", log.Text);
		}

		[Fact]
		public void SendEmailNow_SendsThroughTheProvider_AndThePolicyRethrowsABadAddress()
		{
			string m0 = EmailRows.Marker(), m1 = EmailRows.Marker();
			EmailManager mgr = new EmailManager();
			mgr.SendEmailNow("from@localhost", "From", "to@localhost", "s " + m0, "<b>b</b>", true);
			// This overload adds a reply-to address and a final true that sets urgent priority.
			// The boolean before it chooses HTML or plain text.
			mgr.SendEmailNow("from@localhost", "From", "to@localhost", "reply@localhost", "s " + m1, "b", false, true);

			Assert.Contains("text/html", One(m0).Data);
			Assert.Equal("TALNENOR", One(m0).User);
			Assert.Contains("text/plain", One(m1).Data);
			Assert.Contains("Priority: urgent", One(m1).Data);
			Assert.Contains("Reply-To: reply@localhost", One(m1).Data);
			// The display name given as the second argument appears in the From header.
			Assert.Contains("From: \"From\" <from@localhost>", One(m0).Data);
			// A sender that is not an address fails with FormatException, and the exception
			// reaches the caller.
			Assert.Throws<FormatException>(() => mgr.SendEmailNow("not an address", "", "to@localhost", "s", "b", false));
		}

		[Fact]
		public void SendEmailDirect_EveryOverloadReachesTheNamedServer()
		{
			string[] m = { EmailRows.Marker(), EmailRows.Marker(), EmailRows.Marker(), EmailRows.Marker(), EmailRows.Marker() };
			EmailManager mgr = new EmailManager();
			mgr.SendEmailDirect("127.0.0.1", "f0@localhost", "to@localhost", "s " + m[0], "b", false);
			mgr.SendEmailDirect("127.0.0.1", Smtp.Port, 5000, "u1", "p1", "f1@localhost", "F", "to@localhost", "s " + m[1], "<b>b</b>", true);
			mgr.SendEmailDirect("127.0.0.1", Smtp.Port, 5000, "", "", "f2@localhost", "F", "to@localhost", "reply@localhost", "s " + m[2], "b", false);
			mgr.SendEmailDirect("127.0.0.1", new MailMessage("f3@localhost", "to@localhost", "s " + m[3], "b"));
			// An empty host with port 0 still delivers to the listener, so those values do not
			// stop the send.
			mgr.SendEmailDirect("", 0, 0, "", "", new MailMessage("f4@localhost", "to@localhost", "s " + m[4], "b"));

			Assert.Equal("f0@localhost", One(m[0]).From);
			Assert.Equal("u1", One(m[1]).User);
			Assert.Contains("text/html", One(m[1]).Data);
			Assert.Contains("Reply-To: reply@localhost", One(m[2]).Data);
			Assert.Equal("f3@localhost", One(m[3]).From);
			Assert.Equal("f4@localhost", One(m[4]).From);
		}

		[Fact]
		public void Templates_LoadListHideShowDeleteUndeleteAndPurge()
		{
			EmailManager mgr = new EmailManager();
			// Template 26 must already exist in the database. It is used again at the end to show
			// that purge leaves it in place.
			EmailTemplateData t26 = mgr.GetEmailTemplate(26);
			Assert.Equal("TASK", t26.TypeCode);
			Assert.Equal("TaskService alert", t26.Type);
			Assert.Contains("{Service.Status}", t26.Subject);
			Assert.Null(mgr.GetEmailTemplate(-1));

			// Each type is a letter plus nine hex digits, ten characters in all, so the template
			// lists see only this test's rows.
			string a = "A" + EmailRows.Marker().Substring(0, 9), b = "B" + EmailRows.Marker().Substring(0, 9);
			const string insert = "INSERT INTO EmailTemplate (Title, Type, SubjectText, IsHidden) VALUES (@p0, @p1, 's', @p2); SELECT LAST_INSERT_ID()";
			int a1 = Convert.ToInt32(EmailRows.Sql(insert, "a1", a, false));
			int a2 = Convert.ToInt32(EmailRows.Sql(insert, "a2", a, true));
			int b1 = Convert.ToInt32(EmailRows.Sql(insert, "b1", b, false));
			// Sorts the rows by Title and joins the titles with commas, so an empty list reads as
			// "".
			Func<DataSet, string> titles = ds => string.Join(",", Array.ConvertAll(ds.Tables[0].Select("", "Title"), r => (string)r["Title"]));

			Assert.Equal("a1", titles(mgr.GetAllEmailTemplates(a)));
			// The trailing true brings hidden templates in. A type array merges the rows of both
			// types whatever its order. A string after the types narrows by title, and "2" keeps
			// only a2.
			Assert.Equal("a1,a2", titles(mgr.GetAllEmailTemplates(a, true)));
			Assert.Equal("a1,b1", titles(mgr.GetAllEmailTemplates(new[] { a, b })));
			Assert.Equal("a1,a2,b1", titles(mgr.GetAllEmailTemplates(new[] { b, a }, true)));
			Assert.Equal("a2", titles(mgr.GetAllEmailTemplates(a, "2", true)));
			Assert.Equal("b1", titles(mgr.GetAllEmailTemplates(new[] { a, b }, "b")));

			// Hiding a1 empties the plain list for type a, and showing a2 makes it the only
			// visible template.
			mgr.HideEmailTemplate(a1);
			Assert.Equal("", titles(mgr.GetAllEmailTemplates(a)));
			mgr.ShowEmailTemplate(a2);
			Assert.Equal("a2", titles(mgr.GetAllEmailTemplates(a)));

			mgr.DeleteEmailTemplate(b1);
			Assert.Equal("", titles(mgr.GetAllEmailTemplates(b)));
			Assert.Equal(WindowsIdentity.GetCurrent().Name, mgr.GetEmailTemplate(b1).DelByWhom);
			mgr.UnDeleteEmailTemplate(b1);
			Assert.Equal("b1", titles(mgr.GetAllEmailTemplates(b)));
			mgr.DeleteEmailTemplate(b1);
			mgr.DeleteEmailTemplate(26);
			// a2 is marked deleted by another user directly in the table, so the purge below must
			// spare it.
			EmailRows.Sql("UPDATE EmailTemplate SET DelDt = NOW(), DelByWhom = 'someone else' WHERE EmailTemplate_ID = @p0", a2);
			mgr.PurgeEmailTemplates();
			// Purge removes b1, which the current user deleted. a1 was never deleted, and template
			// 26 remains even though this user deleted it.
			Assert.Null(mgr.GetEmailTemplate(b1));
			Assert.NotNull(mgr.GetEmailTemplate(a2));
			Assert.NotNull(mgr.GetEmailTemplate(a1));
			Assert.NotNull(mgr.GetEmailTemplate(26));
		}

		[Fact]
		public void Queue_ListsUnprocessedMessagesAndRecordsResults()
		{
			string marker = EmailRows.Marker();
			int id = EmailRows.Message(marker, "TEXT", "b", "ok@localhost", "bad@localhost");
			EmailManager mgr = new EmailManager();
			// Counts this message's rows in the queue. false lists only unprocessed messages, and
			// true lists all of them.
			Func<bool, int> queued = all => mgr.GetEmailsInQue(all).Tables[0].Select("Email_ID = " + id).Length;
			Assert.Equal(1, queued(false));

			DataTable recps = mgr.GetEmailRecipientsForEmail(id).Tables[0];
			Assert.Equal(2, recps.Rows.Count);
			Assert.Equal(0, Convert.ToInt32(recps.Rows[0]["RetryCount"]));
			mgr.UpdateEmailRecipientStatus(Convert.ToInt32(recps.Rows[0]["EmailRecp_ID"]), true);
			// A 5000-character error is stored cut to 4000 characters, and the failed recipient's
			// RetryCount goes from 0 to 1.
			mgr.UpdateEmailRecipientStatus(Convert.ToInt32(recps.Rows[1]["EmailRecp_ID"]), false, new string('x', 5000));
			mgr.UpdateEmailStatus(id, true);

			recps = mgr.GetEmailRecipientsForEmail(id).Tables[0];
			Assert.True(Convert.ToBoolean(recps.Rows[0]["IsSent"]));
			Assert.False(Convert.ToBoolean(recps.Rows[1]["IsSent"]));
			Assert.Equal(4000, recps.Rows[1]["ErrorMsg"].ToString().Length);
			Assert.Equal(1, Convert.ToInt32(recps.Rows[1]["RetryCount"]));
			// Once UpdateEmailStatus marks the message processed, it leaves the unprocessed list
			// but is still in the full one.
			Assert.Equal(0, queued(false));
			Assert.Equal(1, queued(true));
		}
	}

	/// <summary>
	/// Collects the trace lines written while a test runs.
	/// </summary>
	internal sealed class StringTraceListener : TraceListener
	{
		private readonly System.Text.StringBuilder _text = new System.Text.StringBuilder();
		/// <summary>
		/// Every member locks the builder because trace output can arrive from other threads while
		/// Text is being read.
		/// </summary>
		public string Text { get { lock (_text) return _text.ToString(); } }
		public override void Write(string message) { lock (_text) _text.Append(message); }
		public override void WriteLine(string message) { lock (_text) _text.AppendLine(message); }
	}
}
