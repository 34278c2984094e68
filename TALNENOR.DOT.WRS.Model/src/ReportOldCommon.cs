/*
 * Reads report listings and report definitions through stored procedures on the object's default
 * database, and runs a report's stored procedure against a connection string given per call.
 * RunReport cleans the connection string, discovers the procedure's parameters, and fills those
 * whose names match keys of the ReportParam dictionary. It then executes the procedure and records
 * the run with LogReportRun. GetAllReports, GetReport and RunReport hand any exception to the
 * Enterprise Library exception policy, which decides whether it is rethrown; when it is not, they
 * return null or whatever result was already obtained. Before that hand-off, RunReport adds the
 * connection string, procedure, parameters and caller to the exception's Data through
 * AddExceptionData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using System.Data.Common;
using TALNENOR.DOT.Util.Database;
using TALNENOR.DOT.Util.Text;
using TALNENOR.DOT.Validation;

namespace TALNENOR.DOT.WRS.Model
{
    public class ReportOldCommon : BusinessObjectBase, IReport
    {
        public ReportOldCommon() : base("ReportOldCommon", "1.0", "TALNENOR.DOT.WRS.Model.ReportOldCommon.Switch")
        {
        }

        public ReportOldCommon(string pDBConnectionKey) : base("ReportOldCommon", "1.0",
                                                          "TALNENOR.DOT.WRS.Model.ReportOldCommon.Switch",
                                                          pDBConnectionKey)
        {
        }

        /// <summary>
        /// Lists reports for an empty user ID through the default procedure. Returns null when the
        /// lookup failed and the policy swallowed the error; a result with no tables makes
        /// Tables[0] throw.
        /// </summary>
        public DataTable GetAllReportsAsDataTable()
        {
            DataSet ds = GetAllReports("");
            return ds == null ? null : ds.Tables[0];
        }

        public DataSet GetAllReports(string pUserID)
        {
            // Uses the default listing procedure with an empty search string and false for
            // show-all.
            return GetAllReports("p_WRSDOTNET_SelectReportsByUserID", "", false, pUserID);
        }

        public DataSet GetAllReports(string pView, string pUserID)
        {
            return GetAllReports(pView, "", false, pUserID);
        }

        public DataSet GetAllReports(string pView, string pSearchFor, string pUserId)
        {
            return GetAllReports(pView, pSearchFor, false, pUserId);
        }

        /// <summary>
        /// pView names the stored procedure to call, and null or empty falls back to the default
        /// listing procedure; UserID is the only parameter added to the command.
        /// </summary>
        public DataSet GetAllReports(string pView, string pSearchFor, bool pShowAll, string pUserID)
        {
            string strMethodName = ClassName + ":GetAllReports()";

            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", strMethodName);

            // pSearchFor must be non-null because its Length is read, and text over 100 characters
            // fails this check before any database work.
            ValidationUtils.ArgumentConditionTrue(pSearchFor.Length <= 100, "SearchFor",
                                                  "SearchFor string max length is 100!");

            if (string.IsNullOrEmpty(pView)) pView = "p_WRSDOTNET_SelectReportsByUserID";

            DataSet ds = null;

            try
            {
                Database db = GetDatabase();

                DbCommand dbCommand = db.GetStoredProcCommand(pView);

                db.AddInParameter(dbCommand, "UserID", DbType.String, pUserID);

                ds = db.ExecuteDataSet(dbCommand);

                Debug.WriteLineIf(TheSwitch.TraceInfo, "Table Count = " + ds.Tables.Count.ToString(), strMethodName);
                // In debug builds this message is built even when tracing is off, so a DataSet
                // with no tables throws here and goes to the catch block.
                Debug.WriteLineIf(TheSwitch.TraceInfo, "Table[0] Row Count = " + ds.Tables[0].Rows.Count.ToString(),
                                  strMethodName);
            }
            catch (Exception ex)
            {
                Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, strMethodName);

                // When the policy returns true the original exception is rethrown with its stack
                // trace; otherwise ds is returned, which is still null if execution did not
                // complete.
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);

                if (rethrow)
                    throw;
            }

            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", strMethodName);

            return ds;
        }


        /// <summary>
        /// Get report from database
        /// </summary>
        /// <param name="pReportID">ReportID</param>
        /// <returns>ReportData</returns>
        public ReportData GetReport(int pReportID)
        {
            // Delegates with an empty pByWhom.
            return GetReport(pReportID, "");
        }


        /// <summary>
        /// Get report from database
        /// </summary>
        /// <param name="pReportID">ReportID</param>
        /// <param name="pByWhom">Who</param>
        /// <returns>ReportData</returns>
        public ReportData GetReport(int pReportID, string pByWhom)
        {
            String strMethodName = ClassName + ":GetReport()";

            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", strMethodName);

            DataSet reportDS = null;
            ReportData reportData = null;

            try
            {
                Database db = GetDatabase();

                string storedProcName = "p_SC_SelectReportByKey";

                DbCommand dbCommand = db.GetStoredProcCommand(storedProcName);
                db.AddInParameter(dbCommand, "Report_key", DbType.Int32, pReportID);

                reportDS = db.ExecuteDataSet(dbCommand);

                Debug.WriteLineIf(TheSwitch.TraceInfo, "Table Count = " + reportDS.Tables.Count.ToString(), strMethodName);
                if (reportDS.Tables.Count > 0) Debug.WriteLineIf(TheSwitch.TraceInfo, "Table[0] Row Count = " + reportDS.Tables[0].Rows.Count.ToString(),
                                  strMethodName);
                // An empty DataSet or an empty table returns null.
                if (reportDS.Tables.Count <= 0) return null;
                if (reportDS.Tables[0].Rows.Count <= 0) return null;

                // modToken is always 0 and isDeletable always true for a report built here.
                int reportKey = 0;
                DateTime changedDate = DateTime.Now;
                string changedBy = "";
                DateTime createDate = DateTime.Now;
                string createdBy = "";
                DateTime deletedDate = DateTime.Now;
                string deletedBy = "";
                int modToken = 0;
                bool isDeletable = true;

                // ChangedDate and ChangedBy fill the modified fields; the create and delete fields
                // keep their defaults of DateTime.Now and an empty string.
                reportKey = Convert.ToInt32(reportDS.Tables[0].Rows[0]["Report_key"]);
                if (!DatabaseUtils.IsNull(reportDS.Tables[0].Rows[0]["ChangedDate"]))
                    changedDate = Convert.ToDateTime(reportDS.Tables[0].Rows[0]["ChangedDate"]);
                if (!DatabaseUtils.IsNull(reportDS.Tables[0].Rows[0]["ChangedBy"]))
                    changedBy = reportDS.Tables[0].Rows[0]["ChangedBy"].ToString();

                ReportData lReportData = new ReportData(reportKey, createDate, createdBy, changedDate, changedBy,
                                                        deletedDate,
                                                        deletedBy, modToken, isDeletable);

                // Only the first row is read. ToString on a DBNull column gives an empty string,
                // while a DBNull Cacheable makes Convert.ToInt32 throw InvalidCastException into
                // the catch block.
                DataRow dataRow = reportDS.Tables[0].Rows[0];
                lReportData.Name = dataRow["Name"].ToString();
                lReportData.Description = dataRow["Description"].ToString();
                lReportData.Category = dataRow["Category"].ToString();
                lReportData.GetData = dataRow["GetData"].ToString();
                lReportData.ReportConnectionString = dataRow["ConnectionString"].ToString();
                lReportData.ReportPath = dataRow["Path"].ToString();
                lReportData.Cacheable = Convert.ToInt32(dataRow["Cacheable"]);
                lReportData.Comments = dataRow["Comments"].ToString();
                lReportData.RecordState = RecordState.Current;

                reportData = lReportData;
            }
            catch (Exception ex)
            {
                Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, strMethodName);
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow)
                    throw;
            }

            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", strMethodName);

            return reportData;
        }

        public void AddReport(ReportData pReportData, string ByWhom)
        {
        }

        public void UpdateReport(ReportData pReportData, string ByWhom)
        {
        }

        public void DeleteReport(ReportData pReportData, string ByWhom)
        {
        }

        public void UnDeleteReport(int pReportID, string ByWhom)
        {
        }

        public int DuplicateReport(ReportData pReportData, string ByWhom)
        {
            return 0;
        }

        public void PurgeReports(string ByWhom)
        {
        }

        public void HideReport(int pReportID, string ByWhom)
        {
            HideShowReport(pReportID, false, ByWhom);
        }

        public void ShowReport(int pReportID, string ByWhom)
        {
            HideShowReport(pReportID, true, ByWhom);
        }

        public void HideShowReport(int pReportID, bool pShow, string ByWhom)
        {
        }

        /// <summary>
        /// pParamColl must hold _ReportKey, _ReportFormat and _ReportUserID for LogReportRun. A
        /// missing key throws only after outputDataSet is set, so if the policy does not rethrow,
        /// the caller still gets the data but no log row is written. ByWhom is used only in the
        /// exception data.
        /// </summary>
        public DataSet RunReport(string pStoredProcName, string pConnectionString,
                                 Dictionary<string, ReportParam> pParamColl, string ByWhom)
        {
            DataSet outputDataSet = null;
            string strMethodName = ClassName + ":RunReport()";

            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", strMethodName);
            try
            {
                // Both checks run inside the try, so a failure here passes through the catch
                // blocks below.
                ValidationUtils.ArgumentNotNullOrEmpty(pStoredProcName, "pStoredProcName");
                ValidationUtils.ArgumentNotNullOrEmpty(pConnectionString, "pConnectionString");

                string removeString1 = "DRIVER=SQL SERVER;";
                // SqlDatabase uses SqlClient, which does not accept the DRIVER and PROVIDER
                // keywords of ODBC and OLE DB connection strings, so these exact segments are
                // removed first; the reassigned string is what AddExceptionData later receives.
                pConnectionString = StringUtils.ReplaceString(pConnectionString, removeString1, "", true);

                string removeString2 = "PROVIDER=SQLOLEDB.1;";
                pConnectionString = StringUtils.ReplaceString(pConnectionString, removeString2, "", true);

                Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->pConnectionString", strMethodName);

                Database db = new Microsoft.Practices.EnterpriseLibrary.Data.Sql.SqlDatabase(pConnectionString);

                DbCommand cmd = db.GetStoredProcCommand(pStoredProcName);
                // CommandTimeout is in seconds: 1500 is 25 minutes.
                cmd.CommandTimeout = 1500;

                // This return value parameter is read after execution, and its code is only
                // traced; it does not change the result.
                DbParameter returnParm = cmd.CreateParameter();
                returnParm.ParameterName = "ReturnCode";
                returnParm.DbType = DbType.Int32;
                returnParm.Direction = ParameterDirection.ReturnValue;
                cmd.Parameters.Add(returnParm);

                // Discovery asks the database for the procedure's parameters, so only names the
                // procedure declares can be filled below.
                db.DiscoverParameters(cmd);

                // Add all the parameters
                foreach (KeyValuePair<string, ReportParam> keyValue in pParamColl)
                {
                    // Keys gain an @ prefix, e.g. key StartDate sets @StartDate. Keys with no
                    // matching parameter, such as the underscore entries LogReportRun reads, are
                    // skipped unless the procedure declares them.
                    string paramName = "@" + keyValue.Key;
                    object paramValue = keyValue.Value.ParamValue;

                    if (cmd.Parameters.Contains(paramName))
                    {
                        // Each value is first set as its string form, so a null ParamValue throws
                        // here.
                        cmd.Parameters[paramName].Value = paramValue.ToString();

                        // Boolean parameters given string values are mapped case-insensitively: 1,
                        // true and yes give true, while 0, false, no and any other text give
                        // false. For example "Yes" lowers to yes and sets true, but "Y" sets
                        // false.
                        if (cmd.Parameters[paramName].DbType == DbType.Boolean &&
                            paramValue.GetType() == typeof (string))
                        {
                            switch (paramValue.ToString().ToLower())
                            {
                                case "1":
                                    cmd.Parameters[paramName].Value = true;
                                    break;
                                case "true":
                                    cmd.Parameters[paramName].Value = true;
                                    break;
                                case "yes":
                                    cmd.Parameters[paramName].Value = true;
                                    break;
                                case "0":
                                    cmd.Parameters[paramName].Value = false;
                                    break;
                                case "false":
                                    cmd.Parameters[paramName].Value = false;
                                    break;
                                case "no":
                                    cmd.Parameters[paramName].Value = false;
                                    break;
                                default:
                                    cmd.Parameters[paramName].Value = false;
                                    break;
                            }
                        }
                    }
                }

                // Run it
                outputDataSet = db.ExecuteDataSet(cmd);

                var returnCode = Convert.ToInt32(returnParm.Value);

                Debug.WriteLineIf(TheSwitch.TraceInfo, "ReturnCode = " + returnCode.ToString(), strMethodName);

                // Logging runs only after a successful execution and inside the try, so a logging
                // failure goes through the same exception handling.
                LogReportRun(pParamColl);
            }
            catch (System.Data.SqlClient.SqlException sqlException)
            {
                Debug.WriteLineIf(TheSwitch.TraceError, sqlException.Message, strMethodName);

                // SQL Server numbers user-defined messages from 50000 up; those and number 201 are
                // stored in FieldErrors keyed by the number as text.
                if (sqlException.Number >= 50000)
                {
                    FieldErrors.Set(sqlException.Number.ToString(), sqlException.Message);
                }

                if (sqlException.Number == 201)
                {
                    FieldErrors.Set(sqlException.Number.ToString(), sqlException.Message);
                }

                // Context is attached before the policy runs, so handlers that log the exception
                // can include it.
                AddExceptionData(sqlException.Data, pStoredProcName, pConnectionString, pParamColl, ByWhom);

                bool rethrow = ExceptionPolicy.HandleException(sqlException, DefaultExceptionPolicyName);
                if (rethrow)
                    throw;
            }
            catch (ArgumentException argException)
            {
                Debug.WriteLineIf(TheSwitch.TraceError, argException.Message, strMethodName);

                AddExceptionData(argException.Data, pStoredProcName, pConnectionString, pParamColl, ByWhom);

                bool rethrow = ExceptionPolicy.HandleException(argException, DefaultExceptionPolicyName);
                if (rethrow)
                    throw;
            }
            catch (Exception ex)
            {
                Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, strMethodName);

                AddExceptionData(ex.Data, pStoredProcName, pConnectionString, pParamColl, ByWhom);

                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow)
                    throw;
            }

            return outputDataSet;
        }


        /// <summary>
        /// Adds the connection string with its password part cut off, the procedure name, each
        /// parameter's name and value, and the caller to the exception's Data, then returns that
        /// same dictionary. Data.Add throws ArgumentException when two parameters share a
        /// ParamName, since both give the same key.
        /// </summary>
        private IDictionary AddExceptionData(IDictionary exData, string pStoredProcName, string pConnectionString,
                                             Dictionary<string, ReportParam> pParamColl, string ByWhom)
        {
            // remove password for security reasons
            var passwordLocation = Regex.Match(pConnectionString ?? "", "PWD|PASSWORD", RegexOptions.IgnoreCase);
            // Everything from the first "PWD" or "PASSWORD" to the end is cut off, so any settings
            // after the password are lost too.
            if (passwordLocation.Success)
                pConnectionString = pConnectionString.Remove(passwordLocation.Index);
            // For "Server=s;Database=d;PWD=x;" the stored value is "Server=s;Database=d;".
            exData.Add("ConnString: ", pConnectionString);
            exData.Add("StoredProc: ", pStoredProcName);

            foreach (string paramKey in pParamColl.Keys)
            {
                ReportParam paramIn = pParamColl[paramKey];
                exData.Add("ParamName: " + paramIn.ParamName, paramIn.ParamValue);
            }

            exData.Add("ByWhom: ", ByWhom);

            return exData;
        }

        // log Report Run to database for historical prix (good to know who is pulling the data)
        private void LogReportRun(Dictionary<string, ReportParam> pParamColl)
        {
            // Builds one child element per dictionary key, named by the key and holding name,
            // value and display value; a key that is not a valid XML name, such as one with a
            // space, makes XElement throw.
            var paramListXml = new XElement("ParamList",
                                            from keyValue in pParamColl
                                            select new XElement(keyValue.Key,
                                                                new XElement("ParamName", keyValue.Value.ParamName),
                                                                new XElement("ParamValue", keyValue.Value.ParamValue),
                                                                new XElement("ParamDispValue",
                                                                             keyValue.Value.ParamDisplayValue)
                                                    )
                                            );
            // The log always goes to this named connection, not to the connection the report ran
            // on.
            string connectionStringName = "TALNENOR.DOT.WRS.Model.DBConn";
            Database db = GetDatabase(connectionStringName);

            // Get the stored prof command that is "configured" for this database object
            DbCommand dbCommand = db.GetStoredProcCommand("p_SC_InsertReportLog");

            // Set the params
            db.AddInParameter(dbCommand, "@ReportKey", DbType.Int32, pParamColl["_ReportKey"].ParamValue);
            db.AddInParameter(dbCommand, "@ReportFormat", DbType.String, pParamColl["_ReportFormat"].ParamValue);
            db.AddInParameter(dbCommand, "@UserID", DbType.String, pParamColl["_ReportUserID"].ParamValue);
            // The logged time is this process's local clock when logging runs, after the report
            // finished.
            db.AddInParameter(dbCommand, "@Date", DbType.DateTime, DateTime.Now);
            db.AddInParameter(dbCommand, "@ReportParameters", DbType.String, paramListXml.ToString());

            // Run it
            db.ExecuteDataSet(dbCommand);
        }
    }
}
