/*
 * Gives User's sign-in methods a known world to work against. SignInFixture runs once for the
 * class: it starts the directory, adds a uniquely coded vendor with three applications whose
 * authorized and related roles differ, and recreates the SQL and Wise users. The tests call User
 * and compare its "first,last,email;roles" strings and error messages. They also read the
 * UserSession rows sign-in leaves in the model database. Roles in a result are those of the login
 * that the application's RelatedRoles keep, and sign-in is refused when none match
 * AuthorizedRoles.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Web.Security;
using Microsoft.Practices.EnterpriseLibrary.Data;
using TALNENOR.Model;
using Xunit;

namespace TALNENOR.Tests
{
	/// <summary>
	/// Starts the tests' directory (tests/ldap/start: slapd on 127.0.0.1:3389, users jdoe and 1234567 of
	/// EXAMPLEDOM) and adds a vendor with three applications, the SQL user jdoe and the WISE user 1234567.
	/// </summary>
	public class SignInFixture
	{
		/// <summary>
		/// A fresh code per run, so the application codes APP, ADM and RPT can repeat under each
		/// vendor.
		/// </summary>
		public readonly string Vendor = "S" + SchoolsDb.Unique();
		/// <summary>
		/// A SQL user with no directory entry, whose sign-in gives an empty name part.
		/// </summary>
		public readonly string NoDirectoryUser = "nodir" + SchoolsDb.Unique();

		public SignInFixture()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			// Walks up from the base directory until ldap/start is found either directly or under
			// tests. TrimEnd('/') makes GetDirectoryName go up one level instead of only dropping
			// a trailing slash. At the root GetDirectoryName gives null and Path.Combine throws,
			// which fails the fixture.
			while (!File.Exists(Path.Combine(dir, "ldap", "start")) && !File.Exists(Path.Combine(dir, "tests", "ldap", "start")))
				dir = Path.GetDirectoryName(dir.TrimEnd('/'));
			string start = File.Exists(Path.Combine(dir, "ldap", "start")) ? Path.Combine(dir, "ldap", "start") : Path.Combine(dir, "tests", "ldap", "start");
			// A non-zero exit from the script fails the fixture, and with it every test in the
			// class.
			using (Process ldap = Process.Start(new ProcessStartInfo("bash", start) { UseShellExecute = false }))
			{
				ldap.WaitForExit();
				Assert.Equal(0, ldap.ExitCode);
			}

			// Insert returns the new row's id, used as Provider_ID. APP authorizes Member and
			// Staff and relates All. ADM authorizes only Admin. RPT authorizes All but relates
			// only Admin, so sign-ins there keep no roles.
			int id = SchoolsDb.Insert("ApplicationServiceProviders", "Code", Vendor, "Name", "Vendor " + Vendor, "Type", "VEND");
			SchoolsDb.Insert("ApplicationServices", "Provider_ID", id, "Code", "APP", "AuthorizedRoles", "Member,Staff", "RelatedRoles", "All");
			SchoolsDb.Insert("ApplicationServices", "Provider_ID", id, "Code", "ADM", "AuthorizedRoles", "Admin", "RelatedRoles", "All");
			SchoolsDb.Insert("ApplicationServices", "Provider_ID", id, "Code", "RPT", "AuthorizedRoles", "All", "RelatedRoles", "Admin");

			MembershipProvider sql = Membership.Providers["TALNENOR.DOT.SqlMembershipProvider"];
			foreach (string name in new[] { "jdoe", NoDirectoryUser })
			{
				// Deleting first makes the password known on every run; the result is ignored when
				// the user is absent.
				sql.DeleteUser(name, true);
				MembershipCreateStatus status;
				sql.CreateUser(name, "Pass#word1", name + "@district.example", null, null, true, null, out status);
				Assert.Equal(MembershipCreateStatus.Success, status);
			}
			Database sec = DatabaseFactory.CreateDatabase("TALNENOR.DOT.Security.DBConn");
			// Both statements run as one command sharing @p0. The Wise user gets an empty email.
			DbCommand wise = sec.GetSqlStringCommand("DELETE FROM WiseMembershipUsers WHERE UserName = @p0; INSERT INTO WiseMembershipUsers " +
				"(UserName, Email, Password, CreationDate, LastActivityDate, LastPasswordChangedDate) VALUES (@p0, '', @p1, NOW(), NOW(), NOW())");
			sec.AddInParameter(wise, "@p0", DbType.String, "1234567");
			sec.AddInParameter(wise, "@p1", DbType.String, "Pin7");
			sec.ExecuteNonQuery(wise);
		}
	}

	/// <summary>
	/// TALNENOR.Model User sign-in and roles over the TALNENOR.DOT.Security providers that tests/App.config registers under the names
	/// User asks for, and the directory stand-in.
	/// </summary>
	public class SignInTests : IClassFixture<SignInFixture>
	{
		/// <summary>
		/// The name part expected for the directory's SQL user.
		/// </summary>
		private const string Jane = "Jane,Doe,jdoe@district.example";
		private readonly SignInFixture db;

		public SignInTests(SignInFixture fixture)
		{
			db = fixture;
		}

		[Fact]
		public void ValidateUserViaSql_GivesDirectoryNamesAndRoles_EmptyNamesForALoginTheDirectoryLacks()
		{
			// The application code matches regardless of case ("app" finds APP).
			Assert.Equal(Jane + ";Staff", new User().ValidateUserViaSql(db.Vendor, "app", "jdoe", "Pass#word1"));
			// A login the directory lacks gives no names or commas, only the roles after the
			// semicolon.
			Assert.Equal(";Staff", new User().ValidateUserViaSql(db.Vendor, "APP", db.NoDirectoryUser, "Pass#word1"));
		}

		[Fact]
		public void ValidateUserViaWise_SignsInAWiseUser_AsMember()
		{
			// The names come from the directory even though the password is checked in the Wise
			// store.
			Assert.Equal("Sam,Smith,ssmith@district.example;Member", new User().ValidateUserViaWise(db.Vendor, "APP", "1234567", "Pin7"));
		}

		[Fact]
		public void ValidateUser_NamedProviders_KeepOnlyTheApplicationsRelatedRoles()
		{
			Assert.Equal(Jane + ";Staff", new User().ValidateUser("TALNENOR.DOT.SqlMembershipProvider", "TALNENOR.DOT.ADEXAMPLEDOMRoleProvider", db.Vendor, "APP", "jdoe", "Pass#word1"));
			// RPT relates only Admin, so Staff is dropped and nothing follows the semicolon.
			Assert.Equal(Jane + ";", new User().ValidateUser("TALNENOR.DOT.SqlMembershipProvider", "TALNENOR.DOT.SqlRoleProvider", db.Vendor, "RPT", "jdoe", "Pass#word1"));
		}

		[Fact]
		public void ValidateUser_Errors_UnknownVendorOrApplication_WrongPassword_NotAuthorized()
		{
			User user = new User();
			// The four failures come back as ApplicationException messages. ADM is refused because
			// it authorizes only Admin.
			Assert.Equal("Invalid Vendor Code", Assert.Throws<ApplicationException>(() => user.ValidateUserViaSql(db.Vendor + "X", "APP", "jdoe", "Pass#word1")).Message);
			Assert.Equal("Invalid Application Code", Assert.Throws<ApplicationException>(() => user.ValidateUserViaSql(db.Vendor, "NONE", "jdoe", "Pass#word1")).Message);
			Assert.Equal("UserLogin Password not Valid", Assert.Throws<ApplicationException>(() => user.ValidateUserViaSql(db.Vendor, "APP", db.NoDirectoryUser, "wrong")).Message);
			Assert.Equal("User not Authorized to access Application", Assert.Throws<ApplicationException>(() => user.ValidateUserViaSql(db.Vendor, "ADM", "jdoe", "Pass#word1")).Message);
		}

		[Fact]
		public void ValidateUserViaAD_TakesTheDomainFromTheLogin_AndStripsIt()
		{
			User user = new User();
			// The domain may come before a backslash or after an @, in any case, or be left out,
			// and each form reduces to the same login.
			foreach (string login in new[] { "EXAMPLEDOM\\jdoe", "exampledom\\jdoe", "jdoe@exampledom.test", "jdoe@exampledom", "jdoe" })
				Assert.Equal(Jane + ";Staff", user.ValidateUserViaAD(db.Vendor, "APP", login, "Pass#word1"));
		}

		[Fact]
		public void GetUserRoles_GivesTheRolesWithoutAPassword_OrRefuses()
		{
			User user = new User();
			// Only the role list is returned, with no name part and no password needed.
			Assert.Equal("Member", user.GetUserRoles("TALNENOR.DOT.ADEXAMPLEDOMRoleProvider", db.Vendor, "app", "1234567"));
			Assert.Equal("", user.GetUserRoles("TALNENOR.DOT.SqlRoleProvider", db.Vendor, "RPT", "jdoe"));
			Assert.Equal("User not Authorized to access Application", Assert.Throws<ApplicationException>(() => user.GetUserRoles("TALNENOR.DOT.SqlRoleProvider", db.Vendor, "ADM", "jdoe")).Message);
			Assert.Equal("Invalid Application Code", Assert.Throws<ApplicationException>(() => user.GetUserRoles("TALNENOR.DOT.SqlRoleProvider", db.Vendor, "NONE", "jdoe")).Message);
		}

		/// <summary>The application codes of the login's open sessions of the vendor, in order.</summary>
		private string OpenSessions(string login)
		{
			Database model = DatabaseFactory.CreateDatabase("TALNENOR.Model.User.DBConn");
			DbCommand cmd = model.GetSqlStringCommand("SELECT IFNULL(GROUP_CONCAT(AppCode ORDER BY AppCode), '') FROM UserSession WHERE VendorCode = @p0 AND UserLogin = @p1 AND LogoutDt IS NULL");
			model.AddInParameter(cmd, "@p0", DbType.String, db.Vendor);
			model.AddInParameter(cmd, "@p1", DbType.String, login);
			return (string)model.ExecuteScalar(cmd);
		}

		[Fact]
		public void SignIn_RecordsAnOpenSession_AndLogoutUserEndsIt()
		{
			User user = new User();
			// An empty application code ends every open session of the login for the vendor,
			// giving the test a clean start.
			user.LogoutUser(db.Vendor, "", db.NoDirectoryUser);
			Assert.Equal("", OpenSessions(db.NoDirectoryUser));
			user.ValidateUserViaSql(db.Vendor, "APP", db.NoDirectoryUser, "Pass#word1");
			user.ValidateUserViaSql(db.Vendor, "RPT", db.NoDirectoryUser, "Pass#word1");
			// A refused sign-in leaves no session.
			Assert.Throws<ApplicationException>(() => user.ValidateUserViaSql(db.Vendor, "ADM", db.NoDirectoryUser, "Pass#word1"));
			user.GetUserRoles("TALNENOR.DOT.SqlRoleProvider", db.Vendor, "APP", db.NoDirectoryUser);
			// APP shows once, although both a sign-in and GetUserRoles touched it.
			Assert.Equal("APP,RPT", OpenSessions(db.NoDirectoryUser));

			// With a code given, only that application's session ends.
			user.LogoutUser(db.Vendor, "RPT", db.NoDirectoryUser);
			Assert.Equal("APP", OpenSessions(db.NoDirectoryUser));
			user.LogoutUser(db.Vendor, "", db.NoDirectoryUser);
			Assert.Equal("", OpenSessions(db.NoDirectoryUser));
		}
	}
}
