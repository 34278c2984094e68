using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Data;
using System.Web.Security;
using System.Web.ApplicationServices;
using System.DirectoryServices.AccountManagement;                       /* Required for AD access. */
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Microsoft.Practices.EnterpriseLibrary.Data;
using TALNENOR.DOT.Validation;
using TALNENOR.DOT.Util.Database;


namespace TALNENOR.Model
{
    /// <summary>
    /// Reads user account records through stored procedures and checks logins against a membership
    /// provider chosen by name. Adding, updating and deleting users always throw
    /// NotSupportedException.
    /// </summary>
    public class User : BusinessObjectBase, IUser
    {
        //Default Constructor
        public User()
            : base("User", "1.0", "TALNENOR.Model.User.Switch", "TALNENOR.Model.User.DBConn")
        {
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pDBConnectionKey"> String containing name of the Database Connection string key in config file that is to be used</param>
        public User(String pDBConnectionKey)
            : base("User", "1.0", "TALNENOR.Model.User.Switch", pDBConnectionKey)
        {
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ObjName"> String containing name of the object that will be used for logging, exception handling, tracing, etc. </param>
        /// <param name="ObjVersion"> String containing number of the object version that will be used for logging, exception handling, tracing, etc. </param>
        public User(String ObjName, String ObjVersion)
            : base(ObjName, ObjVersion, "TALNENOR.Model.User.Switch", "TALNENOR.Model.User.DBConn")
        {
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ObjName"> String containing name of the object that will be used for logging, exception handling, tracing, etc. </param>
        /// <param name="ObjVersion"> String containing number of the object version that will be used for logging, exception handling, tracing, etc. </param>
        /// <param name="SwitchName"> String containing name of the switch that is to be used for Debug.Write Tracing</param>
        /// <param name="DefaultDBKey"> String containing name of the Database Connection string key in config file that is to be used</param>
        public User(String ObjName, String ObjVersion, String SwitchName, String DefaultDBKey) :
            base(ObjName, ObjVersion, SwitchName, DefaultDBKey)
        {
        }

        /// <summary>
        /// Uses matching criteria to cull any matching User information.
        /// </summary>
        /// <param name="pByWhom">String: contains information for the person or process making the request. </param>
        /// <returns>dataset</returns>
        public DataSet GetAllUsers(string pByWhom)
        {
            // Empty strings mean "no filter" for each criterion. pByWhom must still be given.
            return GetAllUsers("", "", "", "", "", "", pByWhom);
        }
        /// <summary>
        /// Uses matching criteria to cull any matching User information.
        /// </summary>
        /// <param name="pFirstName">String: contains the first name of the user.</param>
        /// <param name="pLastName">String: contains the last name of the user.</param>
        /// <param name="pLoginName">String: contains the login name for the user.</param>
        /// <param name="pByWhom">String: contains information for the person or process making the request. </param>
        /// <returns>dataset</returns>
        public DataSet GetAllUsers(string pFirstName, string pLastName, string pEmployeeID, string pLoginName, string pEmailAddress, string pPhone, string pByWhom)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":GetAllUsers()");

            // Length is read before any null check, so callers pass "" rather than null for unused
            // filters.
            ValidationUtils.ArgumentConditionTrue((pFirstName.Length <= 20), "pFirstName", "User First Name string max length is 20!");
            ValidationUtils.ArgumentConditionTrue((pLastName.Length <= 20), "pLastName", "User Last Name string max length is 20!");
            ValidationUtils.ArgumentConditionTrue((pEmployeeID.Length <= 12), "pEmployeeID", "User PERM Num string max length is 12!");
            ValidationUtils.ArgumentConditionTrue((pLoginName.Length <= 12), "pLoginName", "User Login string max length is 12!");
            ValidationUtils.ArgumentConditionTrue((pEmailAddress.Length <= 100), "pEmailAddress", "User Email Address string max length is 100!");
            ValidationUtils.ArgumentConditionTrue((pPhone.Length <= 20), "pPhone", "User Phone string max length is 20!");
            ValidationUtils.ArgumentConditionTrue((pByWhom.Length <= 12), "pByWhom", "By Whom User string max length is 12!");

            // The requester is required even though every search field may be empty.
            ValidationUtils.ArgumentNotNullOrEmpty(pByWhom, "pByWhom");

            DataSet ds = null;
            Database db;
            try
            {
                // Uses the connection key passed to the constructor.
                db = GetDatabase();
                // Arguments map by position to the procedure's parameters, so this order must
                // match p_GetAllUsers.
                ds = db.ExecuteDataSet("p_GetAllUsers",
                                            pFirstName,
                                            pLastName,
                                            pEmployeeID,
                                            pLoginName,
                                            pEmailAddress,
                                            pPhone,
                                            pByWhom);

                Debug.WriteLineIf(TheSwitch.TraceInfo, "Table Count = " + ds.Tables.Count.ToString(), ClassName + ":GetAllUsers()");
                Debug.WriteLineIf(TheSwitch.TraceInfo, "Row Count = " + ds.Tables[0].Rows.Count.ToString(), ClassName + ":GetAllUsers()");
            }
            catch (Exception ex)
            {
                Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, ClassName + ":GetAllUsers()");

                // If the policy swallows the exception, the method returns null rather than a
                // DataSet.
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow) { throw; }
            }
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", ClassName + ":GetAllUsers()");

            return ds;
        }

        /// <summary>
        /// Identifies and reads information for a User based on either the User's Full Name or User's Login.
        /// </summary>
        /// <param name="pUserLogin">String containing the Login Name for the User</param>
        /// <param name="pByWhom">String: contains information for the person or process making the request. </param>
        /// <returns>User: Either returns null or the UserData object that represents the User</returns>
        public UserData GetUserInfo(string pUserLogin, string pByWhom, string pAppRole)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":GetUserADInfo()");

            UserData udResult = null;
            DataSet ds = new DataSet();
            Database db;
            try
            {
                // Uses the connection key the constructor received.
                db = GetDatabase();

                // Looks up by login. The employee id is passed as 0, so the procedure must treat 0
                // as "not given".
                ds = db.ExecuteDataSet("p_GetUser", pUserLogin, 0, pByWhom, pAppRole);

                Debug.WriteLineIf(TheSwitch.TraceInfo, "Table Count = " + ds.Tables.Count.ToString(), ClassName + ":GetUserADInfo()");
                if (ds.Tables.Count > 0) Debug.WriteLineIf(TheSwitch.TraceInfo, "Table[0] Row Count = " + ds.Tables[0].Rows.Count.ToString(), ClassName + ":GetUserADInfo()");

                // No table or no row means no such user, and the method returns null.
                if (ds.Tables.Count <= 0) return null;
                if (ds.Tables[0].Rows.Count <= 0) return null;

                // Only the first row is read, so duplicates from the procedure are ignored.
                udResult = MakeUserData(ds);
            }
            catch (Exception ex)
            {
                Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, ClassName + ":GetUserADInfo()");

                //now let the policy figure out to do
                //returns false if the exception should not be propagated up and handled by the default .NET exception handling mechanism.
                //returns true if the original exception should be rethrown.
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                // When the policy does not rethrow, udResult stays null, the same result as "not found".
                if (rethrow) { throw; }
            }

            return udResult;
        }
        /// <summary>
        /// Identifies and reads information for a User based on either the User's Full Name or User's Login.
        /// </summary>
        /// <param name="pUserEmpId">Int containing the Employee ID for the User</param>
        /// <param name="pByWhom">String: contains information for the person or process making the request. </param>
        /// <returns>User: Either returns null or the UserData object that represents the User</returns>
        public UserData GetUserInfo(Int32 pUserEmpId, string pByWhom, string pAppRole)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":GetUserADInfo()");

            UserData udResult = null;
            DataSet ds = new DataSet();
            Database db;
            try
            {
                db = GetDatabase();

                // Looks up by employee id, with an empty login as "not given". The argument order
                // matches the login overload.
                ds = db.ExecuteDataSet("p_GetUser", "", pUserEmpId, pByWhom, pAppRole);

                Debug.WriteLineIf(TheSwitch.TraceInfo, "Table Count = " + ds.Tables.Count.ToString(), ClassName + ":GetUserADInfo()");
                if (ds.Tables.Count > 0) Debug.WriteLineIf(TheSwitch.TraceInfo, "Table[0] Row Count = " + ds.Tables[0].Rows.Count.ToString(), ClassName + ":GetUserADInfo()");

                if (ds.Tables.Count <= 0) return null;
                if (ds.Tables[0].Rows.Count <= 0) return null;

                udResult = MakeUserData(ds);
            }
            catch (Exception ex)
            {
                Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, ClassName + ":GetUserADInfo()");

                //now let the policy figure out to do
                //returns false if the exception should not be propagated up and handled by the default .NET exception handling mechanism.
                //returns true if the original exception should be rethrown.
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow) { throw; }
            }

            return udResult;
        }
        /// <summary>
        /// Updates a Matching User with the given pUser information.
        /// </summary>
        /// <param name="pUserData">User object that contains the information to be updated.</param>
        public void UpdateUser(UserData pUserData)
        {
            // Always throws. User records are maintained outside this service.
            throw new NotSupportedException("The authority to update users is held by Wise and/or Network Operations.");
        }
        /// <summary>
        /// Adds a New User based on the given pUser information.
        /// </summary>
        /// <param name="pUserData">User object that contains the information to be added.</param>
        public void AddNewUser(UserData pUserData)
        {
            throw new NotSupportedException("The authority to add users is held by Wise and/or Network Operations.");
        }
        /// <summary>
        /// Deletes a matching User based on the UserID.
        /// </summary>
        /// <param name="Userid">Int: contains the unique DB ID of the User that we want to delete.</param>
        public void DeleteUser(Int32 Userid)
        {
            throw new NotSupportedException("The authority to delete users is held by Wise and/or Network Operations.");
        }
        /// <summary>
        /// Packages UserData object based on the pDataRow object.
        /// </summary>
        /// <param name="dsUser">Dataset: returned from the database containing information for one user.</param>
        /// <returns>UserData: object created based on values in the dataset.</returns>
        private UserData MakeUserData(DataSet dsUser)
        {
            // Assumes at least one row. The callers check the row count before calling.
            DataRow row = dsUser.Tables[0].Rows[0];
            // Audit times default to the current time when the column is null.
            DateTime whenCreated = DateTime.Now;
            string whoCreated = "";
            DateTime whenChanged = DateTime.Now;
            string whoChanged = "";

            DateTime whenDeleted = DateTime.Now;
            string whoDeleted = "";

            int token = 0;
            bool isDeletable;

            // The creator and changer are always recorded as "System". They are not read from the
            // row.
            whoCreated = "System";
            if (!DatabaseUtils.IsNull(row["whenCreated"])) whenCreated = Convert.ToDateTime(row["whenCreated"]);

            whoChanged = "System";
            if (!DatabaseUtils.IsNull(row["whenChanged"])) whenChanged = Convert.ToDateTime(row["whenChanged"]);

            token = 1;
            isDeletable = false;

            // seq must be non-null; Convert.ToInt32 throws on DBNull.
            UserData udata = new UserData(Convert.ToInt32(row["seq"]),
                                          whoCreated,
                                          whenCreated,
                                          whoChanged,
                                          whenChanged,
                                          whoDeleted,
                                          whenDeleted,
                                          token,
                                          isDeletable);


            // These three columns are read without a null check. DBNull becomes "" through
            // ToString.
            udata.UserFirstName = row["givenName"].ToString();
            udata.UserMI = row["initials"].ToString();
            udata.UserLastName = row["sn"].ToString();

            if (!DatabaseUtils.IsNull(row["distinguishedname"])) udata.DistinguishedName = row["distinguishedname"].ToString();
            if (!DatabaseUtils.IsNull(row["sAMAccountName"])) udata.LoginName = row["sAMAccountName"].ToString();
            if (!DatabaseUtils.IsNull(row["displayName"])) udata.DisplayName = row["displayName"].ToString();
            if (!DatabaseUtils.IsNull(row["mail"])) udata.EmailAddress = row["mail"].ToString();
            if (!DatabaseUtils.IsNull(row["intEmployeeId"])) udata.EmployeeID = Convert.ToInt32(row["intEmployeeId"]);
            if (!DatabaseUtils.IsNull(row["userPrincipalName"])) udata.PrincipalName = row["userPrincipalName"].ToString();
            if (!DatabaseUtils.IsNull(row["company"])) udata.Company = row["company"].ToString();
            if (!DatabaseUtils.IsNull(row["physicalDeliveryOfficeName"])) udata.PhysicalDeliveryOfficeName = row["physicalDeliveryOfficeName"].ToString();
            if (!DatabaseUtils.IsNull(row["department"])) udata.Department = row["department"].ToString();
            if (!DatabaseUtils.IsNull(row["telephoneNumber"])) udata.WorkPhone = row["telephoneNumber"].ToString();
            // The same column fills both EmailAddress and WorkEmailAddress.
            if (!DatabaseUtils.IsNull(row["mail"])) udata.WorkEmailAddress = row["mail"].ToString();
            if (!DatabaseUtils.IsNull(row["homeDirectory"])) udata.HomeDirectory = row["homeDirectory"].ToString();
            if (!DatabaseUtils.IsNull(row["homeDrive"])) udata.HomeDrive = row["homeDrive"].ToString();

            // The flag columns must be non-null. Convert.ToBoolean throws InvalidCastException on
            // DBNull.
            udata.IsLogonScript = Convert.ToBoolean(row["is_logon_script"]);
            udata.IsDisabled = Convert.ToBoolean(row["is_account_disabled"]);
            udata.IsHomeDirRequired = Convert.ToBoolean(row["is_homedir_required"]);
            udata.IsLockedOut = Convert.ToBoolean(row["is_account_locked_out"]);
            udata.IsPasswordNotRequired = Convert.ToBoolean(row["is_pwd_notreqd"]);
            udata.IsPasswordChangable = !Convert.ToBoolean(row["is_pwd_cant_change"]);
            udata.IsTempDuplicateAccount = Convert.ToBoolean(row["is_temp_duplicate_account"]);
            udata.IsNormalAccount = Convert.ToBoolean(row["is_normal_account"]);
            udata.IsInterDomainTrustAccount = Convert.ToBoolean(row["is_interdomain_trust_account"]);
            udata.IsServerTrustAccount = Convert.ToBoolean(row["is_server_trust_account"]);
            udata.IsPasswordNeverExpire = Convert.ToBoolean(row["is_pwd_never_expired"]);
            udata.IsSmartCardRequired = Convert.ToBoolean(row["is_smartcard_required"]);
            udata.IsTrustedForDelegation = Convert.ToBoolean(row["is_trusted_for_delegation"]);
            udata.IsNotDelegated = Convert.ToBoolean(row["is_not_delegated"]);
            udata.IsPasswordExpired = Convert.ToBoolean(row["is_pwd_expired"]);
            udata.IsDelegatable = Convert.ToBoolean(row["is_enabled_for_delegation"]);
            if (!DatabaseUtils.IsNull(row["objectGUID"])) udata.ObjGUID = row["objectGUID"].ToString();
            if (!DatabaseUtils.IsNull(row["objectSid"])) udata.ObjSid = row["objectSid"].ToString();
            if (!DatabaseUtils.IsNull(row["streetAddress"])) udata.WorkLocation = row["streetAddress"].ToString();
            if (!DatabaseUtils.IsNull(row["title"])) udata.Title = row["title"].ToString();

            return udata;
        }
        /// <summary>
        /// Authenticates a user based on user login and password.  Creates a User authorization session and returns
        /// list of assigned user roles.  The user must be authorized to use the application identified by application code.
        /// List of Roles to be used as an index of the User Roles to determine if the user is Authorized to use application.
        /// List of Roles to be returned to acknowledge those that have assess permissions. 
        /// </summary>
        /// <param name="pVendorCode">String: identifies the application code of the calling application.</param>
        /// <param name="pAppCode">String: identifies the user's login name.</param>
        /// <param name="pUserLogin">String: identifies the user's login name.</param>
        /// <param name="pUserPassword">String: identifies the user's password.</param>
        /// <returns>string: returns strings containing AD Account Information (firstname,lastname) seperated by commas which is delimited by semi-colon then Role Names seperated by commas.</returns>
        public string ValidateUserViaAD(string pVendorCode, string pAppCode, string pUserLogin, string pUserPassword)
        {
            // Checked here because IndexOf below needs a non-null login.
            ValidationUtils.ArgumentNotNullOrEmpty(pUserLogin, "pUserLogin");
            ValidationUtils.ArgumentNotNullOrEmpty(pUserPassword, "pUserPassword");

            #region Initializations : Determine Domain Name
            var membershipProvider = "TALNENOR.DOT.ADMembershipProvider";
            var roleProvider = "TALNENOR.DOT.ADRoleProvider";
            var domain = "EXAMPLEDOM";

            System.Diagnostics.Trace.WriteLine(string.Format("pUserLogin = {0}", pUserLogin));

            var separatorIndex = pUserLogin.IndexOf("\\");
            System.Diagnostics.Trace.WriteLine(string.Format("_p1 = {0}", separatorIndex));

            if (separatorIndex > 0)
            {
                domain = pUserLogin.Substring(0, separatorIndex);
                System.Diagnostics.Trace.WriteLine(string.Format("_Domain(1) = {0}", domain));
            }
            else
            {
                separatorIndex = pUserLogin.IndexOf("@");
                System.Diagnostics.Trace.WriteLine(string.Format("_p1 = {0}", separatorIndex));

                if (separatorIndex > 0)
                {
                    separatorIndex = separatorIndex + 1;
                    var domainLength = pUserLogin.IndexOf(".", separatorIndex);
                    if (domainLength < 0) domainLength = pUserLogin.Length;
                    domainLength = domainLength - separatorIndex;
                    System.Diagnostics.Trace.WriteLine(string.Format("_p2 = {0}", domainLength));

                    domain = pUserLogin.Substring(separatorIndex, domainLength);
                    System.Diagnostics.Trace.WriteLine(string.Format("_Domain(2) = {0}", domain));
                }
            }
            #endregion

            // Provider names are built from the upper-cased domain, so every domain that can
            // appear in a login needs a matching "AD<DOMAIN>MembershipProvider" and
            // "AD<DOMAIN>RoleProvider" entry in configuration.
            membershipProvider = string.Format("TALNENOR.DOT.AD{0}MembershipProvider", domain.ToUpper());
            roleProvider = string.Format("TALNENOR.DOT.AD{0}RoleProvider", domain.ToUpper());
            // Removes the domain as the caller typed it: everything from "@" on, or the "DOMAIN\" prefix.
            if (pUserLogin.IndexOf("@") > 0) pUserLogin = pUserLogin.Substring(0, pUserLogin.IndexOf("@"));
            pUserLogin = pUserLogin.Replace(string.Format("{0}\\", domain), "");

            return ValidateUser(membershipProvider, roleProvider, pVendorCode, pAppCode, pUserLogin, pUserPassword, domain);
        }
        /// <summary>
        /// Authenticates a user based on user login and password.  Creates a User authorization session and returns
        /// list of assigned user roles.  The user must be authorized to use the application identified by application code.
        /// List of Roles to be used as an index of the User Roles to determine if the user is Authorized to use application.
        /// List of Roles to be returned to acknowledge those that have assess permissions. 
        /// </summary>
        /// <param name="pVendorCode">String: identifies the application code of the calling application.</param>
        /// <param name="pAppCode">String: identifies the user's login name.</param>
        /// <param name="pUserLogin">String: identifies the user's login name.</param>
        /// <param name="pUserPassword">String: identifies the user's password.</param>
        /// <returns>string: returns strings containing AD Account Information (firstname,lastname) seperated by commas which is delimited by semi-colon then Role Names seperated by commas.</returns>
        public string ValidateUserViaWise(string pVendorCode, string pAppCode, string pUserLogin, string pUserPassword)
        {
            // Uses the fixed provider pair for this source and the default domain for the name
            // lookup.
            return ValidateUser("TALNENOR.DOT.WiseMembershipProvider", "TALNENOR.DOT.WiseRoleProvider", pVendorCode, pAppCode, pUserLogin, pUserPassword);
        }
        /// <summary>
        /// Authenticates a user based on user login and password.  Creates a User authorization session and returns
        /// list of assigned user roles.  The user must be authorized to use the application identified by application code.
        /// List of Roles to be used as an index of the User Roles to determine if the user is Authorized to use application.
        /// List of Roles to be returned to acknowledge those that have assess permissions. 
        /// </summary>
        /// <param name="pVendorCode">String: identifies the application code of the calling application.</param>
        /// <param name="pAppCode">String: identifies the user's login name.</param>
        /// <param name="pUserLogin">String: identifies the user's login name.</param>
        /// <param name="pUserPassword">String: identifies the user's password.</param>
        /// <returns>string: returns strings containing AD Account Information (firstname,lastname) seperated by commas which is delimited by semi-colon then Role Names seperated by commas.</returns>
        public string ValidateUserViaSql(string pVendorCode, string pAppCode, string pUserLogin, string pUserPassword)
        {
            // Same flow with the SQL provider pair.
            return ValidateUser("TALNENOR.DOT.SqlMembershipProvider", "TALNENOR.DOT.SqlRoleProvider", pVendorCode, pAppCode, pUserLogin, pUserPassword);
        }
        /// <summary>
        /// Authenticates a user based on user login and password.  Creates a User authorization session and returns
        /// list of assigned user roles.  The user must be authorized to use the application identified by application code.
        /// List of Roles to be used as an index of the User Roles to determine if the user is Authorized to use application.
        /// List of Roles to be returned to acknowledge those that have assess permissions. 
        /// </summary>
        /// <param name="pMembershipProvider">String: identifies the membership provider used to authenticate user credentials.</param>
        /// <param name="pRoleProvider">String: identifies the role provider used to authenticate role of user.</param>
        /// <param name="pVendorCode">String: identifies the application code of the calling application.</param>
        /// <param name="pAppCode">String: identifies the user's login name.</param>
        /// <param name="pUserLogin">String: identifies the user's login name.</param>
        /// <param name="pUserPassword">String: identifies the user's password.</param>
        /// <returns>string: returns strings containing AD Account Information (firstname,lastname) seperated by commas which is delimited by semi-colon then Role Names seperated by commas.</returns>
        public string ValidateUser(string pMembershipProvider, string pRoleProvider, string pVendorCode, string pAppCode,string pUserLogin, string pUserPassword)
        {
            // Uses the default domain for the directory lookup when the caller does not give one.
            return ValidateUser(pMembershipProvider, pRoleProvider, pVendorCode, pAppCode, pUserLogin, pUserPassword, "EXAMPLEDOM");
        }
        /// <summary>
        /// Authenticates a user based on user login and password.  Creates a User authorization session and returns
        /// list of assigned user roles.  The user must be authorized to use the application identified by application code.
        /// List of Roles to be used as an index of the User Roles to determine if the user is Authorized to use application.
        /// List of Roles to be returned to acknowledge those that have assess permissions. 
        /// </summary>
        /// <param name="pMembershipProvider">String: identifies the membership provider used to authenticate user credentials.</param>
        /// <param name="pRoleProvider">String: identifies the role provider used to authenticate role of user.</param>
        /// <param name="pVendorCode">String: identifies the application code of the calling application.</param>
        /// <param name="pAppCode">String: identifies the user's login name.</param>
        /// <param name="pUserLogin">String: identifies the user's login name.</param>
        /// <param name="pUserPassword">String: identifies the user's password.</param>
        /// <returns>string: returns strings containing AD Account Information (firstname,lastname) seperated by commas which is delimited by semi-colon then Role Names seperated by commas.</returns>
        public string ValidateUser(string pMembershipProvider, string pRoleProvider, string pVendorCode, string pAppCode, string pUserLogin,string pUserPassword,string pDomain)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":ValidateUser()");
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "pMembershipProvider = " + pMembershipProvider, ClassName + ":ValidateUser()");
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "pRoleProvider = " + pRoleProvider, ClassName + ":ValidateUser()");
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "pVendorCode = " + pVendorCode, ClassName + ":ValidateUser()");
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "pAppCode = " + pAppCode, ClassName + ":ValidateUser()");
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "pUserLogin = " + pUserLogin, ClassName + ":ValidateUser()");
            // The password is never written to the trace.
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "pUserPassword = ********", ClassName + ":ValidateUser()");

            //Validate Input Parameters
            ValidationUtils.ArgumentNotNullOrEmpty(pMembershipProvider, "pMembershipProvider");
            ValidationUtils.ArgumentNotNullOrEmpty(pRoleProvider, "pRoleProvider");
            ValidationUtils.ArgumentNotNullOrEmpty(pVendorCode, "pVendorCode");
            ValidationUtils.ArgumentNotNullOrEmpty(pAppCode, "pAppCode");
            ValidationUtils.ArgumentNotNullOrEmpty(pUserLogin, "pUserLogin");
            ValidationUtils.ArgumentNotNullOrEmpty(pUserPassword, "pUserPassword");
            // Length limits apply after the null or empty checks, so Length is never read on null.
            ValidationUtils.ArgumentConditionTrue((pMembershipProvider.Length <= 100), "pMembershipProvider", "pMembershipProvider string max length is 100!");
            ValidationUtils.ArgumentConditionTrue((pRoleProvider.Length <= 100), "pRoleProvider", "pRoleProvider string max length is 100!");
            ValidationUtils.ArgumentConditionTrue((pVendorCode.Length <= 50), "pVendorCode", "pVendorCode string max length is 50!");
            ValidationUtils.ArgumentConditionTrue((pAppCode.Length <= 50), "pAppCode", "pAppCode string max length is 50!");
            ValidationUtils.ArgumentConditionTrue((pUserLogin.Length <= 50), "pUserLogin", "pUserLogin string max length is 50!");
            ValidationUtils.ArgumentConditionTrue((pUserPassword.Length <= 50), "pUserPassword", "pUserPassword string max length is 50!");

            //validate vendor codes
            #region User Validation
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "Validating Vendor Code...", ClassName + ":ValidateUser()");
            ApplicationServiceProviderData asp = new ApplicationServiceProvider().GetApplicationServiceProviderByCode(pVendorCode);
            // The vendor must exist before its application list is searched. An unknown code
            // always ends the call with an exception.
            if (asp == null) throw new ApplicationException("Invalid Vendor Code");

            Debug.WriteLineIf(TheSwitch.TraceVerbose, "Validating Vendor Application Code...", ClassName + ":ValidateUser()");
            var isFoundAuthAppCode = false;
            ApplicationServiceData userAppService = null;
            foreach (ApplicationServiceData app in asp.ApplicationServices)
            {
                // The application code match ignores case, here and in GetUserRoles.
                if (app.Code.Equals(pAppCode, StringComparison.OrdinalIgnoreCase))
                {
                    userAppService = app;
                    isFoundAuthAppCode = true;
                    break;
                }

            }
            // The application code must belong to the vendor found above.
            if (!isFoundAuthAppCode) throw new ApplicationException("Invalid Application Code");

            Debug.WriteLineIf(TheSwitch.TraceVerbose, "Validating User against " + pMembershipProvider + " ...", ClassName + ":ValidateUser()");
            // Providers are looked up by their configured name. The collection indexer returns
            // null for a name that is not configured.
            MembershipProvider mp = Membership.Providers[pMembershipProvider];
            // Credentials are checked before any directory lookup or role query, so a failed login
            // never reaches the directory.
            if(mp == null || !mp.ValidateUser(pUserLogin, pUserPassword)) throw new ApplicationException("UserLogin Password not Valid");
            var lstUser = new List<string>();
            // The directory lookup only supplies the display fields. A missing account is not an
            // error and leaves lstUser empty.
            var pc = new PrincipalContext(ContextType.Domain, pDomain);
            try
            {
                var up = UserPrincipal.FindByIdentity(pc, IdentityType.SamAccountName, pUserLogin);
                if(up != null)
                {
                    lstUser.Add(up.GivenName);
                    lstUser.Add(up.Surname);
                    lstUser.Add(up.EmailAddress);
                    // Disposing the principal and the context releases the directory connection; the
                    // context is disposed even if the lookup throws.
                    up.Dispose();
                }
            }
            finally
            {
                pc.Dispose();
            }

            Debug.WriteLineIf(TheSwitch.TraceVerbose, "Retrieving Roles for User from " + pRoleProvider + " ...", ClassName + ":ValidateUser()");
            RoleProvider rp = Roles.Providers[pRoleProvider];
            // Roles come from the role provider, not the membership provider, so both names must
            // refer to the same user store.
            string[] userRoles = rp.GetRolesForUser(pUserLogin);
            List<string> lstAppRoles = new List<string>(userRoles);

            #region User Authorization Check
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "Checking User Access... for " + userAppService.AuthorizedRoles, ClassName + ":ValidateUser()");
            var isUserAuthorized = false;
            // "All" is compared ordinally and is case-sensitive. Only that exact text skips the
            // role check; "all" is split and treated as a single role name.
            if (!userAppService.AuthorizedRoles.Equals("All"))
            {
                string[] authAppRoles = userAppService.AuthorizedRoles.Split(',');
                List<string> lstAuthAppRoles = new List<string>(authAppRoles);
                foreach (string appRole in lstAppRoles)
                {
                    // Only the user's role is trimmed. Entries from AuthorizedRoles are compared
                    // as they were split, so "A, B" yields " B", and " B" never matches.
                    // GetUserRoles does not trim either side.
                    if (lstAuthAppRoles.Contains(appRole.Trim()))
                    {
                        isUserAuthorized = true;
                        break;
                    }

                }
                // At least one of the user's roles must appear in AuthorizedRoles. Otherwise the
                // call throws even though the password was valid.
                if (!isUserAuthorized) throw new ApplicationException("User not Authorized to access Application");
            }
            else isUserAuthorized = true;
            #endregion

            #region User Related Role Filters
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "Filtering User Roles... based on " + userAppService.RelatedRoles, ClassName + ":ValidateUser()");
            // Same "All" rule as the authorisation check. Otherwise only roles listed in
            // RelatedRoles stay in the returned list. This filter runs after authorisation, so a
            // user can pass the check and still get back no roles.
            if (!userAppService.RelatedRoles.Equals("All"))
            {
                string[] relAppRoles = userAppService.RelatedRoles.Split(',');
                List<string> lstRelAppRoles = new List<string>(relAppRoles);
                // This loop walks a separate copy of the provider's roles because it removes
                // entries from lstAppRoles. Removing from the list being enumerated would throw
                // InvalidOperationException.
                List<string> lstIterator = new List<string>(userRoles);      
                foreach (string appRole in lstIterator)
                {
                    if (!lstRelAppRoles.Contains(appRole.Trim()))
                        lstAppRoles.Remove(appRole);

                }


            }
            #endregion

            // The sign-in is recorded as an open session of this login (LogoutUser ends it).
            ExecuteNonQuery("p_AddUserSession", "ValidateUser", pVendorCode, pAppCode, pUserLogin);

            // The result has the form "GivenName,Surname,Email;Role1,Role2". If no directory
            // account was found, the part before ';' is empty, giving ";Role1,Role2". A user with
            // no remaining roles gets a trailing ';'. Callers split on ';' first and then on ','.
            var retVal = string.Format("{0};{1}", string.Join(",", lstUser.ToArray()), string.Join(",", lstAppRoles.ToArray()));
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "Returning = " + retVal, ClassName + ":ValidateUser()");
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", ClassName + ":ValidateUser()");

            return retVal;
        }
        #endregion

        /// <summary>
        /// Validates the username and password, retrieves the roles for the given credentials
        /// and filters out any roles not mathing the application roles.
        /// </summary>
        /// <param name="pRoleProvider">String: identifies the provider that will be used for validation.</param>
        /// <param name="pAppCode">String: identifies the application code of the calling application, pAppCode is optional and can be blank.</param>
        /// <param name="pUserLogin">String: identifies the user's login name.</param>
        /// <returns>string: returns a list of roles separated by commas that are retrieved for the member and are relevant to the application.</returns>
        public string GetUserRoles(string pRoleProvider, string pVendorCode, string pAppCode, string pUserLogin)
        {
            //Validate Input Parameters
            ValidationUtils.ArgumentNotNullOrEmpty(pRoleProvider, "pRoleProvider");
            ValidationUtils.ArgumentNotNullOrEmpty(pVendorCode, "pVendorCode");
            ValidationUtils.ArgumentNotNullOrEmpty(pAppCode, "pAppCode");
            ValidationUtils.ArgumentNotNullOrEmpty(pUserLogin, "pUserLogin");
            // Same length limits as ValidateUser. No password is checked here.
            ValidationUtils.ArgumentConditionTrue((pRoleProvider.Length <= 100), "pRoleProvider", "pRoleProvider string max length is 100!");
            ValidationUtils.ArgumentConditionTrue((pVendorCode.Length <= 50), "pVendorCode", "pVendorCode string max length is 50!");
            ValidationUtils.ArgumentConditionTrue((pAppCode.Length <= 50), "pAppCode", "pAppCode string max length is 50!");
            ValidationUtils.ArgumentConditionTrue((pUserLogin.Length <= 50), "pUserLogin", "pUserLogin string max length is 50!");

            #region User Validation
            ApplicationServiceProviderData asp = new ApplicationServiceProvider().GetApplicationServiceProviderByCode(pVendorCode);
            if (asp == null) throw new ApplicationException("Invalid Vendor Code");

            var isFoundAuthAppCode = false;
            ApplicationServiceData userAppService = null;
            foreach (ApplicationServiceData app in asp.ApplicationServices)
            {
                // Ignores case, as ValidateUser does.
                if (app.Code.Equals(pAppCode, StringComparison.OrdinalIgnoreCase))
                {
                    userAppService = app;
                    isFoundAuthAppCode = true;
                    break;
                }

            }
            if (!isFoundAuthAppCode) throw new ApplicationException("Invalid Application Code");

            RoleProvider rp = Roles.Providers[pRoleProvider];
            string[] userRoles = rp.GetRolesForUser(pUserLogin);
            // The role list is taken as is, and no credential check happens in this method.
            List<string> lstAppRoles = new List<string>(userRoles);
            #endregion

            #region User Authorization Check
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "Checking User Access... for " + userAppService.AuthorizedRoles, ClassName + ":GetUserRoles()");
            var isUserAuthorized = false;
            if (!userAppService.AuthorizedRoles.Equals("All"))
            {
                string[] authAppRoles = userAppService.AuthorizedRoles.Split(',');
                List<string> lstAuthAppRoles = new List<string>(authAppRoles);
                foreach (string appRole in lstAppRoles)
                {
                    if (lstAuthAppRoles.Contains(appRole))
                    {
                        isUserAuthorized = true;
                        break;
                    }

                }
                if (!isUserAuthorized) throw new ApplicationException("User not Authorized to access Application");
            }
            else isUserAuthorized = true;
            #endregion

            #region User Related Role Filters
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "Filtering User Roles... based on " + userAppService.RelatedRoles, ClassName + ":GetUserRoles()");
            if (!userAppService.RelatedRoles.Equals("All"))
            {
                string[] relAppRoles = userAppService.RelatedRoles.Split(',');
                List<string> lstRelAppRoles = new List<string>(relAppRoles);
                // A copy again, because entries are removed from lstAppRoles during the loop.
                List<string> lstIterator = new List<string>(userRoles);
                foreach (string appRole in lstIterator)
                {
                    if (!lstRelAppRoles.Contains(appRole))
                        lstAppRoles.Remove(appRole);

                }
            }
            #endregion

            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", ClassName + ":GetUserRoles()");
            // Returns only the comma-joined roles, with no user part and no ';'.
            return string.Join(",", lstAppRoles.ToArray());
        }
        /// <summary>
        /// Deletes or inactivates the User login session of the given login.
        /// </summary>
        /// <param name="pAppCode">String: identifies the application code of the calling application, pAppCode is optional and can be blank.</param>
        /// <param name="pUserLogin">String: identifies the user's login name.</param>
        public void LogoutUser(string pVendorCode, string pAppCode, string pUserLogin)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":LogoutUser()");
            // A blank application code ends the login's open sessions in every application of the vendor.
            ExecuteNonQuery("p_LogoutUser", "LogoutUser", pVendorCode, pAppCode, pUserLogin);
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", ClassName + ":LogoutUser()");
        }
    }
}
