/*============================================================================
'
' TALNENOR.DOT.WRS.Model.Report
'
' A Business Object Class
'==========================================================================*/

using System;
using System.Data;
using System.Security.Principal;
using System.Security.Cryptography;
using TALNENOR.DOT.Common;
using TALNENOR.DOT.Util;
using TALNENOR.DOT.Util.Database;
using TALNENOR.DOT.Validation;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using System.Data.Common;
using System.Data.SqlClient;
using TALNENOR.DOT.WRS.Model.Properties;

namespace TALNENOR.DOT.WRS.Model
{
    /// <summary>
    /// Stores, reads and changes report records by calling SQL stored procedures through the
    /// Enterprise Library Database object that GetDatabase supplies. The read methods return the
    /// procedure's DataSet unchanged, or a ReportData built from the first row of the result. The
    /// write methods return nothing (DuplicateReport returns a key) and report business failures
    /// through the inherited FieldErrors collection, so callers must check it after each call.
    /// Every database call follows the same steps: build the command, add named parameters,
    /// execute, then read and trace the output values. A SqlException numbered 50000 or higher
    /// becomes a FieldErrors entry. Any other exception goes to the Enterprise Library exception
    /// policy; if the policy does not ask for a rethrow, the method returns its default result.
    /// </summary>
    public class Report : BusinessObjectBase, IReport
    {
        public Report() : base("Report", "1.0", "TALNENOR.DOT.WRS.Model.Report.Switch")
        {
        }

        /// <summary>
        /// Forwards pDBConnectionKey to the base class along with the same name, version and switch
        /// name that the parameterless constructor uses.
        /// </summary>
        public Report(string pDBConnectionKey) : base("Report", "1.0", "TALNENOR.DOT.WRS.Model.Report.Switch", pDBConnectionKey)
        {
        }

        /// <summary>
        /// Passes an empty user ID, so the default view runs unfiltered by user. Returns null if
        /// the call returned null because a handled exception was swallowed.
        /// </summary>
        public DataTable GetAllReportsAsDataTable()
        {
            DataSet ds = GetAllReports("");
            return ds == null ? null : ds.Tables[0];
        }

        /// <summary>
        /// Runs p_GetAllReports with no search text and ShowAll false, and forwards pUserID
        /// unchanged.
        /// </summary>
        public DataSet GetAllReports(string pUserID)
        {
            return GetAllReports("p_GetAllReports", "", false, pUserID);
        }

        /// <summary>
        /// pView is the name of the stored procedure to run. An empty value is replaced with
        /// p_GetAllReports in the four-argument overload.
        /// </summary>
        public DataSet GetAllReports(string pView, string pUserID)
        {
            return GetAllReports(pView, "", false, pUserID);
        }

        public DataSet GetAllReports(string pView, string pSearchFor, string pUserId)
        {
            return GetAllReports(pView, pSearchFor, false, pUserId);
        }

        /// <summary>
        /// Every list overload ends up here. The procedure's DataSet is returned as is, with no
        /// filtering or reshaping on this side.
        /// </summary>
        public DataSet GetAllReports(string pView, string pSearchFor, bool pShowAll, string pUserID)
        {
            string mMethodName = ClassName + ":" + "GetAllReports()";
            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", mMethodName);

            // This runs before the try block, so pSearchFor must not be null (its Length is read
            // here). Whatever this check raises reaches the caller without going through the
            // exception policy. A 100-character string passes and a 101-character string does not.
            ValidationUtils.ArgumentConditionTrue(pSearchFor.Length <= 100, "SearchFor", "SearchFor string max length is 100!");

            // Any procedure named by pView must accept SearchFor, UserID and ShowAll, because all
            // three are always added below.
            if (string.IsNullOrEmpty(pView))
                pView = "p_GetAllReports";

            DataSet ds = null;

            try
            {
                Database db = GetDatabase();
                DbCommand dbCommand = db.GetStoredProcCommand(pView);

                db.AddInParameter(dbCommand, "SearchFor", DbType.String, pSearchFor);
                db.AddInParameter(dbCommand, "UserID", DbType.String, pUserID);
                // ShowAll is true only when a caller passes it to this overload; every shorter
                // overload sends false.
                db.AddInParameter(dbCommand, "ShowAll", DbType.Boolean, pShowAll);

                ds = db.ExecuteDataSet(dbCommand);
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Table Count = " + ds.Tables.Count, mMethodName);
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Table[0] Row Count = " + ds.Tables[0].Rows.Count, mMethodName);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, mMethodName);
                // HandleException applies the named policy and returns true when the caller should
                // rethrow. The bare throw keeps the original stack trace.
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow) { throw; }
            }

            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", mMethodName);
            // This is null when an exception was swallowed before ExecuteDataSet returned.
            return ds;
        }

        /// <summary>
        /// Sends an empty ByWhom rather than a user name.
        /// </summary>
        public ReportData GetReport(int pReportID)
        {
            return GetReport(pReportID, "");
        }

        /// <summary>
        /// Returns null when the procedure gives no table or no rows, or when an exception is
        /// swallowed. Any rows after the first are ignored.
        /// </summary>
        public ReportData GetReport(int pReportID, string pByWhom)
        {
            string mMethodName = ClassName + ":" + "GetReport()";
            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", mMethodName);

            DataSet ds = null;
            ReportData reportData = null;

            try
            {
                Database db = GetDatabase();
                string storedProcName = "p_GetReport";
                DbCommand dbCommand = db.GetStoredProcCommand(storedProcName);

                db.AddInParameter(dbCommand, "Report_ID", DbType.Int32, pReportID);
                // pByWhom is passed straight to p_GetReport; this method makes no other use of it.
                db.AddInParameter(dbCommand, "ByWhom", DbType.String, pByWhom);

                ds = db.ExecuteDataSet(dbCommand);
                // The row-count trace runs before the table-count guard below, so it reads
                // Tables[0] only when there is one.
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Table Count = " + ds.Tables.Count, mMethodName);
                if (ds.Tables.Count > 0) System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Table[0] Row Count = " + ds.Tables[0].Rows.Count, mMethodName);

                // These early returns leave from inside the try block, so the exit trace below is
                // not written when the record is missing.
                if (ds.Tables.Count <= 0)
                    return null;

                if (ds.Tables[0].Rows.Count <= 0)
                    return null;

                // These are the fallbacks for audit columns that hold DBNull. Dates become the
                // current time, names become empty, ModToken becomes 0 and IsDeletable becomes
                // true. So a row whose DelDt is null yields a DelDt near the load time, not
                // DateTime.MinValue.
                int reportId = 0;
                DateTime addDt = DateTime.Now;
                string addBW = "";
                DateTime modDt = DateTime.Now;
                string modBW = "";
                DateTime delDt = DateTime.Now;
                string delBW = "";
                int modToken = 0;
                bool isDeletable = true;


                // Report_ID, Cacheable and RcdState are converted with no null check, so a DBNull
                // in any of them raises InvalidCastException. That exception goes to the handler,
                // and if it is swallowed the method returns null, because reportData is assigned
                // only after every column has been read.
                reportId = Convert.ToInt32(ds.Tables[0].Rows[0]["Report_ID"]);
                if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["AddDt"]))
                    addDt = Convert.ToDateTime(ds.Tables[0].Rows[0]["AddDt"]);
                if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["AddByWhom"]))
                    addBW = ds.Tables[0].Rows[0]["AddByWhom"].ToString();
                if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["ModDt"]))
                    modDt = Convert.ToDateTime(ds.Tables[0].Rows[0]["ModDt"]);
                if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["ModByWhom"]))
                    modBW = ds.Tables[0].Rows[0]["ModByWhom"].ToString();
                if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["DelDt"]))
                    delDt = Convert.ToDateTime(ds.Tables[0].Rows[0]["DelDt"]);
                if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["DelByWhom"]))
                    delBW = ds.Tables[0].Rows[0]["DelByWhom"].ToString();

                if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["ModToken"]))
                    modToken = Convert.ToInt32(ds.Tables[0].Rows[0]["ModToken"]);
                if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["IsDeletable"]))
                    isDeletable = Convert.ToBoolean(ds.Tables[0].Rows[0]["IsDeletable"]);

                // The audit values must go through the constructor because those fields are
                // readonly on ReportData; the editable fields are set afterwards.
                ReportData lReportData = new ReportData(reportId, addDt, addBW, modDt, modBW, delDt, delBW, modToken, isDeletable);

                DataRow row = ds.Tables[0].Rows[0];
                // DBNull.ToString() returns an empty string, so null text columns arrive as ""
                // rather than null. A column missing from the result throws ArgumentException,
                // which is handled like any other failure.
                lReportData.Name = row["Name"].ToString();
                lReportData.Description = row["Description"].ToString();
                lReportData.Category = row["Category"].ToString();
                lReportData.GetData = row["GetData"].ToString();
                lReportData.ReportConnectionString = row["ConnectionString"].ToString();
                // The Path column lands in ReportPath, and ReportData.ReportTemplate derives its
                // relative template path from that value.
                lReportData.ReportPath = row["Path"].ToString();
                lReportData.Cacheable = Convert.ToInt32(row["Cacheable"]);
                lReportData.Comments = row["Comments"].ToString();
                lReportData.RecordState = Convert.ToInt32(ds.Tables[0].Rows[0]["RcdState"]);

                reportData = lReportData;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, mMethodName);
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow) { throw; }
            }

            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", mMethodName);
            return reportData;
        }

        /// <summary>
        /// The outcome reaches the caller only through FieldErrors, which holds validation failures
        /// or a user-defined SQL error, and through pReportData.ID, which receives the new key on
        /// success. Check FieldErrors.Count after calling.
        /// </summary>
        public void AddReport(ReportData pReportData, string ByWhom)
        {
            string mMethodName = ClassName + ":" + "AddReport()";
            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", mMethodName);

            // ensure that all fields are validated
            pReportData.ValidateAllFields();

            // pull the arraylist of business class field validation exceptions into our own
            FieldErrors = new System.Collections.Specialized.NameValueCollection(pReportData.FieldErrors);

            // access the fielderrors to see if there are any and then exit
            if (FieldErrors.Count > 0)
            {
                // When validation fails, nothing is sent to the database, and the copied errors
                // stay in FieldErrors for the caller.
                LogFieldErrors("Report Data Field Validation Failure!");
                return;
            }

            // FieldErrors was just replaced with a fresh copy of the validation errors, which is
            // empty at this point, so errors left by earlier calls on this instance do not carry
            // over.
            try
            {
                Database db = GetDatabase();
                string storedProcName = "p_InsertReport";
                DbCommand dbCommand = db.GetStoredProcCommand(storedProcName);

                // add a parameter to hold the sql return code
                DbParameter paramSqlCode = dbCommand.CreateParameter();
                // The ReturnValue parameter receives the procedure's RETURN status. It is only
                // traced below and does not change the outcome.
                paramSqlCode.ParameterName = "ReturnCode";
                paramSqlCode.DbType = DbType.Int32;
                paramSqlCode.Direction = ParameterDirection.ReturnValue;
                dbCommand.Parameters.Add(paramSqlCode);

                // Only Name, Description and ByWhom are sent. Category, GetData, the connection
                // string, the path, Cacheable and Comments on pReportData are not stored by this
                // call.
                db.AddInParameter(dbCommand, "Name", DbType.String, pReportData.Name);
                db.AddInParameter(dbCommand, "Description", DbType.String, pReportData.Description);
                db.AddInParameter(dbCommand, "ByWhom", DbType.String, ByWhom);
                db.AddOutParameter(dbCommand, "RowsUpdated", DbType.Int32, 0);
                db.AddOutParameter(dbCommand, "InsertedID", DbType.Int32, 0);

                db.ExecuteNonQuery(dbCommand);


                int returnCode = Convert.ToInt32(paramSqlCode.Value);
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "ReturnCode = " + returnCode, mMethodName);

                // RowsUpdated is only traced. A count of zero neither sets FieldErrors nor throws.
                int rowsUpdated = Convert.ToInt32(db.GetParameterValue(dbCommand, "RowsUpdated"));
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Rows Updated = " + rowsUpdated, mMethodName);

                // The new key is written back into the caller's object, so the same pReportData
                // can be passed to UpdateReport or DeleteReport next.
                pReportData.ID = Convert.ToInt32(db.GetParameterValue(dbCommand, "InsertedID"));
            }
            catch (SqlException ex)
            {
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, mMethodName);
                // SQL Server numbers errors raised with custom messages from 50000 up, so these
                // errors are rejections raised by the procedure itself. The message is stored
                // under its number, and the method returns without consulting the policy. For
                // example, error 50001 sets FieldErrors["50001"] to its message, replacing any
                // earlier value under that key.
                if (ex.Number >= 50000)
                {
                    // this is a user-defined sql exception number
                    FieldErrors.Set(ex.Number.ToString(), ex.Message);
                    return;
                }
                else
                {
                    // Lower numbers are system errors and go to the policy like any other
                    // exception.
                    bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                    if (rethrow) { throw; }
                }
            }
            catch (Exception ex)
            {
                // This handles failures other than SqlException, such as an output value that
                // Convert.ToInt32 cannot convert, with the same policy.
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, mMethodName);
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow) { throw; }
            }

            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", mMethodName);
        }

        /// <summary>
        /// Uses the same validation gate and error reporting as AddReport, but changes an existing
        /// row: pReportData.ID selects the row, and only Name and Description are written.
        /// </summary>
        public void UpdateReport(ReportData pReportData, string ByWhom)
        {
            string mMethodName = ClassName + ":" + "UpdateReport()";
            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", mMethodName);

            // ensure that all fields are validated
            pReportData.ValidateAllFields();

            // pull the arraylist of business class field validation exceptions into our own
            FieldErrors = new System.Collections.Specialized.NameValueCollection(pReportData.FieldErrors);

            // access the fielderrors to see if there are any and then exit
            if (FieldErrors.Count > 0)
            {
                LogFieldErrors("Report Data Field Validation Failure!");
                return;
            }

            try
            {
                Database db = GetDatabase();
                string storedProcName = "p_UpdateReport";
                DbCommand dbCommand = db.GetStoredProcCommand(storedProcName);

                // add a parameter to hold the sql return code
                DbParameter paramSqlCode = dbCommand.CreateParameter();
                paramSqlCode.ParameterName = "ReturnCode";
                paramSqlCode.DbType = DbType.Int32;
                paramSqlCode.Direction = ParameterDirection.ReturnValue;
                dbCommand.Parameters.Add(paramSqlCode);

                // ID must be a key set by GetReport or AddReport. The default 0 of a new
                // ReportData is sent as is.
                db.AddInParameter(dbCommand, "ReportID", DbType.Int32, pReportData.ID);
                db.AddInParameter(dbCommand, "Name", DbType.String, pReportData.Name);
                db.AddInParameter(dbCommand, "Description", DbType.String, pReportData.Description);
                db.AddInParameter(dbCommand, "ByWhom", DbType.String, ByWhom);
                // ModToken is the value GetReport read from the row. No new token is read back
                // here, so a second update made with the same object sends the same token again.
                db.AddInParameter(dbCommand, "ModToken", DbType.Int32, pReportData.ModToken);
                db.AddOutParameter(dbCommand, "RowsUpdated", DbType.Int32, 0);

                db.ExecuteNonQuery(dbCommand);


                int returnCode = Convert.ToInt32(paramSqlCode.Value);
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "ReturnCode = " + returnCode, mMethodName);

                // As in AddReport, the count is only traced, and the caller learns nothing from a
                // zero.
                int rowsUpdated = Convert.ToInt32(db.GetParameterValue(dbCommand, "RowsUpdated"));
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Rows Updated = " + rowsUpdated, mMethodName);
            }
            catch (SqlException ex)
            {
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, mMethodName);
                if (ex.Number >= 50000)
                {
                    // this is a user-defined sql exception number
                    FieldErrors.Set(ex.Number.ToString(), ex.Message);
                    return;
                }
                else
                {
                    bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                    if (rethrow) { throw; }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, mMethodName);
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow) { throw; }
            }

            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", mMethodName);
        }

        /// <summary>
        /// Skips ValidateAllFields. FieldErrors is emptied first, so errors from an earlier call on
        /// this instance do not make a successful delete look failed.
        /// </summary>
        public void DeleteReport(ReportData pReportData, string ByWhom)
        {
            string mMethodName = ClassName + ":" + "DeleteReport()";
            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", mMethodName);
            FieldErrors.Clear();

            try
            {
                Database db = GetDatabase();
                string storedProcName = "p_DeleteReport";
                DbCommand dbCommand = db.GetStoredProcCommand(storedProcName);

                // add a parameter to hold the sql return code
                DbParameter paramSqlCode = dbCommand.CreateParameter();
                paramSqlCode.ParameterName = "ReturnCode";
                paramSqlCode.DbType = DbType.Int32;
                paramSqlCode.Direction = ParameterDirection.ReturnValue;
                dbCommand.Parameters.Add(paramSqlCode);

                // Only the key and ModToken are taken from pReportData, and its other fields are
                // ignored, so an object returned by GetReport is enough.
                db.AddInParameter(dbCommand, "ReportID", DbType.Int32, pReportData.ID);
                db.AddInParameter(dbCommand, "ByWhom", DbType.String, ByWhom);
                db.AddInParameter(dbCommand, "ModToken", DbType.Int32, pReportData.ModToken);
                db.AddOutParameter(dbCommand, "RowsUpdated", DbType.Int32, 0);

                db.ExecuteNonQuery(dbCommand);


                int returnCode = Convert.ToInt32(paramSqlCode.Value);
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "ReturnCode = " + returnCode, mMethodName);

                int rowsUpdated = Convert.ToInt32(db.GetParameterValue(dbCommand, "RowsUpdated"));
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Rows Updated = " + rowsUpdated, mMethodName);
            }
            catch (SqlException ex)
            {
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, mMethodName);
                // A rejection raised by the procedure leaves FieldErrors non-empty. Otherwise the
                // collection stays empty after the Clear above.
                if (ex.Number >= 50000)
                {
                    // this is a user-defined sql exception number
                    FieldErrors.Set(ex.Number.ToString(), ex.Message);
                    return;
                }
                else
                {
                    bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                    if (rethrow) { throw; }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, mMethodName);
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow) { throw; }
            }

            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", mMethodName);
        }

        /// <summary>
        /// Restores a report by its key alone. Unlike DeleteReport it sends no ModToken, so no
        /// ReportData object is needed. Errors reach the caller through FieldErrors, as in the
        /// other write methods.
        /// </summary>
        public void UnDeleteReport(int pReportID, string ByWhom)
        {
            string mMethodName = ClassName + ":" + "UnDeleteReport()";
            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", mMethodName);
            // The collection is cleared here because this method has no validation step that
            // replaces it, so errors from an earlier call would otherwise remain.
            FieldErrors.Clear();

            try
            {
                Database db = GetDatabase();
                string storedProcName = "p_UnDeleteReport";
                DbCommand dbCommand = db.GetStoredProcCommand(storedProcName);

                // add a parameter to hold the sql return code
                DbParameter paramSqlCode = dbCommand.CreateParameter();
                paramSqlCode.ParameterName = "ReturnCode";
                paramSqlCode.DbType = DbType.Int32;
                paramSqlCode.Direction = ParameterDirection.ReturnValue;
                dbCommand.Parameters.Add(paramSqlCode);

                db.AddInParameter(dbCommand, "ReportID", DbType.Int32, pReportID);
                db.AddInParameter(dbCommand, "ByWhom", DbType.String, ByWhom);
                db.AddOutParameter(dbCommand, "RowsUpdated", DbType.Int32, 0);

                db.ExecuteNonQuery(dbCommand);


                int returnCode = Convert.ToInt32(paramSqlCode.Value);
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "ReturnCode = " + returnCode, mMethodName);

                int rowsUpdated = Convert.ToInt32(db.GetParameterValue(dbCommand, "RowsUpdated"));
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Rows Updated = " + rowsUpdated, mMethodName);
            }
            catch (SqlException ex)
            {
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, mMethodName);
                if (ex.Number >= 50000)
                {
                    // this is a user-defined sql exception number
                    FieldErrors.Set(ex.Number.ToString(), ex.Message);
                    return;
                }
                else
                {
                    bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                    if (rethrow) { throw; }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, mMethodName);
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow) { throw; }
            }

            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", mMethodName);
        }

        /// <summary>
        /// Copies an existing report under a new name and description and returns the new key. It
        /// returns -1 when a handled error stops it before that key is read.
        /// </summary>
        public int DuplicateReport(ReportData pReportData, string ByWhom)
        {
            string mMethodName = ClassName + ":" + "DuplicateReport()";
            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", mMethodName);
            FieldErrors.Clear();

            // -1 is returned for a user-defined SQL error and for any swallowed exception raised
            // before InsertedReportID is read.
            int returnReportID = -1;

            try
            {
                Database db = GetDatabase();
                string storedProcName = "p_DuplicateReport";
                DbCommand dbCommand = db.GetStoredProcCommand(storedProcName);

                // add a parameter to hold the sql return code
                DbParameter paramSqlCode = dbCommand.CreateParameter();
                paramSqlCode.ParameterName = "ReturnCode";
                paramSqlCode.DbType = DbType.Int32;
                paramSqlCode.Direction = ParameterDirection.ReturnValue;
                dbCommand.Parameters.Add(paramSqlCode);

                db.AddInParameter(dbCommand, "ReportID", DbType.Int32, pReportData.ID);
                db.AddInParameter(dbCommand, "ModToken", DbType.Int32, pReportData.ModToken);
                db.AddInParameter(dbCommand, "ByWhom", DbType.String, ByWhom);
                // ID and ModToken select the source row, while the copy's name and description
                // come from the current Name and Description on pReportData. Set Name to the new
                // title before calling.
                db.AddInParameter(dbCommand, "NewProjName", DbType.String, pReportData.Name);
                db.AddInParameter(dbCommand, "NewProjDescr", DbType.String, pReportData.Description);
                // Four output parameters come back: the new key, and the report, room and
                // equipment row counts that the procedure reports.
                db.AddOutParameter(dbCommand, "InsertedReportID", DbType.Int32, 0);
                db.AddOutParameter(dbCommand, "ReportRowsAdded", DbType.Int32, 0);
                db.AddOutParameter(dbCommand, "RoomRowsAdded", DbType.Int32, 0);
                db.AddOutParameter(dbCommand, "EquipmentRowsAdded", DbType.Int32, 0);

                db.ExecuteNonQuery(dbCommand);


                int returnCode = Convert.ToInt32(paramSqlCode.Value);
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "ReturnCode = " + returnCode, mMethodName);

                // The key is stored before the counts are read, so if a later conversion fails and
                // the policy swallows it, the new key is still returned.
                returnReportID = Convert.ToInt32(db.GetParameterValue(dbCommand, "InsertedReportID"));
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "NewReportID = " + returnReportID, mMethodName);

                // The three counts are only traced and play no part in the result.
                int reportRowsAdded = Convert.ToInt32(db.GetParameterValue(dbCommand, "ReportRowsAdded"));
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Report Rows Added = " + reportRowsAdded, mMethodName);

                int roomRowsAdded = Convert.ToInt32(db.GetParameterValue(dbCommand, "RoomRowsAdded"));
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Room Rows Added = " + roomRowsAdded, mMethodName);

                int equipmentRowsAdded = Convert.ToInt32(db.GetParameterValue(dbCommand, "EquipmentRowsAdded"));
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Equipment Rows Added = " + equipmentRowsAdded, mMethodName);
            }
            catch (SqlException ex)
            {
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, mMethodName);
                if (ex.Number >= 50000)
                {
                    // this is a user-defined sql exception number
                    FieldErrors.Set(ex.Number.ToString(), ex.Message);
                    // Returns -1 here, because the key is read only after a successful execute.
                    return returnReportID;
                }
                else
                {
                    bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                    if (rethrow) { throw; }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, mMethodName);
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow) { throw; }
            }

            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", mMethodName);
            return returnReportID;
        }

        /// <summary>
        /// Sends only ByWhom, so p_PurgeReports alone decides which rows are removed. Outcomes are
        /// reported as in the other write methods: FieldErrors holds user-defined SQL errors, and
        /// the policy handles everything else.
        /// </summary>
        public void PurgeReports(string ByWhom)
        {
            string mMethodName = ClassName + ":" + "PurgeReports()";
            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", mMethodName);
            FieldErrors.Clear();

            try
            {
                Database db = GetDatabase();
                string storedProcName = "p_PurgeReports";
                DbCommand dbCommand = db.GetStoredProcCommand(storedProcName);

                // add a parameter to hold the sql return code
                DbParameter paramSqlCode = dbCommand.CreateParameter();
                paramSqlCode.ParameterName = "ReturnCode";
                paramSqlCode.DbType = DbType.Int32;
                paramSqlCode.Direction = ParameterDirection.ReturnValue;
                dbCommand.Parameters.Add(paramSqlCode);

                db.AddInParameter(dbCommand, "ByWhom", DbType.String, ByWhom);
                db.AddOutParameter(dbCommand, "RowsUpdated", DbType.Int32, 0);

                db.ExecuteNonQuery(dbCommand);


                int returnCode = Convert.ToInt32(paramSqlCode.Value);
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "ReturnCode = " + returnCode, mMethodName);

                int rowsUpdated = Convert.ToInt32(db.GetParameterValue(dbCommand, "RowsUpdated"));
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Rows Updated = " + rowsUpdated, mMethodName);
            }
            catch (SqlException ex)
            {
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, mMethodName);
                if (ex.Number >= 50000)
                {
                    // this is a user-defined sql exception number
                    FieldErrors.Set(ex.Number.ToString(), ex.Message);
                    return;
                }
                else
                {
                    bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                    if (rethrow) { throw; }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, mMethodName);
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow) { throw; }
            }

            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", mMethodName);
        }

        public void HideReport(int pReportID, string ByWhom)
        {
            // Passing false as pShow hides the report.
            HideShowReport(pReportID, false, ByWhom);
        }

        public void ShowReport(int pReportID, string ByWhom)
        {
            // Passing true as pShow makes the report visible again.
            HideShowReport(pReportID, true, ByWhom);
        }

        /// <summary>
        /// pShow is sent as ShowHide, where true shows and false hides. Only the key is needed,
        /// with no ReportData and no ModToken.
        /// </summary>
        public void HideShowReport(int pReportID, bool pShow, string ByWhom)
        {
            string mMethodName = ClassName + ":" + "HideShowReport()";
            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", mMethodName);
            FieldErrors.Clear();

            try
            {
                Database db = GetDatabase();
                string storedProcName = "p_HideShowReport";
                DbCommand dbCommand = db.GetStoredProcCommand(storedProcName);

                // add a parameter to hold the sql return code
                DbParameter paramSqlCode = dbCommand.CreateParameter();
                paramSqlCode.ParameterName = "ReturnCode";
                paramSqlCode.DbType = DbType.Int32;
                paramSqlCode.Direction = ParameterDirection.ReturnValue;
                dbCommand.Parameters.Add(paramSqlCode);

                db.AddInParameter(dbCommand, "ReportID", DbType.Int32, pReportID);
                db.AddInParameter(dbCommand, "ShowHide", DbType.Boolean, pShow);
                db.AddInParameter(dbCommand, "ByWhom", DbType.String, ByWhom);

                db.AddOutParameter(dbCommand, "RowsUpdated", DbType.Int32, 0);

                db.ExecuteNonQuery(dbCommand);


                int returnCode = Convert.ToInt32(paramSqlCode.Value);
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "ReturnCode = " + returnCode, mMethodName);

                int rowsUpdated = Convert.ToInt32(db.GetParameterValue(dbCommand, "RowsUpdated"));
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Rows Updated = " + rowsUpdated, mMethodName);
            }
            catch (SqlException ex)
            {
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, mMethodName);
                // Rejections raised by p_HideShowReport go into FieldErrors keyed by their number,
                // as in the other write methods.
                if (ex.Number >= 50000)
                {
                    // this is a user-defined sql exception number
                    FieldErrors.Set(ex.Number.ToString(), ex.Message);
                    return;
                }
                else
                {
                    bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                    if (rethrow) { throw; }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, mMethodName);
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow) { throw; }
            }
        }
    }
}
