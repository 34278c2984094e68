/*
 * Reads and writes service records through stored procedures on a database obtained from the base
 * class's GetDatabase. The list queries check search-string lengths, run a procedure and return
 * its DataSet. GetService copies the first row of its result into a ServiceData. UpdateService and
 * AddNewService check fields and then save through one add-or-update procedure, and DeleteService
 * removes a record by ID. Validation and concurrency problems are reported through the shared
 * FieldErrors collection rather than by exceptions, so callers must check it after saving or
 * deleting; the list queries and DeleteService pass other failures to the configured exception
 * policy, while GetService and UpdateService rethrow them directly.
 */
using System;
using System.Data;

using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;

using TALNENOR.DOT.Util.Database;
using TALNENOR.DOT.Validation;

namespace TALNENOR.DOT.Model
{
	public class Service : BusinessObjectBase, IService
	{
		#region Constructor

		public Service() : base("Service", "1.0", "TALNENOR.DOT.Model.Service.Switch", "TALNENOR.DOT.Model.DBConn")
		{
		}

		/// <summary>
		/// Passes the caller's connection key to the base class in place of the default key.
		/// </summary>
		public Service(string pDBConnectionKey) : base("Service", "1.0", "TALNENOR.DOT.Model.Service.Switch", pDBConnectionKey)
		{
		}

		#endregion Constructor

		public DataSet GetAllServices()
		{
			// Sends empty type and search strings with showAll false; how empty filters are
			// treated is left to the procedure.
			return GetAllServices("", "", false);
		}

		public DataSet GetAllServices(string type, string searchFor, bool showAll)
		{
			System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":GetAllServices()");
            // searchFor must be non-null because its Length is read before any check; a
            // 101-character string fails here before the database is touched.
            ValidationUtils.ArgumentConditionTrue(searchFor.Length <= 100, "SearchFor", "SearchFor string max length is 100!");

			DataSet ds = null;

			try
			{
				Database db = GetDatabase();
                // Enterprise Library matches these values to the procedure's parameters by
                // position, so their order must follow the procedure's signature; the current
                // Windows account name is sent last.
                ds = db.ExecuteDataSet("p_GetAllServices", type, searchFor, showAll, System.Security.Principal.WindowsIdentity.GetCurrent().Name);

				System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Table Count = " + ds.Tables.Count.ToString(), ClassName + ":GetAllServices()");
				// Assumes at least one table; in a debug build the message is built even when
				// TraceInfo is off, so an empty Tables collection throws here and the exception
				// goes to the catch below.
				System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Row Count = " + ds.Tables[0].Rows.Count.ToString(), ClassName + ":GetAllServices()");
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, ClassName + ":GetAllServices()");
				// HandleException applies the named policy and returns whether to rethrow; when it
				// returns false the method goes on and returns ds, which is still null if the
				// query itself failed.
				bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
				if (rethrow)
				{
					throw;
				}
			}

			System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", ClassName + ":GetAllServices()");
			return ds;
		}

		public DataSet GetAllServiceTypes(string codeType, string searchFor, bool showAll)
		{
			System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":GetAllServiceTypes()");
            // This is the same 4-character limit that UpdateService applies to Type, and both
            // codeType and searchFor must be non-null.
            ValidationUtils.ArgumentConditionTrue(codeType.Length <= 4, "codeType", "CodeType string max length is 4!");
            ValidationUtils.ArgumentConditionTrue(searchFor.Length <= 100, "SearchFor", "SearchFor string max length is 100!");

			DataSet ds = null;

			try
			{
				Database db = GetDatabase();
				// Parameters are positional, so the user name coming before showAll here must
				// match p_GetDomCodes, which differs from the GetAllServices order.
				ds = db.ExecuteDataSet("p_GetDomCodes", codeType, searchFor, System.Security.Principal.WindowsIdentity.GetCurrent().Name, showAll);

				System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Table Count = " + ds.Tables.Count.ToString(), ClassName + ":GetAllServiceTypes()");
				System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Row Count = " + ds.Tables[0].Rows.Count.ToString(), ClassName + ":GetAllServiceTypes()");
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, ClassName + ":GetAllServiceTypes()");
				bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
				if (rethrow)
				{
					throw;
				}
			}

			System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", ClassName + ":GetAllServiceTypes()");
			return ds;
		}

		public ServiceData GetService(Int32 Serviceid)
		{
			System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":GetServiceByID()");
			ServiceData myData = null;
			DataSet ds = new DataSet();

			try
			{
				Database db = GetDatabase();
                // No exception policy is used in this method: the catch below only rethrows, so
                // every database or conversion error reaches the caller.
                ds = db.ExecuteDataSet("p_GetServiceByID", Serviceid, System.Security.Principal.WindowsIdentity.GetCurrent().Name);

				System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Table Count = " + ds.Tables.Count.ToString(), ClassName + ":GetServiceByID()");
				if (ds.Tables.Count > 0) System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Table[0] Row Count = " + ds.Tables[0].Rows.Count.ToString(), ClassName + ":GetServiceByID()");
				// With no table or no rows, myData stays null, which is how an unknown ID is
				// reported.
				if ((ds.Tables.Count > 0) && (ds.Tables[0].Rows.Count > 0))
				{
					// These are the values used when a column is null: CreatedDate falls back to
					// the current time, the other dates to DateTime.MinValue and text to empty
					// strings.
					DateTime CreatedDate = DateTime.Now;
					String CreatedBy = "";
					DateTime ModifiedDate = DateTime.MinValue;
					String ModifiedBy = "";
					DateTime DeletedDate = DateTime.MinValue;
					String DeletedBy = "";
					String Type = "";
					String Version = "";
					String Description = "";
					Int32 RcdState = 1;
					String Note = "";
					Int32 Token = 0;

					if (DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["Description"]) == false)
						Description = ds.Tables[0].Rows[0]["Description"].ToString();
					if (DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["Type"]) == false)
						Type = ds.Tables[0].Rows[0]["Type"].ToString();
					if (DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["Version"]) == false)
						Version = ds.Tables[0].Rows[0]["Version"].ToString();
					// RcdState, ModToken and Service_ID are read without a null check, so a DBNull
					// in any of them makes Convert.ToInt32 throw InvalidCastException.
					RcdState = Convert.ToInt32(ds.Tables[0].Rows[0]["RcdState"]);
					if (DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["Note"]) == false)
						Note = ds.Tables[0].Rows[0]["Note"].ToString();
					if (DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["CreatedBy"]) == false)
						CreatedBy = ds.Tables[0].Rows[0]["CreatedBy"].ToString();
					if (DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["CreatedDate"]) == false)
						CreatedDate = Convert.ToDateTime(ds.Tables[0].Rows[0]["CreatedDate"]);
					if (DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["ModifiedBy"]) == false)
						ModifiedBy = ds.Tables[0].Rows[0]["ModifiedBy"].ToString();
					if (DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["ModifiedDate"]) == false)
						ModifiedDate = Convert.ToDateTime(ds.Tables[0].Rows[0]["ModifiedDate"]);
					if (DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["DeletedBy"]) == false)
						DeletedBy = ds.Tables[0].Rows[0]["DeletedBy"].ToString();
					if (DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["DeletedDate"]) == false)
						DeletedDate = Convert.ToDateTime(ds.Tables[0].Rows[0]["DeletedDate"]);
					// The token is kept in ServiceData so it can be sent back to
					// p_AddUpdateService with the edited record.
					Token = Convert.ToInt32(ds.Tables[0].Rows[0]["ModToken"]);

					myData = new ServiceData(Convert.ToInt32(ds.Tables[0].Rows[0]["Service_ID"]),
						CreatedBy, CreatedDate, ModifiedBy, ModifiedDate, DeletedBy, DeletedDate, Token);
					// Name is not null-checked, but DBNull.ToString() yields an empty string.
					myData.Name = ds.Tables[0].Rows[0]["Name"].ToString();
					myData.Description = Description;
					myData.Type = Type;
					myData.Version = Version;
					myData.RcdState = RcdState;
					myData.Note = Note;
				}
			}
			catch
			{
				throw;
			}

			return myData;
		}

		public void UpdateService(ServiceData pServiceData)
		{
			System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":UpdateService()");

			// Cleared first so that FieldErrors after the call describes only this record.
			FieldErrors.Clear();
			// Name must be non-null; an empty or 51-character name is rejected, while null
			// optional fields pass.
			if ((pServiceData.Name.Length == 0) || (pServiceData.Name.Length > 50))
				FieldErrors.Set("Name", "Length = 0 or > 50");
			if (pServiceData.Description != null && pServiceData.Description.Length > 100)
				FieldErrors.Set("Description", "Length over 100");
			if (pServiceData.Type != null && pServiceData.Type.Length > 4)
				FieldErrors.Set("Type", "Length over 4");
			if (pServiceData.Version != null && pServiceData.Version.Length > 20)
				FieldErrors.Set("Version", "Length over 20");
			if (pServiceData.Note != null && pServiceData.Note.Length > 250)
				FieldErrors.Set("Note", "Length over 250");

			// With any field error, the record is only logged as a warning and the method returns
			// normally without saving; callers detect the failure through FieldErrors.Count.
			if (FieldErrors.Count > 0)
			{
				String errors = "";
				foreach (String key in FieldErrors.Keys)
					errors += key + " - " + FieldErrors[key] + System.Environment.NewLine;
				Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("Service data field validation failure!" + System.Environment.NewLine + errors,
					"Field Validation", 1, 10, System.Diagnostics.TraceEventType.Warning, "Service Field Validation");
			}
			else
			{
				try
				{
					Database db = GetDatabase();
					// One procedure serves both adding and updating; arguments are positional, and
					// ModToken is sent along with the record.
					int rows = db.ExecuteNonQuery("p_AddUpdateService",
							pServiceData.ID, pServiceData.Name, pServiceData.Description, pServiceData.Type,
							pServiceData.Version, pServiceData.RcdState, System.Security.Principal.WindowsIdentity.GetCurrent().Name,
							pServiceData.Note, pServiceData.ModToken);

					System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Rows Affected = " + rows.ToString(), ClassName + ":UpdateService()");
				}
				catch (System.Data.SqlClient.SqlException sqlex)
				{
					System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, sqlex.Message, ClassName + ":UpdateService()");
					// 50000 is the number SQL Server gives an error raised with a message text; it
					// becomes a Token field error instead of an exception, and any other SQL error
					// is rethrown.
					if (sqlex.Number == 50000)
						FieldErrors.Set("Token", "Service has been Modified");
					else
						throw;
				}
				catch (Exception ex)
				{
					System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, ClassName + ":UpdateService()");
					throw;
				}
			}
		}

		public void AddNewService(ServiceData pServiceData)
		{
			try
			{
				// Validation, saving and FieldErrors reporting are the same as in UpdateService;
				// this wrapper only adds a trace line before rethrowing.
				UpdateService(pServiceData);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, ClassName + ":AddNewService()");
				throw;
			}
		}

		public void DeleteService(Int32 Serviceid)
		{
			System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":DeleteService()");

			// Stays 0 if the delete fails and the policy swallows the error, and the final trace
			// then reports 0.
			int rows = 0;

			try
			{
				Database db = GetDatabase();
				rows = db.ExecuteNonQuery("p_DeleteService", Serviceid);

				System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Rows Affected = " + rows.ToString(), ClassName + ":DeleteService()");
			}
			catch (System.Data.SqlClient.SqlException sqlex)
			{
				System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, sqlex.Message, ClassName + ":UpdateService()");
				// Number 50000 becomes a field error; any other SqlException goes to the policy.
				if (sqlex.Number == 50000)
				{
					FieldErrors.Set("Token", "Service has been Modified");
					// Returning early skips the closing trace for this case.
					return;
				}
				bool rethrow = ExceptionPolicy.HandleException(sqlex, DefaultExceptionPolicyName);
				if (rethrow)
				{
					throw;
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, ClassName + ":DeleteService()");
				bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
				if (rethrow)
				{
					throw;
				}
			}

			System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Rows Affected = " + rows.ToString(), ClassName + ":DeleteService()");
		}
	}
}
