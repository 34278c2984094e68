/*
 * Reads, saves and deletes server records through stored procedures on the Enterprise Library
 * Database from GetDatabase, with parameters passed by position. A list comes back as a raw
 * DataSet, and a single record comes back as a ServerData built from the first row, with null
 * columns replaced by defaults. UpdateServer checks field lengths first and reports problems
 * through FieldErrors instead of throwing. AddNewServer uses the same path. Listing and deleting
 * hand failures to the policy named by DefaultExceptionPolicyName, which decides whether the error
 * is rethrown or swallowed.
 */
using System;
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System.Diagnostics;
using System.Security.Principal;

using TALNENOR.DOT.Util;
using TALNENOR.DOT.Util.Database;
using TALNENOR.DOT.Validation;

namespace TALNENOR.DOT.Model
{
    /// <summary>
    /// Summary description for Server.
    /// </summary>
    public class Server : BusinessObjectBase, IServer
    {

        #region Constructor(s)

        /// <summary>
        /// Public constructor. 
        /// </summary>
        public Server()
            : base("Server", "1.0", "TALNENOR.DOT.Model.Server.Switch", "TALNENOR.DOT.Model.DBConn")
        {
        }
        /// <summary>
        /// Public constructor overload.
        /// </summary>
        /// <param name="pDBConnectionKey"></param>
        public Server(string pDBConnectionKey)
            : base("Server", "1.0", "TALNENOR.DOT.Model.Server.Switch", pDBConnectionKey)
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Retrieves all Server codes.
        /// </summary>
        /// <returns>DataSet</returns>
        public DataSet GetAllServers()
        {
            // An empty type and search text with showAll false are passed straight to
            // p_GetServers; what those values select is decided by the procedure.
            return this.GetAllServers("", "", false);
        }


        /// <summary>
        /// Retrieves all Servers with specified search criteria.
        /// </summary>
        /// <param name="type">Type of Server to retrieve</param>
        /// <param name="searchFor">Value to search for.</param>
        /// <param name="showAll">All additional items</param>
        /// <returns>DataSet</returns>
        public DataSet GetAllServers(string type, string searchFor, bool showAll)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":GetAllServers()");

            // The length check runs before any database work. A null searchFor throws
            // NullReferenceException here and never reaches the procedure.
            ValidationUtils.ArgumentConditionTrue(searchFor.Length <= 100, "SearchFor", "SearchFor" +
                " string max length is 100!");

            DataSet ds = null;

            try
            {
                Database db = GetDatabase();
                // ExecuteDataSet matches type, searchFor and showAll to the procedure's parameters
                // by position, so this order must follow the procedure's parameter list.
                ds = db.ExecuteDataSet("p_GetServers", type, searchFor, showAll);

                Debug.WriteLineIf(TheSwitch.TraceInfo, "Table Count = " + ds.Tables.Count.ToString(), ClassName + ":GetAllServers()");
                Debug.WriteLineIf(TheSwitch.TraceInfo, "Row Count = " + ds.Tables[0].Rows.Count.ToString(), ClassName + ":GetAllServers()");
            }
            catch (Exception myEx)
            {
                Debug.WriteLineIf(TheSwitch.TraceError, myEx.Message, ClassName + ":GetAllServers()");
                // HandleException returns true when the policy asks for a rethrow, and throw keeps
                // the original stack. On false the error is swallowed and the method returns ds,
                // which is still null if ExecuteDataSet failed.
                if (ExceptionPolicy.HandleException(myEx, DefaultExceptionPolicyName))
                {
                    throw;
                }
            }

            Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", ClassName + ":GetAllServers()");
            return ds;
        }

        /// <summary>
        /// Selects a Server record by it's primary key value.
        /// </summary>
        /// <param name="serverid">The database record key</param>
        public ServerData GetServerByID(int serverid)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":GetServerByID()");
            ServerData serverData = null;
            DataSet ds = new DataSet();

            try
            {
                Database db = GetDatabase();
                ds = db.ExecuteDataSet("p_GetServerByID", serverid);

                Debug.WriteLineIf(TheSwitch.TraceInfo, "Table Count = " + ds.Tables.Count.ToString(), ClassName + ":GetServerByID()");

                // A result with no tables and a first table with no rows both mean no match, so
                // the caller gets null rather than an exception.
                if (ds.Tables.Count <= 0)
                    return null;
                Debug.WriteLineIf(TheSwitch.TraceInfo, "Table[0] Row Count = " + ds.Tables[0].Rows.Count.ToString(), ClassName + ":GetServerByID()");

                if (ds.Tables[0].Rows.Count <= 0)
                    return null;

                // These are the defaults for null columns: a missing CreatedDate becomes the
                // current time, missing modify and delete dates become DateTime.MinValue, and
                // missing strings become empty.
                DateTime addDate = DateTime.Now;
                string addUID = "";
                DateTime editDate = DateTime.MinValue;
                string editUID = "";
                DateTime delDate = DateTime.MinValue;
                string delUID = "";
                string desc = "";
                string type = "";
                string version = "";
                int rcdState = 1;
                string note = "";
                int token = 0;

                if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["Description"])) desc = ds.Tables[0].Rows[0]["Description"].ToString();
                if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["Type"])) type = ds.Tables[0].Rows[0]["Type"].ToString();
                if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["Version"])) version = ds.Tables[0].Rows[0]["Version"].ToString();
                // RcdState and ModToken are converted without a null check, so a DBNull in either
                // column makes Convert.ToInt32 throw InvalidCastException, which the catch below
                // rethrows.
                rcdState = Convert.ToInt32(ds.Tables[0].Rows[0]["RcdState"]);
                if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["Note"])) note = ds.Tables[0].Rows[0]["Note"].ToString();
                if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["CreatedBy"])) addUID = ds.Tables[0].Rows[0]["CreatedBy"].ToString();
                if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["CreatedDate"])) addDate = Convert.ToDateTime(ds.Tables[0].Rows[0]["CreatedDate"]);
                if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["ModifiedBy"])) editUID = ds.Tables[0].Rows[0]["ModifiedBy"].ToString();
                if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["ModifiedDate"])) editDate = Convert.ToDateTime(ds.Tables[0].Rows[0]["ModifiedDate"]);
                if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["DeletedBy"])) delUID = ds.Tables[0].Rows[0]["DeletedBy"].ToString();
                if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["DeletedDate"])) delDate = Convert.ToDateTime(ds.Tables[0].Rows[0]["DeletedDate"]);
                token = Convert.ToInt32(ds.Tables[0].Rows[0]["ModToken"]);

                // Arguments follow ServerData's constructor order, user then date for each of
                // create, modify and delete. The audit fields are readonly and can only be set
                // there.
                serverData = new ServerData(Convert.ToInt32(ds.Tables[0].Rows[0]["Server_ID"]), addUID, addDate, editUID, editDate, delUID, delDate, token);

                // Name has no null check, but DBNull.ToString returns an empty string, so a null
                // Name becomes empty instead of failing.
                serverData.Name = ds.Tables[0].Rows[0]["Name"].ToString();
                serverData.Description = desc;
                serverData.Type = type;
                serverData.Version = version;
                serverData.RcdState = rcdState;
                serverData.Note = note;
            }
            catch (Exception)
            {

                // Errors are rethrown unchanged; unlike GetAllServers and DeleteServer, no
                // exception policy is applied here.
                throw;
            }

            return serverData;
        }


        /// <summary>
        /// Updates a Server.
        /// </summary>
        /// <param name="pServerData">The Server data object.</param>
        public void UpdateServer(ServerData pServerData)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":UpdateServer()");


            #region Validation

            // FieldErrors is cleared on each call, so afterwards it holds only this call's
            // validation problems or the Token conflict. Callers must check it, since neither case
            // throws.
            FieldErrors.Clear();
            // Name is required and must be 1 to 50 characters, and a null Name throws
            // NullReferenceException. The other text fields may be null and are only limited in
            // length.
            if (!(pServerData.Name.Length > 0 && pServerData.Name.Length <= 50))
                FieldErrors.Set("Name", "Length = 0 or > 50");

            if (pServerData.Description != null && pServerData.Description.Length > 100)
                FieldErrors.Set("Description", "Length over 100");

            if (pServerData.Type != null && pServerData.Type.Length > 4)
                FieldErrors.Set("Type", "Length over 4");

            if (pServerData.Version != null && pServerData.Version.Length > 20)
                FieldErrors.Set("Version", "Length over 20");

            if (pServerData.Note != null && pServerData.Note.Length > 250)
                FieldErrors.Set("Note", "Length over 250");

            // For example, an empty Name and a Type of ABCDE give two entries. Both go into one
            // logged message, and the method returns without calling the database.
            if (FieldErrors.Count > 0)
            {
                string errors = "";

                foreach (string key in FieldErrors.Keys)
                {
                    errors = errors + key + " - " + FieldErrors[key] + System.Environment.NewLine;

                }
                Logger.Write("Server data field validation failure!" + System.Environment.NewLine +
                    errors, "Field Validation", 1, 10, System.Diagnostics.TraceEventType.Warning, "Server Field Validation");
                return;
            }
            #endregion

            try
            {
                Database db = GetDatabase();
                // The user saved is the current Windows identity, not a field of pServerData, and
                // ModToken is sent with the data. rowsAffected is only traced, so a call that
                // changes no rows is not treated as a failure.
                int rowsAffected = db.ExecuteNonQuery("p_AddUpdateServer", pServerData.ID, pServerData.Name, pServerData.Description, pServerData.Type, pServerData.Version, pServerData.RcdState, WindowsIdentity.GetCurrent().Name, pServerData.Note, pServerData.ModToken);
                Debug.WriteLineIf(TheSwitch.TraceInfo, "Rows Affected = " + rowsAffected.ToString(), ClassName + ":UpdateServer()");
            }
            catch (System.Data.SqlClient.SqlException sqlEx)
            {
                Debug.WriteLineIf(TheSwitch.TraceError, sqlEx.Message, ClassName + ":UpdateServer()");
                // SQL Server gives error number 50000 to RAISERROR calls that pass a message text.
                // Any such error here is recorded as a Token field error and the method returns
                // normally, while other SQL errors are rethrown.
                if (sqlEx.Number == 50000)
                {
                    FieldErrors.Set("Token", "Server has been Modified");
                    return;
                }
                else
                {
                    throw;
                }
            }
            catch (Exception myEx)
            {
                Debug.WriteLineIf(TheSwitch.TraceError, myEx.Message, ClassName + ":UpdateServer()");
                throw;
            }

        }


        /// <summary>
        /// Adds a new Server code.
        /// </summary>
        /// <param name="pServerData">The Server code data object.</param>
        public void AddNewServer(ServerData pServerData)
        {
            try
            {
                // Adding reuses UpdateServer unchanged, so the same validation, the same
                // p_AddUpdateServer call and the same FieldErrors reporting apply. Only exceptions
                // reach this catch.
                UpdateServer(pServerData);
            }
            catch (Exception myEx)
            {
                Debug.WriteLineIf(TheSwitch.TraceError, myEx.Message, ClassName + ":AddNewServer()");
                throw;
            }

        }

        /// <summary>
        /// Deletes a Server code by it's primary key value.
        /// </summary>
        /// <param name="serverid">The int to be used as the primary key</param>
        public void DeleteServer(int serverid)
        {

            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":DeleteServer()");
            int rowsAffected = 0;

            try
            {
                Database db = GetDatabase();
                // The key is the only parameter. A zero rowsAffected is traced but not treated as
                // an error.
                rowsAffected = db.ExecuteNonQuery("p_DeleteServer", serverid);

                Debug.WriteLineIf(TheSwitch.TraceInfo, "Rows Affected = " + rowsAffected.ToString(), ClassName + ":DeleteServer()");
            }
            catch (Exception myEx)
            {
                Debug.WriteLineIf(TheSwitch.TraceError, myEx.Message, ClassName + ":DeleteServer()");
                // As in GetAllServers, true rethrows, and false swallows the error so the method
                // returns normally.
                if (ExceptionPolicy.HandleException(myEx, DefaultExceptionPolicyName))
                {
                    throw;
                }
            }
            // When a failure was swallowed, rowsAffected is still 0 and this trace shows 0.
            Debug.WriteLineIf(TheSwitch.TraceInfo, "Rows Affected = " + rowsAffected.ToString(), ClassName + ":DeleteServer()");
        }

        #endregion
    }
}
