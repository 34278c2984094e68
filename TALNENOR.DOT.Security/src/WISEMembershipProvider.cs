/*
 * Implements an ASP.NET membership provider that reads user accounts from a SQL database through
 * Enterprise Library stored-procedure calls. It throws NotSupportedException for creating,
 * updating and deleting users and for changing passwords. It does still write password resets,
 * unlocks, online and login stamps, and failure counts. Initialize must run first, because it
 * fills the settings fields, the connection string name, the machine key section and the
 * blocked-name list that every other method reads. Lookups run a procedure, map each row through
 * GetUserFromReader and page the rows in memory. Password and answer checks go through
 * CheckPassword, which uses EncodePassword or UnEncodePassword to bring the given and stored
 * values into one form before comparing.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Configuration;
using System.Configuration.Provider;
using System.Collections.Specialized;
using System.Data.Common;
using System.Data.SqlClient;
using System.Web.Configuration;
using System.Web.Security;
using System.Web.Hosting;
using System.Text;
using System.Data;
using System.Security.Authentication;
using System.Security.Cryptography;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;

namespace TALNENOR.DOT.Security
{  
    /// <summary>
    /// State is written once in Initialize and only read afterwards. Each public method builds its
    /// own Database object from _ConnectionStringName, so no connection or reader outlives a single
    /// call.
    /// </summary>
    public sealed class WISEMembershipProvider : MembershipProvider
    {
        // This enum used to define password failures.  
        private enum FailureType
        {
            /// <summary>
            /// The enum value is handed unchanged to UspWiseMembership_UpdateLoginFailure by
            /// UpdateFailureCount, so renumbering a member changes what that procedure receives.
            /// </summary>
            Password = 1,
            /// <summary>
            /// Used by GetPassword and ResetPassword when the supplied answer is missing or does
            /// not match the stored one.
            /// </summary>
            PasswordAnswer = 2
        }

        // Flags to turn tracing on/off
        TraceSwitch TheSwitch = new TraceSwitch("TALNENOR.DOT.Security.Switch", "");

        // Class variables
        private string _ConnectionStringName;
        /// <summary>
        /// Taken from the applicationName attribute, or from the site's virtual path when that
        /// attribute is missing or empty.
        /// </summary>
        private string _ApplicationName;
        private bool _EnablePasswordReset;
        private bool _EnablePasswordRetrieval;
        private bool _RequiresQuestionAndAnswer;
        private bool _RequiresUniqueEmail;
        /// <summary>
        /// This value and _PasswordAttemptWindow are only passed through to the failure-count
        /// procedure. The class never compares attempt counts itself; it learns about lockout only
        /// from the flag columns it reads back.
        /// </summary>
        private int _MaxInvalidPasswordAttempts;
        private int _PasswordAttemptWindow;
        /// <summary>
        /// Chosen once in Initialize from passwordFormat. It decides how CheckPassword compares,
        /// how EncodePassword stores a reset password, and whether GetPassword may return anything.
        /// </summary>
        private MembershipPasswordFormat _PasswordFormat;
        private int _MinRequiredNonAlphanumericCharacters;
        private int _MinRequiredPasswordLength;
        private string _PasswordStrengthRegularExpression;
        /// <summary>
        /// Length of the passwords generated by ResetPassword. It is fixed here and not read from
        /// configuration.
        /// </summary>
        private int _NewPasswordLength = 8;
        /// <summary>
        /// Holds trimmed user names from the membership configuration. ArrayList.Contains uses
        /// case-sensitive string equality, so a configured "Admin" does not block "admin", and an
        /// incoming name with padding does not match either.
        /// </summary>
        private ArrayList _UsersToBlock = new ArrayList();
        /// <summary>
        /// Read in Initialize. Its ValidationKey text is hex-decoded by HexToByte to become the
        /// HMAC key for the Hashed format.
        /// </summary>
        private MachineKeySection _MachineKey;


        /// <summary>
        /// The name of the application using the custom Membership provider.
        /// </summary>
        /// <returns>The name of the application using the custom Membership provider.</returns>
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


        /// <summary>
        /// Indicates whether the membership provider is configured to allow users to reset their passwords.
        /// </summary>
        /// <returns>true if the membership provider supports password reset; otherwise, false. The default is true.</returns>
        public override bool EnablePasswordReset
        {
            get
            {
                // ResetPassword checks this right after the block check, before any answer check
                // or database work.
                return _EnablePasswordReset;
            }
        }


        /// <summary>
        /// Indicates whether the membership provider is configured to allow users to retrieve their passwords.
        /// </summary>
        /// <returns>true if the membership provider is configured to support password retrieval; otherwise, false. The default is true.</returns>
        public override bool EnablePasswordRetrieval
        {
            get
            {
                // GetPassword checks this, but the Hashed format still refuses retrieval even when
                // this is true.
                return _EnablePasswordRetrieval;
            }
        }


        /// <summary>
        /// Indicates whether the membership provider is configured to require the user to answer a password question for password reset and retrieval.
        /// </summary>
        /// <returns>true if a password answer is required for password reset and retrieval; otherwise, false. The default is false.</returns>
        public override bool RequiresQuestionAndAnswer
        {
            get
            {
                // When true, GetPassword and ResetPassword compare the supplied answer with the
                // stored one through CheckPassword. A mismatch counts as an answer failure.
                return _RequiresQuestionAndAnswer;
            }
        }


        /// <summary>
        /// Gets a value indicating whether the membership provider is configured to require a unique e-mail address for each user name.
        /// </summary>
        /// <returns>true if the membership provider requires a unique e-mail address; otherwise, false. The default is true.</returns>
        public override bool RequiresUniqueEmail
        {
            get
            {
                return _RequiresUniqueEmail;
            }
        }


        /// <summary>
        /// Gets the number of invalid password or password-answer attempts allowed before the membership user is locked out.
        /// </summary>
        ///	<returns>The number of invalid password or password-answer attempts allowed before the membership user is locked out.</returns>
        public override int MaxInvalidPasswordAttempts
        {
            get
            {
                // Passed to the failure-count procedure on every failed password or answer
                // attempt.
                return _MaxInvalidPasswordAttempts;
            }
        }


        /// <summary>
        /// Gets the number of minutes in which a maximum number of invalid password or password-answer attempts are allowed before the membership user is locked out.
        /// </summary>
        /// <returns>The number of minutes in which a maximum number of invalid password or password-answer attempts are allowed before the membership user is locked out.</returns>
        public override int PasswordAttemptWindow
        {
            get
            {
                // Passed to the failure-count procedure together with MaxInvalidPasswordAttempts;
                // this class does no time arithmetic with it.
                return _PasswordAttemptWindow;
            }
        }


        /// <summary>
        /// Gets a value indicating the format for storing passwords in the membership data store.
        /// </summary>
        /// <returns>One of the <see cref="T:System.Web.Security.MembershipPasswordFormat"></see> values indicating the format for storing passwords in the data store.</returns>
        public override MembershipPasswordFormat PasswordFormat
        {
            get
            {
                // Every format switch in this class reads this property rather than the field, so
                // both always agree.
                return _PasswordFormat;
            }
        }


        /// <summary>
        /// Gets the minimum number of special characters that must be present in a valid password.
        /// </summary>
        /// <returns>The minimum number of special characters that must be present in a valid password.</returns>
        public override int MinRequiredNonAlphanumericCharacters
        {
            get
            {
                // Also used as the minimum symbol count when ResetPassword generates a new
                // password.
                return _MinRequiredNonAlphanumericCharacters;
            }
        }


        /// <summary>
        /// Gets the minimum length required for a password.
        /// </summary>
        /// <returns>The minimum length required for a password. </returns>
        public override int MinRequiredPasswordLength
        {
            get
            {
                return _MinRequiredPasswordLength;
            }
        }


        /// <summary>
        /// Gets the regular expression used to evaluate a password.
        /// </summary>
        ///	<returns>A regular expression used to evaluate a password.</returns>
        public override string PasswordStrengthRegularExpression
        {
            get
            {
                return _PasswordStrengthRegularExpression;
            }
        }


        /// <summary>
        /// Constructor.
        /// </summary>
        public WISEMembershipProvider()
        {
        }


        /// <summary>
        /// Saves the configuration property values and sets defaults.
        /// </summary>
        /// <param name="name">The name of the provider is used 
        /// to locate and refer to the provider during configuration.</param>
        /// <param name="config">provider specific attributes</param>
        public override void Initialize(string name, NameValueCollection config)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "WiseMembershipProvider:Initialize()");

            // Verifies that the config is not null.
            if (config == null)
            {
                // Every setting below indexes into config, so a null collection is rejected before
                // anything is read from it.
                throw new ArgumentNullException("config");
            }

            // Verifies that the name isn't null or empty, if it is, sets the name.
            if (string.IsNullOrEmpty(name))
            {
                // The fallback name is what base.Initialize stores as the provider Name.
                // GetUserFromReader later stamps that Name onto each user.
                name = "TALNENORWiseMembershipProvider";
            }

            // Verifies that the config isn't null or empty and adds a description.
            if (string.IsNullOrEmpty(config["description"]))
            {
                // Remove comes before Add because NameValueCollection.Add appends to an existing
                // key instead of replacing it. An empty description entry would otherwise stay
                // joined to the new text.
                config.Remove("description");
                config.Add("description", "TALNENOR WISE Membership provider");
            }

            // Initializes the provider.
            base.Initialize(name, config);

            // By this point base.Initialize has stored the name and description. Each
            // provider-specific key below goes through GetConfigValue, so a missing or empty
            // attribute falls back to the given default text before conversion.
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "Getting Settings...", "WiseMembershipProvider:Initialize()");
            // Gets config settings.               
            _ApplicationName = GetConfigValue(config["applicationName"], HostingEnvironment.ApplicationVirtualPath);
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "1", "WiseMembershipProvider:Initialize()");
            // Convert.ToInt32 throws FormatException for non-numeric text, so a bad entry stops
            // initialization instead of using the default. For example, "abc" throws, while an
            // empty value becomes "5" and then 5.
            _MaxInvalidPasswordAttempts = Convert.ToInt32(GetConfigValue(config["maxInvalidPasswordAttempts"], "5"));
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "2", "WiseMembershipProvider:Initialize()");
            _PasswordAttemptWindow = Convert.ToInt32(GetConfigValue(config["passwordAttemptWindow"], "10"));
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "3", "WiseMembershipProvider:Initialize()");
            _MinRequiredNonAlphanumericCharacters = Convert.ToInt32(GetConfigValue(config["minRequiredNonalphanumericCharacters"], "1"));
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "4", "WiseMembershipProvider:Initialize()");
            _MinRequiredPasswordLength = Convert.ToInt32(GetConfigValue(config["minRequiredPasswordLength"], "7"));
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "5", "WiseMembershipProvider:Initialize()");
            _PasswordStrengthRegularExpression = GetConfigValue(config["passwordStrengthRegularExpression"], String.Empty);
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "6", "WiseMembershipProvider:Initialize()");
            // Convert.ToBoolean accepts "true" or "false" in any letter case. Other text such as
            // "yes" throws FormatException and stops initialization.
            _EnablePasswordReset = Convert.ToBoolean(GetConfigValue(config["enablePasswordReset"], "true"));
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "7", "WiseMembershipProvider:Initialize()");
            _EnablePasswordRetrieval = Convert.ToBoolean(GetConfigValue(config["enablePasswordRetrieval"], "true"));
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "8", "WiseMembershipProvider:Initialize()");
            _RequiresQuestionAndAnswer = Convert.ToBoolean(GetConfigValue(config["requiresQuestionAndAnswer"], "false"));
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "9", "WiseMembershipProvider:Initialize()");
            _RequiresUniqueEmail = Convert.ToBoolean(GetConfigValue(config["requiresUniqueEmail"], "true"));
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "Done", "WiseMembershipProvider:Initialize()");


            // Unlike the settings above, only null falls back to Hashed here. An empty
            // passwordFormat value reaches the switch and is rejected by its default branch.
            String pwdFormat = config["passwordFormat"];
            if (pwdFormat == null)
            {
                pwdFormat = "Hashed";
            }

            // Matching is exact and case-sensitive, so "hashed" or "clear" in configuration throws
            // the ProviderException below.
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
            }


            // Gets connection strings.
            _ConnectionStringName = config["connectionStringName"];
            // The attribute is checked before the lookup so that a missing name gives its own
            // message. This same name, not the resolved string, is what
            // DatabaseFactory.CreateDatabase receives on every later call.
            if (string.IsNullOrEmpty(_ConnectionStringName))
            {
                throw new ProviderException("The attribute 'connectionStringName' is missing or empty.");
            }

            // Only existence and non-blank text are checked here. A string that is present but
            // cannot connect is not detected until the first database call.
            ConnectionStringSettings ConnectionStringSettings = ConfigurationManager.ConnectionStrings[config["connectionStringName"]];
            if (ConnectionStringSettings == null || ConnectionStringSettings.ConnectionString.Trim() == string.Empty)
            {
                throw new ProviderException("Connection string cannot be blank.");
            }

            // For the Hashed format, EncodePassword hex-decodes the configured ValidationKey text.
            // An AutoGenerate setting holds no such fixed hex value, so it is refused up front
            // instead of failing on the first login.
            _MachineKey = (MachineKeySection)WebConfigurationManager.GetSection("system.web/machineKey");
            if (PasswordFormat == MembershipPasswordFormat.Hashed && _MachineKey.ValidationKey.Contains("AutoGenerate"))
            {
                throw new ProviderException("Hashed passwords are not supported with auto-generated keys.");
            }

            Debug.WriteLineIf(TheSwitch.TraceVerbose, "Membership: OK... here we go!");

            // Gets users to block.
            Debug.WriteLine("UsersToBlock!");
            // Each configured name is trimmed before it is stored. If Initialize ran twice, names
            // would be added again, which does not change the result of Contains.
            if (MembershipConfiguration.GetConfig().UsersToBlock != null)
            {
                foreach (MembershipConfigurationUser user in MembershipConfiguration.GetConfig().UsersToBlock)
                {
                    _UsersToBlock.Add(user.Name.Trim());
                    Debug.WriteLineIf(TheSwitch.TraceVerbose, "UsersToBlock: " + user.Name.Trim());
                }
            }
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "WiseMembershipProvider:Initialize()");
        }


        /// <summary>
        /// A helper function to retrieve config values from the configuration file.
        /// </summary>
        /// <param name="configValue">A value pulled from the config file.  It may be a null or empty string value.</param>
        /// <param name="defaultValue">A default value that will be pulled if the configValue is null or an empty string.</param>
        /// <returns>The config value if it wasn't null or an empty string.  If it was null, the default value is returned.</returns>
        private string GetConfigValue(string configValue, string defaultValue)
        {
            // An empty string counts as missing. For example, passwordAttemptWindow="" yields "10"
            // exactly as an absent attribute does.
            if (string.IsNullOrEmpty(configValue))
            {
                return defaultValue;
            }

            return configValue;
        }


        /// <summary>
        /// Changes the password for the specified user in the database.
        /// </summary>
        /// <param name="username">The user to update the password for.</param>
        /// <param name="oldPwd">The current password for the specified user.</param>
        /// <param name="newPwd">The new password for the specified user.</param>
        /// <returns>true if the password was updated successfully; otherwise, false.</returns>
        public override bool ChangePassword(string username, string oldPwd, string newPwd)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "WiseMembershipProvider:ChangePassword()");
            // Always throws, so callers get NotSupportedException instead of a false result. The
            // trace line is the only thing that runs before it.
            throw new NotSupportedException("Unable to change password.  For security and management purposes, " +
                "MembershipProvider only supports read operations against WISE.");
        }


        /// <summary>
        /// Changes the password question and answer for the specified user in the database.
        /// </summary>
        /// <param name="username">The user to change the password question and answer for.</param>
        /// <param name="password">The password for the specified user.</param>
        /// <param name="newPwdQuestion">The new password question for the specified user.</param>
        /// <param name="newPwdAnswer">The new password answer for the specified user.</param>
        /// <returns>true if the password question and answer are updated successfully; otherwise, false.</returns>
        public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPwdQuestion, string newPwdAnswer)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "WiseMembershipProvider:ChangePasswordQuestionAndAnswer()");
            // Always throws. No question or answer is ever written, so the stored answer only
            // changes outside this provider.
            throw new NotSupportedException("Unable to change password Question and Answer.  For security and management purposes, " +
                "MembershipProvider only supports read operations against WISE.");
        }


        /// <summary>
        /// Adds a new membership user to the database.
        /// </summary>
        /// <param name="username">The user name for the new user.</param>
        /// <param name="password">The password for the new user.</param>
        /// <param name="email">The e-mail address for the new user.</param>
        /// <param name="passwordQuestion">The password question for the new user.</param>
        /// <param name="passwordAnswer">The password answer for the new user</param>
        /// <param name="isApproved">Whether or not the new user is approved to be validated.</param>
        /// <param name="providerUserKey">The unique identifier from the membership data source for the user.</param>
        /// <param name="status">A <see cref="T:System.Web.Security.MembershipCreateStatus"></see> enumeration value indicating whether the user was created successfully.</param>
        /// <returns>A <see cref="T:System.Web.Security.MembershipUser"></see> object populated with the information for the newly created user.</returns>
        public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "WiseMembershipProvider:CreateUser()");
            // Always throws, and the out status parameter is never assigned before the throw.
            throw new NotSupportedException("Unable to create user.  For security and management purposes, " +
                "MembershipProvider only supports read operations against WISE.");
        }


        /// <summary>
        /// Removes a user from the database.
        /// </summary>
        /// <param name="username">The user to delete.</param>
        /// <param name="deleteAllRelatedData">true to delete data related to the user from the database; false to leave data related to the user in the database.</param>
        /// <returns>true if the user was successfully deleted; otherwise, false.</returns>
        public override bool DeleteUser(string username, bool deleteAllRelatedData)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "WiseMembershipProvider:DeleteUser()");
            // Always throws, whatever the deleteAllRelatedData flag is.
            throw new NotSupportedException("Unable to delete user.  For security and management purposes, " +
                "MembershipProvider only supports read operations against WISE.");
        }


        /// <summary>
        /// Gets a collection of all the users in the database.
        /// </summary>
        /// <param name="pageIndex">The current page of results</param>
        /// <param name="pageSize">The size of the page of results to pull back</param>
        /// <param name="totalRecords">The calculated total number of records</param>
        /// <returns>A page of the users in the database.</returns>
        public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "WiseMembershipProvider:GetAllUsers()");
            MembershipUserCollection users = new MembershipUserCollection();
            DbDataReader sqlDataReader = null;
            totalRecords = 0;

            try
            {
                // A Database object is created for this call from the configured name. The reader
                // opened below is closed in finally on every path, including a swallowed error.
                Database DB = DatabaseFactory.CreateDatabase(_ConnectionStringName);
                // The procedure returns every user, and paging happens here by skipping rows. Each
                // page request therefore still reads the whole result set to count it.
                sqlDataReader = (DbDataReader)DB.ExecuteReader("UspWiseMembership_GetAllUsers");

                int counter = 0;
                // A row is kept when its zero-based position lies in [startIndex, endIndex]. For
                // example, pageIndex 2 and pageSize 10 keep rows 20 to 29. A pageSize of 0 makes
                // endIndex fall below startIndex, so no rows are kept but counting still runs. The
                // int product is unchecked, so very large arguments wrap around.
                int startIndex = pageSize * pageIndex;
                int endIndex = startIndex + pageSize - 1;

                while (sqlDataReader.Read())
                {
                    if (counter >= startIndex && counter <= endIndex)
                    {
                        users.Add(GetUserFromReader(sqlDataReader));
                    }
                    counter++;
                }
                // totalRecords counts every row read, not just the page. It is assigned only after
                // the loop finishes, so an error partway through leaves it at 0 even if users
                // already holds some rows.
                totalRecords = counter;
            }
            catch (Exception e)
            {
                // ExceptionPolicy applies the "MembershipProvider" policy and returns whether to
                // rethrow. When it returns false, the method carries on and returns whatever was
                // collected.
                if (ExceptionPolicy.HandleException(e, "MembershipProvider")) throw;
            }
            finally
            {
                if (sqlDataReader != null)
                {
                    sqlDataReader.Close();
                }
            }
            

            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "WiseMembershipProvider:GetAllUsers()");
            return users;
        }


        /// <summary>
        /// Gets the number of users currently accessing the application.
        /// </summary>
        /// <returns>The number of users currently accessing the application.</returns>
        public override int GetNumberOfUsersOnline()
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "WiseMembershipProvider:GetNumberOfUsersOnline()");
            // The cutoff is local time minus Membership.UserIsOnlineTimeWindow minutes. For
            // example, at 10:30 with a 15-minute window, the procedure receives 10:15 as the value
            // to compare against.
            DateTime compareTime = DateTime.Now.Subtract(new TimeSpan(0, System.Web.Security.Membership.UserIsOnlineTimeWindow, 0));
            Int32 numberOfUsersOnline = 0;

            try
            {
                Database DB = DatabaseFactory.CreateDatabase(_ConnectionStringName);
                // The scalar is cast directly to int, so a null or non-int result throws. That
                // exception goes to the policy, and if the policy swallows it the method returns
                // 0.
                numberOfUsersOnline = (int)DB.ExecuteScalar("UspWiseMembership_GetUsersOnline", compareTime);
            }
            catch (Exception e)
            {

                if (ExceptionPolicy.HandleException(e,"MembershipProvider")) throw;
            }

            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "WiseMembershipProvider:GetNumberOfUsersOnline()");
            return numberOfUsersOnline;
        }


        /// <summary>
        /// Gets the password for the specified user name from the database.
        /// </summary>
        /// <param name="username">The user to retrieve the password for.</param> 
        /// <param name="answer">The password answer for the user if RequiresQuestionAndAnswer is enabled</param>
        /// <returns>The password for the specified user name.</returns>
        public override string GetPassword(string username, string answer)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "WiseMembershipProvider:GetPassword()");
            String password;
            String passwordAnswer;
            DbDataReader sqlDataReader;

            
            // Blocked names are refused before any setting or database check, so they get this
            // error whatever the configuration is.
            if (_UsersToBlock.Contains(username))
            {
                throw new ProviderException("User blocked!");
            }

            if (!EnablePasswordRetrieval)
            {
                throw new ProviderException("Password Retrieval Not Enabled.");
            }

            // A hashed value cannot be turned back into text, so retrieval is refused before the
            // database is touched.
            if (PasswordFormat == MembershipPasswordFormat.Hashed)
            {
                throw new ProviderException("Cannot retrieve Hashed passwords.");
            }

            password = String.Empty;
            passwordAnswer = String.Empty;
            sqlDataReader = null;

            try
            {
                Database DB = DatabaseFactory.CreateDatabase(_ConnectionStringName);
                // The supplied answer goes to the procedure and is also compared below when
                // RequiresQuestionAndAnswer is set.
                sqlDataReader = (DbDataReader)DB.ExecuteReader("UspWiseMembership_GetPassword", username, answer);

                if (sqlDataReader.HasRows)
                {
                    // The row is read by position: column 2 is the lockout flag, column 0 is the
                    // stored password and column 1 is the stored answer. GetString throws if
                    // either text column holds NULL.
                    sqlDataReader.Read();
                    // Checks if user is locked out.
                    if (sqlDataReader.GetBoolean(2))
                    {
                        // Only SqlException is caught below. This exception and the not-found one
                        // therefore leave the method unchanged, after finally has closed the
                        // reader.
                        throw new MembershipPasswordException("The supplied user is locked out.");
                    }

                    password = sqlDataReader.GetString(0);
                    passwordAnswer = sqlDataReader.GetString(1);
                }
                else
                {
                    // An empty result means no user row exists for this name. The caller receives
                    // MembershipPasswordException, not ProviderException.
                    throw new MembershipPasswordException("The supplied user name is not found.");
                }
            }
            catch (SqlException e)
            {
                // If the policy swallows a SqlException, password and passwordAnswer keep their
                // empty starting values, and the steps below run on those values.
                if (ExceptionPolicy.HandleException(e,"MembershipProvider")) throw;
            }
            finally
            {
                if (sqlDataReader != null)
                {
                    sqlDataReader.Close();
                }
            }

            // The Hashed format was rejected earlier, so the answer here is compared either as
            // plain text or after decrypting the stored answer. A mismatch is recorded as an
            // answer failure before the exception is thrown.
            if (RequiresQuestionAndAnswer && !CheckPassword(answer, passwordAnswer))
            {
                UpdateFailureCount(username, FailureType.PasswordAnswer);
                throw new MembershipPasswordException("Incorrect password answer.");
            }

            // Only Encrypted needs decoding. The Clear format returns the stored text unchanged.
            if (PasswordFormat == MembershipPasswordFormat.Encrypted)
            {
                password = UnEncodePassword(password);
            }

            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "WiseMembershipProvider:GetPassword()");
            return password;
        }


        /// <summary>
        /// Gets information from the database about a user.
        /// </summary>
        /// <param name="username">The user to retrieve information about.</param>
        /// <param name="userIsOnline">Whether to update the database to show that the user is online.</param>
        /// <returns>A <see cref="T:System.Web.Security.MembershipUser"></see> object populated with the specified user's information from the database.</returns>
        public override MembershipUser GetUser(string username, bool userIsOnline)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "WiseMembershipProvider:GetUser()");
            MembershipUser membershipUser;
            DbDataReader sqlDataReader;

            // A blocked name looks the same as an unknown user: null comes back, as it does when
            // the procedure returns no row.
            if (_UsersToBlock.Contains(username))
            {
                return null;
            }

            membershipUser = null;
            sqlDataReader = null;

            try
            {
                Database DB = DatabaseFactory.CreateDatabase(_ConnectionStringName);
                // Every user procedure read through GetUserFromReader must return the same fixed
                // column order, because that mapping reads columns by position.
                sqlDataReader = (DbDataReader)DB.ExecuteReader("UspWiseMembership_GetUser", username);

                if (sqlDataReader.HasRows)
                {
                    sqlDataReader.Read();
                    membershipUser = GetUserFromReader(sqlDataReader);

                    // The online stamp is written only after a row has been found and mapped, and
                    // while the reader is still open. An unknown user is never stamped.
                    if (userIsOnline)
                    {
                        DB.ExecuteNonQuery("UspWiseMembership_UpdateUserOnline", username);
                    }
                }
            }
            catch (Exception e)
            {

                // If the policy swallows the error, the caller receives null, or a user that was
                // mapped before the failure happened.
                if (ExceptionPolicy.HandleException(e,"MembershipProvider")) throw;
            }
            finally
            {
                if (sqlDataReader != null)
                {
                    sqlDataReader.Close();
                }
            }

            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "WiseMembershipProvider:GetUser()");
            return membershipUser;
        }


        /// <summary>
        /// Gets information from the database about a user based on the user's provider-specific unique identifier.
        /// </summary>
        /// <param name="userID">The provider-specific identifier for the membership user to get information for.</param>
        /// <param name="userIsOnline">Whether to update the database to show that the user is online.</param>
        /// <returns>A <see cref="T:System.Web.Security.MembershipUser"></see> object populated with the specified user's information from the database.</returns>
        public override MembershipUser GetUser(object userID, bool userIsOnline)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "WiseMembershipProvider:GetUser()");
            MembershipUser membershipUser = null;
            DbDataReader sqlDataReader = null;

            try
            {
                Database DB = DatabaseFactory.CreateDatabase(_ConnectionStringName);
                // The key is passed to the procedure as given. The block check needs the user
                // name, so unlike the name overload it can only run after the row has been read
                // and mapped.
                sqlDataReader = (DbDataReader)DB.ExecuteReader("UspWiseMembership_GetUserByID", userID);

                if (sqlDataReader.HasRows)
                {
                    sqlDataReader.Read();
                    membershipUser = GetUserFromReader(sqlDataReader);


                    if (_UsersToBlock.Contains(membershipUser.UserName))
                    {
                        // Returning inside try still runs finally, so the reader is closed. The
                        // online stamp is skipped for blocked users.
                        return null;
                    }

                    if (userIsOnline)
                    {
                        DB.ExecuteNonQuery("UspWiseMembership_UpdateUserOnlineByUserID", userID);
                    }

                    
                }
            }
            catch (Exception e)
            {

                if (ExceptionPolicy.HandleException(e,"MembershipProvider")) throw;
            }
            finally
            {
                if (sqlDataReader != null)
                {
                    sqlDataReader.Close();
                }
            }

            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "WiseMembershipProvider:GetUser()");
            return membershipUser;
        }


        /// <summary>
        /// Clears a lock so that the membership user can be validated.
        /// </summary>
        /// <param name="username">The user to unlock.</param>
        /// <returns>true if the membership user was successfully unlocked; otherwise, false.</returns>
        public override bool UnlockUser(string username)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "WiseMembershipProvider:UnlockUser()");
            int numberOfRecords;
            Database DB;

            // Blocked names report false without any database call, the same result as an unknown
            // or already unlocked user.
            if (_UsersToBlock.Contains(username))
            {
                return false;
            }

            numberOfRecords = 0;

            try
            {
                DB = DatabaseFactory.CreateDatabase(_ConnectionStringName);
                // The scalar is treated as a row count, and 0 means false. A null or non-int
                // result throws on the cast and goes to the policy.
                numberOfRecords = (int)DB.ExecuteScalar("UspWiseMembership_UnlockUser", username);

                if (numberOfRecords == 0)
                {
                    return false;
                }
            }
            catch (Exception e)
            {

                if (ExceptionPolicy.HandleException(e,"MembershipProvider")) throw;
                // Unlike the other methods, a swallowed error here gives false instead of falling
                // through to the success value. An early return also skips the closing trace line.
                return false;
            }

            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "WiseMembershipProvider:UnlockUser()");
            return true;
        }


        /// <summary>
        /// Gets the user name associated with the specified e-mail address.
        /// </summary>
        /// <param name="email">The e-mail address to search for. </param>
        /// <returns>The user name associated with the specified e-mail address. If no match is found, return an empty string.</returns>
        public override string GetUserNameByEmail(string email)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "WiseMembershipProvider:GetUserNameByEmail()");
            string username = string.Empty;

            try
            {
                Database DB = DatabaseFactory.CreateDatabase(_ConnectionStringName);
                // ExecuteScalar returns null when no row matches, and that casts to a null string.
                // A DBNull value would throw InvalidCastException, which is not a SqlException and
                // so is not handled by the catch below.
                username = (string)DB.ExecuteScalar("UspWiseMembership_GetUserNameByEmail", email);
            }
            catch (SqlException e)
            {
                if (ExceptionPolicy.HandleException(e,"MembershipProvider")) throw;
            }

            // When no match is found, the method returns an empty string, never null. Callers can
            // test with string.IsNullOrEmpty.
            if (username == null)
            {
                return string.Empty;
            }

            // The name is trimmed before it is returned. For example, a padded "bob   " from the
            // column comes back as "bob", which then matches the trimmed blocked names.
            username = username.Trim();

            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "WiseMembershipProvider:GetUserNameByEmail()");
            return username;
        }


        /// <summary>
        /// Resets a user's password to a new, automatically generated password.
        /// </summary>
        /// <param name="username">The user to reset the password for.</param>
        /// <param name="answer">The password answer for the specified user.</param>
        /// <returns>The new password for the specified user.</returns>
        public override string ResetPassword(string username, string answer)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "WiseMembershipProvider:ResetPassword()");
            string newPassword;
            ValidatePasswordEventArgs args;
            int rowsAffected;
            string passwordAnswer;
            DbDataReader sqlDataReader;

            // This is checked before the EnablePasswordReset setting, so a blocked name always
            // gets this error even when reset is disabled.
            if (_UsersToBlock.Contains(username))
            {
                throw new ProviderException("User blocked.");
            }

            if (!EnablePasswordReset)
            {
                throw new NotSupportedException("Password Reset is not enabled.");
            }

            // A null answer is recorded as an answer failure before any database read. An empty
            // string is not caught here and goes on to the comparison inside the try.
            if (answer == null && RequiresQuestionAndAnswer)
            {
                UpdateFailureCount(username, FailureType.PasswordAnswer);
                throw new ProviderException("Password answer required for password Reset.");
            }

            // Membership.GeneratePassword returns 8 characters with at least the configured number
            // of non-alphanumeric ones. It throws ArgumentException if that minimum exceeds the
            // length, for example minRequiredNonalphanumericCharacters=9.
            newPassword = System.Web.Security.Membership.GeneratePassword(_NewPasswordLength, _MinRequiredNonAlphanumericCharacters);


            // The generated password is offered to ValidatingPassword subscribers before anything
            // is stored. The third argument marks the event as being for a new user.
            args = new ValidatePasswordEventArgs(username, newPassword, true);
            OnValidatingPassword(args);

            // A subscriber that cancels can supply its own exception, which is rethrown unchanged.
            // Otherwise a generic MembershipPasswordException is thrown, and nothing has been
            // written yet.
            if (args.Cancel)
            {
                if (args.FailureInformation != null)
                {
                    throw args.FailureInformation;
                }
                else
                {
                    throw new MembershipPasswordException("Reset password canceled due to password validation failure.");
                }
            }

            rowsAffected = 0;
            passwordAnswer = string.Empty;
            sqlDataReader = null;

            try
            {
                Database DB = DatabaseFactory.CreateDatabase(_ConnectionStringName);
                // This reuses the GetPassword procedure to read the lockout flag (column 2) and
                // the stored answer (column 1), passing an empty string as its answer argument.
                // The stored password column is not read.
                sqlDataReader = (DbDataReader)DB.ExecuteReader("UspWiseMembership_GetPassword", username, "");

                if (sqlDataReader.HasRows)
                {
                    sqlDataReader.Read();
                    if (sqlDataReader.GetBoolean(2))
                    {
                        throw new MembershipPasswordException("The supplied user is locked out.");
                    }
                    passwordAnswer = sqlDataReader.GetString(1);
                }
                else
                {
                    throw new MembershipPasswordException("The supplied user name is not found.");
                }

                // This check runs inside the try, so its exception, like the locked-out and
                // not-found ones, passes through ExceptionPolicy because the catch takes every
                // Exception. If the policy swallows it, rowsAffected stays 0 and the generic
                // not-found-or-locked message below is thrown instead.
                if (RequiresQuestionAndAnswer && !CheckPassword(answer, passwordAnswer))
                {
                    UpdateFailureCount(username, FailureType.PasswordAnswer);
                    throw new MembershipPasswordException("Incorrect password answer.");
                }

                // The new password is stored in the configured format through EncodePassword. The
                // scalar result is cast to int and read as the number of rows changed.
                rowsAffected = (int)DB.ExecuteScalar("UspWiseMembership_ResetPassword", username, EncodePassword(newPassword));

            }
            catch (Exception e)
            {

                // Errors end up in one of two places. Either they are rethrown, or the method
                // falls through to the rowsAffected check below, which still leaves at 0.
                if (ExceptionPolicy.HandleException(e,"MembershipProvider")) throw;
            }
            finally
            {
                if (sqlDataReader != null)
                {
                    sqlDataReader.Close();
                }
            }


            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "WiseMembershipProvider:ResetPassword()");
            // Only a positive count returns the new plain-text password to the caller. The
            // database keeps only its encoded form unless the format is Clear.
            if (rowsAffected > 0)
            {
                return newPassword;
            }
            else
            {
                throw new MembershipPasswordException("User not found, or user is locked out. Password not Reset.");
            }

        }


        /// <summary>
        /// Updates information about a user in the database.
        /// </summary>
        /// <param name="membershipUser">A <see cref="T:System.Web.Security.MembershipUser"></see> object that represents the user to update and the updated information for the user.</param>
        public override void UpdateUser(MembershipUser membershipUser)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "WiseMembershipProvider:UpdateUser()");
            // Always throws, so no field of the passed user, including comment or approval, is
            // ever saved.
            throw new NotSupportedException("Unable to update user.  For security and management purposes, " +
                "MembershipProvider only supports read operations against WISE.");

        }


        /// <summary>
        /// Verifies that the specified user name and password exist in the database and records the login.
        /// </summary>
        /// <param name="username">The name of the user to validate.</param>
        /// <param name="password">The password for the specified user.</param>
        /// <returns>true if the specified user was found, is approved and the password matches; otherwise, false.</returns>
        public override bool ValidateUser(string username, string password)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "WiseMembershipProvider:ValidateUser()");

            bool isValid = false;

            // Blocked names return false without recording a failure, so they never add to the
            // lockout count.
            if (_UsersToBlock.Contains(username))
            {
                return false;
            }

            DbDataReader sqlDataReader = null;
            bool isApproved = false;
            string storedPassword = string.Empty;

            try
            {
                Database DB = DatabaseFactory.CreateDatabase(_ConnectionStringName);
                sqlDataReader = (DbDataReader)DB.ExecuteReader("UspWiseMembership_ValidateUser", username);

                if (sqlDataReader.HasRows)
                {
                    // Column 0 is the stored password in the configured format, and column 1 is
                    // the approval flag. No lockout column is read in this method.
                    sqlDataReader.Read();
                    storedPassword = sqlDataReader.GetString(0);
                    Debug.WriteLineIf(TheSwitch.TraceVerbose, "storedPassword read", "WiseMembershipProvider:ValidateUser()");
                    isApproved = sqlDataReader.GetBoolean(1);
                    Debug.WriteLineIf(TheSwitch.TraceVerbose, "isApproved = " + isApproved, "WiseMembershipProvider:ValidateUser()");
                }
                else
                {
                    // Unknown users return false without touching the failure count. Finally still
                    // closes the reader.
                    return false;
                }

                // A null password skips CheckPassword and counts as a failed attempt. A correct
                // password for an unapproved user returns false but is not counted as a failure.
                if (password != null && CheckPassword(password, storedPassword))
                {
                    if (isApproved)
                    {
                        //Success!
                        isValid = true;
                        // The login stamp is written only for an approved user with a matching
                        // password, and only after isValid is set.
                        DB.ExecuteNonQuery("UspWiseMembership_UpdateLogin", username);
                    }
                }
                else
                {
                    // Every mismatch, including the null password case, is recorded as a Password
                    // failure.
                    UpdateFailureCount(username, FailureType.Password);
                }

            }
            catch (SqlException e)
            {

                // Only SqlException reaches the policy here. If the policy swallows it, isValid
                // keeps its last value, which is false unless the failure happened in the
                // login-stamp call.
                if (ExceptionPolicy.HandleException(e,"MembershipProvider")) throw;
            }
            finally
            {

                if (sqlDataReader != null)
                {
                    sqlDataReader.Close();
                }
            }

            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "WiseMembershipProvider:ValidateUser()");
            return isValid;
        }


        /// <summary>
        /// Gets a collection of membership users where the user name contains the specified user name to match.
        /// </summary>
        /// <param name="usernameToMatch">The user name to search for.</param>
        /// <param name="pageIndex">The index of the page of results to return. pageIndex is zero-based.</param>
        /// <param name="pageSize">The size of the page of results to return.</param>
        /// <param name="totalRecords">The total number of matched users.</param>
        /// <returns>A <see cref="T:System.Web.Security.MembershipUserCollection"></see> collection that contains a page of pageSize<see cref="T:System.Web.Security.MembershipUser"></see> objects beginning at the page specified by pageIndex.</returns>
        public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords)
        {
            
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "WiseMembershipProvider:FindUsersByName()");
            MembershipUserCollection members = new MembershipUserCollection();
            DbDataReader sqlDataReader = null;
            int counter = 0;

            try
            {
                Database DB = DatabaseFactory.CreateDatabase(_ConnectionStringName);
                // The match text is passed to the procedure unchanged, so any wildcard handling
                // belongs to the procedure.
                sqlDataReader = (DbDataReader)DB.ExecuteReader("UspWiseMembership_GetUsersByLikeUserName", usernameToMatch);

                // Paging works as in GetAllUsers. Here totalRecords is assigned after finally, so
                // it holds the rows counted before any swallowed error instead of 0.
                int startIndex = pageSize * pageIndex;
                int endIndex = startIndex + pageSize - 1;

                while (sqlDataReader.Read())
                {
                    if (counter >= startIndex && counter <= endIndex)
                    {
                        members.Add(GetUserFromReader(sqlDataReader));
                    }
                    counter++;
                }
            }
            catch (SqlException e)
            {
                // Only SqlException is handled. Other errors, such as a NULL in a column that
                // GetUserFromReader reads without checks, leave the method after the reader is
                // closed.
                if (ExceptionPolicy.HandleException(e, "MembershipProvider")) throw;
            }
            finally
            {
                if (sqlDataReader != null)
                {
                    sqlDataReader.Close();
                }
            }
            totalRecords = counter;
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "WiseMembershipProvider:FindUsersByName()");
            return members;
        }


        /// <summary>
        /// Gets a collection of membership users where the e-mail address contains the specified e-mail address to match.
        /// </summary>
        /// <param name="emailToMatch">The e-mail address to search for.</param>
        /// <param name="pageIndex">The index of the page of results to return. pageIndex is zero-based.</param>
        /// <param name="pageSize">The size of the page of results to return.</param>
        /// <param name="totalRecords">The total number of matched users.</param>
        /// <returns>A <see cref="T:System.Web.Security.MembershipUserCollection"></see> collection that contains a page of pageSize<see cref="T:System.Web.Security.MembershipUser"></see> objects beginning at the page specified by pageIndex.</returns>
        public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "WiseMembershipProvider:FindUsersByEmail()");
            MembershipUserCollection members = new MembershipUserCollection();
            DbDataReader sqlDataReader = null;
            int counter = 0;

            try
            {
                Database DB = DatabaseFactory.CreateDatabase(_ConnectionStringName);
                // The email pattern is passed unchanged, and the result set is paged the same way
                // as in FindUsersByName.
                sqlDataReader = (DbDataReader)DB.ExecuteReader("UspWiseMembership_GetUsersByLikeEmail", emailToMatch);

                int startIndex = pageSize * pageIndex;
                int endIndex = startIndex + pageSize - 1;

                while (sqlDataReader.Read())
                {
                    if (counter >= startIndex && counter <= endIndex)
                    {
                        members.Add(GetUserFromReader(sqlDataReader));
                    }
                    counter++;
                }
            }
            catch (Exception e)
            {
                // Unlike FindUsersByName, every exception type goes through the policy, so a
                // mapping error can also be swallowed and a partial page returned.
                if (ExceptionPolicy.HandleException(e,"MembershipProvider")) throw;
            }
            finally
            {
                if (sqlDataReader != null)
                {
                    sqlDataReader.Close();
                }
            }
            totalRecords = counter;
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "WiseMembershipProvider:FindUsersByEmail()");
            return members;
        }


        /// <summary>
        /// Builds a membership user from the current row of the reader.
        /// </summary>
        /// <param name="sqlDataReader">A reader positioned on a user row.</param>
        /// <returns>The membership user for the row.</returns>
        private MembershipUser GetUserFromReader(DbDataReader sqlDataReader)
        {
            // Columns are read by position, so every procedure that feeds this method must use
            // this order: key, name, email, question, comment, approved, locked out, created, last
            // login, last activity, last password change, last lockout.
            Object providerUserKey = sqlDataReader.GetValue(0);
            String username = sqlDataReader.GetString(1);
            String email = sqlDataReader.GetString(2);

            String passwordQuestion = string.Empty;
            // A NULL question becomes an empty string instead of null.
            if (sqlDataReader.GetValue(3) != DBNull.Value)
            {
                passwordQuestion = sqlDataReader.GetString(3);
            }

            String comment = string.Empty;
            if (sqlDataReader.GetValue(4) != DBNull.Value)
            {
                comment = sqlDataReader.GetString(4);
            }

            // These columns, along with name, email and the activity and password-changed dates,
            // are read without NULL checks. A NULL in any of them throws while the row is being
            // mapped.
            Boolean isApproved = sqlDataReader.GetBoolean(5);
            Boolean isLockedOut = sqlDataReader.GetBoolean(6);
            DateTime creationDate = sqlDataReader.GetDateTime(7);

            // A NULL last login becomes new DateTime(), which equals DateTime.MinValue, so callers
            // must not read that value as a real login.
            DateTime lastLoginDate = new DateTime();
            if (sqlDataReader.GetValue(8) != DBNull.Value)
            {
                lastLoginDate = sqlDataReader.GetDateTime(8);
            }

            DateTime lastActivityDate = sqlDataReader.GetDateTime(9);
            DateTime lastPasswordChangedDate = sqlDataReader.GetDateTime(10);

            // A NULL last lockout likewise becomes DateTime.MinValue.
            DateTime lastLockedOutDate = new DateTime();
            if (sqlDataReader.GetValue(11) != DBNull.Value)
            {
                lastLockedOutDate = sqlDataReader.GetDateTime(11);
            }

            // this.Name is the provider name stored by base.Initialize, and it links each returned
            // user back to this provider instance.
            return new MembershipUser(this.Name,
                                           username,
                                           providerUserKey,
                                           email,
                                           passwordQuestion,
                                           comment,
                                           isApproved,
                                           isLockedOut,
                                           creationDate,
                                           lastLoginDate,
                                           lastActivityDate,
                                           lastPasswordChangedDate,
                                           lastLockedOutDate);
        }


        /// <summary>
        /// Converts a hexadecimal string to a byte array.
        /// </summary>
        /// <param name="hexString">The hexadecimal string.</param>
        /// <returns>The bytes represented by the string.</returns>
        private byte[] HexToByte(string hexString)
        {
            // Two hex characters make one byte. For example, "0A1F" gives { 0x0A, 0x1F }. The
            // integer division drops an odd trailing character, and a pair that is not hex makes
            // Convert.ToByte throw FormatException.
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);

            return returnBytes;
        }


        /// <summary>
        /// Records a failed password or password answer attempt in the database.
        /// </summary>
        /// <param name="username">The user whose attempt failed.</param>
        /// <param name="failureType">The kind of failed attempt.</param>
        private void UpdateFailureCount(string username, FailureType failureType)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "WiseMembershipProvider:UpdateFailureCount()");
            try
            {
                Database DB = DatabaseFactory.CreateDatabase(_ConnectionStringName);
                // Passes the failure kind and both lockout settings to the procedure. No counting
                // or lockout decision happens in this class.
                DB.ExecuteNonQuery("UspWiseMembership_UpdateLoginFailure",
                                     username,
                                     failureType,
                                     _PasswordAttemptWindow,
                                     _MaxInvalidPasswordAttempts);
            }
            catch (Exception e)
            {
                // If the policy swallows the error, the caller's own exception or false result
                // still follows, so a failed count update never changes the caller's outcome.
                if (ExceptionPolicy.HandleException(e,"MembershipProvider")) throw;
            }

            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "WiseMembershipProvider:UpdateFailureCount()");
        }


        /// <summary>
        /// Compares a password with the stored password.
        /// </summary>
        /// <param name="password">The password to check.</param>
        /// <param name="dbpassword">The password as stored in the database.</param>
        /// <returns>true if the passwords match; otherwise, false.</returns>
        private bool CheckPassword(string password, string dbpassword)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "Before compare", "WiseMembershipProvider:CheckPassword()");
            string givenPassword = password;
            string storedPassword = dbpassword;

            // Both values are brought into one form before comparing. Encrypted decrypts the
            // stored value, Hashed hashes the given value, and Clear compares as they are. For
            // example, with Hashed, Base64(HMACSHA1(key, UTF-16 input)) is compared with the
            // stored Base64 text.
            switch (PasswordFormat)
            {
                case MembershipPasswordFormat.Encrypted:
                    storedPassword = UnEncodePassword(dbpassword);
                    break;
                case MembershipPasswordFormat.Hashed:
                    givenPassword = EncodePassword(password);
                    break;
                default:
                    break;
            }

            Debug.WriteLineIf(TheSwitch.TraceVerbose, "After compare", "WiseMembershipProvider:CheckPassword()");

            // The comparison is ordinal and case-sensitive. A null given value throws in every
            // format, either in the hash step or here, so callers must pass non-null; ValidateUser
            // checks for null before calling.
            if (givenPassword.Equals(storedPassword))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Encodes the password.
        /// </summary>
        /// <param name="password">The password to encode.</param>
        /// <returns>The encoded password.</returns>
        private string EncodePassword(string password)
        {
            string encodedPassword = password;

            switch (PasswordFormat)
            {
                case MembershipPasswordFormat.Clear:
                    break;
                case MembershipPasswordFormat.Encrypted:
                    // The UTF-16 bytes are encrypted by the base class EncryptPassword, which
                    // relies on the machineKey configuration, and then Base64 encoded so they can
                    // be stored as text. UnEncodePassword reverses exactly these steps.
                    encodedPassword = Convert.ToBase64String(EncryptPassword(Encoding.Unicode.GetBytes(password)));
                    break;
                case MembershipPasswordFormat.Hashed:
                    // A new HMACSHA1 is keyed with the hex-decoded validation key on every call.
                    // The same input and key therefore always give the same Base64 text, which is
                    // what lets CheckPassword compare with stored values.
                    HMACSHA1 hash = new HMACSHA1();
                    hash.Key = HexToByte(_MachineKey.ValidationKey);
                    encodedPassword = Convert.ToBase64String(hash.ComputeHash(Encoding.Unicode.GetBytes(password)));
                    break;
                default:
                    // Initialize only ever sets the three formats handled above, so this branch
                    // runs only if that set changes.
                    throw new ProviderException("Unsupported password format.");
            }

            return encodedPassword;
        }


        /// <summary>
        /// Decodes the password.
        /// </summary>
        /// <param name="encodedPassword">The encoded password.</param>
        /// <returns>The decoded password.</returns>
        private string UnEncodePassword(string encodedPassword)
        {
            string password = encodedPassword;

            switch (PasswordFormat)
            {
                case MembershipPasswordFormat.Clear:
                    break;
                case MembershipPasswordFormat.Encrypted:
                    // Reverses the Encrypted branch of EncodePassword: Base64 decode, then the
                    // base class DecryptPassword, then UTF-16 text. Invalid Base64 in the stored
                    // value throws FormatException.
                    password = Encoding.Unicode.GetString(DecryptPassword(Convert.FromBase64String(password)));
                    break;
                case MembershipPasswordFormat.Hashed:
                    // Hashes are one-way. GetPassword rejects Hashed before reaching here and
                    // CheckPassword never calls this for Hashed, so this branch only guards other
                    // callers.
                    throw new ProviderException("Cannot unencode a hashed password.");
                default:
                    throw new ProviderException("Unsupported password format.");
            }


            return password;
        }
    }
}
