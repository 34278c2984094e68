/*
 * Tests the Employee model against the people database. Each test seeds rows through PeopleRows
 * with fresh ids and logins, so its results see only its own rows. It then builds an Employee and
 * checks what the lookups return, where null comes back, and which exception each bad argument
 * raises. AddEmployee builds every employee row. Account rows in UserInfo, and section rows keyed
 * by the account's user key, show how an account is joined to an employee record and to its
 * sections.
 */
using System;
using System.Data;
using System.Linq;
using TALNENOR.Model;
using Xunit;

namespace TALNENOR.Tests
{
	public class EmployeeTests
	{
		/// <summary>An employee row with its login; columns left out take the table's defaults.</summary>
		private static void AddEmployee(int id, string login, string last, params object[] more)
		{
			// Column names and values alternate in one flat array. The extra pairs go after the
			// fixed four, so a test can set any further column. A null login is passed through as
			// it is.
			object[] row = new object[] { "EMPLOYEE", id, "LOGIN_NAME", login, "FIRST_NAME", "Ann", "LAST_NAME", last };
			PeopleRows.Insert("Employees", row.Concat(more).ToArray());
		}

		[Fact]
		public void GetAllEmployees_FindsTheEmployeesMatchingTheCriteria()
		{
			// A fresh login serves as a surname no other row has, so the count of 2 below sees
			// only the two rows added here.
			string surname = PeopleRows.NewLogin();
			int first = PeopleRows.NewId(), second = PeopleRows.NewId();
			AddEmployee(first, null, surname, "ADDR1", "1 Main St", "FICA_NBR", "123456789");
			AddEmployee(second, null, surname);
			Employee employee = new Employee();

			// Empty strings and a zero id leave a criterion out, so the surname alone matches both
			// rows.
			Assert.Equal(2, employee.GetAllEmployees("", surname, 0, "", "", "tester").Tables[0].Rows.Count);
			// An id alone narrows the result to one row. The EMPLOYEE values are compared as
			// strings, hence the ToString on the id.
			Assert.Equal(new[] { second.ToString() }, PeopleRows.Column(employee.GetAllEmployees("", "", second, "", "", "tester"), "EMPLOYEE"));
			// The tax number and a leading part of the stored address ('1 Main' against '1 Main
			// St') leave out the second row, which has neither.
			Assert.Equal(new[] { first.ToString() }, PeopleRows.Column(employee.GetAllEmployees("", surname, 0, "123456789", "1 Main", "tester"), "EMPLOYEE"));
			// The one-argument overload takes only the caller and returns every employee, so the
			// test checks membership, not count.
			Assert.Contains(first.ToString(), PeopleRows.Column(employee.GetAllEmployees("tester"), "EMPLOYEE"));

			// A 21-character first criterion is refused and a negative id is out of range. The
			// overload that takes only the caller rejects an empty one.
			Assert.Throws<ArgumentException>(() => employee.GetAllEmployees(new string('x', 21), "", 0, "", "", "tester"));
			Assert.Throws<ArgumentOutOfRangeException>(() => employee.GetAllEmployees("", "", -1, "", "", "tester"));
			Assert.Throws<ArgumentException>(() => employee.GetAllEmployees(""));
		}

		[Fact]
		public void GetEmployeeInfo_ReadsTheRecordByLoginAndById()
		{
			int id = PeopleRows.NewId();
			string login = PeopleRows.NewLogin();
			// DATE_HIRED, STAND_AMT and ADD_ALLOW_AMT map to DateHired, StandardAmount and
			// WarnAdditionalAmount. EXEMPT_EMP 'Y' becomes IsExempt true.
			AddEmployee(id, login, "Lee", "ADDR1", "1 Main St", "CITY", "Springfield", "EXEMPT_EMP", "Y",
				"DATE_HIRED", new DateTime(2010, 8, 15), "STAND_AMT", 1234.56m, "ADD_ALLOW_AMT", 7, "JOB_CODE", "TCH");
			Employee employee = new Employee();

			EmployeeData byLogin = employee.GetEmployeeInfo(login, "tester", "Basic");
			// Both EmployeeID and ID carry the EMPLOYEE column.
			Assert.Equal(id, byLogin.EmployeeID);
			Assert.Equal(id, byLogin.ID);
			Assert.Equal("Lee", byLogin.EmployeeLastName);
			Assert.Equal("1 Main St", byLogin.Address1);
			Assert.Equal("Springfield", byLogin.AddressCity);
			Assert.True(byLogin.IsExempt);
			// Columns the row never set read back as defaults: IsRemote is false, TerminationDate
			// is a fixed floor value rather than null, and UnionCode is null.
			Assert.False(byLogin.IsRemote);
			Assert.Equal(new DateTime(2010, 8, 15), byLogin.DateHired);
			Assert.Equal(1234.56m, byLogin.StandardAmount);
			Assert.Equal(7, byLogin.WarnAdditionalAmount);
			Assert.Equal(new DateTime(1753, 1, 1), byLogin.TerminationDate);
			Assert.Null(byLogin.UnionCode);

			// The lookup by id with an empty last argument reads the same record. JobCode comes
			// from JOB_CODE.
			Assert.Equal("TCH", employee.GetEmployeeInfo(id, "tester", "").JobCode);
			// An unknown login or id gives null, not an exception. An empty login throws, and id 0
			// is out of range, so ids must be positive.
			Assert.Null(employee.GetEmployeeInfo(PeopleRows.NewLogin(), "tester", ""));
			Assert.Null(employee.GetEmployeeInfo(PeopleRows.NewId(), "tester", ""));
			Assert.Throws<ArgumentException>(() => employee.GetEmployeeInfo("", "tester", ""));
			Assert.Throws<ArgumentOutOfRangeException>(() => employee.GetEmployeeInfo(0, "tester", ""));
		}

		[Fact]
		public void GetEmployeeFullInfo_MergesTheAccountIntoTheRecord()
		{
			int id = PeopleRows.NewId();
			string login = PeopleRows.NewLogin();
			AddEmployee(id, login, "Lee");
			// the account carries no employee id: the record keeps its own
			PeopleRows.Insert("UserInfo", "userid", login, "givenName", "Ann", "sn", "Lee-Smith", "mail", "ann@district.example");
			Employee employee = new Employee();

			// The login finds both the employee row and the account. The account fills LoginName,
			// EmailAddress and Name (givenName, a space, then sn), while the record keeps its own
			// id and last name.
			EmployeeData merged = employee.GetEmployeeFullInfo(login, "tester", "");
			Assert.Equal(id, merged.EmployeeID);
			Assert.Equal("Lee", merged.EmployeeLastName);
			Assert.Equal(login, merged.LoginName);
			Assert.Equal("ann@district.example", merged.EmailAddress);
			Assert.Equal("Ann Lee-Smith", merged.Name);

			// no account has this employee id: the record comes back as read
			EmployeeData alone = employee.GetEmployeeFullInfo(id, "tester", "");
			Assert.Equal(id, alone.EmployeeID);
			// The id path finds no linked account, so LoginName stays null even though an account
			// with this login exists.
			Assert.Null(alone.LoginName);

			// an account without an employee record gives null
			string accountOnly = PeopleRows.NewLogin();
			PeopleRows.Insert("UserInfo", "userid", accountOnly, "givenName", "Cy");
			Assert.Null(employee.GetEmployeeFullInfo(accountOnly, "tester", ""));
		}

		[Fact]
		public void GetAssignedCustomRolesGroupsAndSites_ReadTheirSectionOfTheUserKey()
		{
			string login = PeopleRows.NewLogin();
			PeopleRows.Insert("UserInfo", "userid", login);
			// UserKey reads the key the account row got on insert. Section rows hang off that key,
			// and their section name decides which getter returns them.
			int key = PeopleRows.UserKey(login);
			foreach (string section in new[] { "AppRoles", "Groups", "Sites" })
				PeopleRows.Insert("UserSections", "user_key", key, "section", section, "code", section + "1");
			Employee employee = new Employee();

			// Each getter returns only its own section's rows; each code here is the section name
			// plus 1.
			Assert.Equal(new[] { "AppRoles1" }, PeopleRows.Column(employee.GetAssignedCustomRoles(login, 0, 0), "code"));
			Assert.Equal(new[] { "Groups1" }, PeopleRows.Column(employee.GetAssignedCustomGroups(login, 0, 0), "code"));
			Assert.Equal(new[] { "Sites1" }, PeopleRows.Column(employee.GetAssignedCustomSites(login, 0, 0), "code"));
			// With a null login, the given key is used directly.
			Assert.Equal(new[] { "Sites1" }, PeopleRows.Column(employee.GetAssignedCustomSites(null, 0, key), "code"));
			// a login that is not found replaces the given key with 0
			Assert.Empty(employee.GetAssignedCustomRoles(PeopleRows.NewLogin(), 0, key).Tables[0].Rows);
			// An 11-character login is refused.
			Assert.Throws<ArgumentException>(() => employee.GetAssignedCustomGroups("abcdefghijk", 0, 0));
		}

		[Fact]
		public void LeaveBalances_ReadAnnualPersonalAndSickLeave()
		{
			int id = PeopleRows.NewId(), without = PeopleRows.NewId();
			string login = PeopleRows.NewLogin();
			AddEmployee(id, login, "Lee");
			AddEmployee(without, PeopleRows.NewLogin(), "Lee");
			// Only the first employee gets a balance row, and that row sets no personal leave.
			PeopleRows.Insert("EmployeeLeaveBalances", "EMPLOYEE", id, "AnnualLeave", 10.5m, "SickLeave", 3m);
			Employee employee = new Employee();

			Assert.Equal(1, employee.GetLeaveBalances(login).Tables[0].Rows.Count);
			// Balances are stored as decimals but come back as double. The overloads by login, by
			// id, and with caller arguments all read the same row.
			Assert.Equal(10.5, employee.GetAnnualLeaveBalance(login));
			Assert.Equal(10.5, employee.GetAnnualLeaveBalance(id, "tester", "Basic"));
			// A column the balance row did not set reads as 0.0.
			Assert.Equal(0.0, employee.GetPersonalLeaveBalance(id));
			Assert.Equal(3.0, employee.GetSickLeaveBalance(login, "tester", "Basic"));

			// Without a balance row, the DataSet getter gives null, while a single-balance getter
			// throws ApplicationException. Its message names the value passed, here the id.
			Assert.Null(employee.GetLeaveBalances(without));
			ApplicationException ex = Assert.Throws<ApplicationException>(() => employee.GetSickLeaveBalance(without));
			Assert.Equal("No Balances found for User " + without + "!", ex.Message);
			Assert.Throws<ArgumentException>(() => employee.GetAnnualLeaveBalance(""));
		}

		[Fact]
		public void IsBenefitEligible_ReturnsTheProceduresOutputParameter()
		{
			int id = PeopleRows.NewId();
			string login = PeopleRows.NewLogin();
			AddEmployee(id, login, "Lee");
			// The same employee has two benefit rows. The code list below is comma-separated with
			// a space.
			PeopleRows.Insert("EmployeeBenefits", "EMPLOYEE", id, "BenefitCode", "MED");
			PeopleRows.Insert("EmployeeBenefits", "EMPLOYEE", id, "BenefitCode", "DEN");
			Employee employee = new Employee();

			// The result is true when any listed code is one the employee holds: DEN matches even
			// though VIS does not.
			Assert.True(employee.IsBenefitEligible(login, "VIS, DEN"));
			Assert.True(employee.IsBenefitEligible(id, "MED"));
			Assert.False(employee.IsBenefitEligible(login, "VIS"));
			// An empty login gives false rather than throwing.
			Assert.False(employee.IsBenefitEligible("", "MED"));
		}
	}
}
