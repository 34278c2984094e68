/*
 * Exercises the WRS model classes against their database. Reports and report parameters go through
 * add, read, update, hide, delete, undelete, duplicate and purge, and errors raised by the stored
 * procedures appear in FieldErrors. The older common classes list and read the same rows and run
 * report procedures with logging, ExcelExport writes a workbook, and WRSApp lists lookup rows.
 * Helpers insert and read raw rows through the same named connection, and names made unique with
 * GUID fragments keep each test's rows apart in the shared database.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.Practices.EnterpriseLibrary.Data;
using TALNENOR.DOT.WRS.Model;
using Xunit;

namespace TALNENOR.Tests
{
	public class WRSTests
	{
		private const string Conn = "TALNENOR.DOT.WRS.Model.DBConn";
		/// <summary>
		/// Read once from configuration. Tests pass it to the run methods and compare it with
		/// values read back.
		/// </summary>
		private static readonly string ConnectionString = ConfigurationManager.ConnectionStrings[Conn].ConnectionString;

		/// <summary>
		/// The prefix plus the first 12 hex digits of a new GUID.
		/// </summary>
		private static string Unique(string prefix) { return prefix + Guid.NewGuid().ToString("N").Substring(0, 12); }

		/// <summary>Runs SQL on the WRS database with @p0, @p1... bound to the values.</summary>
		private static object Sql(string sql, params object[] values)
		{
			// Each value is bound as DbType.Object, which leaves the provider to infer its type.
			Database db = DatabaseFactory.CreateDatabase(Conn);
			DbCommand command = db.GetSqlStringCommand(sql);
			for (int i = 0; i < values.Length; i++)
				db.AddInParameter(command, "@p" + i, DbType.Object, values[i]);
			// Returns the first column of the first row, or null when no row comes back.
			return db.ExecuteScalar(command);
		}

		/// <summary>
		/// AddReport writes the new key into the data object, which callers use afterwards. Any
		/// field error fails the test at once.
		/// </summary>
		private static ReportData NewReport(string name, string byWhom)
		{
			ReportData data = new ReportData { Name = name, Description = "about " + name };
			Report report = new Report();
			report.AddReport(data, byWhom);
			Assert.Empty(report.FieldErrors);
			return data;
		}

		/// <summary>
		/// Reads one column of the first table as strings, in row order.
		/// </summary>
		private static List<string> Names(DataSet ds, string column = "Name") { return Names(ds.Tables[0], column); }

		private static List<string> Names(DataTable table, string column = "Name")
		{
			return table.Rows.Cast<DataRow>().Select(r => r[column].ToString()).ToList();
		}

		[Fact]
		public void Report_ListReadAddUpdateDeleteUndeleteDuplicatePurgeHideShow()
		{
			string who = Unique("u"), name = Unique("rep");
			Report report = new Report();
			ReportData added = NewReport(name, who);
			Assert.True(added.ID > 0);

			ReportData read = report.GetReport(added.ID);
			Assert.Equal(added.ID, read.ID);
			Assert.Equal("about " + name, read.Description);
			Assert.Equal(who, read.AddByWhom);
			// RecordState 1 is a current row. The delete below moves it to 3, and undelete moves
			// it back to 1.
			Assert.Equal(1, read.RecordState);
			// The template is the stored Windows path relative to C:\REPORTS\, on any platform.
			Sql("UPDATE Report SET Path = @p0 WHERE Report_ID = @p1", @"C:\REPORTS\PURCHASING\Buyers.rdl", added.ID);
			Assert.Equal(@"PURCHASING\Buyers.rdl", report.GetReport(added.ID).ReportTemplate);
			// Set directly on ReportData, a path under C:\Reports\ gives a template that keeps its
			// leading backslash, unlike the value read back through GetReport above.
			Assert.Equal(@"\Buyers.rdl", new ReportData { ReportPath = @"C:\Reports\Buyers.rdl" }.ReportTemplate);

			read.Name = name + "x";
			// UpdateReport sends the ModToken that was read. The procedure checks it and raises
			// it, so the row read afterwards has a token one higher.
			report.UpdateReport(read, who);
			ReportData updated = report.GetReport(added.ID, who);
			Assert.Equal(name + "x", updated.Name);
			Assert.Equal(read.ModToken + 1, updated.ModToken);
			Assert.Contains(name + "x", Names(report.GetAllReports("", name, who)));
			Assert.Contains(name + "x", Names(report.GetAllReportsAsDataTable()));

			report.HideReport(added.ID, who);
			// Once hidden, the row drops out of the plain list. The overload taking true still
			// lists it, and ShowReport makes it visible again.
			Assert.DoesNotContain(name + "x", Names(report.GetAllReports("p_GetAllReports", name, who)));
			Assert.Contains(name + "x", Names(report.GetAllReports("", name, true, who)));
			report.ShowReport(added.ID, who);
			Assert.Contains(name + "x", Names(report.GetAllReports("", name, who)));

			ReportData source = report.GetReport(added.ID);
			source.Name = name + "c";
			// DuplicateReport writes a new row from the edited data and returns its key, which is
			// higher than the source's.
			int copy = report.DuplicateReport(source, who);
			Assert.True(copy > added.ID);
			Assert.Equal(name + "c", report.GetReport(copy).Name);

			// Delete is soft: the row stays readable with RecordState 3 and DelByWhom set.
			report.DeleteReport(report.GetReport(added.ID), who);
			Assert.Equal(3, report.GetReport(added.ID).RecordState);
			Assert.Equal(who, report.GetReport(added.ID).DelByWhom);
			report.UnDeleteReport(added.ID, who);
			Assert.Equal(1, report.GetReport(added.ID).RecordState);

			report.DeleteReport(report.GetReport(copy), who);
			// PurgeReports removes deleted rows for good, so the deleted copy reads back as null
			// while the undeleted original remains.
			report.PurgeReports(who);
			Assert.Null(report.GetReport(copy));
			Assert.NotNull(report.GetReport(added.ID));
			Assert.Empty(report.FieldErrors);
		}

		[Fact]
		public void Report_UserErrorsFromTheProcedures_BecomeFieldErrors()
		{
			string who = Unique("u"), name = Unique("rep");
			ReportData first = NewReport(name, who);

			Report report = new Report();
			ReportData twin = new ReportData { Name = name, Description = "twin" };
			report.AddReport(twin, who);
			// A duplicate name is refused by the procedure with a user error, which lands in
			// FieldErrors under key 50000, and the data keeps ID 0.
			Assert.Contains("name already exists", report.FieldErrors["50000"]);
			Assert.Equal(0, twin.ID);

			ReportData stale = report.GetReport(first.ID);
			ReportData fresh = report.GetReport(first.ID);
			fresh.Description = "fresh";
			// Both copies were read with the same ModToken. The fresh update raises the token, so
			// the stale update that follows is refused.
			report.UpdateReport(fresh, who);
			stale.Description = "stale";
			report.UpdateReport(stale, who);
			Assert.Contains("changed since it was read", report.FieldErrors["50000"]);
			// A new Report starts with empty FieldErrors, so the error seen next comes from the
			// delete alone.
			report = new Report();
			report.DeleteReport(stale, who);
			Assert.NotNull(report.FieldErrors["50000"]);
			// Neither refused call changed the row, so the fresh description stands.
			Assert.Equal("fresh", report.GetReport(first.ID).Description);
		}

		[Fact]
		public void ReportParameter_ListReadAddUpdateDeleteUndeleteDuplicatePurgeHideShow_LeaveTheReportAlone()
		{
			string who = Unique("u"), name = Unique("rep");
			ReportData owner = NewReport(name, who);
			// The owner's token is kept to show at the end that parameter changes never touch the
			// report row.
			int ownerToken = new Report().GetReport(owner.ID).ModToken;
			ReportParameter parameters = new ReportParameter();

			ReportParameterData added = new ReportParameterData { ReportID = owner.ID, Name = "Region", Label = "Region:" };
			parameters.AddReport(added, who);
			Assert.Empty(parameters.FieldErrors);
			Assert.True(added.ID > 0);

			ReportParameterData read = parameters.GetReportParameter(added.ID);
			Assert.Equal(added.ID, read.ID);
			Assert.Equal(owner.ID, read.ReportID);
			Assert.Equal("Region:", read.Label);
			Assert.Equal(who, read.AddByWhom);

			read.Label = "Sales region:";
			parameters.UpdateReport(read, who);
			Assert.Equal("Sales region:", parameters.GetReportParameter(added.ID, who).Label);

			ReportParameterData source = parameters.GetReportParameter(added.ID);
			source.Name = "Region2";
			source.Label = "Second region:";
			int copy = parameters.DuplicateReport(source, who);
			Assert.True(copy > added.ID);
			Assert.Equal(owner.ID, parameters.GetReportParameter(copy).ReportID);
			Assert.Equal(new[] { "Region", "Region2" }, Names(parameters.GetAllReportParametersByReportID(owner.ID)));
			// The four-argument list filters by the text "2", which leaves only the copy.
			Assert.Equal(new[] { "Region2" }, Names(parameters.GetAllReportParametersByReportID("", owner.ID, "2", who)));
			Assert.Contains("Region2", Names(parameters.GetAllReportParameters("", "Second region", who)));

			parameters.HideReport(copy, who);
			Assert.Equal(new[] { "Region" }, Names(parameters.GetAllReportParametersByReportID(owner.ID)));
			// With the show-hidden flag both rows are counted, while the plain list above returns
			// only the visible one.
			Assert.Equal(2, parameters.GetAllReportParametersByReportID("", owner.ID, "", true, who).Tables[0].Rows.Count);
			parameters.ShowReport(copy, who);

			parameters.DeleteReport(parameters.GetReportParameter(copy), who);
			Assert.Equal(3, parameters.GetReportParameter(copy).RecordState);
			parameters.UnDeleteReport(copy, who);
			Assert.Equal(1, parameters.GetReportParameter(copy).RecordState);
			parameters.DeleteReport(parameters.GetReportParameter(copy), who);
			parameters.PurgeReports(who);
			Assert.Null(parameters.GetReportParameter(copy));
			Assert.Empty(parameters.FieldErrors);

			// After every parameter operation, the report's name, token and state are still as
			// they were when it was added.
			ReportData ownerNow = new Report().GetReport(owner.ID);
			Assert.Equal(name, ownerNow.Name);
			Assert.Equal(ownerToken, ownerNow.ModToken);
			Assert.Equal(1, ownerNow.RecordState);
		}

		[Fact]
		public void ReportParameter_ValidatesNameAndLabel_AndTurnsADuplicateNameIntoAFieldError()
		{
			string who = Unique("u");
			ReportData owner = NewReport(Unique("rep"), who);
			ReportParameter parameters = new ReportParameter();

			// An empty name and a 401-character label each fail validation, keyed by field, and
			// nothing is saved.
			ReportParameterData noName = new ReportParameterData { ReportID = owner.ID, Name = "", Label = new string('l', 401) };
			parameters.AddReport(noName, who);
			Assert.Equal("Report Name validation failed", parameters.FieldErrors["ReportParameterName"]);
			Assert.Equal("Report Description validation failed", parameters.FieldErrors["ReportParameterLabel"]);
			// A 101-character name is refused on update too, before any row is written.
			parameters.UpdateReport(new ReportParameterData { Name = new string('n', 101) }, who);
			Assert.NotNull(parameters.FieldErrors["ReportParameterName"]);
			Assert.Equal(0, parameters.GetAllReportParametersByReportID(owner.ID).Tables[0].Rows.Count);

			parameters.AddReport(new ReportParameterData { ReportID = owner.ID, Name = "Year" }, who);
			// The second Year passes validation but is refused by the procedure, so its error is
			// keyed 50000 and only one row exists.
			parameters.AddReport(new ReportParameterData { ReportID = owner.ID, Name = "Year" }, who);
			Assert.Contains("parameter with this name", parameters.FieldErrors["50000"]);
			Assert.Single(Names(parameters.GetAllReportParametersByReportID(owner.ID)));

			// The refused data, corrected, saves: its earlier errors are gone.
			noName.Name = "Region";
			noName.Label = "Region:";
			parameters.AddReport(noName, who);
			Assert.Empty(parameters.FieldErrors);
			Assert.Equal(2, Names(parameters.GetAllReportParametersByReportID(owner.ID)).Count);
		}

		[Fact]
		public void OldCommon_ListsAUsersReports_AndReadsReportsAndParametersByKey()
		{
			string who = Unique("u"), user = Unique("user"), name = Unique("rep");
			ReportData mine = NewReport(name, who), other = NewReport(name + "o", who);
			// Only this report is linked to the user, so the user's list holds exactly this
			// report.
			Sql("INSERT INTO ReportUser (Report_ID, UserID) VALUES (@p0, @p1)", mine.ID, user);
			// These columns are set by SQL, and the update that follows sets the ModByWhom read
			// back later.
			Sql("UPDATE Report SET ConnectionString = @p0, GetData = 'p_GetAllReports', Cacheable = 1 WHERE Report_ID = @p1", ConnectionString, mine.ID);
			ReportData changed = new Report().GetReport(mine.ID);
			new Report().UpdateReport(changed, "changer");

			ReportOldCommon common = new ReportOldCommon();
			Assert.Equal(new[] { name }, Names(common.GetAllReports(user)));
			Assert.Contains(other.Name, Names(common.GetAllReportsAsDataTable()));

			ReportData byKey = common.GetReport(mine.ID);
			Assert.Equal(mine.ID, byKey.ID);
			Assert.Equal("changer", byKey.ModByWhom);
			// Through the old common class, AddByWhom reads back empty although the report was
			// added by who.
			Assert.Equal("", byKey.AddByWhom);
			Assert.Equal(ConnectionString, byKey.ReportConnectionString);
			Assert.Equal("p_GetAllReports", byKey.GetData);
			Assert.Equal(1, byKey.Cacheable);

			ReportParameterData p = new ReportParameterData { ReportID = mine.ID, Name = "Region", Label = "Region:" };
			new ReportParameter().AddReport(p, who);
			// These parameter columns are filled by SQL so that the old class's read of them can
			// be checked.
			Sql("UPDATE ReportParameter SET SQLString = 'select 1', RowSequence = 2 WHERE ReportParameter_ID = @p0", p.ID);
			ReportParameterOldCommon parameterCommon = new ReportParameterOldCommon();
			// The old class names the key column ReportParams_key.
			Assert.Equal(new[] { p.ID.ToString() }, Names(parameterCommon.GetAllReportParametersByReportID(mine.ID), "ReportParams_key"));
			Assert.Contains(p.ID.ToString(), Names(parameterCommon.GetAllReportParameters(user), "ReportParams_key"));
			ReportParameterData pByKey = parameterCommon.GetReportParameter(p.ID);
			Assert.Equal(p.ID, pByKey.ID);
			Assert.Equal(mine.ID, pByKey.ReportID);
			Assert.Equal(who, pByKey.ModByWhom);
			Assert.Equal("select 1", pByKey.SQLString);
			Assert.Equal(2, pByKey.RowSequence);
			Assert.Equal(RecordState.Current, pByKey.RecordState);
		}

		/// <summary>
		/// Builds the run parameters keyed by name. The underscore-prefixed entries carry the
		/// report key, the output format and the user, and the format is what the run log records.
		/// </summary>
		private static Dictionary<string, ReportParam> RunParams(int reportKey, string user, string searchFor, string showAll)
		{
			Dictionary<string, ReportParam> p = new Dictionary<string, ReportParam>();
			foreach (ReportParam rp in new[] { new ReportParam("SearchFor", searchFor, "Search: " + searchFor),
				new ReportParam("ShowAll", showAll, "Show all: " + showAll), new ReportParam("UserID", user, user),
				new ReportParam("_ReportKey", reportKey, "Report"), new ReportParam("_ReportFormat", "XLSX", "Excel"),
				new ReportParam("_ReportUserID", user, user) })
				p.Add(rp.ParamName, rp);
			return p;
		}

		[Fact]
		public void RunReport_RunsTheProcedureWithTheCallersValues_AndLogsTheRun()
		{
			string who = Unique("u"), user = Unique("user"), name = Unique("rep");
			ReportData hidden = NewReport(name, who);
			// The report is hidden, so the ShowAll value decides whether it is listed.
			new Report().HideReport(hidden.ID, who);
			ReportOldCommon common = new ReportOldCommon();

			// A connection string with a provider prefix still runs. With ShowAll set to no, the
			// hidden report is not returned.
			DataSet shown = common.RunReport("p_GetAllReports", "Provider=SQLOLEDB.1;" + ConnectionString, RunParams(hidden.ID, user, name, "no"), user);
			Assert.Empty(Names(shown));
			DataSet all = common.RunReport("p_GetAllReports", ConnectionString, RunParams(hidden.ID, user, name, "Yes"), user);
			Assert.Equal(new[] { name }, Names(all));

			// Each run writes one log row with its format, two rows in all.
			Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM ReportLog WHERE UserID = @p0 AND Report_ID = @p1 AND ReportFormat = 'XLSX'", user, hidden.ID)));
			// The logged parameters are XML with one element per parameter holding its name, value
			// and display text. The latest row is the Yes run.
			string xml = (string)Sql("SELECT ReportParameters FROM ReportLog WHERE UserID = @p0 ORDER BY ReportLog_ID DESC LIMIT 1", user);
			XElement showAll = XElement.Parse(xml).Element("ShowAll");
			Assert.Equal(new[] { "ShowAll", "Yes", "Show all: Yes" }, showAll.Elements().Select(e => e.Value));
		}

		[Fact]
		public void RunReport_WithoutAProcedure_FailsThroughThePolicy()
		{
			ReportOldCommon common = new ReportOldCommon();
			Dictionary<string, ReportParam> p = RunParams(1, "nobody", "", "0");
			// An empty procedure name throws ArgumentException, and its Data carries the
			// procedure, the requester and the connection string.
			ArgumentException missing = Assert.Throws<ArgumentException>(() => common.RunReport("", ConnectionString, p, "nobody"));
			Assert.True(missing.Data.Contains("StoredProc: "));
			Assert.Equal("nobody", missing.Data["ByWhom: "]);
			// The password is cut from the logged connection string, whichever keyword names it.
			Assert.Equal(ConnectionString.Remove(ConnectionString.IndexOf("Password=")), missing.Data["ConnString: "]);
			// When the password keyword comes first, cutting from it leaves an empty string.
			missing = Assert.Throws<ArgumentException>(() => common.RunReport("", "Pwd=TALNENOR;Server=127.0.0.1", p, "nobody"));
			Assert.Equal("", missing.Data["ConnString: "]);
			// An unknown procedure surfaces as SqlException with the name attached, and failed
			// runs leave no log row.
			SqlException unknown = Assert.Throws<SqlException>(() => common.RunReport("p_NoSuchReport", ConnectionString, p, "nobody"));
			Assert.Equal("p_NoSuchReport", unknown.Data["StoredProc: "]);
			Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM ReportLog WHERE UserID = 'nobody'")));
		}

		[Fact]
		public void GetReportParameterSelectList_RunsTheParametersSqlWithUserAndParentValue()
		{
			string who = Unique("u"), name = Unique("rep");
			NewReport(name + "a", who);
			NewReport(name + "b", who);
			NewReport(name + "c", "someone else");
			// *ParentValue* and *UserId* are filled from the parent value and user passed in, so
			// only the requester's reports whose names start with name are listed.
			string sql = "select Name from Report where Name like concat(*ParentValue*, '%') and AddByWhom = *UserId* order by Name";

			// The account's mixed-case password (db/setup) reaches the server as written.
			string reader = "Driver=SQL Server;Server=127.0.0.1;Database=TALNENOR;User ID=WRSReader;Password=Wrs#Reader";
			DataSet list = new ReportParameterOldCommon().GetReportParameterSelectList(reader, sql, who, name);
			Assert.Equal(new[] { name + "a", name + "b" }, Names(list, "NAME"));
		}

		[Fact]
		public void ExportDataTable_WritesTheDataAndTheRunsSettingsIntoAWorkbook()
		{
			DataTable table = new DataTable();
			table.Columns.Add("Name");
			table.Columns.Add("Total", typeof(int));
			table.Rows.Add("North", 12);
			// The DBNull cell is written as an empty cell, B3 below.
			table.Rows.Add("South", DBNull.Value);
			Dictionary<string, ReportParam> p = RunParams(7, "jdoe", "N", "yes");

			MemoryStream stream = new MemoryStream();
			new ExcelExport().ExportDataTable(table, stream, "Sales", p);

			// The bytes are copied into a new stream, so the package opens read-only from position
			// zero.
			using (SpreadsheetDocument doc = SpreadsheetDocument.Open(new MemoryStream(stream.ToArray()), false))
			{
				WorkbookPart wb = doc.WorkbookPart;
				// Turns a sheet into rows of "reference=text" strings, for example A2=North.
				Func<string, List<List<string>>> rows = sheetName =>
				{
					Sheet sheet = wb.Workbook.Descendants<Sheet>().Single(s => s.Name == sheetName);
					SheetData data = ((WorksheetPart)wb.GetPartById(sheet.Id)).Worksheet.GetFirstChild<SheetData>();
					return data.Elements<Row>().Select(r => r.Elements<Cell>().Select(c => c.CellReference + "=" + c.InnerText).ToList()).ToList();
				};
				Assert.Equal(new[] { "Sales", "Report Settings" }, wb.Workbook.Descendants<Sheet>().Select(s => s.Name.Value));
				List<List<string>> sales = rows("Sales");
				Assert.Equal(new[] { "A1=Name", "B1=Total" }, sales[0]);
				Assert.Equal(new[] { "A2=North", "B2=12" }, sales[1]);
				Assert.Equal(new[] { "A3=South", "B3=" }, sales[2]);
				List<List<string>> settings = rows("Report Settings");
				Assert.Equal(new[] { "A1=Variable Name", "B1=Actual Value", "C1=GUI Value" }, settings[0]);
				// From row 2 the settings sheet lists the parameters sorted by name, with the
				// actual and display values in columns B and C.
				Assert.Equal(p.Keys.OrderBy(k => k).Select((k, i) => "A" + (i + 2) + "=" + k), settings.Skip(1).Select(r => r[0]));
				Assert.Equal(new[] { "SearchFor", "N", "Search: N" }, settings.Single(r => r[0].EndsWith("=SearchFor")).Select(c => c.Substring(c.IndexOf('=') + 1)));
				// The workbook's Creator is the user passed in the run parameters.
				Assert.Equal("jdoe", doc.PackageProperties.Creator);
			}
		}

		[Fact]
		public void WRSApp_ListsBidCategoriesAndBuyers_AndDistinctValues()
		{
			string shown = Unique("bc"), hidden = Unique("bc");
			// RcdState 1 rows are always listed, and RcdState 2 rows only when the flag is true.
			Sql("INSERT INTO BidCategory (Name, RcdState) VALUES (@p0, 1), (@p1, 2)", shown, hidden);
			Sql("INSERT INTO Buyer (Name, RcdState) VALUES (@p0, 1), (@p1, 2)", shown, hidden);
			WRSApp app = new WRSApp();
			Assert.Equal(11, app.ID);
			Assert.Contains(shown, Names(app.GetAllBidCategories(false)));
			Assert.DoesNotContain(hidden, Names(app.GetAllBidCategories(false)));
			Assert.Contains(hidden, Names(app.GetAllBidCategories(true)));
			Assert.Contains(shown, Names(app.GetAllBuyers(false)));
			Assert.DoesNotContain(hidden, Names(app.GetAllBuyers(false)));
			Assert.Contains(hidden, Names(app.GetAllBuyers(true)));

			DataTable table = new DataTable();
			table.Columns.Add("Buyer");
			table.Columns.Add("Category");
			table.Columns.Add("Amount");
			table.Rows.Add("A", "1", "10");
			table.Rows.Add("A", "1", "20");
			table.Rows.Add("B", "2", "30");
			// Rows reduce to the distinct combinations of the named columns, and other columns are
			// dropped: the two A|1 rows become one.
			DataTable distinct = app.GetDistinctValues(table, new[] { "Buyer", "Category" });
			Assert.Equal(new[] { "A|1", "B|2" }, distinct.Rows.Cast<DataRow>().Select(r => r[0] + "|" + r[1]));
			Assert.Equal(2, distinct.Columns.Count);
		}
	}
}
