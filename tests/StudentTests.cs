/*
 * Exercises Student's search and detail reads over rows that the tests add through PeopleRows.
 * AddStudent builds one full record, and each test adds its own students under fresh ids (and a
 * fresh surname for searching), so counts only see that test's rows. The checks cover which
 * criteria match, which StudentData tables are filled, empty or null, and the argument checks.
 * They also cover the null result for an unknown student, for an account with no student, and for
 * a connection key that names no configured connection.
 */
using System;
using TALNENOR.Model;
using Xunit;

namespace TALNENOR.Tests
{
	public class StudentTests
	{
		/// <summary>A student with a parent, current and past marks, an absence today and an IEP plan.</summary>
		private static string AddStudent(string last)
		{
			string perm = PeopleRows.NewId().ToString();
			PeopleRows.Insert("Students", "PERMNUM", perm, "FIRSTNAME", "Cal", "LASTNAME", last, "SOCSECNUM", "987654321",
				"GRADE", "05", "BIRTHDATE", DateTime.Today.AddYears(-10).AddDays(-1), "MAILADDR", "2 Elm St", "PHONE", "555-0199");
			PeopleRows.Insert("StudentContacts", "PERMNUM", perm, "RELATION", "Mother", "FIRSTNAME", "Dee", "LASTNAME", last + "p");
			PeopleRows.Insert("StudentMarks", "PERMNUM", perm, "SCHOOLYEAR", "current", "COURSE", "MATH5", "TERM", "Q1", "MARK", "A");
			PeopleRows.Insert("StudentMarks", "PERMNUM", perm, "SCHOOLYEAR", "2001-2002", "COURSE", "MATH4", "TERM", "Q4", "MARK", "B", "IS_CURRENT", false);
			PeopleRows.Insert("StudentAbsences", "PERMNUM", perm, "ABSENCEDATE", DateTime.Today);
			PeopleRows.Insert("StudentAbsences", "PERMNUM", perm, "ABSENCEDATE", DateTime.Today.AddYears(-2));
			PeopleRows.Insert("StudentIEPPlans", "PERMNUM", perm, "PLANDATE", DateTime.Today, "PLANTYPE", "Speech");
			return perm;
		}

		[Fact]
		public void GetAllStudents_FindsTheStudentsMatchingTheCriteria()
		{
			// A fresh surname makes the first search match exactly the two students added here.
			string surname = PeopleRows.NewLogin();
			string first = AddStudent(surname), second = AddStudent(surname);
			PeopleRows.Insert("StudentContacts", "PERMNUM", second, "RELATION", "Father", "FIRSTNAME", "Eli", "LASTNAME", "Other");
			Student student = new Student();

			// Criteria are positional. The surname alone finds both students. The id with the
			// fragments "2 Elm" and "0199" finds only the first, and the contact "Eli" with the
			// partial "Oth" finds only the second, so text criteria match partially.
			Assert.Equal(2, student.GetAllStudents("", surname, "", "", "", "", "", "", "", "", "tester").Tables[0].Rows.Count);
			Assert.Equal(new[] { first }, PeopleRows.Column(student.GetAllStudents("", "", first, "", "2 Elm", "", "", "", "0199", "", "tester"), "PERMNUM"));
			Assert.Equal(new[] { second }, PeopleRows.Column(student.GetAllStudents("", surname, "", "", "", "Eli", "Oth", "", "", "", "tester"), "PERMNUM"));
			// The one-argument overload lists every student.
			Assert.Contains(first, PeopleRows.Column(student.GetAllStudents("tester"), "PERMNUM"));

			// A 13-digit id is refused, as is an empty caller name on the one-argument overload.
			Assert.Throws<ArgumentException>(() => student.GetAllStudents("", "", new string('1', 13), "", "", "", "", "", "", "", "tester"));
			Assert.Throws<ArgumentException>(() => student.GetAllStudents(""));
		}

		[Fact]
		public void GetStudentInfo_ReadsTheDemographicsAndTheTenDetailTables()
		{
			string perm = AddStudent("Moe");
			Student student = new Student();

			StudentData info = student.GetStudentInfo(perm, "tester", "");
			Assert.Equal(perm, info.PERMNumber);
			Assert.Equal(int.Parse(perm), info.IntPERMNumber);
			Assert.Equal("Moe", info.StudentLastName);
			Assert.Equal("987654321", info.SSN);
			// Exactly 10, per the birth date AddStudent sets.
			Assert.Equal(10, info.Age);
			Assert.Equal(DateTime.Today.AddYears(-10).AddDays(-1), info.BirthDate);
			Assert.Equal("Dee", info.ContactInformation.Rows[0]["FIRSTNAME"]);
			Assert.Equal("A", info.CurrentMarks.Rows[0]["MARK"]);
			Assert.Equal("B", info.HistoricalMarks.Rows[0]["MARK"]);
			// Only the absence dated today counts; the one two years back does not.
			Assert.Equal(1, info.CurrentYearAbsences.Rows.Count);
			Assert.Equal("Speech", info.IEPPlans.Rows[0]["PLANTYPE"]);
			// The five tables AddStudent leaves untouched are present and empty, not null.
			Assert.Equal(0, info.EntryWithdraw.Rows.Count + info.SOLScores.Rows.Count + info.Discipline.Rows.Count
				+ info.Vaccinations.Rows.Count + info.ClassSchedule.Rows.Count);

			// An unknown id gives null rather than an exception, while an empty id or caller
			// throws ArgumentException.
			Assert.Null(student.GetStudentInfo(PeopleRows.NewId().ToString(), "tester", ""));
			Assert.Throws<ArgumentException>(() => student.GetStudentInfo("", "tester", ""));
			Assert.Throws<ArgumentException>(() => student.GetStudentInfo(perm, "", ""));
		}

		[Fact]
		public void AConnectionKeyGivenToTheConstructor_IsTheOneRead()
		{
			string perm = AddStudent("Moe");
			Assert.Equal(perm, new Student("TALNENOR.Model.DBConn").GetStudentInfo(perm, "tester", "").PERMNumber);
			// a key that names no configured connection: the policy gives null
			Assert.Null(new Student(SchoolsDb.Missing).GetStudentInfo(perm, "tester", ""));
			Assert.Null(new Student(SchoolsDb.Missing).GetStudentSummaryInfo(perm, "tester", ""));
			Assert.Null(new Student(SchoolsDb.Missing).GetAllStudents("tester"));
		}

		[Fact]
		public void GetStudentSummaryInfo_ReadsTheDemographicsAndContactsOnly()
		{
			string perm = AddStudent("Moe");
			StudentData summary = new Student().GetStudentSummaryInfo(perm, "tester", "");

			Assert.Equal("Moe", summary.StudentLastName);
			Assert.Equal(1, summary.ContactInformation.Rows.Count);
			// The summary leaves the detail tables null instead of empty.
			Assert.Null(summary.EntryWithdraw);
			Assert.Null(new Student().GetStudentSummaryInfo(PeopleRows.NewId().ToString(), "tester", ""));
		}

		[Fact]
		public void GetStudentFullInfo_MergesTheAccountIntoTheRecord()
		{
			// perm has both a student and an account, alone only a student, and accountOnly only
			// an account.
			string perm = AddStudent("Moe"), alone = AddStudent("Moe"), accountOnly = PeopleRows.NewId().ToString();
			PeopleRows.Insert("UserInfo", "userid", perm, "givenName", "Cal", "sn", "Moe", "mail", "cal@district.example");
			PeopleRows.Insert("UserInfo", "userid", accountOnly, "givenName", "Dot");
			Student student = new Student();

			StudentData merged = student.GetStudentFullInfo(perm, "tester", "");
			Assert.Equal(perm, merged.LoginName);
			Assert.Equal("cal@district.example", merged.EmailAddress);
			// Name is givenName and sn joined by a space.
			Assert.Equal("Cal Moe", merged.Name);
			Assert.Equal("987654321", merged.SSN);
			Assert.Equal(1, merged.ContactInformation.Rows.Count);

			StudentData kept = student.GetStudentFullInfo(alone, "tester", "");
			Assert.Equal(alone, kept.PERMNumber);
			// A student without an account keeps its record, with LoginName left null.
			Assert.Null(kept.LoginName);
			// An account with no student record gives null.
			Assert.Null(student.GetStudentFullInfo(accountOnly, "tester", ""));
		}
	}
}
