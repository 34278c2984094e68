/*
 * Loads report parameter records from the database and runs the lookup queries that fill parameter
 * pick lists. Every GetAllReportParameters and GetAllReportParametersByReportID overload narrows
 * to one five-argument method that calls a stored procedure with a report key and a user ID.
 * GetReportParameter maps a single row from p_SC_SelectReportParameterByKey into a
 * ReportParameterData. GetReportParameterSelectList runs caller-supplied SQL text against a
 * caller-supplied connection string. Each data method traces on TheSwitch and passes exceptions to
 * the Enterprise Library exception policy, rethrowing only when the policy asks and otherwise
 * returning what it had built.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using TALNENOR.DOT.Model;
using TALNENOR.DOT.Validation;
using TALNENOR.DOT.Util.Database;
using TALNENOR.DOT.Util.Text;

namespace TALNENOR.DOT.WRS.Model
{
    /* Summary description for ReportParameterOldCommon 
	'*******************************************************************************
	' Module Name: ReportParameterOldCommon
    ' Purpose: Contains only complex commonly used queries that will be called upon by other pages.
	'
	'*******************************************************************************/

    public class ReportParameterOldCommon : BusinessObjectBase, IReportParameter
    {

        /// <summary>
        /// The parameterless form passes no connection key, so the database that GetDatabase
        /// reaches is left to the base class; the other form hands pDBConnectionKey to the base.
        /// </summary>
        public ReportParameterOldCommon()
            : base("ReportParameterOldCommon", "1.0", "TALNENOR.DOT.WRS.Model.ReportParameterOldCommon.Switch")
        {
        }

        public ReportParameterOldCommon(string pDBConnectionKey)
            : base("ReportParameterOldCommon", "1.0", "TALNENOR.DOT.WRS.Model.ReportParameterOldCommon.Switch", pDBConnectionKey)
        {
        }

        public DataTable GetAllReportParametersAsDataTable()
        {
            // Delegates with an empty user ID, so it runs the by-report procedure for report key 0
            // (every report) and returns only the first result table, or null if the list is null.
            DataSet ds = GetAllReportParameters("");
            return ds == null ? null : ds.Tables[0];
        }

        /// <summary>
        /// Uses the default by-report procedure with no search text and pShowAll false; defaults
        /// are settled only in the five-argument GetAllReportParametersByReportID.
        /// </summary>
        public DataSet GetAllReportParameters(string pUserID)
        {
            return GetAllReportParameters("p_SC_SelectReportParametersByReportkeyforWRS", "", false, pUserID);
        }

        public DataSet GetAllReportParameters(string pView, string pUserID)
        {
            return GetAllReportParameters(pView, "", false, pUserID);
        }

        public DataSet GetAllReportParameters(string pView, string pSearchFor, string pUserID)
        {
            return GetAllReportParameters(pView, pSearchFor, false, pUserID);
        }

        public DataSet GetAllReportParameters(string pView, string pSearchFor, bool pShowAll, string pUserID)
        {
            // Report key 0 is what every GetAllReportParameters overload sends; for example
            // GetAllReportParameters("p_X", "u1") becomes GetAllReportParametersByReportID("p_X",
            // 0, "", false, "u1").
            return GetAllReportParametersByReportID(pView, 0, pSearchFor, pShowAll, pUserID);
        }

        public DataSet GetAllReportParametersByReportID(string pView, int pReportID, string pUserID)
        {
            return GetAllReportParametersByReportID(pView, pReportID, "", false, pUserID);
        }

        public DataSet GetAllReportParametersByReportID(string pView, int pReportID, string pSearchFor, string pUserID)
        {
            return GetAllReportParametersByReportID(pView, pReportID, pSearchFor, false, pUserID);
        }

        public DataSet GetAllReportParametersByReportID(int pReportID)
        {
            // Passes an empty user ID rather than null, so the UserID parameter still carries a
            // string value.
            return GetAllReportParametersByReportID("p_SC_SelectReportParametersByReportkeyforWRS", pReportID, "", false, "");
        }

        /// <summary>
        /// Runs the named stored procedure with Report_key and UserID and returns the whole
        /// DataSet, every result table included.
        /// </summary>
        public DataSet GetAllReportParametersByReportID(string pView, int pReportID, string pSearchFor, bool pShowAll, string pUserID)
        {
            string strMethodName = ClassName + ":GetAllReportParameters()";
    
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", strMethodName);
    
            // Validate Arguments
            ValidationUtils.ArgumentConditionTrue(pSearchFor.Length <= 100, "SearchFor", "SearchFor string max length is 100!");
            // The search-text check runs before this default, and a null pSearchFor fails on
            // .Length before the validator sees it; a null or empty pView selects the default
            // by-report procedure.
            if (string.IsNullOrEmpty(pView))
                pView = "p_SC_SelectReportParametersByReportkeyforWRS";

            DataSet ds = null;
            try {
                //Create a Database object.
                Database objDB = GetDatabase();
        
                //Set the command.
                DbCommand objCommand = objDB.GetStoredProcCommand(pView);
                // Any custom pView is called with these same two parameter names, so it must
                // accept Report_key and UserID.
                objDB.AddInParameter(objCommand, "Report_key", DbType.Int32, pReportID);
                objDB.AddInParameter(objCommand, "UserID", DbType.String, pUserID);
                //Execute the DataSet.
                ds = objDB.ExecuteDataSet(objCommand);
            
                // Debug calls are conditional on the DEBUG symbol, so without it these argument
                // expressions, the Tables[0] read included, are not evaluated.
                Debug.WriteLineIf(TheSwitch.TraceInfo, "Table Count = " + ds.Tables.Count, strMethodName);
                Debug.WriteLineIf(TheSwitch.TraceInfo, "Table[0] Row Count = " + ds.Tables[0].Rows.Count, strMethodName);
            } catch(Exception e) {
                Debug.WriteLineIf(TheSwitch.TraceError, e.Message, strMethodName);
                // HandleException returns true when the named policy wants the exception rethrown;
                // when it returns false the method carries on and returns ds, which is still null
                // if ExecuteDataSet failed.
                if(ExceptionPolicy.HandleException(e, DefaultExceptionPolicyName))
                    throw;
            }
    
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", strMethodName);
    
            return ds;
        }

        /// <summary>
        /// Unlike the other reads, this one does not use the base class database: it opens a
        /// SqlDatabase on the string it is given and binds the user and parent value as command
        /// parameters.
        /// </summary>
        public DataSet GetReportParameterSelectList(string pConnectionString, string pSQLString, string pUserID, string pParentValue)
        {
            string strMethodName = ClassName + ":GetReportParameterSelectList()";
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", strMethodName);

            string strDriverString = "DRIVER=SQL SERVER;";
            string strProviderString = "PROVIDER=SQLOLEDB.1;";

            // The stored connection strings may carry ODBC or OLE DB keywords that SqlDatabase
            // does not accept. Only these spellings, in any letter case and including the trailing
            // semicolon, are removed; the rest, such as a mixed-case password, stays as written.
            pConnectionString = StringUtils.ReplaceString(pConnectionString, strDriverString, "", true);
            pConnectionString = StringUtils.ReplaceString(pConnectionString, strProviderString, "", true);

            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->pConnectionString", pConnectionString);
            // The placeholders *UserID* and *ParentValue* are found in any case; the rest of the
            // query, such as its string literals, stays as written.
            //Replace some terms pSQLString with parameters.
            pSQLString = StringUtils.ReplaceString(pSQLString, "*USERID*", "@USERID", true);
            // Worked example: "SELECT Code FROM Lookup WHERE Parent = *parentvalue*" becomes
            // "SELECT Code FROM Lookup WHERE Parent = @PARENTVALUE", so the value travels as a
            // typed parameter and is not spliced into the text.
            pSQLString = StringUtils.ReplaceString(pSQLString, "*PARENTVALUE*", "@PARENTVALUE", true);

            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->pSQLString", pSQLString);

            // Validate Arguments
            ValidationUtils.ArgumentConditionTrue(pConnectionString.Length > 0, "ConnectionString", "Connection String must be supplied!");
            // The checks run after stripping, so a connection string made only of "DRIVER=SQL
            // SERVER;" ends up empty and is rejected; they sit outside the try, so what they raise
            // does not pass through the exception policy.
            ValidationUtils.ArgumentConditionTrue(pSQLString.Length > 0, "SQLString", "SQL String must be supplied!");
    
            DataSet ds = null;
            try {
                //Create a Database object.
                Database objDB = new SqlDatabase(pConnectionString);

                //Set the command.
                DbCommand objCommand = objDB.GetSqlStringCommand(pSQLString);
                // Both parameters are added on every call, whether or not the text names them; a
                // null user ID or parent value is sent as an empty string, not as DBNull.
                objDB.AddInParameter(objCommand, "@USERID", DbType.String, pUserID ?? "");
                objDB.AddInParameter(objCommand, "@PARENTVALUE", DbType.String, pParentValue ?? "");

                //Execute the DataSet.    
                ds = objDB.ExecuteDataSet(objCommand);

                Debug.WriteLineIf(TheSwitch.TraceInfo, "Table Count = " + ds.Tables.Count, strMethodName);
                Debug.WriteLineIf(TheSwitch.TraceInfo, "Table[0] Row Count = " + ds.Tables[0].Rows.Count, strMethodName);
            } catch (Exception e) {
                Debug.WriteLineIf(TheSwitch.TraceError, e.Message, strMethodName);
                // Same policy rule as the list query: unless a rethrow is asked for, a failed
                // connection or query returns null.
                if (ExceptionPolicy.HandleException(e, DefaultExceptionPolicyName))
                    throw;
            }

            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", strMethodName);

            return ds;
        }

        /// <summary>
        /// Gets all the information about the report parameter that
        /// matches the supplied id.
        /// </summary>
        public ReportParameterData GetReportParameter(int pReportParamID)
        {
            return GetReportParameter(pReportParamID, "");
        }
        /// <summary>
        /// Looks up one parameter row by key and copies its columns into a new ReportParameterData;
        /// returns null when the procedure yields no table or no row.
        /// </summary>
        public ReportParameterData GetReportParameter(int pReportParamID, string pByWhom)
        {
            string strMethodName = ClassName + ":GetReportParameter()";
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", strMethodName);

            DataSet ds = null;
            ReportParameterData rd = null;
            try
            {
                //Create a Database object.
                Database objDB = GetDatabase();
                string storedProcName = "p_SC_SelectReportParameterByKey";

                //Set the command.
                DbCommand objCommand = objDB.GetStoredProcCommand(storedProcName);
                objDB.AddInParameter(objCommand, "reportParams_key", DbType.Int32, pReportParamID);

                //Execute the DataSet.
                ds = objDB.ExecuteDataSet(objCommand);

                Debug.WriteLineIf(TheSwitch.TraceInfo, "Table Count = " + ds.Tables.Count, strMethodName);
                if (ds.Tables.Count > 0) Debug.WriteLineIf(TheSwitch.TraceInfo, "Table[0] Row Count = " + ds.Tables[0].Rows.Count, strMethodName);

                // These early returns leave from inside the try, so the closing verbose trace is
                // not written when the record is missing.
                if (ds.Tables.Count <= 0)
                    return null;

                if (ds.Tables[0].Rows.Count <= 0)
                    return null;

                // Only the key and the changed fields are read from the row. Creation and delete
                // dates default to the current time and their authors to "".
                int intID = 0;
                DateTime dtCreationDate = DateTime.Now;
                string strCreatedBy = "";
                DateTime dtChangedDate = DateTime.Now;
                string strChangedBy = "";
                DateTime dtDeletedDate = DateTime.Now;
                string strDeletedBy = "";
                int intModToken = 0;
                bool bIsDeletable = true;


                // A DBNull key makes Convert.ToInt32 throw InvalidCastException, which goes to the
                // exception policy.
                intID = Convert.ToInt32(ds.Tables[0].Rows[0]["ReportParams_key"]);
                if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["ChangedDate"]))
                    dtChangedDate = Convert.ToDateTime(ds.Tables[0].Rows[0]["ChangedDate"]);
                if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["ChangedBy"]))
                    strChangedBy = ds.Tables[0].Rows[0]["ChangedBy"].ToString();

                // The object exists before the detail columns are read, so if one of them fails
                // and the policy does not rethrow, the caller gets this partly filled object
                // instead of null.
                rd = new ReportParameterData( intID, dtCreationDate, strCreatedBy, dtChangedDate, strChangedBy, dtDeletedDate, strDeletedBy, intModToken, bIsDeletable);

                // Sum up the details
                DataRow dr = ds.Tables[0].Rows[0];

                // Report_key, Parent_Param_key, RowSequence and ColSequence go through
                // Convert.ToInt32 with no null check, so a DBNull in any of them ends the mapping
                // with an exception.
                rd.ReportID = Convert.ToInt32(dr["Report_key"]);
                rd.ParentParameterID = Convert.ToInt32(dr["Parent_Param_key"]);
                // The string columns use ToString, which turns DBNull into an empty string; for
                // example a row with no UncheckedLabel yields UnCheckedLabel equal to "".
                rd.Name = dr["Name"].ToString();
                rd.Label = dr["Label"].ToString();
                rd.UnCheckedLabel = dr["UncheckedLabel"].ToString();
                rd.InputControlType = dr["InputControlType"].ToString();
                rd.DataType = dr["DataType"].ToString();

                rd.RowSequence = Convert.ToInt32(dr["RowSequence"]);
                rd.ColSequence = Convert.ToInt32(dr["ColSequence"]);

                rd.SQLString = dr["SQLString"].ToString();
                rd.ParamConnectionString = dr["ConnectionString"].ToString();

                rd.DefaultValue = dr["DefaultValue"].ToString();

                // RecordState is set last, only after every column has been copied without error.
                rd.RecordState = RecordState.Current;

              }
              catch (Exception e)
              {
                Debug.WriteLineIf(TheSwitch.TraceError, e.Message, strMethodName);

                if (ExceptionPolicy.HandleException(e, DefaultExceptionPolicyName))
                  throw;
              }

              Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", strMethodName);

              return rd;
        }

        public void AddReport(ReportParameterData pReportData, string ByWhom)
        {
        }

        public void UpdateReport(ReportParameterData pReportData, string ByWhom)
        {
        }

        public void DeleteReport(ReportParameterData pReportData, string ByWhom)
        {
        }

        public void UnDeleteReport(int pReportParamID, string ByWhom)
        {
        }

        public int DuplicateReport(ReportParameterData pReportData, string ByWhom)
        {
            return 0;
        }

        public void PurgeReports(string ByWhom)
        {
        }

        public void HideReport(int pReportParamID, string ByWhom)
        {
            this.HideShowReport(pReportParamID, false, ByWhom);
        }

        public void ShowReport(int pReportParamID, string ByWhom)
        {
            this.HideShowReport(pReportParamID, true, ByWhom);
        }

        public void HideShowReport(int pReportParamID, bool pShow, string ByWhom)
        {
        }

    }

}
