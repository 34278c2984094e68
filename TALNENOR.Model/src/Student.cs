/*
 * Reads student records from the database through stored procedures and turns them into
 * StudentData objects. Each Student method checks argument lengths, opens the database with
 * GetDatabase, runs one procedure and either returns the raw DataSet (the search) or passes it to
 * MakeStudentData. MakeStudentData reads scalar fields from the first row of the first table and
 * attaches any later tables by position. GetStudentFullInfo also calls the account lookup
 * GetUserInfo from the base class and copies that account onto the student record through
 * MergeUserData. Exceptions go to the Enterprise Library policy named by
 * DefaultExceptionPolicyName and are rethrown only when the policy asks for it; otherwise the
 * method returns its result variable as it stood.
 */
using System;
using System.Data;
using System.Configuration;
using System.Diagnostics;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using System.Runtime.Serialization;

using TALNENOR.DOT.Validation;
using TALNENOR.DOT.Util.Database;


namespace TALNENOR.Model
{
    /* Interface IStudent */
    public class Student : User, IStudent
	{
		/// <summary>
		/// Both constructors pass the same class name, version and switch name to the base. Only
		/// the connection key differs: this form uses the fixed key
		/// "TALNENOR.Model.Student.DBConn".
		/// </summary>
		public Student() : base("Student", "1.0", "TALNENOR.Model.Student.Switch", "TALNENOR.Model.Student.DBConn")
		{
		}
	    /// <summary>
	    /// The connection-string argument is the configured connection name that the query methods
	    /// here open.
	    /// </summary>
	    public Student(string pDBConnectionKey) : base("Student", "1.0", "TALNENOR.Model.Student.Switch", pDBConnectionKey)
		{
		}

        /// <summary>
        /// Unfiltered search: passes an empty string for each of the ten criteria, so only pByWhom
        /// has to satisfy the non-empty check.
        /// </summary>
        public DataSet GetAllStudents(string pByWhom)
        {
            return GetAllStudents("", "", "", "", "", "", "", "", "", "", pByWhom);
        }
        /// <summary>
        /// Returns the procedure's result sets unchanged, with no mapping to StudentData. Each
        /// criterion has a maximum length: for example, a 21-character first name fails the first
        /// check and the database is never contacted.
        /// </summary>
        public DataSet GetAllStudents(string pStuFirstName, string pStuLastName, string pStuPermNum, string pStuSSN, string pStuAddress, string pPntFirstName, string pPntLastName, string pPntAddress, string pPhone, string pStuTestID, string pByWhom)
        {
            // Debug.WriteLineIf calls are compiled only when the DEBUG symbol is defined. The
            // other methods use Trace, which depends on the TRACE symbol instead.
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":GetAllStudents()");
            //Validate the incoming parameters
            ValidationUtils.ArgumentConditionTrue(pStuFirstName.Length <= 20, "pStuFirstName", "Student First Name string max length is 20!");
            ValidationUtils.ArgumentConditionTrue(pStuLastName.Length <= 20, "pStuLastName", "Student Last Name string max length is 20!");
            ValidationUtils.ArgumentConditionTrue(pStuPermNum.Length <= 12, "pStuPermNum", "Student PERM Num string max length is 12!");
			ValidationUtils.ArgumentConditionTrue(pStuSSN.Length <= 10, "pStuSSN", "Student SSN string max length is 10!");
            ValidationUtils.ArgumentConditionTrue(pStuAddress.Length <= 35, "pStuAddress", "Student Address string max length is 35!");
            ValidationUtils.ArgumentConditionTrue(pPntFirstName.Length <= 20, "pPntFirstName", "Parent First Name string max length is 20!");
            ValidationUtils.ArgumentConditionTrue(pPntLastName.Length <= 20, "pPntLastName", "Parent Last Name string max length is 20!");
            ValidationUtils.ArgumentConditionTrue(pPntAddress.Length <= 35, "pPntAddress", "Parent Address string max length is 35!");
            ValidationUtils.ArgumentConditionTrue(pPhone.Length <= 20, "pPhone", "Student Phone string max length is 20!");
            ValidationUtils.ArgumentConditionTrue(pStuTestID.Length <= 10, "pStuTestID", "Student Test ID string max length is 10!");
            ValidationUtils.ArgumentConditionTrue(pByWhom.Length <= 12, "pByWhom", "By Whom User string max length is 12!");
            // The non-empty check runs after the length check. An empty pByWhom therefore passes
            // the length limit and is stopped here.
            ValidationUtils.ArgumentNotNullOrEmpty(pByWhom, "pByWhom");

            // Stays null if the procedure call fails and the policy swallows the exception, so
            // callers must allow for a null DataSet.
            DataSet dsStudents = null;
            Database dbMyDatabase;
            //Execute the procedure
            try
            {
                // GetDatabase() uses the connection key given to the constructor.
                dbMyDatabase = GetDatabase();
                // This overload binds the argument values to the procedure's parameters by
                // position. Their order must match the parameter order of p_GetAllStudents
                // exactly, and no command timeout is set here, unlike the single-student reads.
                dsStudents = dbMyDatabase.ExecuteDataSet("p_GetAllStudents", pStuFirstName, pStuLastName, pStuPermNum, pStuSSN, pStuAddress, pPntFirstName, pPntLastName, pPntAddress, pPhone, pStuTestID, pByWhom);
                Debug.WriteLineIf(TheSwitch.TraceInfo, "Table Count = " + dsStudents.Tables.Count.ToString(), ClassName + ":GetAllStudents()");
                // The row count is taken from the first table only. Any further result sets are
                // returned to the caller without being logged.
                Debug.WriteLineIf(TheSwitch.TraceInfo, "Row Count = " + dsStudents.Tables[0].Rows.Count.ToString(), ClassName + ":GetAllStudents()");
            }
            catch (Exception ex)
            {
                Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, ClassName + ":GetAllStudents()");
                // HandleException applies the configured policy and returns true when that policy
                // wants the caller to rethrow. When it returns false the exception is swallowed
                // and execution continues to the return below.
                if (ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName))
                {
                    // A bare throw rethrows the original exception with its stack trace intact.
                    throw;
                }
            }
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", ClassName + ":GetAllStudents()");
            // If the failure happened after ExecuteDataSet had assigned the result, for example
            // while writing the trace lines, the filled DataSet is returned even though an
            // exception occurred.
            return dsStudents;
        }

        /// <summary>
        /// Runs p_GetStudent with an explicit command timeout and maps the full multi-table result
        /// through MakeStudentData. Returns null when the student is not found or when a swallowed
        /// exception occurs before mapping.
        /// </summary>
        public StudentData GetStudentInfo(string pPermNum, string pByWhom, string pAppRole)
        {
            Trace.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":GetStudentInfo()");
            //Validate the incoming parameters
            ValidationUtils.ArgumentConditionTrue(pPermNum.Length <= 12, "pPermNum", "Perm Number string max length is 12!");
            // pAppRole is passed to the procedure without any check, so null or empty values reach
            // the database as given.
            ValidationUtils.ArgumentNotNullOrEmpty(pPermNum, "pPermNum");
            ValidationUtils.ArgumentConditionTrue(pByWhom.Length <= 12, "pByWhom", "By Whom User string max length is 12!");
            ValidationUtils.ArgumentNotNullOrEmpty(pByWhom, "pByWhom");

            StudentData sdResult = null;
            // The empty DataSet is replaced by the one ExecuteDataSet returns. It is never read
            // before that assignment.
            DataSet dsStudent = new DataSet();
            Database dbMyDatabase;
            Int32 TimeOut;
            //Execute the procedure
            try
            {
                dbMyDatabase = GetDatabase();
                //  Create db objects and add params 
                TimeOut = 300;
                // The timeout defaults to 300 seconds. A numeric SQLTimeout app setting overrides
                // it: "60" gives a 60-second limit. A non-numeric value makes Convert.ToInt32
                // throw, and that exception goes to the policy handler below.
                if (ConfigurationManager.AppSettings["SQLTimeout"] != null) TimeOut = Convert.ToInt32(ConfigurationManager.AppSettings["SQLTimeout"]);
                // GetStoredProcCommand with values binds them to the procedure's parameters by
                // position, in the order permanent number, user, role.
                var dbcmdStudent = dbMyDatabase.GetStoredProcCommand("p_GetStudent", pPermNum, pByWhom, pAppRole);
                // Building the command first is what allows the timeout to be set. CommandTimeout
                // is in seconds and applies only to this command.
                dbcmdStudent.CommandTimeout = TimeOut;
                dsStudent = dbMyDatabase.ExecuteDataSet(dbcmdStudent);
                Trace.WriteLineIf(TheSwitch.TraceInfo, "Table Count = " + dsStudent.Tables.Count.ToString(), ClassName + ":GetStudentInfo()");
                if (dsStudent.Tables.Count > 0) Trace.WriteLineIf(TheSwitch.TraceInfo, "Table[0] Row Count = " + dsStudent.Tables[0].Rows.Count.ToString(), ClassName + ":GetStudentInfo()");

                // No result set or no row means no such student.
                if (dsStudent.Tables.Count <= 0) return null;
                // Both guards return from inside the try block, so the exit trace line below is
                // not written for a missing student.
                if (dsStudent.Tables[0].Rows.Count <= 0) return null;

                // MakeStudentData assumes table 0 has at least one row, which the two guards above
                // guarantee.
                sdResult = MakeStudentData(dsStudent);
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(TheSwitch.TraceError, ex.Message, ClassName + ":GetStudentInfo()");
                // A mapping failure, such as a missing column or an unconvertible date, also ends
                // up here. If it is swallowed, sdResult stays null.
                if (ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName))
                {
                    throw;
                }
            }
            Trace.WriteLineIf(TheSwitch.TraceVerbose, "<--", ClassName + ":GetStudentInfo()");

            // Null in three cases: no table, no row, or a swallowed exception.
            return sdResult;
        }


        /// <summary>
        /// Follows the same steps as GetStudentInfo but calls p_GetStudentSummary. The same
        /// MakeStudentData fills only as many table properties as this procedure returns result
        /// sets.
        /// </summary>
        public StudentData GetStudentSummaryInfo(string pPermNum, string pByWhom, string pAppRole)
        {
            Trace.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":GetStudentSummaryInfo()");
            //Validate the incoming parameters	
            ValidationUtils.ArgumentConditionTrue(pPermNum.Length <= 12, "pPermNum", "Perm Number string max length is 12!");
            ValidationUtils.ArgumentNotNullOrEmpty(pPermNum, "pPermNum");
            ValidationUtils.ArgumentConditionTrue(pByWhom.Length <= 12, "pByWhom", "By Whom User string max length is 12!");
            ValidationUtils.ArgumentNotNullOrEmpty(pByWhom, "pByWhom");

            StudentData sdResult = null;
            DataSet dsStudent = new DataSet();
            Database dbMyDatabase;
            int TimeOut;

            //Execute the procedure
            try
            {
                dbMyDatabase = GetDatabase();

                // Create db Object
                TimeOut = 300;
                if (ConfigurationManager.AppSettings["SQLTimeout"] != null) TimeOut = Convert.ToInt32(ConfigurationManager.AppSettings["SQLTimeout"]);
                // The summary procedure must still return every column MakeStudentData reads from
                // row 0. Only the number of trailing tables may differ.
                var dbcmdStudent = dbMyDatabase.GetStoredProcCommand("p_GetStudentSummary", pPermNum, pByWhom, pAppRole);
                dbcmdStudent.CommandTimeout = TimeOut;
                dsStudent = dbMyDatabase.ExecuteDataSet(dbcmdStudent);
                Trace.WriteLineIf(TheSwitch.TraceInfo, "Table Count = " + dsStudent.Tables.Count.ToString(), ClassName + ":GetStudentSummaryInfo()");
                if (dsStudent.Tables.Count > 0) Trace.WriteLineIf(TheSwitch.TraceInfo, "Table[0] Row Count = " + dsStudent.Tables[0].Rows.Count.ToString(), ClassName + ":GetStudentSummaryInfo()");

                // Unlike GetStudentInfo, these early returns do not write a count trace first if
                // the table is missing. The exit trace line is skipped in both cases.
                if (dsStudent.Tables.Count <= 0) return null;
                if (dsStudent.Tables[0].Rows.Count <= 0) return null;

                // Table properties beyond the number of result sets returned stay null on the
                // summary record.
                sdResult = MakeStudentData(dsStudent);
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(TheSwitch.TraceError, ex.Message, ClassName + ":GetStudentSummaryInfo()");
                if (ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName))
                {
                    throw;
                }
            }
            Trace.WriteLineIf(TheSwitch.TraceVerbose, "<--", ClassName + ":GetStudentSummaryInfo()");
            return sdResult;
        }

        /// <summary>
        /// Loads the directory account and the student record, in that order, and merges them. When
        /// GetStudentInfo returns null the method returns null.
        /// </summary>
        public StudentData GetStudentFullInfo(string pPermNum, string pByWhom, string pAppRole)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":GetStudentFullInfo()");
            // Both lookup results start as null, so a swallowed failure in the first call leaves
            // the merge with nothing to combine.
            UserData ADUser = null;
            StudentData StudentUser = null;
            StudentData sdResult = null;
            try
            {
                // The account lookup runs first. If it throws and the policy swallows the
                // exception, GetStudentInfo is never called.
                ADUser = GetUserInfo(pPermNum, pByWhom, pAppRole);
                // GetStudentInfo handles its own exceptions through the same policy, so a database
                // failure there can come back as a null record instead of reaching this catch.
                StudentUser = GetStudentInfo(pPermNum, pByWhom, pAppRole);
                // The merge result is assigned only after both lookups finish. Any failure in
                // either lookup leaves sdResult null unless the policy rethrows.
                sdResult = MergeUserData(StudentUser, ADUser);
            }
            catch (Exception ex)
            {
                Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, ClassName + ":GetStudentFullInfo()");
                if (ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName))
                {
                    throw;
                }
            }
            // Unlike the other public methods, no exit trace is written here.
            return sdResult;
        }

        /// <summary>
        /// Builds a StudentData from a result whose first table has at least one row. Callers make
        /// sure of that before calling.
        /// </summary>
        private StudentData MakeStudentData(DataSet dsStudent)
        {
            Trace.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":MakeStudentData()");

            Trace.WriteLineIf(TheSwitch.TraceInfo, "Table Count = " + dsStudent.Tables.Count.ToString(), ClassName + ":MakeStudentData()");

            // Only the first row is used. Any further rows in table 0 are ignored.
            DataRow DR = dsStudent.Tables[0].Rows[0];
            // These audit values are not read from the database. Every record built here gets the
            // current time, the user name "System", an empty deleter name, token 1 and a
            // not-deletable flag.
            DateTime whenCreated = DateTime.Now;
            string whoCreated = "System";
            DateTime whenChanged = DateTime.Now;
            string whoChanged = "System";
            DateTime whenDeleted = DateTime.Now;
            string whoDeleted = "";
            int Token = 1;

            // The user id comes from PERMNUM, converted before the null check below. The record's
            // id and IntPERMNumber are therefore derived from the same column.
            StudentData thisStudent = new StudentData(Convert.ToInt32(DR["PERMNUM"]), whoCreated, whenCreated, whoChanged, whenChanged, whoDeleted, whenDeleted, Token, false);
            // The three name columns are read without null checks. A DBNull value becomes an empty
            // string through ToString.
            thisStudent.StudentFirstName = DR["FIRSTNAME"].ToString();
            thisStudent.StudentLastName = DR["LASTNAME"].ToString();
            thisStudent.StudentMiddleName = DR["MIDDLENAME"].ToString();
            // Example: a PERMNUM of "001234 " gives IntPERMNumber 1234, because parsing allows
            // surrounding spaces and drops leading zeros, and PERMNumber "001234", because only
            // the whitespace is trimmed.
            if (!DatabaseUtils.IsNull(DR["PERMNUM"]))
            {
                thisStudent.IntPERMNumber = Convert.ToInt32(DR["PERMNUM"].ToString());
                thisStudent.PERMNumber = DR["PERMNUM"].ToString().Trim();
            }
            // Each optional column is assigned only when it is not null. Otherwise the field keeps
            // its default: null for strings, 0 for Age and DateTime.MinValue for dates.
            if (!DatabaseUtils.IsNull(DR["SOCSECNUM"])) thisStudent.SSN = DR["SOCSECNUM"].ToString();
            if (!DatabaseUtils.IsNull(DR["STTESTID"])) thisStudent.StateTestID = DR["STTESTID"].ToString();
            if (!DatabaseUtils.IsNull(DR["GENDER"])) thisStudent.Gender = DR["GENDER"].ToString();
            if (!DatabaseUtils.IsNull(DR["GRADE"])) thisStudent.Grade = DR["GRADE"].ToString();
            // The date is formatted to text and parsed back with the current culture, so both
            // steps use the same date format.
            if (!DatabaseUtils.IsNull(DR["BIRTHDATE"])) thisStudent.BirthDate = Convert.ToDateTime(DR["BIRTHDATE"].ToString());
            if (!DatabaseUtils.IsNull(DR["ethnicity"])) thisStudent.Ethnicity = DR["ethnicity"].ToString();
            if (!DatabaseUtils.IsNull(DR["STATUS"])) thisStudent.StudentStatus = DR["STATUS"].ToString();
            if (!DatabaseUtils.IsNull(DR["CURRENTSCHOOL"])) thisStudent.CurrentSchool = DR["CURRENTSCHOOL"].ToString();
            if (!DatabaseUtils.IsNull(DR["NEXTSCHOOL"])) thisStudent.NextSchool = DR["NEXTSCHOOL"].ToString();
            if (!DatabaseUtils.IsNull(DR["HOMEROOM"])) thisStudent.HomeRoom = DR["HOMEROOM"].ToString();
            if (!DatabaseUtils.IsNull(DR["ADVISOR"])) thisStudent.Advisor = DR["ADVISOR"].ToString();
            // The age column is parsed from its text form. A non-integer value throws and ends the
            // whole mapping.
            if (!DatabaseUtils.IsNull(DR["age"])) thisStudent.Age = Convert.ToInt32(DR["age"].ToString());
            if (!DatabaseUtils.IsNull(DR["datasource"])) thisStudent.StudentDataSource = DR["datasource"].ToString();
            if (!DatabaseUtils.IsNull(DR["INSTRSET"])) thisStudent.InstructionSet = DR["INSTRSET"].ToString();
            if (!DatabaseUtils.IsNull(DR["LEPLEVEL"])) thisStudent.LEPLevel = DR["LEPLEVEL"].ToString();
            if (!DatabaseUtils.IsNull(DR["PROGDESC"])) thisStudent.Program = DR["PROGDESC"].ToString();
            if (!DatabaseUtils.IsNull(DR["MAILADDR"])) thisStudent.MailingAddress = DR["MAILADDR"].ToString();
            if (!DatabaseUtils.IsNull(DR["CITY"])) thisStudent.MailingAddressCity = DR["CITY"].ToString();
            if (!DatabaseUtils.IsNull(DR["STATE"])) thisStudent.MailingAddressState = DR["STATE"].ToString();
            if (!DatabaseUtils.IsNull(DR["ZIPCODE"])) thisStudent.MailingAddressZIP = DR["ZIPCODE"].ToString();
            if (!DatabaseUtils.IsNull(DR["GRIDCODE"])) thisStudent.GridCode = DR["GRIDCODE"].ToString();
            if (!DatabaseUtils.IsNull(DR["HOMELNG"])) thisStudent.HomeLanguageCode = DR["HOMELNG"].ToString();
            if (!DatabaseUtils.IsNull(DR["ENTERDATE"])) thisStudent.EnterDate = Convert.ToDateTime(DR["ENTERDATE"].ToString());
            if (!DatabaseUtils.IsNull(DR["LEAVEDATE"])) thisStudent.LeaveDate = Convert.ToDateTime(DR["LEAVEDATE"].ToString());

            // Tables after the first are attached by position alone, so the procedure must return
            // its result sets in this exact order. For example, a DataSet with 4 tables fills
            // ContactInformation, EntryWithdraw and CurrentMarks and leaves the seven later
            // properties null.
            if (dsStudent.Tables.Count > 1)
            {
                // The DataTable is attached as is and still belongs to dsStudent.
                thisStudent.ContactInformation = dsStudent.Tables[1];
                Trace.WriteLineIf(TheSwitch.TraceInfo, "ContactInformation Row Count = " + dsStudent.Tables[1].Rows.Count.ToString(), ClassName + ":MakeStudentData()");
            }

            if (dsStudent.Tables.Count > 2)
            {
                thisStudent.EntryWithdraw = dsStudent.Tables[2];
                Trace.WriteLineIf(TheSwitch.TraceInfo, "EntryWithdraw Row Count = " + dsStudent.Tables[2].Rows.Count.ToString(), ClassName + ":MakeStudentData()");
            }

            if (dsStudent.Tables.Count > 3)
            {
                thisStudent.CurrentMarks = dsStudent.Tables[3];
                Trace.WriteLineIf(TheSwitch.TraceInfo, "CurrentMarks Row Count = " + dsStudent.Tables[3].Rows.Count.ToString(), ClassName + ":MakeStudentData()");
            }

            if (dsStudent.Tables.Count > 4)
            {
                thisStudent.HistoricalMarks = dsStudent.Tables[4];
                Trace.WriteLineIf(TheSwitch.TraceInfo, "HistoricalMarks Row Count = " + dsStudent.Tables[4].Rows.Count.ToString(), ClassName + ":MakeStudentData()");
            }

            if (dsStudent.Tables.Count > 5)
            {
                thisStudent.SOLScores = dsStudent.Tables[5];
                Trace.WriteLineIf(TheSwitch.TraceInfo, "SOLScores Row Count = " + dsStudent.Tables[5].Rows.Count.ToString(), ClassName + ":MakeStudentData()");
            }

            if (dsStudent.Tables.Count > 6)
            {
                thisStudent.Discipline = dsStudent.Tables[6];
                Trace.WriteLineIf(TheSwitch.TraceInfo, "Discipline Row Count = " + dsStudent.Tables[6].Rows.Count.ToString(), ClassName + ":MakeStudentData()");
            }

            if (dsStudent.Tables.Count > 7)
            {
                thisStudent.Vaccinations = dsStudent.Tables[7];
                Trace.WriteLineIf(TheSwitch.TraceInfo, "Vaccinations Row Count = " + dsStudent.Tables[7].Rows.Count.ToString(), ClassName + ":MakeStudentData()");
            }

            if (dsStudent.Tables.Count > 8)
            {
                thisStudent.ClassSchedule = dsStudent.Tables[8];
                Trace.WriteLineIf(TheSwitch.TraceInfo, "ClassSchedule Row Count = " + dsStudent.Tables[8].Rows.Count.ToString(), ClassName + ":MakeStudentData()");
            }

            if (dsStudent.Tables.Count > 9)
            {
                thisStudent.CurrentYearAbsences = dsStudent.Tables[9];
                Trace.WriteLineIf(TheSwitch.TraceInfo, "CurrentYearAbsences Row Count = " + dsStudent.Tables[9].Rows.Count.ToString(), ClassName + ":MakeStudentData()");
            }

            if (dsStudent.Tables.Count > 10)
            {
                // Index 10 is the last one read. Any result sets beyond the eleventh are ignored.
                thisStudent.IEPPlans = dsStudent.Tables[10];
                Trace.WriteLineIf(TheSwitch.TraceInfo, "IEPPlans Row Count = " + dsStudent.Tables[10].Rows.Count.ToString(), ClassName + ":MakeStudentData()");
            }

            // The caller receives a record with no account fields. GetStudentFullInfo adds those
            // afterwards through MergeUserData.
            return thisStudent;
        }

        /// <summary>
        /// Overlays the directory account fields onto the student record and returns the same
        /// instance. A null ADInfo leaves the student record unchanged, and a null StudentInfo
        /// gives null.
        /// </summary>
        private StudentData MergeUserData(StudentData StudentInfo, UserData ADInfo)
        {
            // Returning StudentInfo covers both cases at once: it is null when the student is
            // missing and the unchanged record when only the account is missing.
            if (ADInfo == null || StudentInfo == null) return StudentInfo;
            // Every field is copied unconditionally, so a null or false value in the account
            // record replaces whatever the student record held.
            StudentInfo.ADID = ADInfo.ADID;
            StudentInfo.WISEID = ADInfo.WISEID;
            StudentInfo.EmployeeID = ADInfo.EmployeeID;
            StudentInfo.UserLastName = ADInfo.UserLastName;
            StudentInfo.UserFirstName = ADInfo.UserFirstName;
            StudentInfo.UserMI = ADInfo.UserMI;
            StudentInfo.UserMiddleName = ADInfo.UserMiddleName;
            StudentInfo.Type = ADInfo.Type;
            StudentInfo.TypeCode = ADInfo.TypeCode;
            StudentInfo.WorkLocation = ADInfo.WorkLocation;
            StudentInfo.Position = ADInfo.Position;
            StudentInfo.Title = ADInfo.Title;
            StudentInfo.PositionCode = ADInfo.PositionCode;
            StudentInfo.EmailAddress = ADInfo.EmailAddress;
            StudentInfo.DistinguishedName = ADInfo.DistinguishedName;
            StudentInfo.PrincipalName = ADInfo.PrincipalName;
            StudentInfo.LoginName = ADInfo.LoginName;
            StudentInfo.DisplayName = ADInfo.DisplayName;
            StudentInfo.WorkEmailAddress = ADInfo.WorkEmailAddress;
            StudentInfo.WorkPhone = ADInfo.WorkPhone;
            StudentInfo.HomeDirectory = ADInfo.HomeDirectory;
            StudentInfo.HomeDrive = ADInfo.HomeDrive;
            StudentInfo.ObjCategory = ADInfo.ObjCategory;
            StudentInfo.IsLogonScript = ADInfo.IsLogonScript;
            StudentInfo.IsDisabled = ADInfo.IsDisabled;
            StudentInfo.IsHomeDirRequired = ADInfo.IsHomeDirRequired;
            StudentInfo.IsLockedOut = ADInfo.IsLockedOut;
            StudentInfo.IsPasswordNotRequired = ADInfo.IsPasswordNotRequired;
            StudentInfo.IsPasswordChangable = ADInfo.IsPasswordChangable;
            StudentInfo.IsEncryptedPasswordAllowed = ADInfo.IsEncryptedPasswordAllowed;
            StudentInfo.IsTempDuplicateAccount = ADInfo.IsTempDuplicateAccount;
            StudentInfo.IsNormalAccount = ADInfo.IsNormalAccount;
            StudentInfo.IsInterDomainTrustAccount = ADInfo.IsInterDomainTrustAccount;
            StudentInfo.IsServerTrustAccount = ADInfo.IsServerTrustAccount;
            StudentInfo.IsPasswordNeverExpire = ADInfo.IsPasswordNeverExpire;
            StudentInfo.IsMNSLogonAccount = ADInfo.IsMNSLogonAccount;
            StudentInfo.IsSmartCardRequired = ADInfo.IsSmartCardRequired;
            StudentInfo.IsTrustedForDelegation = ADInfo.IsTrustedForDelegation;
            StudentInfo.IsNotDelegated = ADInfo.IsNotDelegated;
            StudentInfo.IsUseDesKeyOnly = ADInfo.IsUseDesKeyOnly;
            StudentInfo.IsPreAuthRequired = ADInfo.IsPreAuthRequired;
            StudentInfo.IsPasswordExpired = ADInfo.IsPasswordExpired;
            StudentInfo.IsDelegatable = ADInfo.IsDelegatable;
            StudentInfo.NickName = ADInfo.NickName;
            StudentInfo.ExchangeHomeServer = ADInfo.ExchangeHomeServer;
            StudentInfo.ExchangeMailBoxGuid = ADInfo.ExchangeMailBoxGuid;
            StudentInfo.ObjGUID = ADInfo.ObjGUID;
            StudentInfo.ObjSid = ADInfo.ObjSid;
            StudentInfo.Company = ADInfo.Company;
            StudentInfo.Department = ADInfo.Department;
            StudentInfo.PhysicalDeliveryOfficeName = ADInfo.PhysicalDeliveryOfficeName;
            // The same instance that was passed in is returned, changed in place, and no copy is
            // made.
            return StudentInfo;
        }
    }

    /// <summary>
    /// DataContractSerializer writes only the members marked DataMember, using this contract name
    /// and namespace. Renaming a field therefore changes the contract that clients see.
    /// </summary>
    [DataContract(Namespace = "http://www.district.example", Name = "StudentData")]
    public class StudentData : UserData
    {
        /// <summary>
        /// IsRequired true means deserialization fails when this element is absent. A null value is
        /// still written, because default values are emitted.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string StudentLastName;
        [DataMember(IsRequired = true)]
        public string StudentFirstName;
        [DataMember(IsRequired = false)]
        public string StudentMI;
        [DataMember(IsRequired = false)]
        public string StudentMiddleName;
        /// <summary>
        /// Required like the two name fields. MakeStudentData sets it only when the PERMNUM column
        /// is not null.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string PERMNumber;
        /// <summary>
        /// Holds the numeric form of PERMNumber. The leading zeros kept in the string form are lost
        /// here.
        /// </summary>
        [DataMember(IsRequired = false)]
        public int IntPERMNumber;
        [DataMember(IsRequired = false)]
        public string StateTestID;
        [DataMember(IsRequired = false)]
        public string Gender;
        [DataMember(IsRequired = false)]
        public string Grade;
        /// <summary>
        /// A value type, so a missing birth date appears as DateTime.MinValue rather than null. The
        /// same applies to EnterDate and LeaveDate.
        /// </summary>
        [DataMember(IsRequired = false)]
        public DateTime BirthDate;
        [DataMember(IsRequired = false)]
        public string Ethnicity;
        [DataMember(IsRequired = false)]
        public string StudentStatus;
        [DataMember(IsRequired = false)]
        public string CurrentSchool;
        [DataMember(IsRequired = false)]
        public string NextSchool;
        [DataMember(IsRequired = false)]
        public string HomeRoom;
        [DataMember(IsRequired = false)]
        public string Advisor;
        [DataMember(IsRequired = false)]
        public int Age;
        [DataMember(IsRequired = false)]
        public string StudentDataSource;
        [DataMember(IsRequired = false)]
        public string InstructionSet;
        [DataMember(IsRequired = false)]
        public string LEPLevel;
        [DataMember(IsRequired = false)]
        public string Program;
        [DataMember(IsRequired = false)]
        public string MailingAddress;
        [DataMember(IsRequired = false)]
        public string MailingAddressCity;
        [DataMember(IsRequired = false)]
        public string MailingAddressState;
        [DataMember(IsRequired = false)]
        public string MailingAddressZIP;
        [DataMember(IsRequired = false)]
        public string GridCode;
        [DataMember(IsRequired = false)]
        public string HomeLanguageCode;
        [DataMember(IsRequired = false)]
        public DateTime EnterDate;
        [DataMember(IsRequired = false)]
        public DateTime LeaveDate;
        /// <summary>
        /// The DataTable members carry whole result sets, including their schemas, through
        /// serialization. They are null when the procedure returned fewer tables.
        /// </summary>
        [DataMember(IsRequired = false)]
        public DataTable ContactInformation;
        [DataMember(IsRequired = false)]
        public DataTable EntryWithdraw;
        [DataMember(IsRequired = false)]
        public DataTable CurrentMarks;
        [DataMember(IsRequired = false)]
        public DataTable HistoricalMarks;
        [DataMember(IsRequired = false)]
        public DataTable SOLScores;
        [DataMember(IsRequired = false)]
        public DataTable Discipline;
        [DataMember(IsRequired = false)]
        public DataTable Vaccinations;
        [DataMember(IsRequired = false)]
        public DataTable ClassSchedule;
        [DataMember(IsRequired = false)]
        public DataTable CurrentYearAbsences;
        [DataMember(IsRequired = false)]
        public DataTable IEPPlans;

        /// <summary>
        /// Passes every audit value straight to UserData. MakeStudentData is the only caller shown,
        /// and it uses the PERMNUM value as UserID.
        /// </summary>
        public StudentData(int UserID, string AddUID, DateTime AddDate, string EditUID, DateTime EditDate, string DelUID, DateTime DelDate, int Token, bool IsDeletable)
            : base(UserID, AddUID, AddDate, EditUID, EditDate, DelUID, DelDate, Token, IsDeletable)
        { }


    }
}
