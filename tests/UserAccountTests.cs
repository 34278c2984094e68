/*
 * Checks the user lookups of the TALNENOR.Model User class against rows inserted straight into
 * UserInfo. PeopleRows builds those rows with random keys and logins, so tests can share one
 * database without colliding, and it reads result columns back as strings. The tests search by
 * name, e-mail and phone, read one account by login or by employee id, and check how long
 * criteria, a missing requester and an unknown connection key are handled.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Data;
using TALNENOR.Model;
using Xunit;

namespace TALNENOR.Tests
{
	/// <summary>Rows of the TALNENOR.Model user, employee and student tables, each test with its own keys.</summary>
	internal static class PeopleRows
	{
		/// <summary>
		/// Shared by all callers; Random is not thread-safe, so NewId locks it.
		/// </summary>
		private static readonly Random random = new Random();

		/// <summary>
		/// Next excludes its upper bound, so ids run from 100000000 to int.MaxValue - 1 and always
		/// have nine or ten digits.
		/// </summary>
		internal static int NewId() { lock (random) { return random.Next(100000000, int.MaxValue); } }

		/// <summary>
		/// The id in lowercase hex: 123456789 gives t75bcd15. Logins are therefore at most nine
		/// characters.
		/// </summary>
		internal static string NewLogin() { return "t" + NewId().ToString("x"); }

		/// <summary>Inserts one row from column name / value pairs.</summary>
		internal static void Insert(string table, params object[] columnsAndValues)
		{
			Database db = DatabaseFactory.CreateDatabase("TALNENOR.Model.DBConn");
			// The command starts empty, and its text is set once the column and parameter lists
			// are known.
			DbCommand cmd = db.GetSqlStringCommand("");
			List<string> columns = new List<string>(), names = new List<string>();
			// Pairs are read two at a time: even positions hold column names and odd positions
			// hold values. An odd-length array throws IndexOutOfRangeException on the last name.
			for (int i = 0; i < columnsAndValues.Length; i += 2)
			{
				DbParameter p = cmd.CreateParameter();
				// Parameters are named by the pair's position: @p0, @p2, @p4 and so on.
				p.ParameterName = "@p" + i;
				// A parameter whose Value is null counts as not supplied, so null becomes
				// DBNull.Value to store SQL NULL.
				p.Value = columnsAndValues[i + 1] ?? DBNull.Value;
				cmd.Parameters.Add(p);
				columns.Add((string)columnsAndValues[i]);
				names.Add(p.ParameterName);
			}
			// Table and column names go into the text as given, so they must be plain identifiers.
			// For example, ("UserInfo", "userid", x) gives INSERT INTO UserInfo (userid) VALUES
			// (@p0).
			cmd.CommandText = "INSERT INTO " + table + " (" + string.Join(", ", columns) + ") VALUES (" + string.Join(", ", names) + ")";
			db.ExecuteNonQuery(cmd);
		}

		internal static int UserKey(string login)
		{
			Database db = DatabaseFactory.CreateDatabase("TALNENOR.Model.DBConn");
			DbCommand cmd = db.GetSqlStringCommand("SELECT user_key FROM UserInfo WHERE userid = @userid");
			db.AddInParameter(cmd, "@userid", DbType.String, login);
			// When no row matches, ExecuteScalar returns null and Convert.ToInt32(null) gives 0.
			return Convert.ToInt32(db.ExecuteScalar(cmd));
		}

		internal static IEnumerable<string> Column(DataSet ds, string column)
		{
			// Row order is kept and DBNull becomes an empty string.
			return ds.Tables[0].Rows.Cast<DataRow>().Select(r => r[column].ToString());
		}
	}

	public class UserAccountTests
	{
		[Fact]
		public void GetAllUsers_FindsTheAccountsMatchingTheCriteria()
		{
			string surname = PeopleRows.NewLogin(), ann = PeopleRows.NewLogin(), bob = PeopleRows.NewLogin();
			PeopleRows.Insert("UserInfo", "userid", bob, "givenName", "Bob", "sn", surname, "telephoneNumber", "555-0101");
			PeopleRows.Insert("UserInfo", "userid", ann, "givenName", "Ann", "sn", surname, "mail", ann + "@district.example");
			User user = new User();

			// Both rows share the surname and both are found, the row with given name Ann first
			// even though the random logins sort arbitrarily.
			Assert.Equal(new[] { ann, bob }, PeopleRows.Column(user.GetAllUsers("", surname, "", "", "", "", "tester"), "sAMAccountName"));
			// A partial e-mail criterion matches only the row that has an e-mail.
			Assert.Equal(new[] { ann }, PeopleRows.Column(user.GetAllUsers("", "", "", "", ann + "@", "", "tester"), "sAMAccountName"));
			// The initial B, the surname and the last phone digits together pick out one row.
			Assert.Equal(new[] { bob }, PeopleRows.Column(user.GetAllUsers("B", surname, "", "", "", "0101", "tester"), "sAMAccountName"));
			// With only the requester given, the whole list comes back.
			Assert.Contains(ann, PeopleRows.Column(user.GetAllUsers("tester"), "sAMAccountName"));
		}

		[Fact]
		public void GetAllUsers_RejectsLongCriteriaAndAMissingRequester()
		{
			User user = new User();
			// A 13-character fourth criterion and a 21-character first criterion are refused, and
			// so is an empty requester.
			Assert.Throws<ArgumentException>(() => user.GetAllUsers("", "", "", new string('x', 13), "", "", "tester"));
			Assert.Throws<ArgumentException>(() => user.GetAllUsers(new string('x', 21), "", "", "", "", "", "tester"));
			Assert.Throws<ArgumentException>(() => user.GetAllUsers(""));
		}

		[Fact]
		public void GetUserInfo_ReadsOneAccountByLoginAndByEmployeeId()
		{
			string login = PeopleRows.NewLogin();
			int employeeId = PeopleRows.NewId();
			PeopleRows.Insert("UserInfo", "userid", login, "intEmployeeId", employeeId, "givenName", "Ann", "initials", "B",
				"sn", "Lee", "mail", "ann@district.example", "title", "Teacher", "whenCreated", new DateTime(2020, 1, 2),
				"is_account_disabled", true, "is_pwd_cant_change", true);
			User user = new User();

			UserData byLogin = user.GetUserInfo(login, "tester", "");
			Assert.Equal(login, byLogin.LoginName);
			Assert.Equal(employeeId, byLogin.EmployeeID);
			// The name is built from given name, initial with a period and surname.
			Assert.Equal("Ann B. Lee", byLogin.Name);
			Assert.Equal("ann@district.example", byLogin.WorkEmailAddress);
			Assert.Equal("Teacher", byLogin.Title);
			Assert.Equal(new DateTime(2020, 1, 2), byLogin.AddDt);
			Assert.True(byLogin.IsDisabled);
			Assert.True(byLogin.IsNormalAccount);
			// A true is_pwd_cant_change reads back as IsPasswordChangable false.
			Assert.False(byLogin.IsPasswordChangable);

			// The int overload finds the same account through intEmployeeId.
			UserData byId = user.GetUserInfo(employeeId, "tester", "");
			Assert.Equal(byLogin.ID, byId.ID);
			Assert.Equal(login, byId.LoginName);

			// An unknown login or id gives null, not an exception.
			Assert.Null(user.GetUserInfo(PeopleRows.NewLogin(), "tester", ""));
			Assert.Null(user.GetUserInfo(PeopleRows.NewId(), "tester", ""));
		}

		[Fact]
		public void AConnectionKeyGivenToTheConstructor_IsTheOneRead()
		{
			string login = PeopleRows.NewLogin();
			PeopleRows.Insert("UserInfo", "userid", login);
			// The configured key passed explicitly reads the same rows as the default constructor.
			Assert.Equal(login, new User("TALNENOR.Model.DBConn").GetUserInfo(login, "tester", "").LoginName);
			// a key that names no configured connection: the policy gives null
			Assert.Null(new User(SchoolsDb.Missing).GetUserInfo(login, "tester", ""));
			Assert.Null(new User(SchoolsDb.Missing).GetAllUsers("tester"));
		}
	}
}
