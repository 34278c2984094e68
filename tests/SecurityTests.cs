/*
 * Exercises the configured membership and role providers through System.Web's Membership and
 * Roles, checking both what the API returns and what lands in the security database. Each test
 * makes its own users with NewName, so tests can share the store without cleaning up. Users are
 * created either through the provider (Create) or straight into the tables (AddWiseUser, Sql).
 * Results are then read back both through providers and through Sql, which runs parameterised
 * statements on the security connection. The default membership provider is the hashed SQL one.
 * Other providers are reached by their registered names.
 */
using System;
using System.Configuration.Provider;
using System.Data;
using System.Data.Common;
using System.Security.Cryptography;
using System.Text;
using System.Web.Security;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Xunit;

namespace TALNENOR.Tests
{
	/// <summary>
	/// The TALNENOR.DOT.Security providers through System.Web's Membership and Roles, as the example program configures them
	/// (tests/App.config holds the same registrations, plus a Clear SqlMembershipProvider that
	/// requires a question and answer, an Encrypted one, and two on a pool of two connections).
	/// </summary>
	public class SecurityTests
	{
		/// <summary>
		/// Hex text that HexToBytes turns into the HMACSHA1 key. The hashed-storage assertion only
		/// holds if the hashed provider is configured with the same bytes.
		/// </summary>
		private const string Key = "c4e15cff43ff64805d49efeb1c9dcaeab1f1bb0f924c1adde2271028dfe565f1";

		/// <summary>
		/// Looked up by registered name on every access. Hashed is also what the static Membership
		/// methods use, since the first test asserts it is the default provider.
		/// </summary>
		private static MembershipProvider Hashed { get { return Membership.Providers["TALNENOR.DOT.SqlMembershipProvider"]; } }
		private static MembershipProvider Clear { get { return Membership.Providers["TALNENOR.DOT.ClearSqlMembershipProvider"]; } }
		private static MembershipProvider Wise { get { return Membership.Providers["TALNENOR.DOT.WiseMembershipProvider"]; } }

		/// <summary>
		/// Returns the prefix plus the first 12 hex digits of a fresh GUID, e.g. "smp" +
		/// "3f2a9c1b7e04". The prefix stays at the front, so LIKE patterns such as prefix + "%"
		/// match only this test's rows.
		/// </summary>
		private static string NewName(string prefix)
		{
			return prefix + Guid.NewGuid().ToString("N").Substring(0, 12);
		}

		/// <summary>
		/// Reads two hex digits per byte, so a 64-character string yields 32 bytes. With an odd
		/// length the integer division drops the last digit.
		/// </summary>
		private static byte[] HexToBytes(string hex)
		{
			byte[] bytes = new byte[hex.Length / 2];
			for (int i = 0; i < bytes.Length; i++)
				bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
			return bytes;
		}

		private static object Sql(string sql, params object[] values)
		{
			Database db = DatabaseFactory.CreateDatabase("TALNENOR.DOT.Security.DBConn");
			DbCommand command = db.GetSqlStringCommand(sql);
			for (int i = 0; i < values.Length; i++)
				db.AddInParameter(command, "@p" + i, values[i] is DateTime ? DbType.DateTime : DbType.String, values[i]);
			return db.ExecuteScalar(command);
		}

		private static MembershipUser Create(MembershipProvider provider, string name, string password, string answer = null)
		{
			MembershipCreateStatus status;
			MembershipUser user = provider.CreateUser(name, password, name + "@example.org", answer == null ? null : "Colour?", answer, true, null, out status);
			Assert.Equal(MembershipCreateStatus.Success, status);
			return user;
		}

		/// <summary>A user of the WISE store, which only WISE itself writes.</summary>
		private static void AddWiseUser(string name, string password)
		{
			// The delete comes first so a fixed name such as "guest" can be added again on every
			// run without a duplicate row.
			Sql("DELETE FROM WiseMembershipUsers WHERE UserName = @p0", name);
			// Stores the password exactly as given, which is why Wise.GetPassword later returns it
			// unchanged.
			Sql("INSERT INTO WiseMembershipUsers (UserName, Email, Password, CreationDate, LastActivityDate, LastPasswordChangedDate) " +
				"VALUES (@p0, @p1, @p2, NOW(), NOW(), NOW())", name, name + "@wise.example.org", password);
		}

		#region SqlMembershipProvider

		[Fact]
		public void SqlMembership_CreateGetUpdateDelete_StoresThePasswordHashed()
		{
			string name = NewName("smp");
			// Goes through Membership.Provider, and the next line confirms that this is the hashed
			// provider.
			MembershipUser created = Create(Membership.Provider, name, "Pass#word1");
			Assert.Equal("TALNENOR.DOT.SqlMembershipProvider", Membership.Provider.Name);
			Assert.Equal(name + "@example.org", created.Email);
			Assert.True(created.IsApproved);

			// The expected value is the Base64 of HMACSHA1 over the UTF-16LE bytes of the
			// password, with no salt mixed in. The assertion therefore requires equal passwords to
			// store equal values.
			HMACSHA1 hash = new HMACSHA1(HexToBytes(Key));
			string stored = (string)Sql("SELECT Password FROM MembershipUsers WHERE UserName = @p0", name);
			Assert.Equal(Convert.ToBase64String(hash.ComputeHash(Encoding.Unicode.GetBytes("Pass#word1"))), stored);

			// The object overload looks the user up by the ProviderUserKey that CreateUser
			// returned.
			MembershipUser byId = Hashed.GetUser(created.ProviderUserKey, false);
			Assert.NotNull(byId);
			Assert.Equal(name, byId.UserName);
			Assert.Equal(name, Membership.GetUserNameByEmail(name + "@example.org"));
			// An email that matches no user gives string.Empty, not null.
			Assert.Equal(string.Empty, Membership.GetUserNameByEmail(name + "@nowhere.example.org"));

			created.Email = name + "@changed.example.org";
			created.Comment = "moved";
			// Once UpdateUser saves IsApproved false, ValidateUser fails even with the right
			// password.
			created.IsApproved = false;
			Membership.UpdateUser(created);
			MembershipUser updated = Membership.GetUser(name, false);
			Assert.Equal(name + "@changed.example.org", updated.Email);
			Assert.Equal("moved", updated.Comment);
			Assert.False(updated.IsApproved);
			Assert.False(Membership.ValidateUser(name, "Pass#word1"));

			Assert.True(Membership.DeleteUser(name));
			Assert.Null(Membership.GetUser(name, false));
			// Deleting a user that no longer exists returns false rather than throwing.
			Assert.False(Membership.DeleteUser(name));
		}

		[Fact]
		public void SqlMembership_CreateUser_RefusesADuplicateNameOrEmail()
		{
			string name = NewName("dup");
			Create(Hashed, name, "Pass#word1");
			MembershipCreateStatus status;
			// Same name with a fresh email: the call returns null and the status reports the name,
			// not the email.
			Assert.Null(Hashed.CreateUser(name, "Pass#word1", NewName("other") + "@example.org", null, null, true, null, out status));
			Assert.Equal(MembershipCreateStatus.DuplicateUserName, status);
			// Fresh name with a taken email reports DuplicateEmail.
			Assert.Null(Hashed.CreateUser(NewName("dup"), "Pass#word1", name + "@example.org", null, null, true, null, out status));
			Assert.Equal(MembershipCreateStatus.DuplicateEmail, status);
		}

		[Fact]
		public void SqlMembership_ValidateUser_LocksOutAfterMaxInvalidAttempts_UntilUnlocked()
		{
			string name = NewName("lock");
			Create(Hashed, name, "Pass#word1");
			Assert.True(Membership.ValidateUser(name, "Pass#word1"));
			// A successful sign-in moves LastLoginDate away from default(DateTime).
			Assert.NotEqual(new DateTime(), Hashed.GetUser(name, false).LastLoginDate);

			// Runs MaxInvalidPasswordAttempts minus one times. With a limit of 5, four failures
			// leave the user unlocked, and the fifth failure below locks it.
			for (int i = 1; i < Hashed.MaxInvalidPasswordAttempts; i++)
				Assert.False(Membership.ValidateUser(name, "wrong"));
			Assert.False(Hashed.GetUser(name, false).IsLockedOut);
			Assert.False(Membership.ValidateUser(name, "wrong"));
			MembershipUser locked = Hashed.GetUser(name, false);
			Assert.True(locked.IsLockedOut);
			Assert.NotEqual(new DateTime(), locked.LastLockoutDate);
			// While the user is locked out, even the right password is refused.
			Assert.False(Membership.ValidateUser(name, "Pass#word1"));

			Assert.True(Hashed.UnlockUser(name));
			Assert.True(Membership.ValidateUser(name, "Pass#word1"));
			// An unknown name gives false from both UnlockUser and ValidateUser, not an exception.
			Assert.False(Hashed.UnlockUser(NewName("nobody")));
			Assert.False(Membership.ValidateUser(NewName("nobody"), "Pass#word1"));
		}

		[Fact]
		public void SqlMembership_ChangePassword_AndQuestionAndAnswer_NeedTheCurrentPassword()
		{
			string name = NewName("chg");
			Create(Hashed, name, "Pass#word1");
			// A wrong current password refuses the change and leaves the old password valid.
			Assert.False(Hashed.ChangePassword(name, "wrong", "New#word2"));
			Assert.True(Hashed.ChangePassword(name, "Pass#word1", "New#word2"));
			Assert.False(Membership.ValidateUser(name, "Pass#word1"));
			Assert.True(Membership.ValidateUser(name, "New#word2"));

			Assert.False(Hashed.ChangePasswordQuestionAndAnswer(name, "wrong", "Pet?", "Rex"));
			Assert.True(Hashed.ChangePasswordQuestionAndAnswer(name, "New#word2", "Pet?", "Rex"));
			Assert.Equal("Pet?", Hashed.GetUser(name, false).PasswordQuestion);
			// The stored answer differs from its plain text; Sql returns whatever the column
			// holds.
			Assert.NotEqual("Rex", Sql("SELECT PasswordAnswer FROM MembershipUsers WHERE UserName = @p0", name));
		}

		[Fact]
		public void SqlMembership_ChangePassword_OfAnEncryptedPassword_SignsInWithTheNewOne()
		{
			MembershipProvider encrypted = Membership.Providers["TALNENOR.DOT.EncryptedSqlMembershipProvider"];
			string name = NewName("enc");
			Create(encrypted, name, "Enc#Pass1");
			// The encrypted provider writes to the same MembershipUsers table and never stores the
			// password as typed.
			Assert.NotEqual("Enc#Pass1", Sql("SELECT Password FROM MembershipUsers WHERE UserName = @p0", name));
			Assert.False(encrypted.ChangePassword(name, "wrong", "Enc#Pass2"));
			Assert.True(encrypted.ChangePassword(name, "Enc#Pass1", "Enc#Pass2"));
			Assert.False(encrypted.ValidateUser(name, "Enc#Pass1"));
			Assert.True(encrypted.ValidateUser(name, "Enc#Pass2"));
		}

		[Fact]
		public void SqlMembership_FindAndListUsers_PageByPage()
		{
			string prefix = NewName("page");
			for (int i = 0; i < 3; i++)
				Create(Hashed, prefix + i, "Pass#word1");
			int total;

			// Page indexes start at zero. Three matches with a page size of 2 give two users on
			// page 0 and one on page 1, while total counts every match on either page.
			MembershipUserCollection page = Hashed.FindUsersByName(prefix + "%", 0, 2, out total);
			Assert.Equal(3, total);
			Assert.Equal(2, page.Count);
			// The collection is indexed by user name. Finding "0" on the first page and "2" on the
			// second means results come back in name order.
			Assert.NotNull(page[prefix + "0"]);
			page = Hashed.FindUsersByName(prefix + "%", 1, 2, out total);
			Assert.Single(page);
			Assert.NotNull(page[prefix + "2"]);

			Assert.Equal(2, Membership.FindUsersByEmail(prefix + "%@example.org", 0, 2, out total).Count);
			page = Membership.FindUsersByEmail(prefix + "%@example.org", 1, 2, out total);
			Assert.Equal(3, total);
			Assert.Single(page);

			// Other tests' users share the table, so only a lower bound on total holds.
			page = Membership.GetAllUsers(0, 2, out total);
			Assert.True(total >= 3);
			Assert.Equal(2, page.Count);
		}

		[Fact]
		public void SqlMembership_UsersOnline_CountsRecentActivity()
		{
			string name = NewName("online");
			Create(Hashed, name, "Pass#word1");
			// Moves LastActivityDate an hour back so the user starts outside the online window.
			// This relies on the configured window being under an hour.
			Sql("UPDATE MembershipUsers SET LastActivityDate = @p1 WHERE UserName = @p0", name, DateTime.Now.AddHours(-1));
			int before = Membership.GetNumberOfUsersOnline();
			// Passing userIsOnline true refreshes the activity date, which raises the online count
			// by exactly one.
			Assert.NotNull(Membership.GetUser(name, true));
			Assert.Equal(before + 1, Membership.GetNumberOfUsersOnline());
			Assert.NotNull(Hashed.GetUser(Hashed.GetUser(name, false).ProviderUserKey, true));
		}

		[Fact]
		public void SqlMembership_Clear_GetAndResetPassword_CheckTheAnswer()
		{
			string name = NewName("clr");
			Create(Clear, name, "Pass#word1", "Blue");
			// The clear provider returns the stored password when the answer matches.
			Assert.Equal("Pass#word1", Clear.GetPassword(name, "Blue"));
			Assert.Throws<MembershipPasswordException>(() => Clear.GetPassword(name, "Red"));
			// A wrong answer and an unknown user both throw MembershipPasswordException.
			Assert.Throws<MembershipPasswordException>(() => Clear.GetPassword(NewName("nobody"), "Blue"));
			// The hashed provider cannot give passwords back and throws ProviderException instead.
			Assert.Throws<ProviderException>(() => Hashed.GetPassword(name, "Blue"));

			// A null answer, on a provider that requires one, is a ProviderException. This is
			// distinct from the MembershipPasswordException a wrong answer raises.
			Assert.Throws<ProviderException>(() => Clear.ResetPassword(name, null));
			Assert.Throws<MembershipPasswordException>(() => Clear.ResetPassword(name, "Red"));
			string reset = Clear.ResetPassword(name, "Blue");
			Assert.NotEqual("Pass#word1", reset);
			Assert.True(Clear.ValidateUser(name, reset));
			// The reset password is stored in plain text, identical to what ResetPassword
			// returned.
			Assert.Equal(reset, Sql("SELECT Password FROM MembershipUsers WHERE UserName = @p0", name));

			// Running the full MaxInvalidPasswordAttempts failures locks the user, after which
			// GetPassword and ResetPassword refuse even the right answer.
			for (int i = 0; i < Clear.MaxInvalidPasswordAttempts; i++)
				Clear.ValidateUser(name, "wrong");
			Assert.Throws<MembershipPasswordException>(() => Clear.GetPassword(name, "Blue"));
			Assert.Throws<MembershipPasswordException>(() => Clear.ResetPassword(name, "Blue"));
			Assert.True(Clear.UnlockUser(name));
			// Unlocking does not change the password, so the reset one is still returned.
			Assert.Equal(reset, Clear.GetPassword(name, "Blue"));
		}

		[Fact]
		public void Membership_UserToBlock_IsRefusedThroughout()
		{
			// The "guest" rows are written directly, bypassing the provider, so the tests below
			// check that the providers refuse the name whatever the table holds.
			Sql("DELETE FROM MembershipUsers WHERE UserName = @p0", "guest");
			Sql("INSERT INTO MembershipUsers (UserName, Email, Password, CreationDate, LastActivityDate, LastPasswordChangedDate) " +
				"VALUES (@p0, @p1, @p2, NOW(), NOW(), NOW())", "guest", "guest@example.org", "Pass#word1");
			object id = Sql("SELECT UserID FROM MembershipUsers WHERE UserName = @p0", "guest");
			MembershipCreateStatus status;
			// Creation reports InvalidPassword rather than DuplicateUserName, although a row for
			// the name exists.
			Assert.Null(Hashed.CreateUser("guest", "Pass#word1", NewName("g") + "@example.org", null, null, true, null, out status));
			Assert.Equal(MembershipCreateStatus.InvalidPassword, status);
			Assert.False(Clear.ValidateUser("guest", "Pass#word1"));
			Assert.Null(Clear.GetUser("guest", false));
			Assert.Null(Clear.GetUser(id, false));
			Assert.False(Clear.UnlockUser("guest"));
			Assert.Throws<ProviderException>(() => Clear.GetPassword("guest", "x"));
			Assert.Throws<ProviderException>(() => Clear.ResetPassword("guest", "x"));
			// The user is built by hand because GetUser returns null for this name.
			Assert.Throws<ProviderException>(() => Clear.UpdateUser(new MembershipUser(Clear.Name, "guest", id, "guest@example.org",
				null, null, true, false, DateTime.Now, DateTime.Now, DateTime.Now, DateTime.Now, DateTime.Now)));

			// The Wise provider refuses the same name in its own table.
			AddWiseUser("guest", "Pass#word1");
			Assert.False(Wise.ValidateUser("guest", "Pass#word1"));
			Assert.Null(Wise.GetUser("guest", false));
			Assert.Throws<ProviderException>(() => Wise.GetPassword("guest", null));
		}

		/// <summary>
		/// Runs once per small-pool provider. Each round reads the user three ways and fails one
		/// password lookup, so a call that held on to its connection would exhaust the
		/// two-connection pool by the third round.
		/// </summary>
		[Theory]
		[InlineData("TALNENOR.DOT.SmallPoolSqlMembershipProvider")]
		[InlineData("TALNENOR.DOT.SmallPoolWiseMembershipProvider")]
		public void Membership_ReadsOfAUser_GiveTheirConnectionsBack(string providerName)
		{
			MembershipProvider provider = Membership.Providers[providerName];
			string name = NewName("pool");
			// The Wise provider cannot create users, so its row is inserted directly.
			if (providerName.Contains("Wise"))
				AddWiseUser(name, "Pass#word1");
			else
				Create(provider, name, "Pass#word1");
			object id = provider.GetUser(name, false).ProviderUserKey;

			// Three rounds on a pool of two connections.
			for (int i = 0; i < 3; i++)
			{
				Assert.Equal(name, provider.GetUser(name, true).UserName);
				Assert.Equal(name, provider.GetUser(id, true).UserName);
				// Both small-pool providers hand back the plain password when the answer is null.
				Assert.Equal("Pass#word1", provider.GetPassword(name, null));
				Assert.Throws<MembershipPasswordException>(() => provider.GetPassword(name + "x", null));
			}
			for (int i = 0; i < 3; i++)
				Assert.True(provider.ValidateUser(name, provider.ResetPassword(name, null)));
		}

		#endregion

		#region WISEMembershipProvider

		[Fact]
		public void WiseMembership_ReadsTheWiseStore_AndRefusesWrites()
		{
			// Takes the last eight digits of the tick count, zero-padded. For example, ticks
			// ending in 12345678 give the names "123456780" to "123456782". Uniqueness across runs
			// rests on those digits.
			string prefix = (DateTime.Now.Ticks % 100000000).ToString("D8");
			for (int i = 0; i < 3; i++)
				AddWiseUser(prefix + i, "Pin" + i);
			string name = prefix + "0";

			Assert.True(Wise.ValidateUser(name, "Pin0"));
			// A null password gives false rather than an exception.
			Assert.False(Wise.ValidateUser(name, null));
			MembershipUser user = Wise.GetUser(name, true);
			Assert.Equal(name + "@wise.example.org", user.Email);
			// Set by the ValidateUser call above.
			Assert.NotEqual(new DateTime(), user.LastLoginDate);
			Assert.Equal(name, Wise.GetUser(user.ProviderUserKey, true).UserName);
			Assert.Equal(name, Wise.GetUserNameByEmail(name + "@wise.example.org"));

			int total;
			Assert.Equal(2, Wise.FindUsersByName(prefix + "%", 0, 2, out total).Count);
			Assert.Equal(3, total);
			Assert.Single(Wise.FindUsersByEmail(prefix + "%", 1, 2, out total));
			Assert.Equal(2, Wise.GetAllUsers(0, 2, out total).Count);
			Assert.True(total >= 3);
			// Backdated as in the SQL online test, so reading with userIsOnline true adds exactly
			// one online user.
			Sql("UPDATE WiseMembershipUsers SET LastActivityDate = @p1 WHERE UserName = @p0", prefix + "1", DateTime.Now.AddHours(-1));
			int online = Wise.GetNumberOfUsersOnline();
			Wise.GetUser(prefix + "1", true);
			Assert.Equal(online + 1, Wise.GetNumberOfUsersOnline());

			Assert.Equal("Pin0", Wise.GetPassword(name, null));
			string reset = Wise.ResetPassword(name, null);
			Assert.True(Wise.ValidateUser(name, reset));
			// Runs the full limit, not limit minus one, so the user ends up locked.
			for (int i = 0; i < Wise.MaxInvalidPasswordAttempts; i++)
				Assert.False(Wise.ValidateUser(name, "wrong"));
			Assert.True(Wise.GetUser(name, false).IsLockedOut);
			Assert.False(Wise.ValidateUser(name, reset));
			Assert.True(Wise.UnlockUser(name));
			Assert.True(Wise.ValidateUser(name, reset));

			MembershipCreateStatus status;
			// Reads, reset and unlock work on this provider, but every write is refused with
			// NotSupportedException.
			Assert.Throws<NotSupportedException>(() => Wise.CreateUser("x", "y", "z", null, null, true, null, out status));
			Assert.Throws<NotSupportedException>(() => Wise.ChangePassword(name, reset, "other"));
			Assert.Throws<NotSupportedException>(() => Wise.ChangePasswordQuestionAndAnswer(name, reset, "q", "a"));
			Assert.Throws<NotSupportedException>(() => Wise.UpdateUser(user));
			Assert.Throws<NotSupportedException>(() => Wise.DeleteUser(name, true));
		}

		#endregion

		#region Role providers

		[Fact]
		public void WiseRoleProvider_EveryUserHoldsTheSingleRole()
		{
			RoleProvider wise = Roles.Providers["TALNENOR.DOT.WiseRoleProvider"];
			// Any user name, known or not, holds the one role "Member".
			Assert.Equal(new[] { "Member" }, wise.GetRolesForUser("anyone"));
			// Role names match without regard to case.
			Assert.True(wise.IsUserInRole("anyone", "member"));
			Assert.False(wise.IsUserInRole("anyone", "Staff"));
			Assert.True(wise.RoleExists("Member"));
			Assert.False(wise.RoleExists("Staff"));
			Assert.Equal(new[] { "Member" }, wise.GetAllRoles());
			// "Everyone" is returned as the single member.
			Assert.Equal(new[] { "Everyone" }, wise.GetUsersInRole("Member"));
			Assert.Empty(wise.FindUsersInRole("Member", "anyone"));
			// Searching a role that does not exist throws, while searching "Member" returns an
			// empty array.
			Assert.Throws<ProviderException>(() => wise.FindUsersInRole("Staff", "anyone"));
			Assert.Throws<NotSupportedException>(() => wise.CreateRole("Staff"));
		}

		[Fact]
		public void ADAndWiseRoleProvider_RoutesNumericUsersToWise_AndOthersToTheAuthorizationStore()
		{
			Assert.Equal("TALNENOR.DOT.ADAndWiseRoleProvider", Roles.Provider.Name);
			// An all-digit login is answered as by the Wise role provider ("Member"), while a
			// non-numeric login gets its roles from the other store.
			Assert.Equal(new[] { "Member" }, Roles.GetRolesForUser("10452"));
			Assert.Equal(new[] { "Staff" }, Roles.GetRolesForUser("jsmith"));
			Assert.True(Roles.IsUserInRole("10452", "Member"));
			Assert.False(Roles.IsUserInRole("jsmith", "Member"));
			Assert.True(Roles.IsUserInRole("jsmith", "Staff"));
			// Listing every role is not supported through the routing provider.
			Assert.Throws<NotSupportedException>(() => Roles.Provider.GetAllRoles());
		}

		#endregion
	}
}
