/*
 * Tests the TALNENOR.Model schools, courses, locations and service provider classes against a live
 * database. SchoolsDb inserts rows with bound parameters and returns their new ids. Unique makes
 * names that do not clash with existing rows, and Has checks whether a result contains an id.
 * SchoolsBaseTests covers the shared base class: procedures run on its own or a named connection,
 * the exception policy that either rethrows or yields empty or null results, argument limits, and
 * the field-error log written to Trace. The other classes seed rows and check each list filter and
 * single-row reader.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Data;
using TALNENOR.Model;
using Xunit;

namespace TALNENOR.Tests
{
	/// <summary>
	/// Rows for the TALNENOR.Model schools, courses, locations and providers tests, inserted with parameters.
	/// </summary>
	internal static class SchoolsDb
	{
		/// <summary>
		/// A connection name that is not configured, used to see what the policy makes a failing
		/// call return.
		/// </summary>
		public const string Missing = "TALNENOR.Model.Missing.DBConn";

		/// <summary>
		/// The first 8 hex characters of a new Guid.
		/// </summary>
		public static string Unique() { return Guid.NewGuid().ToString("N").Substring(0, 8); }

		/// <summary>
		/// The current school and course year, 'YYYY-YYYY' from July 1st.
		/// </summary>
		public static string CurrentYear
		{
			// Months before July count toward the previous year. In March of year Y this gives
			// (Y-1)-Y; in September it gives Y-(Y+1).
			get { int y = DateTime.Today.Year - (DateTime.Today.Month < 7 ? 1 : 0); return y + "-" + (y + 1); }
		}

		/// <summary>
		/// Inserts one row from column/value pairs and returns its new id.
		/// </summary>
		public static int Insert(string table, params object[] pairs)
		{
			Database db = DatabaseFactory.CreateDatabase("TALNENOR.Model.DBConn");
			// Even positions hold column names and odd positions their values. An odd trailing
			// element is dropped by the integer division.
			string[] cols = Enumerable.Range(0, pairs.Length / 2).Select(i => (string)pairs[2 * i]).ToArray();
			// Values are bound as @p0, @p1 and so on, in column order. The same batch selects
			// LAST_INSERT_ID(), so one ExecuteScalar returns the new row's id.
			DbCommand cmd = db.GetSqlStringCommand("INSERT INTO " + table + " (" + string.Join(",", cols) + ") VALUES ("
				+ string.Join(",", cols.Select((c, i) => "@p" + i)) + "); SELECT LAST_INSERT_ID()");
			for (int i = 0; i < cols.Length; i++)
			{
				object v = pairs[2 * i + 1];
				// Only bool and int get their own DbType. Every other value is sent as String.
				db.AddInParameter(cmd, "@p" + i, v is bool ? DbType.Boolean : v is int ? DbType.Int32 : DbType.String, v);
			}
			return Convert.ToInt32(db.ExecuteScalar(cmd));
		}

		public static bool Has(DataSet ds, string idColumn, int id)
		{
			// Each id cell goes through Convert, so the compare works whatever integer type the
			// provider returns. A DBNull id throws.
			return ds.Tables[0].Rows.Cast<DataRow>().Any(r => Convert.ToInt32(r[idColumn]) == id);
		}

		/// <summary>
		/// What the action writes to System.Diagnostics.Trace, where Logger.Write goes.
		/// </summary>
		public static string Traced(Action action)
		{
			// The temporary listener sees Trace output only while the action runs. The finally
			// removes it even when the action throws, so listeners do not pile up from test to
			// test.
			StringWriter text = new StringWriter();
			TextWriterTraceListener listener = new TextWriterTraceListener(text);
			Trace.Listeners.Add(listener);
			try { action(); } finally { Trace.Listeners.Remove(listener); }
			return text.ToString();
		}
	}

	public class SchoolsBaseTests
	{
		[Fact]
		public void BusinessObjectBase_RunsProceduresOnItsOwnOrANamedConnection_AndLogsFieldErrors()
		{
			string name = SchoolsDb.Unique();
			// A fresh location, read back and deleted through the base class's generic calls.
			int id = SchoolsDb.Insert("Locations", "Code", "B1", "Name", name, "Type", "ADMN", "AddByWhom", "test");
			Location bo = new Location();

			// GetDataSetFrom and ExecuteNonQueryOn take a connection name first; here it names the
			// same database the object uses by default.
			Assert.Equal(name, bo.GetDataSet("p_GetLocation", "Test", id).Tables[0].Rows[0]["Name"]);
			Assert.Equal(name, bo.GetDataSetFrom("TALNENOR.Model.DBConn", "p_GetLocation", "Test", id).Tables[0].Rows[0]["Name"]);
			// Deleting twice reports one affected row each time, and the row then reads back with
			// RcdState -1, so the delete marks the row rather than removing it.
			Assert.Equal(1, bo.ExecuteNonQuery("p_DeleteLocation", "Test", id, "test", 0));
			Assert.Equal(1, bo.ExecuteNonQueryOn("TALNENOR.Model.DBConn", "p_DeleteLocation", "Test", id, "test", 0));
			Assert.Equal(-1, bo.GetLocation(id).RcdState);

			// LogFieldErrors writes a Warning in the Field Validation category with the title and
			// message, then each field with its error.
			bo.FieldErrors.Set("Code", "Code max length is 10 characters");
			string log = SchoolsDb.Traced(() => bo.LogFieldErrors("Entry " + name, "Title " + name));
			Assert.Contains("Warning [Field Validation] Title " + name + ": Entry " + name, log);
			Assert.Contains("Code - Code max length is 10 characters", log);
		}

		/// <summary>
		/// Exposes the protected HandleException, so the test can handle one exception twice.
		/// </summary>
		private class Probe : BusinessObjectBase
		{
			public Probe() : base("Probe") { }
			public bool Handle(Exception ex) { return HandleException(ex, "Handle", "info", DefaultExceptionPolicyName); }
		}

		[Fact]
		public void HandleException_TagsAnExceptionHandledAtTwoLayers()
		{
			Exception ex = new Exception("original");
			Probe probe = new Probe();
			// Handling the same exception again still returns true. The exception carries the name
			// given to the base constructor under the TALNENOR Class data key.
			Assert.True(probe.Handle(ex));
			Assert.True(probe.Handle(ex));
			Assert.Equal("Probe", ex.Data["TALNENOR Class"]);
		}

		[Fact]
		public void ThePolicyAdvice_DecidesBetweenRethrowAndNull()
		{
			// TALNENOR.Model.Policy in App.config: NotifyRethrow, but None for configuration errors.
			Location bo = new Location();
			// A missing procedure is a database error and is rethrown as SqlException. For the
			// missing connection, the generic calls instead give a DataSet with no tables or 0
			// rows.
			Assert.Throws<SqlException>(() => bo.GetDataSet("p_NoSuchProcedure", "Test"));
			Assert.Empty(bo.GetDataSetFrom(SchoolsDb.Missing, "p_GetLocation", "Test", 1).Tables);
			Assert.Equal(0, bo.ExecuteNonQueryOn(SchoolsDb.Missing, "p_DeleteLocation", "Test", 1, "test", 0));

			// Readers on an object built with the missing connection name return null under the
			// same advice.
			Assert.Null(new Location(SchoolsDb.Missing).GetLocation(1));
			Assert.Null(new Location(SchoolsDb.Missing).GetAllLocations());
			Assert.Null(new School(SchoolsDb.Missing).GetAllSchools());
			Assert.Null(new Course(SchoolsDb.Missing).GetAllOnlineCourses());
			// These always rethrow, whatever the advice.
			Assert.Throws<ConfigurationErrorsException>(() => new School(SchoolsDb.Missing).GetSchool(1));
			Assert.Throws<ConfigurationErrorsException>(() => new Course(SchoolsDb.Missing).GetCourse(1));
		}

		[Fact]
		public void ArgumentChecks_ThrowArgumentException()
		{
			// Limits are checked before any database work. Calls are refused for 11 school types,
			// a 10-character school year, 201 course types, a 6-character location type, a
			// 5-character school type, a null location, and a 101-character name.
			Assert.Throws<ArgumentException>(() => new School().GetAllSchools(new string[11], false));
			Assert.Throws<ArgumentNullException>(() => new School().GetAllSchoolsBySchoolYear((string[])null, ""));
			Assert.Throws<ArgumentException>(() => new School().GetAllSchoolsBySchoolYear("ELEM", "2008-20099"));
			Assert.Throws<ArgumentException>(() => new Course().GetAllCoursesByCourseYear("O", "2008-20099"));
			Assert.Throws<ArgumentException>(() => new Course().GetAllCoursesByCourseYear(new string[201], ""));
			Assert.Throws<ArgumentException>(() => new Location().GetAllLocations("SCHOOL"));
			Assert.Throws<ArgumentException>(() => new Location().GetAllLocations("SCHL", "HIGHS"));
			Assert.Throws<ArgumentNullException>(() => new Location().UpdateLocation(null));
			Assert.Throws<ArgumentException>(() => new ApplicationServiceProvider().GetAllApplicationServiceProviders("", new string('x', 101), false));
		}
	}

	public class SchoolTests
	{
		/// <summary>
		/// Every school row gets its required columns and an early first school year. A school is
		/// therefore listed for the current year unless LastSchoolYear ends it.
		/// </summary>
		private static int School(string type, string name, params object[] more)
		{
			return SchoolsDb.Insert("Schools", new object[] { "SchoolNum", "9", "SchoolName", name, "SchlType", type, "FirstSchoolYear", "2000-2001" }.Concat(more).ToArray());
		}

		[Fact]
		public void Schools_ListByTypeAndSchoolYear_InTrial_AndReadOne()
		{
			string u = SchoolsDb.Unique();
			// Five schools differ in type, flags and year range. Each is checked below against
			// which lists include it.
			int elem = School("ELEM", "Elem " + u, "Is_Elementary_School", true);
			int high = School("SRHI", "High " + u, "Is_High_School", true, "Is_In_Trial", true, "SchoolAbrv", "HS", "CAMNumber", "77",
				"SchoolTypes_ID", 3, "SchoolTypeDesc", "High School", "TargetSchools_ID", 5, "Is_In_District", false, "ZIPCode", "12345");
			int summer = School("ELEM", "Summer " + u, "IS_SummerSchool", true, "SummerSchool_Label", "Summer", "HostSchools_ID", elem);
			int closed = School("MDDL", "Closed " + u, "LastSchoolYear", "2001-2002");
			int middle = School("MDDL", "Middle " + u);
			School school = new School();

			// The high-school list takes the high school but not the elementary one.
			DataSet ds = school.GetAllHighSchools();
			Assert.True(SchoolsDb.Has(ds, "Schools_ID", high) && !SchoolsDb.Has(ds, "Schools_ID", elem));
			// A comma-separated type list and the no-argument call both include both schools.
			foreach (DataSet both in new[] { school.GetAllSchools("ELEM,SRHI"), school.GetAllSchools() })
				Assert.True(SchoolsDb.Has(both, "Schools_ID", high) && SchoolsDb.Has(both, "Schools_ID", elem));
			ds = school.GetAllSecondarySchools();
			Assert.True(SchoolsDb.Has(ds, "Schools_ID", high) && SchoolsDb.Has(ds, "Schools_ID", middle) && !SchoolsDb.Has(ds, "Schools_ID", elem));
			// Summer schools are left out of the plain elementary list, but GetAllSchools includes
			// them when its second argument is true.
			Assert.False(SchoolsDb.Has(school.GetAllElementarySchools(), "Schools_ID", summer));
			ds = school.GetAllSchools("ELEM", true);
			Assert.True(SchoolsDb.Has(ds, "Schools_ID", summer) && SchoolsDb.Has(ds, "Schools_ID", elem));
			// The summer flag reads back as a boolean.
			Assert.Equal(true, ds.Tables[0].Select("Schools_ID = " + summer)[0]["IS_SummerSchool"]);

			// A school whose last year has passed is left out of the plain and current-year middle
			// lists, but is found for its own year.
			Assert.False(SchoolsDb.Has(school.GetAllMiddleSchools(), "Schools_ID", closed));
			Assert.False(SchoolsDb.Has(school.GetAllMiddleSchoolsForCurrentSchoolYear(), "Schools_ID", closed));
			Assert.True(SchoolsDb.Has(school.GetAllMiddleSchoolsBySchoolYear("2001-2002"), "Schools_ID", closed));
			// The high school has no last year, so it is found for a past year as well as for the
			// current one.
			Assert.True(SchoolsDb.Has(school.GetAllSchoolsBySchoolYear(new[] { "MDDL", "SRHI" }, "2001-2002"), "Schools_ID", high));
			Assert.True(SchoolsDb.Has(school.GetAllHighSchoolsForCurrentSchoolYear(), "Schools_ID", high));
			Assert.True(SchoolsDb.Has(school.GetAllSchoolsBySchoolYear("ELEM", SchoolsDb.CurrentYear, true), "Schools_ID", summer));

			ds = school.GetAllSchoolsInTrial();
			Assert.True(SchoolsDb.Has(ds, "Schools_ID", high) && !SchoolsDb.Has(ds, "Schools_ID", elem));

			// GetSchool maps each column to a property. Is_In_District false reads back as
			// IsInDistrict false, while the summer school, which left that column to its default,
			// reads as in district.
			SchoolData data = school.GetSchool(high);
			Assert.Equal(new object[] { high, "High " + u, "HS", "77", "SRHI", 3, "High School", 5, "12345" },
				new object[] { data.ID, data.Name, data.Abrv, data.CAMNumber, data.SchlType, data.SchoolTypes_ID, data.SchoolTypeDescription, data.TargetSchools_ID, data.ZIPCode });
			Assert.True(data.IsHighSchool && !data.IsElementarySchool && !data.IsSummerSchool && !data.IsInDistrict);
			data = school.GetSchool(summer);
			Assert.True(data.IsSummerSchool && data.IsInDistrict);
			// HostSchools_ID links the summer school to its host. An unknown id gives null.
			Assert.Equal(elem, data.HOSTSchools_ID);
			Assert.Null(school.GetSchool(-1));
		}
	}

	public class CourseTests
	{
		private static int Course(string type, string year, string title, bool summer = false)
		{
			return SchoolsDb.Insert("Courses", "CourseNum", "C1", "Title", title, "LongTitle", "Long " + title, "CourseAbrv", "AB",
				"CourseType", type, "CourseYear", year, "Is_SummerCourse", summer);
		}

		[Fact]
		public void Courses_ListOnlineAndByCourseYear_AndReadOne()
		{
			string u = SchoolsDb.Unique(), year = SchoolsDb.CurrentYear;
			// There are two online courses, one current and one past, plus a regular course and a
			// summer course in the current year.
			int online = Course("O", year, "Online " + u), oldOnline = Course("O", "2001-2002", "Old " + u);
			int regular = Course("R", year, "Regular " + u), summer = Course("R", year, "Summer " + u, true);
			Course course = new Course();

			// The online list covers every year; the current-year variant drops the old course.
			DataSet ds = course.GetAllOnlineCourses();
			Assert.True(SchoolsDb.Has(ds, "Courses_ID", online) && SchoolsDb.Has(ds, "Courses_ID", oldOnline) && !SchoolsDb.Has(ds, "Courses_ID", regular));
			ds = course.GetAllOnlineCoursesForCurrentCourseYear();
			Assert.True(SchoolsDb.Has(ds, "Courses_ID", online) && !SchoolsDb.Has(ds, "Courses_ID", oldOnline));
			Assert.True(SchoolsDb.Has(course.GetAllOnlineCoursesByCourseYear("2001-2002"), "Courses_ID", oldOnline));
			// Summer courses are left out unless the third argument is true, and type R alone then
			// excludes the online ones.
			ds = course.GetAllCoursesForCurrentCourseYear(new[] { "O", "R" });
			Assert.True(SchoolsDb.Has(ds, "Courses_ID", online) && SchoolsDb.Has(ds, "Courses_ID", regular) && !SchoolsDb.Has(ds, "Courses_ID", summer));
			ds = course.GetAllCoursesByCourseYear("R", year, true);
			Assert.True(SchoolsDb.Has(ds, "Courses_ID", summer) && !SchoolsDb.Has(ds, "Courses_ID", online));

			CourseData data = course.GetCourse(regular);
			// A new row reads back with RcdState 1.
			Assert.Equal(new object[] { regular, "C1", "Regular " + u, "Long Regular " + u, "AB", 1 },
				new object[] { data.ID, data.CourseNum, data.Title, data.LongTitle, data.Abrv, data.RcdState });
			Assert.Null(course.GetCourse(-1));
		}
	}

	public class LocationTests
	{
		[Fact]
		public void Locations_AddListReadUpdateAndDelete_WithTheModTokenChecked()
		{
			// Six characters keep the code, and the A and W codes built from it, within the
			// ten-character limit.
			string code = SchoolsDb.Unique().Substring(0, 6);
			Location location = new Location();
			// AddLocation validates first, so empty FieldErrors means the row was written.
			location.AddLocation(new LocationData { Code = code, Name = "High " + code, Description = "D", Type = "SCHL", SchoolType = "HIGH", SchoolNum = "123", Address = "1 Main St" });
			Assert.Empty(location.FieldErrors);

			// AddLocation returns nothing, so the new id is found by its code in the high-school
			// list.
			DataRow row = location.GetAllHighSchools().Tables[0].Select("Code = '" + code + "'").Single();
			int id = Convert.ToInt32(row["Location_ID"]);
			Assert.False(SchoolsDb.Has(location.GetAllAdminLocations(), "Location_ID", id));
			Assert.False(SchoolsDb.Has(location.GetAllMiddleSchools(), "Location_ID", id));

			LocationData data = location.GetLocation(id);
			// A new row starts deletable, with RcdState 1 and ModToken 1, and AddByWhom holds the
			// process's user name.
			Assert.Equal(new object[] { id, code, "High " + code, "D", "SCHL", "HIGH", "123", "1 Main St", 1, 1, true, Environment.UserName },
				new object[] { data.ID, data.Code, data.Name, data.Description, data.Type, data.SchoolType, data.SchoolNum, data.Address, data.RcdState, data.ModToken, data.IsDeletable, data.AddByWhom });

			data.Name = "Renamed " + code;
			// A successful update raises ModToken by one.
			location.UpdateLocation(data);
			Assert.Empty(location.FieldErrors);
			LocationData read = location.GetLocation(id);
			Assert.Equal("Renamed " + code, read.Name);
			Assert.Equal(2, read.ModToken);

			// data still holds token 1: a stale update is refused and told in FieldErrors.
			Location other = new Location();
			data.Name = "Stale " + code;
			// The check goes by the token inside the data, not by the object, so a different
			// Location still refuses it.
			other.UpdateLocation(data);
			Assert.Equal("Location has been Modified", other.FieldErrors["Token"]);
			Assert.Equal("Renamed " + code, location.GetLocation(id).Name);
			// The same object saves the row it reads again: the refused save's error is gone.
			data = other.GetLocation(id);
			data.Name = "Fixed " + code;
			other.UpdateLocation(data);
			Assert.Empty(other.FieldErrors);
			Assert.Equal("Fixed " + code, location.GetLocation(id).Name);

			// Several types in one list: the school and an admin location, not a location of another type.
			int admin = SchoolsDb.Insert("Locations", "Code", "A" + code, "Name", "Admin " + code, "Type", "ADMN", "AddByWhom", "test");
			int warehouse = SchoolsDb.Insert("Locations", "Code", "W" + code, "Name", "Warehouse " + code, "Type", "WHSE", "AddByWhom", "test");
			// The array overload includes a row when its type matches any type in the list.
			DataSet several = location.GetAllLocations(new[] { "SCHL", "ADMN" });
			Assert.True(SchoolsDb.Has(several, "Location_ID", id) && SchoolsDb.Has(several, "Location_ID", admin) && !SchoolsDb.Has(several, "Location_ID", warehouse));

			// After the delete, the row leaves the default lists, but a third argument of true
			// brings it back, and it reads with RcdState -1.
			location.DeleteLocation(id);
			Assert.False(SchoolsDb.Has(location.GetAllLocations(new[] { "SCHL", "ADMN" }), "Location_ID", id));
			Assert.False(SchoolsDb.Has(location.GetAllLocations("SCHL", "HIGH"), "Location_ID", id));
			Assert.True(SchoolsDb.Has(location.GetAllLocations("SCHL", "HIGH", true), "Location_ID", id));
			Assert.Equal(-1, location.GetLocation(id).RcdState);
			// An unknown id gives null.
			Assert.Null(location.GetLocation(-1));
		}

		[Fact]
		public void UpdateLocation_WithFieldErrors_LogsThemAndLeavesTheDatabaseAlone()
		{
			string code = SchoolsDb.Unique();
			Location location = new Location();
			// Every invalid field is reported, keyed in this order: an 11-character code, an empty
			// type, a 5-character school type and a 4-character school number.
			string log = SchoolsDb.Traced(() => location.AddLocation(new LocationData { Code = code + "ABC", Name = code, Type = "", SchoolType = "HIGHS", SchoolNum = "1234" }));

			Assert.Equal(new[] { "Code", "Type", "SchoolType", "SchoolNum" }, location.FieldErrors.AllKeys);
			// The log line carries a fixed title and message. No row with this name exists, even
			// when deleted rows are included.
			Assert.Contains("[Field Validation] Location Field Validation: Location Data Field Validation Failure!", log);
			Assert.Empty(location.GetAllLocations("", "", true).Tables[0].Select("Name = '" + code + "'"));
		}
	}

	public class ApplicationServiceProviderTests
	{
		[Fact]
		public void Providers_ListAndReadWithTheirServices_ByIdAndByCode()
		{
			string code = "V" + SchoolsDb.Unique();
			// One provider has two services. A second provider has RcdState -1, which the lists
			// and readers below treat as deleted.
			int id = SchoolsDb.Insert("ApplicationServiceProviders", "Code", code, "Name", "Vendor " + code, "Type", "VEND", "AddByWhom", "admin");
			int deleted = SchoolsDb.Insert("ApplicationServiceProviders", "Code", code + "D", "Name", "Gone " + code, "Type", "VEND", "RcdState", -1);
			int app = SchoolsDb.Insert("ApplicationServices", "Provider_ID", id, "Code", "APP", "Name", "App", "AuthorizedRoles", "All", "RelatedRoles", "Clerk,Admin");
			int report = SchoolsDb.Insert("ApplicationServices", "Provider_ID", id, "Code", "RPT", "AuthorizedRoles", "Admin");
			ApplicationServiceProvider asp = new ApplicationServiceProvider();

			// A third argument of true includes deleted providers. A different type excludes the
			// provider whatever the code.
			DataSet ds = asp.GetAllApplicationServiceProviders("VEND", code, false);
			Assert.True(SchoolsDb.Has(ds, "Provider_ID", id) && !SchoolsDb.Has(ds, "Provider_ID", deleted));
			Assert.True(SchoolsDb.Has(asp.GetAllApplicationServiceProviders("VEND", code, true), "Provider_ID", deleted));
			Assert.False(SchoolsDb.Has(asp.GetAllApplicationServiceProviders("OTHR", code, true), "Provider_ID", id));
			Assert.True(SchoolsDb.Has(asp.GetAllApplicationServiceProviders(), "Provider_ID", id));

			// Lookup by id and lookup by code give the same data, with services in the order of
			// their ids. The unset Name and RelatedRoles add nothing to the joined text.
			foreach (ApplicationServiceProviderData data in new[] { asp.GetApplicationServiceProviderByID(id), asp.GetApplicationServiceProviderByCode(code) })
			{
				Assert.Equal(new object[] { id, code, "Vendor " + code, 1, 1, true, "admin" },
					new object[] { data.ID, data.Code, data.Name, data.RcdState, data.ModToken, data.IsDeletable, data.AddByWhom });
				Assert.Equal(new[] { "APP|App|All|Clerk,Admin|" + app, "RPT||Admin||" + report },
					data.ApplicationServices.Select(s => s.Code + "|" + s.Name + "|" + s.AuthorizedRoles + "|" + s.RelatedRoles + "|" + s.ID));
			}
			// An unknown id, an unknown or null code, and a deleted provider's code all give null.
			Assert.Null(asp.GetApplicationServiceProviderByID(-1));
			Assert.Null(asp.GetApplicationServiceProviderByCode(code + "X"));
			Assert.Null(asp.GetApplicationServiceProviderByCode(null));
			Assert.Null(asp.GetApplicationServiceProviderByCode(code + "D"));
			// a key naming another connection is the one read (here one not configured: the policy gives null)
			Assert.Null(new ApplicationServiceProvider(SchoolsDb.Missing).GetApplicationServiceProviderByCode(code));
			Assert.Null(new ApplicationServiceProvider(SchoolsDb.Missing).GetApplicationServiceProviderByID(id));
			Assert.Null(new ApplicationServiceProvider(SchoolsDb.Missing).GetAllApplicationServiceProviders());
			// Validation is true only for a live provider's code; deleted and unknown codes both
			// fail.
			Assert.True(asp.ValidateApplicationServiceProvider(code));
			Assert.False(asp.ValidateApplicationServiceProvider(code + "D"));
			Assert.False(asp.ValidateApplicationServiceProvider(code + "X"));
		}
	}
}
