/*
 * Reads and writes web service records through stored procedures of an Enterprise Library
 * database: list and single-record queries return a DataSet or a WebServiceData, while update,
 * add, delete and undelete send a WebServiceData's fields or an ID back. Each method gets its
 * database from GetDatabase, traces through TheSwitch, and hands unexpected exceptions to the
 * exception-handling policy, rethrowing only when the policy asks. Validation and concurrency
 * failures are not thrown; they are left in the shared FieldErrors collection, so callers must
 * inspect it after UpdateWebService, AddNewWebService or DeleteWebService. An update carries the
 * ModToken that GetWebServiceByID loaded.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Security.Principal;

using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System.Data.SqlClient;

using TALNENOR.DOT.Validation;
using TALNENOR.DOT.Util.Database;

namespace TALNENOR.DOT.Model
{
  /// <summary>
  /// Members used here but not declared in this class, such as ClassName, TheSwitch, GetDatabase,
  /// FieldErrors and DefaultExceptionPolicyName, are inherited from BusinessObjectBase.
  /// </summary>
  public class WebService: BusinessObjectBase, IWebService
  {
    /// <summary> Default Constructor </summary>
    public WebService() : base("WebService", "1.0", "TALNENOR.DOT.Model.WebService.Switch", "TALNENOR.DOT.Model.DBConn") {}

        /// <summary>
        /// Same as the default constructor except that the caller chooses the connection key, the
        /// only base argument that differs.
        /// </summary>
        public WebService(string pDBConnectionKey) : base("WebService", "1.0", "TALNENOR.DOT.Model.WebService.Switch", pDBConnectionKey) { }

        /// <summary>
        /// Unfiltered call with empty type and search text and showAll false; how empty strings are
        /// treated is decided by p_GetWebServices.
        /// </summary>
        public DataSet GetAllWebServices()
    {
      return GetAllWebServices("","",false);
    }

        public DataSet GetAllWebServices(string type, string searchFor, bool showAll)
    {
      Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":GetAllWebServices()");

      // searchFor must not be null, since its Length is read first; more than 100 characters fails
      // the argument check before any database call.
      ValidationUtils.ArgumentConditionTrue(searchFor.Length <= 100, "SearchFor", "SearchFor string max length is 100!");

      // Stays null when the query fails and the policy does not rethrow, so callers can receive
      // null.
      DataSet ds = null;
      try
      {
        Database db = GetDatabase();
        // Enterprise Library binds these values to the procedure's parameters by position, so
        // their order must match the procedure.
        ds = db.ExecuteDataSet("p_GetWebServices", type, searchFor, showAll);

        Debug.WriteLineIf(TheSwitch.TraceInfo, "Table Count = " + ds.Tables.Count.ToString(), ClassName + ":GetAllWebServices()");
        // Assumes at least one result table; if none comes back, this indexing throws and the
        // failure goes through the policy like any database error.
        Debug.WriteLineIf(TheSwitch.TraceInfo, "Row Count = " + ds.Tables[0].Rows.Count.ToString(), ClassName + ":GetAllWebServices()");
      }
      catch (Exception ex)
      {
        Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, ClassName + ":GetAllWebServices()");

        // HandleException returns whether the caller should rethrow; a bare throw keeps the
        // original stack trace.
        bool reThrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);

        if (reThrow)
          throw;
      }
     
      Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", ClassName + ":GetAllWebServices()");
      return ds;
    }

        /// <summary>
        /// Returns null when the query yields no table or no row, or when the policy swallows a
        /// failure that happened before the object was built; only the first row is read.
        /// </summary>
        public WebServiceData GetWebServiceByID(int WebServiceID)
    {
      Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":GetWebServiceByID()");

      WebServiceData webServiceData = null;
      DataSet ds = new DataSet();

      try
      {
        Database db = GetDatabase();
        ds = db.ExecuteDataSet("p_GetWebServiceByID", WebServiceID);

        Debug.WriteLineIf(TheSwitch.TraceInfo, "Table Count = " + ds.Tables.Count.ToString(), ClassName + ":GetWebServiceByID()");
        if (ds.Tables.Count > 0) Debug.WriteLineIf(TheSwitch.TraceInfo, "Table[0] Row Count = " + ds.Tables[0].Rows.Count.ToString(), ClassName + ":GetWebServiceByID()");

        // Both checks are needed: a missing table and an empty table each mean the ID was not
        // found.
        if (ds.Tables.Count <= 0) return null;
        if (ds.Tables[0].Rows.Count <= 0) return null;

        // Fallbacks for DBNull columns: audit dates become the current time and text fields an
        // empty string, so none of these fields comes back null.
        DateTime AddDate = System.DateTime.Now;
        string AddUID = "";
        DateTime ModDate = System.DateTime.Now;
        string ModUID = "";
        DateTime DelDate = System.DateTime.Now;
        string DelUID = "";
        string description = "";
        string type = "";
        string url = "";
        string productionUrl = "";

        string devVersion = "";
        string devReleaseDt = "";

        string testVersion = "";
        string testReleaseDt = "";

        string prodVersion = "";
        string prodReleaseDt = "";

        string maintMsg = "";
        string maintDate = "";
        
        int RcdState = 0;

        int Token = 0;
        bool IsDeletable;

        // Each optional column is copied only when DatabaseUtils.IsNull reports a value; release
        // dates and MaintDate are kept as text produced by ToString of whatever type the column
        // holds.
        if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["Description"])) description = ds.Tables[0].Rows[0]["Description"].ToString();
        if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["Type"])) type = ds.Tables[0].Rows[0]["Type"].ToString();
        if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["URL"])) url = ds.Tables[0].Rows[0]["URL"].ToString();
        if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["ProductionURL"])) productionUrl = ds.Tables[0].Rows[0]["ProductionURL"].ToString();

        if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["DevVersion"])) devVersion = ds.Tables[0].Rows[0]["DevVersion"].ToString();
        if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["DevReleaseDt"])) devReleaseDt = ds.Tables[0].Rows[0]["DevReleaseDt"].ToString();

        if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["TestVersion"])) testVersion = ds.Tables[0].Rows[0]["TestVersion"].ToString();
        if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["TestReleaseDt"])) testReleaseDt = ds.Tables[0].Rows[0]["TestReleaseDt"].ToString();

        if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["ProductionVersion"])) prodVersion = ds.Tables[0].Rows[0]["ProductionVersion"].ToString();
        if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["ProductionReleaseDt"])) prodReleaseDt = ds.Tables[0].Rows[0]["ProductionReleaseDt"].ToString();


        if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["MaintMsg"])) maintMsg = ds.Tables[0].Rows[0]["MaintMsg"].ToString();
        if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["MaintDate"])) maintDate = ds.Tables[0].Rows[0]["MaintDate"].ToString();

        // RcdState, ModToken, IsDeletable and WebService_ID are converted without a null check, so
        // the procedure must return values for them; a DBNull makes the Convert call throw and the
        // failure goes to the policy.
        RcdState = System.Convert.ToInt32(ds.Tables[0].Rows[0]["RcdState"]);

        if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["AddByWhom"])) AddUID = ds.Tables[0].Rows[0]["AddByWhom"].ToString();
        if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["AddDt"])) AddDate = System.Convert.ToDateTime(ds.Tables[0].Rows[0]["AddDt"]);

        if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["ModByWhom"])) ModUID = ds.Tables[0].Rows[0]["ModByWhom"].ToString();
        if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["ModDt"])) ModDate = System.Convert.ToDateTime(ds.Tables[0].Rows[0]["ModDt"]);

        if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["DelByWhom"])) DelUID = ds.Tables[0].Rows[0]["DelByWhom"].ToString();
        if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["DelDt"])) DelDate = System.Convert.ToDateTime(ds.Tables[0].Rows[0]["DelDt"]);

        // The token travels inside the returned object so UpdateWebService can send it back
        // unchanged.
        Token = System.Convert.ToInt32(ds.Tables[0].Rows[0]["ModToken"]);
        IsDeletable = System.Convert.ToBoolean(ds.Tables[0].Rows[0]["IsDeletable"]);

        // ID, audit values, token and deletable flag are readonly and can only be set through this
        // constructor; the other fields are assigned afterward.
        webServiceData = new WebServiceData(System.Convert.ToInt32(ds.Tables[0].Rows[0]["WebService_ID"]), AddUID, AddDate,
                                                             ModUID, ModDate, DelUID, DelDate, Token, IsDeletable);

        // Name skips the null test; DBNull.ToString yields an empty string.
        webServiceData.Name = ds.Tables[0].Rows[0]["Name"].ToString();
        webServiceData.Description = description;
        webServiceData.Type = type;

        webServiceData.URL = url;
        webServiceData.ProductionUrl = productionUrl;
        
        webServiceData.DevVersion = devVersion;
        webServiceData.DevReleaseDate = devReleaseDt;
        
        webServiceData.TestVersion = testVersion;
        webServiceData.TestReleaseDate = testReleaseDt;
        
        webServiceData.ProdVersion = prodVersion;
        webServiceData.ProdReleaseDate = prodReleaseDt;
        
        webServiceData.MaintMsg = maintMsg;
        webServiceData.MaintDate = maintDate;
        webServiceData.RcdState = RcdState;
      }
      catch (Exception ex)
      {
        Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, ClassName + ":GetWebService()");

        bool reThrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);

        if (reThrow)
          throw;
      }

      return webServiceData;
    }


        /// <summary>
        /// Validates, then writes all editable fields through p_UpdateWebService together with the
        /// current Windows user and the ModToken the object was loaded with. It returns normally
        /// both on invalid data and on SQL error 50000, so callers detect these only through
        /// FieldErrors.
        /// </summary>
        public void UpdateWebService(WebServiceData pWebServiceData)
    {
      Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":UpdateWebService()");

      // Validate web service information
      FieldErrors.Clear();
      // Name is required, 1 to 50 characters, and must not be null; the other fields are optional
      // and checked only for maximum length. Example: Name "" and Type "ABCDE" leave two entries,
      // Name and Type, and no database call is made.
      if (pWebServiceData.Name.Length == 0 || pWebServiceData.Name.Length > 50) FieldErrors.Set("Name", "Length = 0 or > 50");
      if (pWebServiceData.Description != null && pWebServiceData.Description.Length > 100) FieldErrors.Set("Description", "Length over 100");
      if (pWebServiceData.Type != null && pWebServiceData.Type.Length > 4) FieldErrors.Set("Type", "Length over 4");
      if (pWebServiceData.DevVersion != null && pWebServiceData.DevVersion.Length > 20) FieldErrors.Set("DevVersion", "Length over 20");
      if (pWebServiceData.TestVersion != null && pWebServiceData.TestVersion.Length > 20) FieldErrors.Set("TestVersion", "Length over 20");
      if (pWebServiceData.ProdVersion != null && pWebServiceData.ProdVersion.Length > 20) FieldErrors.Set("ProdVersion", "Length over 20");
      if (pWebServiceData.URL != null && pWebServiceData.URL.Length > 200) FieldErrors.Set("URL", "Length over 200");
      if (pWebServiceData.ProductionUrl != null && pWebServiceData.ProductionUrl.Length > 200) FieldErrors.Set("ProductionUrl", "Length over 200");
      
      // FieldErrors was cleared at the start, so any entry here comes from this call's checks.
      if (FieldErrors.Count > 0)
      {
        string errors = "";

        foreach (string key in FieldErrors.Keys)
        {
          // One "key - message" line per error, for example "Type - Length over 4".
          errors += key + " - " + FieldErrors[key] + Environment.NewLine;
        }

        // Written with priority 1, event ID 10 and Warning severity under the Field Validation
        // category; nothing is thrown.
        Logger.Write("WebService data field validation failure!" + Environment.NewLine + errors, "Field Validation", 1, 10, TraceEventType.Warning, "WebService Field Validation");

        return;
      }

      try
      {
        Database db = GetDatabase();

        // Values are bound to p_UpdateWebService by position, so a change to the procedure's
        // parameters needs the same change here. RowsAffected is only traced, so an update that
        // touches no row is not reported.
        int RowsAffected = db.ExecuteNonQuery
        (
         "p_UpdateWebService", pWebServiceData.ID, pWebServiceData.Name,
         pWebServiceData.Description, pWebServiceData.Type,
         pWebServiceData.URL, pWebServiceData.ProductionUrl,
         pWebServiceData.DevVersion, pWebServiceData.DevReleaseDate,
         pWebServiceData.TestVersion, pWebServiceData.TestReleaseDate,
         pWebServiceData.ProdVersion, pWebServiceData.ProdReleaseDate,
         pWebServiceData.MaintMsg, pWebServiceData.MaintDate,
         pWebServiceData.RcdState, WindowsIdentity.GetCurrent().Name, pWebServiceData.ModToken   
        );

        Debug.WriteLineIf(TheSwitch.TraceInfo, "Rows Affected = " + RowsAffected.ToString(), ClassName + ":UpdateWebService()");

      }
      catch (SqlException ex)
      {
        Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, ClassName + ":UpdateWebService()");

        // Error 50000 becomes a Token field error saying the record was modified, instead of going
        // to the policy, and the method ends normally; this SqlException catch must stay before
        // the general one to be reached.
        if (ex.Number == 50000)
        {
          FieldErrors.Set("Token", "WebService has been Modified");
        }
        else
        {
          bool reThrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);

          if (reThrow)
            throw;
        }
      }
      catch (Exception ex)
      {
        // Non-SQL failures, for example from GetDatabase, go straight to the policy.
        Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, ClassName + ":UpdateWebService()");

        bool reThrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);

        if (reThrow)
          throw;
      }
    }

        /// <summary>
        /// Applies the same validation rules as UpdateWebService, then inserts through
        /// p_AddWebService. No ID, RcdState or ModToken is sent, the adding user is the current
        /// Windows identity rather than the object's AddByWhom, and the new ID is not returned.
        /// </summary>
        public void AddNewWebService(WebServiceData pWebServiceData)
    {
      // Validate web service information
      FieldErrors.Clear();
      if (pWebServiceData.Name.Length == 0 || pWebServiceData.Name.Length > 50) FieldErrors.Set("Name", "Length = 0 or > 50");
      if (pWebServiceData.Description != null && pWebServiceData.Description.Length > 100) FieldErrors.Set("Description", "Length over 100");
      if (pWebServiceData.Type != null && pWebServiceData.Type.Length > 4) FieldErrors.Set("Type", "Length over 4");
      if (pWebServiceData.DevVersion != null && pWebServiceData.DevVersion.Length > 20) FieldErrors.Set("DevVersion", "Length over 20");
      if (pWebServiceData.TestVersion != null && pWebServiceData.TestVersion.Length > 20) FieldErrors.Set("TestVersion", "Length over 20");
      if (pWebServiceData.ProdVersion != null && pWebServiceData.ProdVersion.Length > 20) FieldErrors.Set("ProdVersion", "Length over 20");
      if (pWebServiceData.URL != null && pWebServiceData.URL.Length > 200) FieldErrors.Set("URL", "Length over 200");
      if (pWebServiceData.ProductionUrl != null && pWebServiceData.ProductionUrl.Length > 200) FieldErrors.Set("ProductionUrl", "Length over 200");

      if (FieldErrors.Count > 0)
      {
        string errors = "";

        foreach (string key in FieldErrors.Keys)
        {
          errors += key + " - " + FieldErrors[key] + Environment.NewLine;
        }

        Logger.Write("WebService data field validation failure!" + Environment.NewLine + errors, "Field Validation", 1, 10, TraceEventType.Warning, "WebService Field Validation");

        return;
      }

      try
      {
        Database db = GetDatabase();

        // The affected row count is discarded, and unlike UpdateWebService every exception, SQL
        // error 50000 included, goes to the policy.
        db.ExecuteNonQuery
        (
         "p_AddWebService", pWebServiceData.Name,
         pWebServiceData.Description, pWebServiceData.Type,
         pWebServiceData.URL, pWebServiceData.ProductionUrl,
         pWebServiceData.DevVersion, pWebServiceData.DevReleaseDate,
         pWebServiceData.TestVersion, pWebServiceData.TestReleaseDate,
         pWebServiceData.ProdVersion, pWebServiceData.ProdReleaseDate,
         pWebServiceData.MaintMsg, pWebServiceData.MaintDate,
         WindowsIdentity.GetCurrent().Name   
        );
      }
      catch (Exception ex)
      {
        Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, ClassName + ":AddNewWebService()");

        bool reThrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);

        if (reThrow)
          throw;
      }
    }

        /// <summary>
        /// Deletes through p_DeleteWebService with the ID, the current Windows user and a fixed
        /// third value of 0. FieldErrors is not cleared here, so entries from an earlier call on
        /// this object remain beside any Token error this call adds.
        /// </summary>
        public void DeleteWebService(int WebServiceID)
    {
      Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":DeleteWebService()");

      try
      {
        Database db = GetDatabase();

        int RowsAffected = 0;
        try
        {
          RowsAffected = db.ExecuteNonQuery
          (
           "p_DeleteWebService", WebServiceID, WindowsIdentity.GetCurrent().Name, 0
          );

          Debug.WriteLineIf(TheSwitch.TraceInfo, "Rows Affected = " + RowsAffected.ToString(), ClassName + ":DeleteWebService()");
        }
        catch (System.Data.SqlClient.SqlException sqlEx)
        {
          // A concurrency error exits early and quietly; any other SQL error goes to the policy
          // here, and the outer handler passes a rethrown one on.
          if (sqlEx.Number == 50000)
          {
            FieldErrors.Set("Token", "Project has been Modified");
            return;
          }
          else
          {
            // If the policy swallows the error, control leaves both try blocks and the method ends
            // normally.
            bool reThrow = ExceptionPolicy.HandleException(sqlEx, DefaultExceptionPolicyName);

            if (reThrow)
              throw;
          }
        }
      }
      catch (Exception ex)
      {
        Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, ClassName + ":DeleteWebService()");
        // A SqlException was handled by the policy above already.
        if (ex is System.Data.SqlClient.SqlException) throw;

        // Reached for non-SQL failures such as one from GetDatabase, which the inner catch does
        // not cover.
        bool reThrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);

        if (reThrow)
          throw;
      }
    }


        /// <summary>
        /// Restores a record through p_UnDeleteWebService with the ID alone; no user name or token
        /// is sent, and FieldErrors is neither cleared nor set.
        /// </summary>
        public void UnDeleteWebService(int WebServiceID)
    {
      Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":DeleteWebService()");

      int RowsAffected = 0;
      try
      {
        Database db = GetDatabase();

        RowsAffected = db.ExecuteNonQuery("p_UnDeleteWebService", WebServiceID);
        Debug.WriteLineIf(TheSwitch.TraceInfo, "Rows Affected = " + RowsAffected.ToString(), ClassName + ":UnDeleteWebService()");
      }
      catch (Exception ex)
      {
        Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, ClassName + ":UnDeleteWebService()");

        bool reThrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);

        if (reThrow)
          throw;
      }
        // Runs after the catch as well, so when the policy swallows a failure it reports 0 rows.
        Debug.WriteLineIf(TheSwitch.TraceInfo, "Rows Affected = " + RowsAffected.ToString(), ClassName + ":UnDeleteWebService()");
    }
  }
}
