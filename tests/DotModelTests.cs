/*
 * Integration tests for the Application, ServerHomeApp, Server, Service and WebService model
 * classes, run against the database named by the TALNENOR.DOT.Model.DBConn setting. Every test
 * creates its rows under a Unique name and checks them through the classes' own list, read-back,
 * optimistic-concurrency update and delete methods. The internal helpers Me, Unique, Sql and
 * Single are shared with DotCodeTableTests through a static using. Both classes sit in the "DOT
 * model" collection, so xUnit does not run them in parallel.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.Practices.EnterpriseLibrary.Data;
using TALNENOR.DOT.Model;
using Xunit;

namespace TALNENOR.Tests
{
	/// <summary>
	/// TALNENOR.DOT.Model: applications and user presence, servers, services and web services.
	/// </summary>
	[Collection("DOT model")]
	public class DotModelTests
	{
		/// <summary>
		/// The model stamps the current Windows login on the rows it adds, changes and deletes, so
		/// the by-whom fields are compared against this value.
		/// </summary>
		internal static readonly string Me = WindowsIdentity.GetCurrent().Name;

		internal static string Unique(string prefix)
		{
			// Twenty hex digits of a new GUID follow the prefix, so Unique("App") is 23 characters
			// and a search on it matches only the row this test made.
			return prefix + Guid.NewGuid().ToString("N").Substring(0, 20);
		}

		internal static object Sql(string text, params object[] values)
		{
			// Goes beneath the model to set up rows directly. Each value is bound as a string
			// parameter named @p0, @p1 and so on, and the first column of the first row is
			// returned.
			Database db = DatabaseFactory.CreateDatabase("TALNENOR.DOT.Model.DBConn");
			var command = db.GetSqlStringCommand(text);
			for (int i = 0; i < values.Length; i++)
				db.AddInParameter(command, "@p" + i, DbType.String, values[i]);
			return db.ExecuteScalar(command);
		}

		/// <summary>The one row a list holds, or null when it holds none.</summary>
		internal static DataRow Single(DataSet ds)
		{
			// More than one row fails the test here, instead of the first match being taken
			// silently.
			Assert.True(ds.Tables[0].Rows.Count <= 1);
			return ds.Tables[0].Rows.Count == 0 ? null : ds.Tables[0].Rows[0];
		}

		[Fact]
		public void Applications_AddSearchReadUpdateDeleteUndelete()
		{
			string name = Unique("App");
			Application app = new Application();
			ApplicationData data = new ApplicationData { Name = name, Description = "Catalogue", Type = "WEB", URL = "http://dev/x", ProdVersion = "1.2", ProdReleaseDate = "2024-05-01" };
			app.AddNewApplication(data);
			Assert.Empty(app.FieldErrors);

			// The first argument filters by type, so the DB search misses the WEB application just
			// added.
			int id = Convert.ToInt32(Single(app.GetAllApplications("WEB", name, false))["Application_ID"]);
			Assert.Null(Single(app.GetAllApplications("DB", name, false)));
			ApplicationData read = app.GetApplicationByID(id);
			Assert.Equal(name, read.Name);
			Assert.Equal("http://dev/x", read.URL);
			Assert.Equal("2024-05-01", read.ProdReleaseDate);
			// DevReleaseDate was never set and comes back as an empty string, not null.
			Assert.Equal("", read.DevReleaseDate);
			Assert.Equal(Me, read.AddByWhom);
			Assert.True(read.IsDeletable);

			read.Description = "Changed";
			app.UpdateApplication(read);
			ApplicationData again = app.GetApplicationByID(id);
			Assert.Equal("Changed", again.Description);
			Assert.Equal(read.ModToken + 1, again.ModToken);

			// The row read before the save is now stale.
			Application other = new Application();
			other.UpdateApplication(read);
			Assert.Equal("Application has been Modified", other.FieldErrors["Token"]);
			// The same object saves the row it reads again: the refused save's error is gone.
			other.UpdateApplication(app.GetApplicationByID(id));
			Assert.Empty(other.FieldErrors);
			Assert.Equal(again.ModToken + 1, app.GetApplicationByID(id).ModToken);

			app.DeleteApplication(id);
			// Deleted rows are left out even with showAll true, yet GetApplicationByID still
			// returns them with DelByWhom filled.
			Assert.Null(Single(app.GetAllApplications("", name, true)));
			Assert.Equal(Me, app.GetApplicationByID(id).DelByWhom);
			app.UnDeleteApplication(id);
			Assert.NotNull(Single(app.GetAllApplications("", name, false)));
			Assert.Null(app.GetApplicationByID(-1));
		}

		[Fact]
		public void Applications_FieldValidation_FillsFieldErrorsAndSkipsTheSave()
		{
			string name = Unique("Bad");
			Application app = new Application();
			// TOOLONG has 7 characters against a limit of 4, and the URL has 201 against 200. With
			// either error the add writes nothing.
			app.AddNewApplication(new ApplicationData { Name = name, Type = "TOOLONG", URL = new string('u', 201) });
			Assert.Equal("Length over 4", app.FieldErrors["Type"]);
			Assert.Equal("Length over 200", app.FieldErrors["URL"]);
			Assert.Null(Single(app.GetAllApplications("", name, true)));
			// A valid add on the same object clears the earlier errors.
			app.AddNewApplication(new ApplicationData { Name = name });
			Assert.Empty(app.FieldErrors);
			Assert.NotNull(Single(app.GetAllApplications("", name, true)));

			Application update = new Application();
			// Name is checked on update as well, and an empty one gives the length message.
			update.UpdateApplication(new ApplicationData { Name = "" });
			Assert.Equal("Length = 0 or > 50", update.FieldErrors["Name"]);
		}

		[Fact]
		public void UserPresence_RecordListCountAndLogout()
		{
			Application app = new Application();
			string name = Unique("Pres");
			app.AddNewApplication(new ApplicationData { Name = name });
			int id = Convert.ToInt32(Single(app.GetAllApplications("", name, false))["Application_ID"]);

			app.UpdateUserPresence("alice", id);
			// A repeated call for the same login still counts as one present user, so two calls
			// for alice and one for bob give a count of 2.
			app.UpdateUserPresence("alice", id);
			app.UpdateUserPresence("bob", id);
			Assert.Equal(2, app.GetUserPresenceCount(id));
			DataTable present = app.GetUserPresence(id).Tables[0];
			Assert.Equal("alice", present.Rows[0]["UserLogin"]);
			Assert.Equal("bob", present.Rows[1]["UserLogin"]);
			app.LogoutUser("alice", id);
			// Logging out a login that was never recorded is not an error and changes nothing.
			app.LogoutUser("nobody", id);
			Assert.Equal(1, app.GetUserPresenceCount(id));

			// ServerHomeApp is application 9: it reads that record and records presence against it.
			ServerHomeApp home = new ServerHomeApp();
			Assert.Equal("OutageApp", home.AppData.Name);
			string user = Unique("u");
			home.UpdateUserPresence(user);
			// The DataTable filter embeds the login in quotes. Unique yields only letters and hex
			// digits, so no escaping is needed.
			Assert.Single(home.GetUserPresence().Tables[0].Select("UserLogin = '" + user + "'"));
			home.LogoutUser(user);
			Assert.Empty(home.GetUserPresence().Tables[0].Select("UserLogin = '" + user + "'"));
		}

		[Fact]
		public void Servers_AddSearchReadUpdateDelete()
		{
			string name = Unique("Srv");
			Server server = new Server();
			server.AddNewServer(new ServerData { Name = name, Type = "SQL", Version = "2019", Note = "rack 4", RcdState = 1 });
			int id = Convert.ToInt32(Single(server.GetAllServers("SQL", name, false))["Server_ID"]);

			ServerData read = server.GetServerByID(id);
			Assert.Equal(name, read.Name);
			Assert.Equal("rack 4", read.Note);
			Assert.Equal(Me, read.CreatedBy);
			// DeletedDate reads as DateTime.MinValue while the server is not deleted, and takes a
			// real value once it is.
			Assert.Equal(DateTime.MinValue, read.DeletedDate);

			read.Version = "2022";
			server.UpdateServer(read);
			Assert.Equal("2022", server.GetServerByID(id).Version);
			Server other = new Server();
			other.UpdateServer(read);
			Assert.Equal("Server has been Modified", other.FieldErrors["Token"]);
			// A fresh read carries the current token, so the object whose save was refused can now
			// save.
			read = server.GetServerByID(id);
			read.Version = "2025";
			other.UpdateServer(read);
			Assert.Empty(other.FieldErrors);
			Assert.Equal("2025", server.GetServerByID(id).Version);

			Server invalid = new Server();
			invalid.UpdateServer(new ServerData { Name = name, Note = new string('n', 251) });
			// Note allows 250 characters, and 251 is refused with the length message.
			Assert.Equal("Length over 250", invalid.FieldErrors["Note"]);

			server.DeleteServer(id);
			Assert.Null(Single(server.GetAllServers("", name, true)));
			Assert.NotEqual(DateTime.MinValue, server.GetServerByID(id).DeletedDate);
			Assert.Null(server.GetServerByID(-1));
		}

		[Fact]
		public void Services_AddSearchReadUpdateDeleteAndServiceTypes()
		{
			string name = Unique("Svc");
			Service service = new Service();
			service.AddNewService(new ServiceData { Name = name, Type = "WIN", Description = "Mail relay" });
			int id = Convert.ToInt32(Single(service.GetAllServices("", name, false))["Service_ID"]);

			ServiceData read = service.GetService(id);
			Assert.Equal("Mail relay", read.Description);
			read.Note = "restarted";
			service.UpdateService(read);
			Assert.Equal("restarted", service.GetService(id).Note);
			Service other = new Service();
			other.UpdateService(read);
			Assert.Equal("Service has been Modified", other.FieldErrors["Token"]);
			read = service.GetService(id);
			read.Note = "moved";
			other.UpdateService(read);
			Assert.Empty(other.FieldErrors);
			Assert.Equal("moved", service.GetService(id).Note);

			service.DeleteService(id);
			Assert.Null(Single(service.GetAllServices("", name, true)));
			Assert.Null(service.GetService(-1));

			// Service types come from the code table; hidden codes only with showAll.
			string value = Unique("Type");
			// One parameter @p0 fills the CodeValue of both rows. The L code is hidden and the W
			// code is not, so only showAll brings in both.
			Sql("INSERT INTO DomCode (CodeType, CodeKey, CodeValue, Hidden) VALUES ('SVCT', 'W', @p0, FALSE), ('SVCT', 'L', @p0, TRUE)", value);
			Assert.Equal("W", Single(service.GetAllServiceTypes("SVCT", value, false))["CodeKey"]);
			Assert.Equal(2, service.GetAllServiceTypes("SVCT", value, true).Tables[0].Rows.Count);
		}

		[Fact]
		public void WebServices_AddSearchReadUpdateDeleteUndelete()
		{
			string name = Unique("Ws");
			WebService ws = new WebService();
			ws.AddNewWebService(new WebServiceData { Name = "" });
			Assert.Equal("Length = 0 or > 50", ws.FieldErrors["Name"]);
			ws.AddNewWebService(new WebServiceData { Name = name, URL = "http://test/ws", ProductionUrl = "http://prod/ws", MaintMsg = "down sunday" });
			int id = Convert.ToInt32(Single(ws.GetAllWebServices("", name, false))["WebService_ID"]);

			WebServiceData read = ws.GetWebServiceByID(id);
			Assert.Equal("http://prod/ws", read.ProductionUrl);
			Assert.Equal("down sunday", read.MaintMsg);
			read.TestVersion = "3.1";
			ws.UpdateWebService(read);
			Assert.Equal("3.1", ws.GetWebServiceByID(id).TestVersion);
			WebService other = new WebService();
			other.UpdateWebService(read);
			Assert.Equal("WebService has been Modified", other.FieldErrors["Token"]);
			read = ws.GetWebServiceByID(id);
			read.TestVersion = "3.2";
			other.UpdateWebService(read);
			Assert.Empty(other.FieldErrors);
			Assert.Equal("3.2", ws.GetWebServiceByID(id).TestVersion);

			ws.DeleteWebService(id);
			Assert.Null(Single(ws.GetAllWebServices("", name, true)));
			ws.UnDeleteWebService(id);
			Assert.NotNull(Single(ws.GetAllWebServices("", name, false)));
			Assert.Null(ws.GetWebServiceByID(-1));
		}

		[Fact]
		public void ObjectsBuiltOnAnotherConnection_ReadAndDeleteThere()
		{
			// That store lacks the catalogue: each call fails there instead of answering from the default one.
			const string other = "TALNENOR.DOT.Model.OtherStore";
			// On the default connection application 9 exists, so the failures below come from the
			// other connection and not from a missing row.
			Assert.NotNull(new Application().GetApplicationByID(9));
			Assert.Throws<SqlException>(() => new Application(other).GetApplicationByID(9));
			Assert.Throws<SqlException>(() => new WebService(other).GetWebServiceByID(1));
			Assert.Throws<SqlException>(() => new Server(other).GetAllServers());
			Assert.Throws<SqlException>(() => new Server(other).GetServerByID(1));
			Assert.Throws<SqlException>(() => new Service(other).GetAllServices());
			Assert.Throws<SqlException>(() => new Service(other).GetService(1));
			// A failed delete is not reported as done.
			Assert.Throws<SqlException>(() => new Service(other).DeleteService(1));
		}
	}
}
