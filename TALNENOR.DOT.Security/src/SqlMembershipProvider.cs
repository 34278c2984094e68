/*
 * Implements an ASP.NET membership provider whose user records are reached through stored
 * procedures, using Enterprise Library's DatabaseFactory. Every public operation opens a Database
 * from the configured connection-string name and calls one or two procedures. Initialize must run
 * first: it reads all settings from the config collection, fixes the password format, checks the
 * connection string and machine key, and loads a block list of user names. EncodePassword turns
 * passwords and answers into their stored form, and CheckPassword compares them by hashing the
 * given value or decrypting the stored one. ValidateUser is the shared gate for the change
 * operations, and failed password or answer attempts are recorded through UpdateFailureCount.
 */
#region "Using Statements"

using System;
using System.Collections;
using System.Collections.Specialized;

using System.Web.Configuration;
using System.Configuration;
using System.Configuration.Provider;
using System.Web.Hosting;
using System.Web.Security;
using System.Data.SqlClient;

using System.Data.Common;
using System.Security.Cryptography;
using System.Text;
using System.Diagnostics;

using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Microsoft.Practices.EnterpriseLibrary.Data;
#endregion


namespace TALNENOR.DOT.Security
{

	/// <summary>
	/// Implements a Membership data provider for the
	/// TALNENOR.DOT.Security database.
	/// </summary>
	public sealed class SqlMembershipProvider : MembershipProvider
	{
		/// <summary>
		/// Used by the switch.
		/// </summary>
		enum FailureType
		{
			/// <summary>
			/// The numeric value of each member is what UpdateFailureCount sends to the database,
			/// so renumbering changes the value the stored procedure receives.
			/// </summary>
			Password = 1,
			PasswordAnswer = 2,
		}

		#region "Fields"

		// The trace switch.
		private TraceSwitch TheSwitch = new TraceSwitch("TALNENOR.DOT.Security.Switch", "");

		// Default password length.
		private int _NewPasswordLength = 8;
		// These values are read from the web.config
		private string _ConnectionStringName;
		/// <summary>
		/// Set in Initialize from config or the application's virtual path, or through the property
		/// setter; none of the stored-procedure calls in this class pass this value.
		/// </summary>
		private string _ApplicationName;
		/// <summary>
		/// Defaults to true; when false, ResetPassword throws NotSupportedException before a new
		/// password is generated.
		/// </summary>
		private bool _EnablePasswordReset;
		/// <summary>
		/// Defaults to true; when false, GetPassword throws before reading the database, and the
		/// Hashed format blocks retrieval whatever this flag says.
		/// </summary>
		private bool _EnablePasswordRetrieval;
		/// <summary>
		/// When true, GetPassword and ResetPassword compare the supplied answer with the stored one
		/// and record a mismatch as a PasswordAnswer failure; ResetPassword also rejects a null
		/// answer up front.
		/// </summary>
		private bool _RequiresQuestionAndAnswer;

		// Check for the uniqueness of the email address.
		private bool _RequiresUniqueEmail;

		// Invalid login attempts - default to 5.
		private int _MaxInvalidPasswordAttempts;

		// Minutes a user cannot login after
		// invalid password attempts exceed MaxInvalidPasswordAttempts.
		private int _PasswordAttemptWindow;
		/// <summary>
		/// Fixed once by Initialize; EncodePassword, UnEncodePassword and CheckPassword all switch
		/// on it, so values written under one format are read as if they were in whatever format is
		/// configured now.
		/// </summary>
		private MembershipPasswordFormat _PasswordFormat;
		/// <summary>
		/// Defaults to 1; besides being reported through the property, ResetPassword passes it to
		/// Membership.GeneratePassword as the minimum number of non-alphanumeric characters.
		/// </summary>
		private int _MinRequiredNonAlphanumericCharacters;
		/// <summary>
		/// Defaults to 7 and is read in this class only by the property override.
		/// </summary>
		private int _MinRequiredPasswordLength;
		/// <summary>
		/// Empty string when not configured, and read in this class only by the property override.
		/// </summary>
		private string _PasswordStrengthRegularExpression;
		/// <summary>
		/// Its ValidationKey, a hex string, is converted by HexToByte and used as the HMAC key for
		/// the Hashed format.
		/// </summary>
		private MachineKeySection _MachineKey; //Used when determining encryption key values.

		// This ArrayList is designed to allow you to block known hackers from accessing your
		// logon page.
		private ArrayList _UsersToBlock = new ArrayList();

		#endregion


		#region "Properties"

		public override string ApplicationName
		{
			get
			{
				return _ApplicationName;
			}

			set
			{
				_ApplicationName = value;
			}
		}

		public override bool EnablePasswordReset
		{
			get
			{
				return _EnablePasswordReset;
			} //get
		} //EnablePasswordReset


		public override bool EnablePasswordRetrieval
		{
			get
			{
				return _EnablePasswordRetrieval;
			} //get
		} //EnablePasswordRetrieval


		public override bool RequiresQuestionAndAnswer
		{
			get
			{
				return _RequiresQuestionAndAnswer;
			} //get
		} //RequiresQuestionAndAnswer

		public override bool RequiresUniqueEmail
		{
			get
			{
				return _RequiresUniqueEmail;
			} //get
		} //RequiresUniqueEmail

		public override int MaxInvalidPasswordAttempts
		{
			get
			{
				return _MaxInvalidPasswordAttempts;
			} //get
		} //MaxInvalidPasswordAttempts


		public override int PasswordAttemptWindow
		{
			get
			{
				return _PasswordAttemptWindow;
			} //get
		} //PasswordAttemptWindow


		/// <summary>
		/// Besides callers, every encode, decode and compare helper below reads the format through
		/// this property.
		/// </summary>
		public override MembershipPasswordFormat PasswordFormat
		{
			get
			{
				return _PasswordFormat;
			} //get
		} //PasswordFormat


		public override int MinRequiredNonAlphanumericCharacters
		{
			get
			{
				return _MinRequiredNonAlphanumericCharacters;
			} //get
		} //MinRequiredNonAlphanumericCharacters


		public override int MinRequiredPasswordLength
		{
			get
			{
				return _MinRequiredPasswordLength;
			} //get
		} //MinRequiredPasswordLength


		public override string PasswordStrengthRegularExpression
		{
			get
			{
				return _PasswordStrengthRegularExpression;
			} //get
		} //PasswordStrengthRegularExpression

		#endregion

		#region "Methods"

		/// <summary>
		/// Checks the password.
		/// </summary>
		/// <param name="password">The password.</param>
		/// <param name="dbpassword">The dbpassword.</param>
		/// <remarks>
		/// Hashes a password before comparing it to a hashed password.
		/// </remarks>
		private bool CheckPassword(string password, string dbpassword)
		{
			string givenPassword = password;
			string storedPassword = dbpassword;

			// Both sides are brought to the same form before comparing. For Encrypted, the stored
			// value is decrypted to plain text. For Hashed, the given value is hashed, because a
			// hash cannot be reversed. For Clear, both are used unchanged. Example: with Hashed, a
			// given "abc" becomes its Base64 HMAC string and is matched against the stored Base64
			// string.
			switch (PasswordFormat)
			{
				case MembershipPasswordFormat.Encrypted:
					storedPassword = UnEncodePassword(dbpassword);
					break;
				case MembershipPasswordFormat.Hashed:
					// In Hashed format a null given password throws inside EncodePassword, because
					// Encoding.GetBytes rejects null.
					givenPassword = EncodePassword(password);
					break;
				default:
					break;
			}

			// Ordinal, case-sensitive string equality, so "Secret" and "secret" do not match in
			// any format.
			if (givenPassword == storedPassword)
			{
				return true;
			}
			else
			{
				return false;
			}

		}

		/// <summary>
		/// Encodes the password.
		/// </summary>
		/// <param name="password">The password.</param>
		private string EncodePassword(string password)
		{
			string encodedPassword = password;

			// The result is what gets stored. CreateUser, ResetPassword, ChangePassword and
			// ChangePasswordQuestionAndAnswer all write through here, and CheckPassword relies on
			// the same conversion.
			switch (PasswordFormat)
			{
				case MembershipPasswordFormat.Clear:
					break;
				case MembershipPasswordFormat.Encrypted:
					// The password is taken as UTF-16 bytes, encrypted by the base-class
					// EncryptPassword, and Base64-encoded so the result is a plain string.
					encodedPassword = Convert.ToBase64String(EncryptPassword(Encoding.Unicode.GetBytes(password)));
					break;
				case MembershipPasswordFormat.Hashed:
					// HMAC-SHA1 keyed with the validation key always yields 20 bytes, which Base64
					// turns into a 28-character string whatever the password length. Nothing
					// per-user enters the hash, so the same password always encodes to the same
					// string, which is what lets CheckPassword compare with ==.
					HMACSHA1 hash = new HMACSHA1();
					hash.Key = HexToByte(_MachineKey.ValidationKey);
					encodedPassword = Convert.ToBase64String(hash.ComputeHash(Encoding.Unicode.GetBytes(password)));
					break;
				default:
					throw new ProviderException("Unsupported password format.");

			} //switch

			return encodedPassword;

		} //EncodePassword


		/// <summary>
		/// Converts a hexadecimal string to a byte array. Used to convert encrypion
		/// key values from the configuration.
		/// </summary>
		private byte[] HexToByte(string hexString)
		{
			// Two hex digits make one byte, so the array is half the string length; an odd
			// trailing digit is dropped by the integer division, and a non-hex pair makes
			// Convert.ToByte throw FormatException. Example: "0A1F" gives two bytes, 0x0A and
			// 0x1F.
			byte[] returnBytes = new byte[hexString.Length / 2];
			for (int loopCounter = 0; loopCounter < returnBytes.Length; loopCounter++)
				returnBytes[loopCounter] = Convert.ToByte(hexString.Substring(loopCounter * 2, 2), 16);
			return returnBytes;

		} //HexToByte


		/// <summary>
		/// UnEncode a base64Encoded password.
		/// </summary>
		/// <param name="encodedPassword"></param>
		/// <returns></returns>
		private string UnEncodePassword(string encodedPassword)
		{
			string returnValue = encodedPassword;

			// Reverses the Encrypted branch of EncodePassword: Base64-decode, decrypt with the
			// base-class DecryptPassword, then read the bytes back as UTF-16. Hashed values cannot
			// be reversed, so that case throws; GetPassword rules out Hashed before calling, and
			// CheckPassword only decodes in Encrypted format.
			switch (PasswordFormat)
			{
				case MembershipPasswordFormat.Clear:
					returnValue = encodedPassword;
					break;
				case MembershipPasswordFormat.Encrypted:
					returnValue = Encoding.Unicode.GetString(DecryptPassword(Convert.FromBase64String(returnValue)));
					break;
				case MembershipPasswordFormat.Hashed:
					throw new ProviderException("Cannot unencode a hashed password.");
				default:
					throw new ProviderException("Unsupported password format.");
			} //switch

			return returnValue;

		} //UnEncodePassword


		/// <summary>
		/// A helper function to retrieve config values from the configuration file.
		/// </summary>
		private string GetConfigValue(string configValue, string defaultValue)
		{
			// A missing key (null) and an attribute written as an empty string both fall back to
			// the default, so the two behave the same.
			if (String.IsNullOrEmpty(configValue))
				return defaultValue;

			return configValue;
		} //GetConfigValue


		/// <summary>
		/// Update the failure count with our provider.
		/// </summary>
		/// <param name="username"></param>
		/// <param name="failureType"></param>
		private void UpdateFailureCount(string username, FailureType failureType)
		{
			// Trace output appears only when the switch is at Verbose level; the "-->" and "<--"
			// pairs mark each method's entry and exit.
			Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "SqlMembershipProvider:UpdateFailureCount()");

			try
			{
				Database theDatabase = DatabaseFactory.CreateDatabase(_ConnectionStringName);
				// Sends the user name, the failure kind and both lockout settings from Initialize.
				// This call returns nothing to the caller, and what happens to the counts is left
				// to the procedure.
				theDatabase.ExecuteNonQuery("UspMembership_UpdateLoginFailure", new object[] { username, failureType, _PasswordAttemptWindow, _MaxInvalidPasswordAttempts });
			} //try
			catch (Exception e)
			{
				// HandleException returns true when the configured "MembershipProvider" policy
				// recommends rethrowing, and the bare throw keeps the original stack trace.
				// Otherwise the exception is swallowed, so a failed update does not stop the
				// caller from raising its own error.
				if (ExceptionPolicy.HandleException(e, "MembershipProvider")) throw;
			} //catch
		    Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "SqlMembershipProvider:UpdateFailureCount()");
		} //UpdateFailureCount


		#endregion

		#region "Provider Overrides"
		/// <summary>
		/// Initialize the provider.
		/// </summary>
		public override void Initialize(string name, NameValueCollection config)
		{
			Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "SqlMembershipProvider:Initialize()");

			// Validate the arguments
			if (config == null)
				throw new ArgumentNullException("config");

			// A null or empty name falls back to a fixed default provider name before
			// base.Initialize records it.
			if ((name == null) || (name.Length == 0))
				name = "VBCPSSQLMembershipProvider";

			// Add a default 'description' attribute to config is the
			// attribute doesn't exist or is empty.
			if (String.IsNullOrEmpty(config["description"]))
			{
				// Add on a NameValueCollection appends to an existing key, so the empty entry is
				// removed first; otherwise the description would end up as a comma-joined pair.
				config.Remove("description");
				config.Add("description", "TALNENOR SQL Membership provider");
			} //if

			// Call the base class's Initialize method.
			base.Initialize(name, config);

			// Get the name (if any) of the application for which membership is to be provided.
			_ApplicationName = GetConfigValue(config["applicationName"], HostingEnvironment.ApplicationVirtualPath);

			// Get the maximum number of invalid login attempts (5 by default).
			_MaxInvalidPasswordAttempts = Convert.ToInt32(GetConfigValue(config["maxInvalidPasswordAttempts"], "5"));

			// Get the number of minutes for which userswith invalid passwords
			// are locked out(10 minutes by default).
			_PasswordAttemptWindow = Convert.ToInt32(GetConfigValue(config["passwordAttemptWindow"], "10"));

			// Get the minimum number of non-alphanumeric characters.
			_MinRequiredNonAlphanumericCharacters = Convert.ToInt32(GetConfigValue(config["minRequiredNonalphanumericCharacters"], "1"));

			// Get the minimum password length(7 by default).
			_MinRequiredPasswordLength = Convert.ToInt32(GetConfigValue(config["minRequiredPasswordLength"], "7"));

			// Get the regular expression to evaluate the strength of the password.
			_PasswordStrengthRegularExpression = GetConfigValue(config["passwordStrengthRegularExpression"], string.Empty);

			// Get whether password Reset is enabled(true by default).
			_EnablePasswordReset = Convert.ToBoolean(GetConfigValue(config["enablePasswordReset"], "true"));

			// Get whether password Retrieval is enabled (true by default).
			_EnablePasswordRetrieval = Convert.ToBoolean(GetConfigValue(config["enablePasswordRetrieval"], "true"));

			// Get whether questions and answers are to be required(false by default).
			_RequiresQuestionAndAnswer = Convert.ToBoolean(GetConfigValue(config["requiresQuestionAndAnswer"], "false"));

			// Get a value that indicates whether emails within the database
			// should be unique for each user.This value is set to true by default.
			_RequiresUniqueEmail = Convert.ToBoolean(GetConfigValue(config["requiresUniqueEmail"], "true"));

			// Get the indicator (hashed, encrypted, or clear) for the format in which passwords are stored.
			string pwdFormat = config["passwordFormat"];

			if (pwdFormat == null)
				pwdFormat = "Hashed";

			// Matching is case-sensitive, and only a missing attribute takes the Hashed default.
			// An empty value, or a differently cased one such as "hashed", reaches the default
			// branch and throws.
			switch (pwdFormat)
			{
				case "Hashed":
					_PasswordFormat = MembershipPasswordFormat.Hashed;
					break;
				case "Encrypted":
					_PasswordFormat = MembershipPasswordFormat.Encrypted;
					break;
				case "Clear":
					_PasswordFormat = MembershipPasswordFormat.Clear;
					break;
				default:
					throw new ProviderException("Password format not supported.  Valid entries are 'Hashed', 'Encrypted', and 'Clear'.");
			} //switch

			// Make sure an Enterprise Library connection string name has been provided.
			_ConnectionStringName = config["connectionStringName"];
			if (String.IsNullOrEmpty(_ConnectionStringName))
				throw new ProviderException("The attribute 'connectionStringName' is missing or empty.");

			// Get a reference to the connection string for this provider.
			ConnectionStringSettings ConnectionStringSettings = ConfigurationManager.ConnectionStrings[config["connectionStringName"]];

			// Make sure we actually got a connection string value.
			if ((ConnectionStringSettings == null) || (ConnectionStringSettings.ConnectionString.Trim() == String.Empty))
				throw new ProviderException("Connection string cannot be blank.");

			// Go and retrieve the web.config configuration file for this application
			System.Configuration.Configuration webConfig = WebConfigurationManager.OpenWebConfiguration(HostingEnvironment.ApplicationVirtualPath);

			// Get the <system.web/machineKey> section from the <system.web> section
			_MachineKey = webConfig.GetSection("system.web/machineKey") as MachineKeySection;

			// If the <system.web/machineKey> element has an "autogenerate"  property
			// assigned to the "validationKey" we are just going to give up
			// as things will not work without a set key values...
			if (_MachineKey.ValidationKey.Contains("AutoGenerate"))
				if (PasswordFormat != MembershipPasswordFormat.Clear)
					throw new ProviderException("Hashed or Encrypted passwords are not supported with auto-generated keys.");

			Debug.WriteLineIf(TheSwitch.TraceVerbose, "Membership: OK... here we go!");
			// Unlike the other trace calls this one is not gated by the switch; like every Debug
			// call, it is compiled in only in builds that define DEBUG.
			Debug.WriteLine("UsersToBlock!");

			// Names are trimmed before storage. Every later check uses ArrayList.Contains, an
			// exact, case-sensitive match against the caller's untrimmed name, so " bob" or "Bob"
			// does not match a stored "bob". Running Initialize again adds the names a second
			// time, which does not change what Contains reports.
			if ((MembershipConfiguration.GetConfig().UsersToBlock != null))
			{
				foreach (MembershipConfigurationUser user in MembershipConfiguration.GetConfig().UsersToBlock)
				{
					_UsersToBlock.Add(user.Name.Trim());

					Debug.WriteLineIf(TheSwitch.TraceVerbose, "UsersToBlock: " + user.Name.Trim());
				} //foreach
			} //if

		    Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "SqlMembershipProvider:Initialize()");
		} //Initialize


		/// <summary>
		/// Update the password for the user.
		/// </summary>
		public override bool ChangePassword(string username, string oldPwd, string newPwd)
		{
			Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "SqlMembershipProvider:ChangePassword()");

			// Going through ValidateUser means a wrong old password is recorded as a failed
			// attempt. Blocked, unknown and unapproved users get false before any change is
			// attempted.
			if (!ValidateUser(username, oldPwd))
				return false;
			// The event args is not used, but may be useful if we decide
			// to implement events within our provider.

			ValidatePasswordEventArgs e = new ValidatePasswordEventArgs(username, newPwd, true);
			// Raises the base-class ValidatingPassword event. A handler that sets Cancel stops the
			// change, and its FailureInformation exception, if set, is thrown unchanged.
			OnValidatingPassword(e);

			if (e.Cancel)
			{
				if (e.FailureInformation != null)
				{
					throw e.FailureInformation;
				}

				throw new ProviderException("Change password canceled due to new password validation failure.");
			}

			try
			{
				Database theDatabase = DatabaseFactory.CreateDatabase(_ConnectionStringName);
				// Both passwords go through EncodePassword, so the procedure receives them in the
				// same form that CreateUser and ResetPassword store.
				theDatabase.ExecuteNonQuery("UspMembership_ChangePassword", new object[] { username, EncodePassword(oldPwd), EncodePassword(newPwd) });
			} //try
			catch (Exception e1)
			{
				// When the policy swallows the exception, the method returns false and skips the
				// exit trace line.
				if (ExceptionPolicy.HandleException(e1, "MembershipProvider")) throw;
				return false;
			} //catch
		    Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "SqlMembershipProvider:ChangePassword()");
		    return true;
		} //ChangePassword


		/// <summary>
		/// Update the question and answer with our provider.
		/// </summary>
		/// <param name="username"></param>
		/// <param name="password"></param>
		public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPwdQuestion, string newPwdAnswer)
		{
			Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "SqlMembershipProvider:ChangePasswordQuestionAndAnswer()");

			// We call ValidateUser so the password's failure count is supported.
			if (!ValidateUser(username, password))
			{
				return false;
			} //if
			else
			{

				int result = 0;

				try
				{
					Database theDatabase = DatabaseFactory.CreateDatabase(_ConnectionStringName);
					// The new answer is encoded with the password format, matching how CreateUser
					// stores answers and how CheckPassword compares them later. A null answer is
					// passed as null, and any non-zero result is reported as false.
					result = (int)theDatabase.ExecuteScalar("UspMembership_ChangePasswordQuestionAnswer", new object[] { username, newPwdQuestion, newPwdAnswer == null ? null : EncodePassword(newPwdAnswer) });
					if (result != 0)
						return false;
				} //try
				catch (Exception e1)
				{
					if (ExceptionPolicy.HandleException(e1, "MembershipProvider")) throw;
					return false;
				} //catch
                Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "SqlMembershipProvider:ChangePasswordQuestionAndAnswer()");
                return true;
			} //else
		} //ChangePasswordQuestionAndAnswer


		/// <summary>
		/// Create a user in the database.
		/// </summary>
		public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status)
		{
			Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "SqlMembershipProvider:CreateUser()");

			// The checks run in a fixed order, and the first failure decides the status: block
			// list, password validation event, unique email, existing name. A blocked name is
			// reported as InvalidPassword, with no status of its own.
			if (_UsersToBlock.Contains(username))
			{
				status = MembershipCreateStatus.InvalidPassword;
				return null;
			} //if

			// Validate password.
			ValidatePasswordEventArgs e = new ValidatePasswordEventArgs(username, password, true);
			OnValidatingPassword(e);
			if (e.Cancel)
			{
				status = MembershipCreateStatus.InvalidPassword;
				return null;
			} //if

			// Depends on GetUserNameByEmail returning an empty string, not null, when no user has
			// the address. With RequiresUniqueEmail off, the email is not looked up at all.
			if (RequiresUniqueEmail && GetUserNameByEmail(email) != string.Empty)
			{
				status = MembershipCreateStatus.DuplicateEmail;
				return null;
			} //if

			// A null here means no row for the name, which is the only path that attempts the
			// insert.
			MembershipUser membershipUser = GetUser(username, false);

			if (membershipUser == null)
			{
				int result = 0;

				try
				{
					Database theDatabase = DatabaseFactory.CreateDatabase(_ConnectionStringName);
					// Password and answer are stored in encoded form, with a null answer passed as
					// null. A result of 0 is Success; any other value is UserRejected.
					result = (int)theDatabase.ExecuteScalar("UspMembership_AddUser", new object[] { username, EncodePassword(password), email, passwordQuestion, passwordAnswer == null ? null : EncodePassword(passwordAnswer), isApproved });

					if (result == 0)
					{
						status = MembershipCreateStatus.Success;
					} //if
					else
					{
						status = MembershipCreateStatus.UserRejected;
					} //else
				} //try
				catch (Exception e1)
				{
					if (ExceptionPolicy.HandleException(e1, "MembershipProvider")) throw;
					status = MembershipCreateStatus.ProviderError;
				} //catch
                Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "SqlMembershipProvider:CreateUser()");
                // The user is read back rather than built locally, so the returned object carries
                // the key and dates held in the database. If no row was written, GetUser finds
                // none and null comes back together with the failure status.
                return GetUser(username, false);
			} //if
			else
			{
				status = MembershipCreateStatus.DuplicateUserName;
                Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "SqlMembershipProvider:CreateUser()");
				return null;
			} //else
		} //CreateUser


		/// <summary>
		/// Deletes a user from the membership datasource.
		/// </summary>
		/// <param name="username">The name of the user to delete.</param>
		/// <param name="deleteAllRelatedData">True to delete data related to the user from the database; false to leave data related to the user in the database.</param>
		/// <returns>True if the user was successfully deleted; otherwise, false.</returns>
		public override bool DeleteUser(string username, bool deleteAllRelatedData)
		{
			Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "SqlMembershipProvider:DeleteUser()");

			try
			{
				Database theDatabase = DatabaseFactory.CreateDatabase(_ConnectionStringName);
				// A result of 0 returns true and any other value returns false. The
				// deleteAllRelatedData flag does not change what is sent to the procedure.
				int result = (int)theDatabase.ExecuteScalar("UspMembership_DeleteUser", new object[] { username });

				if (result == 0)
				{
					if (deleteAllRelatedData)
					{
					} //if
				} //if
				else
				{
					return false;
				} //else
			} //try
			catch (Exception e)
			{
				if (ExceptionPolicy.HandleException(e, "MembershipProvider")) throw;
				return false;
			} //catch
		    Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "SqlMembershipProvider:DeleteUser()");
		    return true;
		} //DeleteUser


		/// <summary>
		/// Retrieves all user accounts from database.
		/// </summary>
		/// <param name="pageIndex">The current page of results being viewed. Begins at 0.</param>
		/// <param name="pageSize">The number of accounts per page.</param>
		/// <param name="totalRecords">The total number of users.</param>
		/// <returns>A MembershipUserCollection collection that contains a page of pageSize MembershipUser objects beginning at the page specified by pageIndex.</returns>
		public override MembershipUserCollection GetAllUsers(
            int pageIndex,
            int pageSize,
            out int totalRecords)
		{
			Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "SqlMembershipProvider:GetAllUsers()");

			MembershipUserCollection users = new MembershipUserCollection();
			DbDataReader sqlDataReader = null;
			totalRecords = 0;

			try
			{
				Database theDatabase = DatabaseFactory.CreateDatabase(_ConnectionStringName);
				// The procedure returns every user, and paging is done here by counting rows as
				// they are read.
				sqlDataReader = (DbDataReader) theDatabase.ExecuteReader("UspMembership_GetAllUsers");

				int i = 0;
				// Example: pageIndex 2 and pageSize 10 give startIndex 20 and endIndex 29, so rows
				// 20 to 29 (the 21st to 30th) are added. A pageSize of 0 makes endIndex smaller
				// than startIndex, so nothing is added.
				int startIndex = pageSize * pageIndex;
				int endIndex = startIndex + pageSize - 1;

				while (sqlDataReader.Read())
				{
					if (i >= startIndex && i <= endIndex)
					{
						users.Add(GetUserFromReader(sqlDataReader));
					} //if
					i++;
				} //while
				// Rows are read to the end even after the page is full, so the count covers the
				// whole result. If reading fails and the exception is swallowed, this line is
				// skipped and totalRecords stays 0, even when some users were already added.
				totalRecords = i;
			} //try
			catch (Exception e)
			{
				if (ExceptionPolicy.HandleException(e, "MembershipProvider")) throw;
			} //catch
			finally
			{
				// Closing in finally releases the reader on the normal path and after a swallowed
				// exception alike.
				if (sqlDataReader != null)
				{
					sqlDataReader.Close();
				} //if
			} //finally
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "SqlMembershipProvider:GetAllUsers()");
		    return users;
		} //GetAllUsers


		/// <summary>
		/// Gets the number of users online.
		/// </summary>
		/// <returns>The number of users currently accessing the application.</returns>
		/// <remarks>
		/// There is no filter for ApplicationName in this query
		/// </remarks>
		public override int GetNumberOfUsersOnline()
		{
			Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "SqlMembershipProvider:GetNumberOfUsersOnline()");

			//Checks the last activity date.
			//If the last activity time for the user is less than the TimeWindow window,
			//the system considers the user as online.
			TimeSpan onlineSpan = new TimeSpan(0, System.Web.Security.Membership.UserIsOnlineTimeWindow, 0);
			// Example: with UserIsOnlineTimeWindow at 15 minutes and a local time of 10:30, the
			// cutoff sent to the procedure is 10:15. The cutoff uses DateTime.Now, the server's
			// local time.
			DateTime compareTime = DateTime.Now.Subtract(onlineSpan);
			int numOnline = 0;

			try
			{
				Database theDatabase = DatabaseFactory.CreateDatabase(_ConnectionStringName);
				numOnline = (int)theDatabase.ExecuteScalar("UspMembership_GetUsersOnline", new object[] { compareTime });
			} //try
			catch (Exception e)
			{
				if (ExceptionPolicy.HandleException(e, "MembershipProvider")) throw;
			} //catch
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "SqlMembershipProvider:GetNumberOfUsersOnline()");
            // Stays 0 when the policy swallows a failure, so an error and an empty site look alike
            // to the caller.
            return numOnline;
		} //GetNumberOfUsersOnline


		/// <summary>
		/// Gets a user's password
		/// </summary>
		/// <param name="username">The user to retrieve the password for.</param>
		/// <param name="answer">The password answer for the user.</param>
		/// <returns>The password for the specified user name.</returns>
		public override string GetPassword(string username, string answer)
		{
			Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "SqlMembershipProvider:GetPassword()");

			// Three checks run before any database access: the block list, the retrieval switch,
			// and the Hashed format, whose values cannot be turned back into passwords.
			if (_UsersToBlock.Contains(username))
			{
				throw new ProviderException("User blocked!");
			} //if

			if (!EnablePasswordRetrieval)
			{
				throw new ProviderException("Password Retrieval Not Enabled.");
			} //if

			if (PasswordFormat == MembershipPasswordFormat.Hashed)
			{
				throw new ProviderException("Cannot retrieve Hashed passwords.");
			} //if

			string password = string.Empty;
			string passwordAnswer = string.Empty;
			DbDataReader dr = null;

			try
			{
				Database theDatabase = DatabaseFactory.CreateDatabase(_ConnectionStringName);
				// The answer is passed to the procedure as well. Column 0 of the row is the stored
				// password, column 1 the stored answer and column 2 a locked-out flag.
				dr = (DbDataReader) theDatabase.ExecuteReader("UspMembership_GetPassword", new object[] { username, answer });

				if (dr.HasRows)
				{
					dr.Read();

					// The lock-out and not-found MembershipPasswordExceptions are not
					// SqlExceptions, so the catch below lets them through; the finally block still
					// closes the reader.
					if (dr.GetBoolean(2))		//Password locked out
					{
						throw new MembershipPasswordException("The supplied user is locked out.");
					} //if
					password = dr.GetString(0);
					passwordAnswer = dr.GetString(1);
				} //if
				else
				{
					throw new MembershipPasswordException("The supplied user name is not found.");
				} //else
			} //try
			catch (SqlException e)
			{
				// A swallowed SqlException leaves password and passwordAnswer as empty strings,
				// and execution continues with the checks below.
				if (ExceptionPolicy.HandleException(e, "MembershipProvider")) throw;
			} //catch
			finally
			{
				if (dr != null)
				{
					dr.Close();
				} //if
			} //finally

			// In Encrypted format CheckPassword decrypts the stored answer and compares it with
			// the plain one; in Clear format the two are compared directly. A mismatch is recorded
			// as a PasswordAnswer failure before the exception is thrown.
			if (RequiresQuestionAndAnswer && !CheckPassword(answer, passwordAnswer))
			{
				UpdateFailureCount(username, FailureType.PasswordAnswer);
				throw new MembershipPasswordException("Incorrect password answer.");
			} //if

			if (PasswordFormat == MembershipPasswordFormat.Encrypted)
			{
				// Only Encrypted needs decoding here: Clear passwords are returned as stored, and
				// Hashed was rejected above.
				password = UnEncodePassword(password);
			} //if

            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "SqlMembershipProvider:GetPassword()");
            return password;
		} //GetPassword


		/// <summary>
		/// Retrieves user information from the data source based on the supplied username, and updates the user's online status.
		/// </summary>
		/// <param name="username">The name of the user to retrieve.</param>
		/// <param name="userIsOnline">True to update the last active information for the user; otherwise, false.</param>
		/// <returns>A MembershipUser object populated with information for the specified username.</returns>
		public override MembershipUser GetUser(string username, bool userIsOnline)
		{
			Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "SqlMembershipProvider:GetUser()");

			// To callers, a blocked name looks the same as an unknown one: null, without a
			// database call.
			if (_UsersToBlock.Contains(username))
			{
				return null;
			} //if

			MembershipUser membershipUser = null;
			DbDataReader sqlDataReader = null;

			try
			{
				Database theDatabase = DatabaseFactory.CreateDatabase(_ConnectionStringName);
				// If no row comes back, membershipUser stays null. The online update runs only
				// after the user is built, so if it throws and the policy swallows the exception,
				// the user already read is still returned.
				sqlDataReader = (DbDataReader) theDatabase.ExecuteReader("UspMembership_GetUser", new object[] { username });

				if (sqlDataReader.HasRows)
				{
					sqlDataReader.Read();
					membershipUser = GetUserFromReader(sqlDataReader);

					if (userIsOnline)
					{
						theDatabase.ExecuteNonQuery("UspMembership_UpdateUserOnline", new object[] { username });
					} //if
				} //if
			} //try
			catch (Exception e)
			{
				if (ExceptionPolicy.HandleException(e, "MembershipProvider")) throw;
			} //catch
			finally
			{
				if (sqlDataReader != null)
				{
					sqlDataReader.Close();
				} //if
			} //finally
		    Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "SqlMembershipProvider:GetUser()");
		    return membershipUser;
		} //GetUser


		/// <summary>
		/// Retrieves user information from the data source based on the supplied username, and updates the user's online status.
		/// </summary>
		/// <param name="userID">The user id to retrieve.</param>
		/// <param name="userIsOnline">True to update the last active information for the user; otherwise, false.</param>
		/// <returns>A MembershipUser object populated with information for the specified username.</returns>
		public override MembershipUser GetUser(object userID, bool userIsOnline)
		{
			Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "SqlMembershipProvider:GetUser()");

			MembershipUser membershipUser = null;
			DbDataReader sqlDataReader = null;

			try
			{
				Database theDatabase = DatabaseFactory.CreateDatabase(_ConnectionStringName);
				sqlDataReader = (DbDataReader) theDatabase.ExecuteReader("UspMembership_GetUserByID", new object[] { userID });

				if (sqlDataReader.HasRows)
				{
					sqlDataReader.Read();
					membershipUser = GetUserFromReader(sqlDataReader);

					// The block list holds names, so this check can only run after the row is
					// read. The early return still runs the finally block, which closes the
					// reader.
					if (_UsersToBlock.Contains(membershipUser.UserName))
					{
						return null;
					} //if

					if (userIsOnline)
					{
						// Updates the online status by key rather than by name, matching how the
						// row was found.
						theDatabase.ExecuteNonQuery("UspMembership_UpdateUserOnlineByUserID", new object[] { userID });
					} //if
				} //if
			} //try
			catch (Exception e)
			{
				if (ExceptionPolicy.HandleException(e, "MembershipProvider")) throw;
			} //catch
			finally
			{
				if (sqlDataReader != null)
				{
					sqlDataReader.Close();
				} //if
			} //finally
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "SqlMembershipProvider:GetUser()");
            return membershipUser;
		} //GetUser


		/// <summary>
		/// Unlocks a user (24 hour cool down period).
		/// </summary>
		public override bool UnlockUser(string username)
		{
			Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "SqlMembershipProvider:UnlockUser()");

			if (_UsersToBlock.Contains(username))
			{
				return false;
			} //if

			int result = 0;

			try
			{
				Database theDatabase = DatabaseFactory.CreateDatabase(_ConnectionStringName);
				// Here a result of 0 means nothing was unlocked and returns false, the reverse of
				// DeleteUser, where 0 means success.
				result = (int)theDatabase.ExecuteScalar("UspMembership_UnlockUser", new object[] { username });

				if (result == 0)
				{
					return false;
				} //if
			} //try
			catch (Exception e)
			{
				if (ExceptionPolicy.HandleException(e, "MembershipProvider")) throw;
				return false;
			} //catch
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "SqlMembershipProvider:UnlockUser()");
            return true;
		} //UnlockUser


		/// <summary>
		/// Gets the user name by email
		/// </summary>
		public override string GetUserNameByEmail(string email)
		{
			Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "SqlMembershipProvider:GetUserNameByEmail()");

			string username = String.Empty;

			try
			{
				Database theDatabase = DatabaseFactory.CreateDatabase(_ConnectionStringName);
				// ExecuteScalar returns null when the procedure yields no rows, and that null
				// becomes an empty string below. Only SqlException is routed through the policy
				// here.
				username = (string) theDatabase.ExecuteScalar("UspMembership_GetUserNameByEmail", new object[] { email });
			} //try
			catch (SqlException e)
			{
				if (ExceptionPolicy.HandleException(e, "MembershipProvider")) throw;
			} //catch

			if (username == null)
			{
				return string.Empty;
			} //if
			else
			{
				// Callers such as CreateUser test only for the empty string, so any non-empty name
				// returned here counts as an existing owner of the address.
				username = username.Trim();
			} //else
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "SqlMembershipProvider:GetUserNameByEmail()");
            return username;
		} //GetUserNameByEmail


		/// <summary>
		/// Reset the user's password after verifying their question and answer.
		/// </summary>
		/// <param name="username">The user name.</param>
		/// <param name="answer">The password answer for the user.</param>
		/// <returns></returns>
		public override string ResetPassword(string username, string answer)
		{
			Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "SqlMembershipProvider:ResetPassword()");

			// The block list, the reset switch and a missing answer are all checked before a
			// password is generated or the database is read.
			if (_UsersToBlock.Contains(username))
			{
				throw new ProviderException("User blocked.");
			} //if

			if (!EnablePasswordReset)
			{
				throw new NotSupportedException("Password Reset is not enabled.");
			} //if

			// A null answer fails before any read and still counts as a failed answer attempt. An
			// empty string is not caught here and goes on to the comparison.
			if (answer == null && RequiresQuestionAndAnswer)
			{
				UpdateFailureCount(username, FailureType.PasswordAnswer);
				throw new ProviderException("Password answer required for password Reset.");
			} //if

			// Example: with the fixed length of 8 and the default minimum of 1, the result is 8
			// characters including at least one non-alphanumeric character.
			// Membership.GeneratePassword throws ArgumentException if the configured minimum
			// exceeds 8.
			string newPassword = System.Web.Security.Membership.GeneratePassword(_NewPasswordLength, _MinRequiredNonAlphanumericCharacters);

			// The event args is not used, but may be useful if we decide
			// to implement events within our provider.
			ValidatePasswordEventArgs e = new ValidatePasswordEventArgs(username, newPassword, true);
			// The generated password goes through the same ValidatingPassword event as a
			// user-chosen one, so a handler can reject it.
			OnValidatingPassword(e);

			if (e.Cancel)
			{
				if (e.FailureInformation != null)
				{
					throw e.FailureInformation;
				} //if
				throw new MembershipPasswordException("Reset password canceled due to password validation failure.");
			} //if

			int count = 0;
			string passwordAnswer = string.Empty;
			DbDataReader sqlDataReader = null;

			try
			{
				Database theDatabase = DatabaseFactory.CreateDatabase(_ConnectionStringName);
				// The answer is sent as an empty string; the stored answer is read from column 1
				// and compared in code below.
				sqlDataReader = (DbDataReader) theDatabase.ExecuteReader("UspMembership_GetPassword", new object[] { username, "" });

				if (sqlDataReader.HasRows)
				{
					sqlDataReader.Read();

					if (sqlDataReader.GetBoolean(2))
					{
						throw new MembershipPasswordException("The supplied user is locked out.");
					} //if
					passwordAnswer = sqlDataReader.GetString(1);
				} //if
				else
				{
					throw new MembershipPasswordException("The supplied user name is not found.");
				} //else

				// Unlike in GetPassword, these checks run inside the try, so the lock-out,
				// not-found and wrong-answer exceptions all go through the exception policy. If it
				// swallows them, count stays 0 and the generic not-found-or-locked exception below
				// is thrown instead.
				if (RequiresQuestionAndAnswer && !CheckPassword(answer, passwordAnswer))
				{
					UpdateFailureCount(username, FailureType.PasswordAnswer);
					throw new MembershipPasswordException("Incorrect password answer.");
				} //if

				// The new password is sent in encoded form, and the number the procedure returns
				// decides the outcome below.
				count = (int)theDatabase.ExecuteScalar("UspMembership_ResetPassword", new object[] { username, EncodePassword(newPassword) });
			} //try
			catch (Exception e1)
			{
				if (ExceptionPolicy.HandleException(e1, "MembershipProvider")) throw;
			} //catch
			finally
			{
				if (sqlDataReader != null)
				{
					sqlDataReader.Close();
				} //if
			} //finally
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "SqlMembershipProvider:ResetPassword()");

			// This is decided only after the reader is closed and the exit trace is written. A
			// positive count returns the unencoded new password; 0 or less throws.
			if (count > 0)
			{
				return newPassword;
			} //if
			else
			{
				throw new MembershipPasswordException("User not found, or user is locked out. Password not Reset.");
			} //else
		} //ResetPassword


		/// <summary>
		/// Updates a user's information in the database.
		/// </summary>
		/// <param name="membershipUser">A MembershipUser object that represents the user to update and the updated membership information for it.</param>
		public override void UpdateUser(MembershipUser membershipUser)
		{
			Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "SqlMembershipProvider:UpdateUser()");

			// membershipUser must not be null, because its UserName is read here before anything
			// else.
			if (_UsersToBlock.Contains(membershipUser.UserName))
			{
				throw new ProviderException("User blocked.");
			} //if

			try
			{
				Database theDatabase = DatabaseFactory.CreateDatabase(_ConnectionStringName);
				// Only name, email, comment and approval flag are sent; lock-out state, dates and
				// password question are not written by this call.
				theDatabase.ExecuteNonQuery(
                    "UspMembership_UpdateUser",
					new object[] { 
						membershipUser.UserName, 
						membershipUser.Email, 
						membershipUser.Comment, 
						membershipUser.IsApproved
                    });
			} //try
			catch (SqlException e)
			{
				// Only SqlException goes through the policy; any other exception propagates to the
				// caller.
				if (ExceptionPolicy.HandleException(e, "MembershipProvider")) throw;
			} //catch
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "SqlMembershipProvider:UpdateUser()");
		} //UpdateUser


		/// <summary>
		/// Verifies that the specified user name and password exist in the data source.
		/// </summary>
		/// <param name="username">The name of the user to validate.</param>
		/// <param name="password">The password for the specified user.</param>
		/// <returns>True if the specified username and password are valid; otherwise, false.</returns>
		public override bool ValidateUser(string username, string password)
		{
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "SqlMembershipProvider:ValidateUser()");

			// Blocked names fail without touching the database or the failure count.
			if (_UsersToBlock.Contains(username))
			{
				return false;
			} //if

			// The result of this function.
			bool isValid = false;

			// Declaration outside the try block but inital assignment at the
			// time of function call.
			DbDataReader sqlDataReader = null;
			bool isApproved = false;
			string storedPassword = string.Empty;

            try
            {
                Database theDatabase = DatabaseFactory.CreateDatabase(_ConnectionStringName);
                // Column 0 is the stored password in encoded form and column 1 the approval flag.
                // An unknown user returns false with no failure recorded, and the finally block
                // closes the reader.
                sqlDataReader = (DbDataReader) theDatabase.ExecuteReader("UspMembership_ValidateUser", new object[] { username });

                if (sqlDataReader.HasRows)
                {
                    sqlDataReader.Read();
                    storedPassword = sqlDataReader.GetString(0);
                    isApproved = sqlDataReader.GetBoolean(1);
                } 
                else                                        
                {
                    return false;
                }                                           

                // The reader is closed before the follow-up commands run; the finally block closes
                // it again on the paths that skip this line.
                sqlDataReader.Close();							// Close data reader.

				// Compare the password we got (storedPassword) to the one they entered upon
				// login (password); Check to make sure the user is approved
				// (isApproved)
                if (CheckPassword(password, storedPassword))
                {
                    // A correct password for an unapproved user yields false, without recording a
                    // failure or updating the login time.
                    if (isApproved)
                    {
						// Set isValid to true indicating correct username
						// issue and they can log in.
                        isValid = true;
						// Update login (last activity time)
                        theDatabase.ExecuteNonQuery("UspMembership_UpdateLogin", new object[] { username });
                    } //if
                }
                else
                {
                    // Only a wrong password is counted. UpdateFailureCount applies the policy
                    // itself, so a failure there leaves this method returning false unless the
                    // exception is rethrown.
                    UpdateFailureCount(username, FailureType.Password);
                } 
            } //try
            catch (SqlException e)
            {
                // Only SqlException is handled here. Any other exception, such as a
                // FormatException from decoding a malformed Encrypted value, propagates to the
                // caller after the reader is closed.
                if (ExceptionPolicy.HandleException(e, "MembershipProvider")) throw;
            } //catch
            finally
            {
                if (sqlDataReader != null)
                {
                    sqlDataReader.Close();
                } //if
            } //finally

            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "SqlMembershipProvider:ValidateUser()");
            return isValid;
		} //ValidateUser


		/// <summary>
		/// Gets a collection of users filtered by their username.
		/// </summary>
		/// <param name="usernameToMatch">The name of the user.</param>
		/// <param name="pageIndex">The current page of results being viewed. Begins at 0.</param>
		/// <param name="pageSize">The number of accounts per page.</param>
		/// <param name="totalRecords">The total number of users.</param>
		public override MembershipUserCollection FindUsersByName(
            string usernameToMatch,
            int pageIndex,
            int pageSize,
            out int totalRecords)
		{
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "SqlMembershipProvider:FindUsersByName()");

			MembershipUserCollection users = new MembershipUserCollection();
			DbDataReader sqlDataReader = null;
			int index = 0;

            try
            {
                Database theDatabase = DatabaseFactory.CreateDatabase(_ConnectionStringName);
                // The procedure does the matching on the supplied text, and paging uses the same
                // row counting as GetAllUsers.
                sqlDataReader = (DbDataReader) theDatabase.ExecuteReader("UspMembership_GetUsersByLikeUserName", new object[] { usernameToMatch });

                int startIndex = pageSize * pageIndex;
                int endIndex = startIndex + pageSize - 1;

                while (sqlDataReader.Read())	//Until the reading complete
                {
                    if (index >= startIndex && index <= endIndex)	//Create User
                    {
                        users.Add(GetUserFromReader(sqlDataReader));			//Add to the collection
                    }
                    index++;				//For MembershipCollection count
                }
            }
            catch (SqlException e)
            {
                if (ExceptionPolicy.HandleException(e, "MembershipProvider")) throw;
            }
            finally
            {
                if (sqlDataReader != null)
                {
                    sqlDataReader.Close();
                }
            }
			// Assigned after the finally block, so a swallowed SqlException leaves it at the
			// number of rows read before the failure; in GetAllUsers it would stay 0.
			totalRecords = index;
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "SqlMembershipProvider:FindUsersByName()");
			return users;
		} //FindUsersByName


		/// <summary>
		/// Gets a collection of users filtered by their email address.
		/// </summary>
		/// <param name="emailToMatch">The email address of the user.</param>
		/// <param name="pageIndex">The current page of results being viewed. Begins at 0.</param>
		/// <param name="pageSize">The number of accounts per page.</param>
		/// <param name="totalRecords">The total number of users.</param>
		public override MembershipUserCollection FindUsersByEmail(
            string emailToMatch,
            int pageIndex,
            int pageSize,
            out int totalRecords)
		{
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "SqlMembershipProvider:FindUsersByEmail()");

			MembershipUserCollection users = new MembershipUserCollection();
			DbDataReader sqlDataReader = null;
			int index = 0;

			try
			{
				Database theDatabase = DatabaseFactory.CreateDatabase(_ConnectionStringName);
				// The procedure does the matching on the supplied email. Paging and counting are
				// the same as in FindUsersByName, but this catch takes any exception type.
				sqlDataReader = (DbDataReader)theDatabase.ExecuteReader("UspMembership_GetUsersByLikeEmail", new object[] { emailToMatch });

				int startIndex = pageSize * pageIndex;
				int endIndex = startIndex + pageSize - 1;

				while (sqlDataReader.Read())				//Until the reading complete
				{
					if (index >= startIndex && index <= endIndex)			//Create User
					{
						users.Add(GetUserFromReader(sqlDataReader));		//Add to the collection
					} // if
					index++;			//For MembershipCollection count
				} //while
			} //try
			catch (Exception e)
			{
				if (ExceptionPolicy.HandleException(e, "MembershipProvider")) throw;
			} //catch
			finally
			{
				if (sqlDataReader != null)
				{
					sqlDataReader.Close();
				} //if
			} //finally
            // As in FindUsersByName, this runs after the finally block, so it counts the rows read
            // up to a swallowed failure.
            totalRecords = index;
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "SqlMembershipProvider:FindUsersByEmail()");
			return users;
		} //FindUsersByEmail

		#endregion

		#region "Helper Methods"

		/// <summary>
		/// A helper function that takes the current row from the data reader
		/// and hydrates a MembershipUser object.
		/// </summary>
		/// <param name="sqlDataReader"></param>
		/// <returns></returns>
		/// The password is not hydrated; this is meant to be a one-way function.
		private MembershipUser GetUserFromReader(DbDataReader sqlDataReader)
		{
			// Relies on one column order shared by every procedure whose rows come here: 0 key, 1
			// name, 2 email, 3 question, 4 comment, 5 approved, 6 locked out, 7 created, 8 last
			// login, 9 last activity, 10 password changed, 11 last locked out.
			object providerUserKey = sqlDataReader.GetValue(0);
			string username = sqlDataReader.GetString(1);
			string email = sqlDataReader.GetString(2);

			string passwordQuestion = string.Empty;

			// Only columns 3, 4, 8 and 11 are checked for DBNull; a NULL in any other column makes
			// its typed getter throw.
			if (sqlDataReader.GetValue(3) != DBNull.Value)
				passwordQuestion = sqlDataReader.GetString(3);

			string comment = string.Empty;

			if (sqlDataReader.GetValue(4) != DBNull.Value)
				comment = sqlDataReader.GetString(4);

			bool isApproved = sqlDataReader.GetBoolean(5);
			bool isLockedOut = sqlDataReader.GetBoolean(6);
			DateTime creationDate = sqlDataReader.GetDateTime(7);

			// A NULL date stays default(DateTime), which is DateTime.MinValue.
			DateTime lastLoginDate = new DateTime();

			if (sqlDataReader.GetValue(8) != DBNull.Value)
				lastLoginDate = sqlDataReader.GetDateTime(8);

			DateTime lastActivityDate = sqlDataReader.GetDateTime(9);
			DateTime lastPasswordChangedDate = sqlDataReader.GetDateTime(10);

			DateTime lastLockedOutDate = new DateTime();

			if (sqlDataReader.GetValue(11) != DBNull.Value)
				lastLockedOutDate = sqlDataReader.GetDateTime(11);

			// Name is the provider name recorded by base.Initialize, so Initialize must have run
			// before any user is built.
			return new MembershipUser(Name,
                username, providerUserKey, email, passwordQuestion, comment, isApproved,
				isLockedOut, creationDate, lastLoginDate, lastActivityDate,
				lastPasswordChangedDate, lastLockedOutDate);
		} //GetUserFromReader

        #endregion
    }//Class:SqlMembershipProvider
}//Namespace
