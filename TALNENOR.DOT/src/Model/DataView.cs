/*
 * Reads and writes DataView records through stored procedures and passes the current Windows user
 * name to every procedure. Reads return a raw DataSet for lists and a DataViewData for one record;
 * writes return nothing. Every failure is routed through the Enterprise Library exception policy,
 * and where the policy does not ask for a rethrow the method simply returns, giving null or a
 * partly filled result on reads. FieldErrors, inherited from the base class, is shared state:
 * UpdateDataView fills it on validation failures and on SQL error 50000, and callers must inspect
 * it after a write because those cases return without throwing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Security.Principal;
using TALNENOR.DOT.Util.Database;
using TALNENOR.DOT.Validation;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace TALNENOR.DOT.Model
{
    #region DataView Object
    /// <summary>
    /// Represents the TALNENOR.DOT.Model DataView Object (dbo.DataView table)
    /// </summary>
    public class DataView : BusinessObjectBase, IDataView
    {

        # region DataView Constructor
        /// <summary>
        /// Creates a new instance of the class, initializing base class to default connection name
        /// </summary>
        public DataView() : base("DataView", "1.0", "TALNENOR.DOT.Model.DataView.Switch")
        {
        }
        /// <summary>
        /// Creates a new instance of the class, initializing base class to a non-default connection name
        /// </summary>
        public DataView(string pDBConnectionKey) : base("DataView", "1.0", "TALNENOR.DOT.Model.DataView.Switch", pDBConnectionKey)
        {
        }
        # endregion DataView Constructor

        #region DataView Methods

        # region GetAllDataViews
        /// <summary>
        /// Each shorter overload defaults the missing type and search text to empty strings and
        /// pShowAll to false, and then delegates to the four-argument version.
        /// </summary>
        public DataSet GetAllDataViews()
        {
            return GetAllDataViews("", "", false);
        }
        public DataSet GetAllDataViews(string pType)
        {
            return GetAllDataViews(pType, "", false);
        }
        public DataSet GetAllDataViews(string pType, string SearchFor)
        {
            return GetAllDataViews(pType, SearchFor, false);
        }
        /// <summary>
        /// Returns a dataset containing zero or more dataview records.
        /// </summary>
        public DataSet GetAllDataViews(string pType, string SearchFor, bool pShowAll)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":GetAllDataViews()");
            // Runs before the try block, so a SearchFor of length 101 fails here, outside the
            // exception policy; a null SearchFor throws a NullReferenceException at the same
            // point.
            ValidationUtils.ArgumentConditionTrue(SearchFor.Length <= 100, "SearchFor", "SearchFor string max length is 100!");
            // Stays null only when the database call itself fails and the policy swallows the
            // exception.
            DataSet theDataSet = null;
            try
            {
                // Create Instance of Database
                Database theDB = GetDatabase("DataViewStore");
                // Execute Stored Procedure
                theDataSet = theDB.ExecuteDataSet("p_GetAllDataViews", pType, SearchFor, WindowsIdentity.GetCurrent().Name, pShowAll);
                Debug.WriteLineIf(TheSwitch.TraceInfo, "Table Count = " + theDataSet.Tables.Count.ToString(), ClassName + ":GetAllDataViews()");
                // Tables[0] is read without a count check, so an empty result throws here;
                // theDataSet is already assigned by then, so if the policy swallows that error the
                // method still returns the table-less DataSet.
                Debug.WriteLineIf(TheSwitch.TraceInfo, "Table[0] Row Count = " + theDataSet.Tables[0].Rows.Count.ToString(), ClassName + ":GetAllDataViews()");
            }
            catch (Exception e)
            {
                Debug.WriteLineIf(TheSwitch.TraceError, e.Message, ClassName + ":GetAllDataViews()");
                // HandleException applies the configured policy and returns true when the caller
                // should rethrow; the bare throw keeps the original stack trace.
                bool rethrow = ExceptionPolicy.HandleException(e, DefaultExceptionPolicyName);
                if (rethrow)
                    throw;
            }
            // Reached only when no exception escaped, so a rethrown failure leaves no exit trace.
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", ClassName + ":GetAllDataViews()");
            return theDataSet;
        }
        # endregion GetAllDataViews

        # region GetDataView
        /// <summary>
        /// Returns a single dataview record given a dataview id.
        /// </summary>
        public DataViewData GetDataView(int pDataViewID)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":GetDataView()");
            DataSet theDataSet = null;
            DataViewData theDataViewData = null;
            try
            {
                // Create Instance of Database
                Database theDB = GetDatabase("DataViewStore");
                // Execute Stored Procedure
                theDataSet = theDB.ExecuteDataSet("p_GetDataView", pDataViewID, WindowsIdentity.GetCurrent().Name);
                Debug.WriteLineIf(TheSwitch.TraceInfo, "Table Count = " + theDataSet.Tables.Count.ToString(), ClassName + ":GetDataView()");
                if (theDataSet.Tables.Count > 0) Debug.WriteLineIf(TheSwitch.TraceInfo, "Table[0] Row Count = " + theDataSet.Tables[0].Rows.Count.ToString(), ClassName + ":GetDataView()");
                // A missing table or an empty first table means no such record, and the method
                // returns null. These returns leave from inside the try block, so the exit trace
                // at the end is skipped.
                if (theDataSet.Tables.Count <= 0) return null;
                if (theDataSet.Tables[0].Rows.Count <= 0) return null;

                // Check Local Variables For IsNull First
                DateTime addDt = DateTime.Now;
                // These defaults stand in for NULL columns: a NULL DelDt comes back as the time of
                // the read, not as an empty value, and a NULL ModToken comes back as 0, so a
                // caller cannot tell NULL apart from those values by looking at the field.
                string addByWhom = "";
                DateTime modDt = DateTime.Now;
                string modByWhom = "";
                DateTime delDt = DateTime.Now;
                string delByWhom = "";
                int modToken = 0;

                // Each nullable column replaces its default only when the IsNull check is false;
                // only the first row is read, even if the procedure returns more.
                if (!DatabaseUtils.IsNull(theDataSet.Tables[0].Rows[0]["AddDt"])) addDt = Convert.ToDateTime(theDataSet.Tables[0].Rows[0]["AddDt"]);
                if (!DatabaseUtils.IsNull(theDataSet.Tables[0].Rows[0]["AddByWhom"])) addByWhom = theDataSet.Tables[0].Rows[0]["AddByWhom"].ToString();
                if (!DatabaseUtils.IsNull(theDataSet.Tables[0].Rows[0]["ModDt"])) modDt = Convert.ToDateTime(theDataSet.Tables[0].Rows[0]["ModDt"]);
                if (!DatabaseUtils.IsNull(theDataSet.Tables[0].Rows[0]["ModByWhom"])) modByWhom = theDataSet.Tables[0].Rows[0]["ModByWhom"].ToString();
                if (!DatabaseUtils.IsNull(theDataSet.Tables[0].Rows[0]["DelDt"])) delDt = Convert.ToDateTime(theDataSet.Tables[0].Rows[0]["DelDt"]);
                if (!DatabaseUtils.IsNull(theDataSet.Tables[0].Rows[0]["DelByWhom"])) delByWhom = theDataSet.Tables[0].Rows[0]["DelByWhom"].ToString();
                if (!DatabaseUtils.IsNull(theDataSet.Tables[0].Rows[0]["ModToken"])) modToken = Convert.ToInt32(theDataSet.Tables[0].Rows[0]["ModToken"]);

                // The audit fields and ModToken are readonly on DataViewData, so they can only be
                // supplied through this constructor, while the editable fields are assigned
                // afterwards. DataView_ID is converted without a null check, and Convert.ToInt32
                // on DBNull throws an InvalidCastException that the catch below handles.
                theDataViewData = new DataViewData(
                    Convert.ToInt32(theDataSet.Tables[0].Rows[0]["DataView_ID"]),
                    addDt, addByWhom, modDt, modByWhom, delDt, delByWhom,
                    modToken
                );
                // Assign Additional Variables To Object
                theDataViewData.Type = theDataSet.Tables[0].Rows[0]["DataType"].ToString();
                theDataViewData.Title = theDataSet.Tables[0].Rows[0]["Title"].ToString();
                theDataViewData.ProcName = theDataSet.Tables[0].Rows[0]["ProcName"].ToString();
                theDataViewData.Description = theDataSet.Tables[0].Rows[0]["Descr"].ToString();
                // RcdState is converted without a null check. If it is DBNull the conversion
                // throws after the object exists, so a swallowed error returns an object whose
                // text fields are filled but whose RcdState is still 0.
                theDataViewData.RcdState = Convert.ToInt32(theDataSet.Tables[0].Rows[0]["RcdState"]);
            }
            catch (Exception e)
            {
                Debug.WriteLineIf(TheSwitch.TraceError, e.Message, ClassName + ":GetDataView()");
                bool rethrow = ExceptionPolicy.HandleException(e, DefaultExceptionPolicyName);
                if (rethrow)
                    throw;
            }
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", ClassName + ":GetDataView()");
            // Null when no row was found, or when an error was swallowed before the object was
            // constructed.
            return theDataViewData;
        }
        # endregion GetDataView

        # region AddDataView
        /// <summary>
        /// upsert functionality provided by stored procedure.
        /// </summary>
        public void AddDataView(DataViewData pDataViewData)
        {
            // Goes through exactly the same validation and procedure as an update; whether a row
            // is inserted or changed is left to p_UpdateDataView.
            UpdateDataView(pDataViewData);
        }
        # endregion AddDataView

        # region UpdateDataView
        /// <summary>
        /// upsert functionality provided by stored procedure.
        /// </summary>
        public void UpdateDataView(DataViewData pDataViewData)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":UpdateDataView()");
            // validate fields. note, more extensive validation could be performed here using regex
            FieldErrors.Clear();
            // Type must be 1 to 4 characters long: "ABCD" passes, while "" and "ABCDE" fail. A
            // null Type, or any other null string checked below, throws a NullReferenceException
            // here, outside the try block.
            if (!(pDataViewData.Type.Length <= 4 && pDataViewData.Type.Length != 0))
                FieldErrors.Set("Type", Properties.Resources.DataView_TypeValidation);
            // Title, ProcName and Description may be empty; only their upper lengths of 100, 100
            // and 300 are checked.
            if (!(pDataViewData.Title.Length <= 100))
                FieldErrors.Set("Title", Properties.Resources.DataView_TitleValidation);
            if (!(pDataViewData.ProcName.Length <= 100))
                FieldErrors.Set("ProcName", Properties.Resources.DataView_ProcNameValidation);
            if (!(pDataViewData.Description.Length <= 300))
                FieldErrors.Set("Description", Properties.Resources.DataView_DescrValidation);

            // inform user of validation failures by constructing a string of key/value pairs delimited by the default line ending constant
            if (!(FieldErrors.Count <= 0))
            {
                // Builds one line per failed field, for example "Title - <resource text>" followed
                // by a newline, so two failures give two lines.
                string fieldErrorString = "";
                foreach (string key in FieldErrors.Keys)
                {
                    fieldErrorString = fieldErrorString + key + " - " + FieldErrors[key] + Environment.NewLine;
                }
                // Logs with category "Field Validation", priority 1, event id 10 and Warning
                // severity; it writes to the log only and does not throw.
                Logger.Write("DataView Data Field Validation Failure!" + Environment.NewLine + fieldErrorString, "Field Validation", 1, 10, TraceEventType.Warning, "DataView Field Validation");
                // Returns without touching the database when any field error is present.
                return;
            }

            // upsert data
            try
            {
                // Create Instance of Database
                Database theDB = GetDatabase();
                // This path and the other write paths call GetDatabase() with no name, while the
                // reads and HideShow ask for "DataViewStore", so they may reach different
                // databases.
                // Execute Stored Procedure
                int theRowsAffected = theDB.ExecuteNonQuery("p_UpdateDataView", pDataViewData.ID, pDataViewData.Type, pDataViewData.Title, pDataViewData.ProcName, pDataViewData.Description, WindowsIdentity.GetCurrent().Name, pDataViewData.ModToken);
                // The ModToken sent is the value read by GetDataView, or 0 for an object made with
                // the parameterless DataViewData constructor.
                Debug.WriteLineIf(TheSwitch.TraceInfo, "Rows Affected = " + theRowsAffected.ToString(), ClassName + ":UpdateDataView()");
            }
            catch (SqlException e)
            {
                Debug.WriteLineIf(TheSwitch.TraceError, e.Message, ClassName + ":UpdateDataView()");
                // 50000 is the error number SQL Server gives to RAISERROR with a message string.
                // Here it is treated as a change made by someone else: it is recorded under
                // "Token" and the method returns normally without consulting the exception policy.
                // The SqlException catch must come before the general catch, because C# rejects a
                // more specific catch that follows a broader one.
                if (e.Number.Equals(50000))
                {
                    FieldErrors.Set("Token", "DataView has been Modified");
                    return;
                }
                // Any other SQL error goes to the policy like a non-SQL failure.
                bool rethrow = ExceptionPolicy.HandleException(e, DefaultExceptionPolicyName);
                if (rethrow)
                    throw;
            }
            catch (Exception e)
            {
                Debug.WriteLineIf(TheSwitch.TraceError, e.Message, ClassName + ":UpdateDataView()");
                bool rethrow = ExceptionPolicy.HandleException(e, DefaultExceptionPolicyName);
                if (rethrow)
                    throw;
            }
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", ClassName + ":UpdateDataView()");
        }
        # endregion UpdateDataView

        # region DeleteDataView
        /// <summary>
        /// Logically delete dataview (mark with delete datetime and userid)
        /// </summary>
        public void DeleteDataView(int pDataViewID)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":DeleteDataView()");
            // Incoming Parameter Validation Here
            ValidationUtils.ArgumentNotNegative(pDataViewID, "pDataViewID");
            try
            {
                // Create Instance of Database
                Database theDB = GetDatabase();
                int theRowsAffected = 0;
                // Execute Stored Procedure
                try
                {
                    // Unlike UpdateDataView, this path records error 50000 under "Token" and then
                    // rethrows it, so the exception still reaches the outer catch and the policy.
                    // FieldErrors is not cleared here, so entries from an earlier call stay
                    // alongside the new one.
                    theRowsAffected = theDB.ExecuteNonQuery("p_DeleteDataView", pDataViewID, WindowsIdentity.GetCurrent().Name, 0);
                }
                catch (SqlException e)
                {
                    if (e.Number.Equals(50000))
                    {
                        FieldErrors.Set("Token", "DataView has been Modified");
                    }
                    // The rethrow sends every SqlException, with number 50000 or not, on to the
                    // outer catch.
                    throw;
                }
                Debug.WriteLineIf(TheSwitch.TraceInfo, "Rows Affected = " + theRowsAffected.ToString(), ClassName + ":DeleteDataView()");
            }
            catch (Exception e)
            {
                Debug.WriteLineIf(TheSwitch.TraceError, e.Message, ClassName + ":DeleteDataView()");
                bool rethrow = ExceptionPolicy.HandleException(e, DefaultExceptionPolicyName);
                if (rethrow)
                    throw;
            }
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", ClassName + ":DeleteDataView()");
        }
        # endregion DeleteDataView

        # region UnDeleteDataView
        /// <summary>
        /// Marks the record as available (by setting delete date and delUser to null in the database)
        /// </summary>
        public void UnDeleteDataView(int pDataViewID)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":UnDeleteDataView()");
            // Incoming Parameter Validation Here
            ValidationUtils.ArgumentNotNegative(pDataViewID, "pDataViewID");
            try
            {
                // Create Instance of Database
                Database theDB = GetDatabase();
                int theRowsAffected = 0;
                // Execute Stored Procedure
                try
                {
                    // Follows the same pattern as DeleteDataView: error 50000 is recorded under
                    // "Token" and the exception continues to the policy; only the id and the user
                    // name are sent.
                    theRowsAffected = theDB.ExecuteNonQuery("p_UnDeleteDataView", pDataViewID, WindowsIdentity.GetCurrent().Name);
                }
                catch (SqlException e)
                {
                    if (e.Number.Equals(50000))
                    {
                        FieldErrors.Set("Token", "DataView has been Modified");
                    }
                    throw;
                }
                Debug.WriteLineIf(TheSwitch.TraceInfo, "Rows Affected = " + theRowsAffected.ToString(), ClassName + ":UnDeleteDataView()");
            }
            catch (Exception e)
            {
                Debug.WriteLineIf(TheSwitch.TraceError, e.Message, ClassName + ":UnDeleteDataView()");
                bool rethrow = ExceptionPolicy.HandleException(e, DefaultExceptionPolicyName);
                if (rethrow)
                    throw;
            }
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", ClassName + ":UnDeleteDataView()");
        }
        # endregion UnDeleteDataView

        # region PurgeDataView
        /// <summary>
        /// Physically Removed Deleted Records That Were Deleted By Calling User
        /// </summary>
        public void PurgeDataViews()
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":PurgeDataViews()");
            try
            {
                // Create Instance of Database
                Database theDB = GetDatabase();
                int theRowsAffected = 0;
                // Execute Stored Procedure
                try
                {
                    // Sends only the caller's user name and no id, so which rows are removed is
                    // decided by the procedure for that user.
                    theRowsAffected = theDB.ExecuteNonQuery("p_PurgeDataViews", WindowsIdentity.GetCurrent().Name);
                }
                catch (SqlException e)
                {
                    if (e.Number.Equals(50000))
                    {
                        // Error 50000 is tagged as a modification conflict in the same way as in
                        // the other write paths, then rethrown to the policy.
                        FieldErrors.Set("Token", "DataView has been Modified");
                    }
                    throw;
                }
                Debug.WriteLineIf(TheSwitch.TraceInfo, "Rows Affected = " + theRowsAffected.ToString(), ClassName + ":PurgeDataViews()");
            }
            catch (Exception e)
            {
                Debug.WriteLineIf(TheSwitch.TraceError, e.Message, ClassName + ":PurgeDataViews()");
                bool rethrow = ExceptionPolicy.HandleException(e, DefaultExceptionPolicyName);
                if (rethrow)
                    throw;
            }
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", ClassName + ":PurgeDataViews()");
        }
        # endregion PurgeDataView

        # region HideDataView
        public void HideDataView(int pDataViewID)
        {
            // Passes false, meaning the record is to be hidden.
            HideShowDataView(pDataViewID, false);
        }
        # endregion HideDataView

        # region ShowDataView
        public void ShowDataView(int pDataViewID)
        {
            // Passes true, meaning the record is to be shown.
            HideShowDataView(pDataViewID, true);
        }
        # endregion ShowDataView

        # region HideShowDataView
        /// <summary>
        /// Marks or Unmarks the DataView record as Hidden
        /// </summary>
        public void HideShowDataView(int pDataViewID, bool pShow)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":HideShowDataView()");
            // Incoming Parameter Validation Here
            ValidationUtils.ArgumentNotNegative(pDataViewID, "pDataViewID");
            try
            {
                // Create Instance of Database
                Database theDB = GetDatabase("DataViewStore");
                // Execute Stored Procedure
                int theRowsAffected = theDB.ExecuteNonQuery("p_HideShowDataView", pDataViewID, pShow, WindowsIdentity.GetCurrent().Name);
                // This path has no special case for error 50000, so every failure here goes
                // straight to the policy and nothing is written to FieldErrors.
                Debug.WriteLineIf(TheSwitch.TraceInfo, "Rows Affected = " + theRowsAffected.ToString(), ClassName + ":HideShowDataView()");
            }
            catch (Exception e)
            {
                Debug.WriteLineIf(TheSwitch.TraceError, e.Message, ClassName + ":HideShowDataView()");
                bool rethrow = ExceptionPolicy.HandleException(e, DefaultExceptionPolicyName);
                if (rethrow)
                    throw;
            }
            // Exit trace for the hide/show path, written only when no exception was rethrown.
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", ClassName + ":HideShowDataView()");
        }
        #endregion HideShowDataView

        #endregion DataView Methods
    }
    #endregion DataView Object
}
