/*
 * Reads, validates and writes application records, and tracks which users are present in an
 * application, all through named stored procedures. Each method gets a Database from the base
 * class and passes values by position to one procedure, tracing through TheSwitch. Any failure
 * goes to the Enterprise Library exception policy, which decides whether to rethrow; when it does
 * not, the method falls through with its default result (null, 0 or nothing). Add and update
 * report bad input through the shared FieldErrors collection and a log entry, not an exception, so
 * callers must check FieldErrors afterwards. GetApplicationByID yields the ModToken that
 * UpdateApplication sends back, and a rejected token surfaces as a "Token" field error.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;			// WindowsIdentity
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using TALNENOR.DOT.Validation;
using TALNENOR.DOT.Util.Database;

namespace TALNENOR.DOT.Model
{
	/// <summary>
	/// Business object for application records; the base class supplies the trace switch, the
	/// connection key, the FieldErrors collection and the default exception policy name.
	/// </summary>
	public class Application : BusinessObjectBase, IApplication
	{
		/// <summary>
		/// Uses the named connection entry. The other constructor takes another connection name
		/// instead; both pass the same trace switch name.
		/// </summary>
		public Application() : base("Application", "1.0", "TALNENOR.DOT.Model.Application.Switch", "TALNENOR.DOT.Model.DBConn")
		{}
		/// <summary>
		/// Same as the parameterless constructor, but reads the connection from the entry the
		/// caller names.
		/// </summary>
		public Application(string pDBConnectionKey) : base("Application", "1.0", "TALNENOR.DOT.Model.Application.Switch", pDBConnectionKey)
		{}

		//
		// Provide basic default search functionality
		//
		public DataSet GetAllApplications()
		{
			// The empty type, empty filter and false are passed straight to the procedure; what
			// they select is decided there.
			return GetAllApplications("", "", false);
		}

		//
		// Provide advanced search functionality
		//
		public DataSet GetAllApplications(string type, string filter, bool showAll)
		{
			System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", this.ClassName + ":GetAllApplications()");
			// This check runs outside the try, so whatever it raises skips the exception policy;
			// filter must also be non-null, since its Length is read here.
			ValidationUtils.ArgumentConditionTrue(filter.Length <= 100, "filter", "SearchFor string max length is 100!");
			DataSet dss = null;

			try
			{
				Database db = GetDatabase();
				// Enterprise Library matches these values to the procedure's parameters by
				// position, so their order must follow the procedure's parameter list.
				dss = db.ExecuteDataSet("p_GetApplications", type, filter, showAll);

				System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Table Count = " + dss.Tables.Count.ToString(), this.ClassName + ":GetAllApplications()");
				// Tables[0] is read without a count check; an empty result lands in the catch
				// below with dss already assigned, so a swallowed error still returns that
				// DataSet.
				System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Row Count = " + dss.Tables[0].Rows.Count.ToString(), this.ClassName + ":GetAllApplications()");
			}
			catch (Exception e)
			{
				System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, e.Message, this.ClassName + ":GetAllApplications()");
				// HandleException returns true when the configured policy asks for a rethrow; the
				// bare throw keeps the original stack trace, and otherwise dss is returned, null
				// if the call itself failed.
				bool rethrow = ExceptionPolicy.HandleException(e, DefaultExceptionPolicyName);
				if (rethrow)
				{
					throw;
				}
			}

			System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", this.ClassName + ":GetAllApplications()");
			return dss;
		}

		//
		// Return an application structure
		//
		public ApplicationData GetApplicationByID(int applicationID)
		{
			System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", this.ClassName + ":GetApplicationByID()");

			ApplicationData aData = null;
			DataSet dss = new DataSet();

			try
			{
				Database db = GetDatabase();
				dss = db.ExecuteDataSet("p_GetApplicationByID", applicationID);

				System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Table Count = " + dss.Tables.Count.ToString(), this.ClassName + ":GetApplicationByID()");
				if (dss.Tables.Count > 0) System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Table[0] Row Count = " + dss.Tables[0].Rows.Count.ToString(), this.ClassName + ":GetApplicationByID()");

				// No table or no row means no such application, and the caller gets null rather
				// than an exception.
				if (dss.Tables.Count <= 0) return null;
				if (dss.Tables[0].Rows.Count <= 0) return null;

				// Defaults for nullable columns: a NULL date becomes the current time, a NULL text
				// column becomes "", and a NULL ParentApplicationID becomes 0.
				DateTime dtAdd = System.DateTime.Now;
				string addByWhom = "";
				DateTime dtMod = System.DateTime.Now;
				string modByWhom = "";
				DateTime dtDel = System.DateTime.Now;
				string delByWhom = "";
				string description = "";
				string appType = "";
				string url = "";
				int parentAppId = 0;
				string adAcct = "";
				string buildPath = "";
				string buildVersion = "";
				string buildDt = "";
				string devPath = "";
				string devUrl = "";
				string devVersion = "";
				string devDt = "";
				string testPath = "";
				string testUrl = "";
				string testVersion = "";
				string testDt = "";
				string prodPath = "";
				string prodUrl = "";
				string prodVersion = "";
				string prodDt = "";
				string maintMsg = "";
				string maintDate = "";
				int rcdState = 0;
				int modToken = 0;
				bool isDeletable = false;

				if (!DatabaseUtils.IsNull(dss.Tables[0].Rows[0]["Description"])) description = dss.Tables[0].Rows[0]["Description"].ToString();
				if (!DatabaseUtils.IsNull(dss.Tables[0].Rows[0]["Type"])) appType = dss.Tables[0].Rows[0]["Type"].ToString();
				if (!DatabaseUtils.IsNull(dss.Tables[0].Rows[0]["URL"])) url = dss.Tables[0].Rows[0]["URL"].ToString();
				// Convert.ToInt32 accepts any numeric column type here, so the parent id need not
				// be stored as a 32-bit int.
				if (!DatabaseUtils.IsNull(dss.Tables[0].Rows[0]["ParentApplicationID"])) parentAppId = Convert.ToInt32(dss.Tables[0].Rows[0]["ParentApplicationID"]);
				if (!DatabaseUtils.IsNull(dss.Tables[0].Rows[0]["ADServiceAccount"])) adAcct = dss.Tables[0].Rows[0]["ADServiceAccount"].ToString();
				if (!DatabaseUtils.IsNull(dss.Tables[0].Rows[0]["BuildPath"])) buildPath = dss.Tables[0].Rows[0]["BuildPath"].ToString();
				if (!DatabaseUtils.IsNull(dss.Tables[0].Rows[0]["BuildVersion"])) buildVersion = dss.Tables[0].Rows[0]["BuildVersion"].ToString();
				// The build and release dates are kept as strings via ToString, unlike the audit
				// dates below, which are converted to DateTime.
				if (!DatabaseUtils.IsNull(dss.Tables[0].Rows[0]["BuildDt"])) buildDt = dss.Tables[0].Rows[0]["BuildDt"].ToString();
				if (!DatabaseUtils.IsNull(dss.Tables[0].Rows[0]["DevPath"])) devPath = dss.Tables[0].Rows[0]["DevPath"].ToString();
				if (!DatabaseUtils.IsNull(dss.Tables[0].Rows[0]["DevURL"])) devUrl = dss.Tables[0].Rows[0]["DevURL"].ToString();
				if (!DatabaseUtils.IsNull(dss.Tables[0].Rows[0]["DevVersion"])) devVersion = dss.Tables[0].Rows[0]["DevVersion"].ToString();
				if (!DatabaseUtils.IsNull(dss.Tables[0].Rows[0]["DevReleaseDt"])) devDt = dss.Tables[0].Rows[0]["DevReleaseDt"].ToString();
				if (!DatabaseUtils.IsNull(dss.Tables[0].Rows[0]["TestPath"])) testPath = dss.Tables[0].Rows[0]["TestPath"].ToString();
				if (!DatabaseUtils.IsNull(dss.Tables[0].Rows[0]["TestURL"])) testUrl = dss.Tables[0].Rows[0]["TestURL"].ToString();
				if (!DatabaseUtils.IsNull(dss.Tables[0].Rows[0]["TestVersion"])) testVersion = dss.Tables[0].Rows[0]["TestVersion"].ToString();
				if (!DatabaseUtils.IsNull(dss.Tables[0].Rows[0]["TestReleaseDt"])) testDt = dss.Tables[0].Rows[0]["TestReleaseDt"].ToString();
				if (!DatabaseUtils.IsNull(dss.Tables[0].Rows[0]["ProductionPath"])) prodPath = dss.Tables[0].Rows[0]["ProductionPath"].ToString();
				if (!DatabaseUtils.IsNull(dss.Tables[0].Rows[0]["ProductionURL"])) prodUrl = dss.Tables[0].Rows[0]["ProductionURL"].ToString();
				if (!DatabaseUtils.IsNull(dss.Tables[0].Rows[0]["ProductionVersion"])) prodVersion = dss.Tables[0].Rows[0]["ProductionVersion"].ToString();
				if (!DatabaseUtils.IsNull(dss.Tables[0].Rows[0]["ProductionReleaseDt"])) prodDt = dss.Tables[0].Rows[0]["ProductionReleaseDt"].ToString();
				if (!DatabaseUtils.IsNull(dss.Tables[0].Rows[0]["MaintMsg"])) maintMsg = dss.Tables[0].Rows[0]["MaintMsg"].ToString();
				if (!DatabaseUtils.IsNull(dss.Tables[0].Rows[0]["MaintDate"])) maintDate = dss.Tables[0].Rows[0]["MaintDate"].ToString();
				// RcdState is read without a null check; Convert.ToInt32 throws
				// InvalidCastException on DBNull, which sends the whole read to the catch block.
				rcdState = Convert.ToInt32(dss.Tables[0].Rows[0]["RcdState"]);
				if (!DatabaseUtils.IsNull(dss.Tables[0].Rows[0]["AddByWhom"])) addByWhom = dss.Tables[0].Rows[0]["AddByWhom"].ToString();
				if (!DatabaseUtils.IsNull(dss.Tables[0].Rows[0]["AddDt"])) dtAdd = Convert.ToDateTime(dss.Tables[0].Rows[0]["AddDt"]);
				if (!DatabaseUtils.IsNull(dss.Tables[0].Rows[0]["ModByWhom"])) modByWhom = dss.Tables[0].Rows[0]["ModByWhom"].ToString();
				if (!DatabaseUtils.IsNull(dss.Tables[0].Rows[0]["ModDt"])) dtMod = Convert.ToDateTime(dss.Tables[0].Rows[0]["ModDt"]);
				if (!DatabaseUtils.IsNull(dss.Tables[0].Rows[0]["DelByWhom"])) delByWhom = dss.Tables[0].Rows[0]["DelByWhom"].ToString();
				if (!DatabaseUtils.IsNull(dss.Tables[0].Rows[0]["DelDt"])) dtDel = Convert.ToDateTime(dss.Tables[0].Rows[0]["DelDt"]);
				// ModToken, IsDeletable and IsLocked are likewise required: a NULL in any of them
				// fails the read instead of defaulting.
				modToken = Convert.ToInt32(dss.Tables[0].Rows[0]["ModToken"]);
				isDeletable = Convert.ToBoolean(dss.Tables[0].Rows[0]["IsDeletable"]);
				bool isLocked = Convert.ToBoolean(dss.Tables[0].Rows[0]["IsLocked"]);

				// Only the id, audit fields, ModToken and deletable flag go through the
				// constructor; everything else is set afterwards through properties.
				aData = new ApplicationData(Convert.ToInt32(dss.Tables[0].Rows[0]["Application_ID"]), addByWhom, dtAdd, modByWhom, dtMod, delByWhom, dtDel, modToken, isDeletable);
				// A NULL Name becomes "" because DBNull.ToString returns an empty string.
				aData.Name = dss.Tables[0].Rows[0]["Name"].ToString();
				aData.Description = description;
				aData.Type = appType;
				aData.URL = url;
				aData.ParentApplicationID = parentAppId;
				aData.ADServiceAccount = adAcct;
				aData.BuildPath = buildPath;
				aData.BuildVersion = buildVersion;
				aData.BuildReleaseDate = buildDt;
				aData.DevPath = devPath;
				aData.DevUrl = devUrl;
				aData.DevVersion = devVersion;
				aData.DevReleaseDate = devDt;
				aData.TestPath = testPath;
				aData.TestUrl = testUrl;
				aData.TestVersion = testVersion;
				aData.TestReleaseDate = testDt;
				aData.ProductionPath = prodPath;
				aData.ProductionUrl = prodUrl;
				aData.ProdVersion = prodVersion;
				aData.ProdReleaseDate = prodDt;
				aData.MaintMsg = maintMsg;
				aData.MaintDate = maintDate;
				aData.RcdState = rcdState;
				aData.IsLocked = isLocked;
			}
			catch (Exception e)
			{
				System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, e.Message, this.ClassName + ":GetApplication()");
				// If the policy swallows the error, aData is returned as it stands: null when the
				// failure came before construction, a partly filled object when it came after.
				bool rethrow = ExceptionPolicy.HandleException(e, DefaultExceptionPolicyName);
				if (rethrow)
				{
					throw;
				}
			}

			return aData;
		}

		public void UpdateApplication(ApplicationData pApplicationData)
		{
			System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", this.ClassName + ":UpdateApplication()");

			// A null argument returns before FieldErrors is cleared, so errors from an earlier
			// call stay visible.
			if (pApplicationData == null) return;
			// Clearing first makes FieldErrors describe only this call's input, which callers read
			// to decide whether the save happened.
			FieldErrors.Clear();
			// Name is required and read without a null check, so a null Name throws outside the
			// try; other fields may be null. Example: Type "ABCDE" has length 5, over 4, so it
			// gets "Length over 4".
			if (pApplicationData.Name.Length == 0 || pApplicationData.Name.Length > 50) FieldErrors.Set("Name", "Length = 0 or > 50");
			if (pApplicationData.Description != null && pApplicationData.Description.Length > 100) FieldErrors.Set("Description", "Length over 100");
			if (pApplicationData.Type != null && pApplicationData.Type.Length > 4) FieldErrors.Set("Type", "Length over 4");
			if (pApplicationData.DevVersion != null && pApplicationData.DevVersion.Length > 20) FieldErrors.Set("DevVersion", "Length over 20");
			if (pApplicationData.TestVersion != null && pApplicationData.TestVersion.Length > 20) FieldErrors.Set("TestVersion", "Length over 20");
			if (pApplicationData.ProdVersion != null && pApplicationData.ProdVersion.Length > 20) FieldErrors.Set("ProdVersion", "Length over 20");
			if (pApplicationData.URL != null && pApplicationData.URL.Length > 200) FieldErrors.Set("URL", "Length over 200");
			if (pApplicationData.ProductionUrl != null && pApplicationData.ProductionUrl.Length > 200) FieldErrors.Set("ProductionUrl", "Length over 200");

			// Example: with Name empty and Type too long, msg becomes "Name - Length = 0 or > 50"
			// and "Type - Length over 4", each ending in a newline.
			if (FieldErrors.Count > 0)
			{
				string msg = "";
				foreach (string field in FieldErrors.Keys)
				{
					msg = msg + field + " - " + FieldErrors[field] + System.Environment.NewLine;
				}
				// Logged as a Warning in the "Field Validation" category with priority 1 and event
				// id 10; no database call is made, and nothing is thrown.
				Logger.Write("Application data field validation failure!" + System.Environment.NewLine + msg, "Field Validation", 1, 10, System.Diagnostics.TraceEventType.Warning, "Application Field Validation");
			}
			else
			{
				try
				{
					Database db = GetDatabase();
					// Only these fields are sent, so changes to the path fields, ADServiceAccount
					// or ParentApplicationID are not saved here. The modifier is the current
					// Windows identity, and ModToken comes last, as read by GetApplicationByID.
					int rowsAffected = db.ExecuteNonQuery(
													"p_UpdateApplication",
													pApplicationData.ID,
													pApplicationData.Name,
													pApplicationData.Description,
													pApplicationData.Type,
													pApplicationData.URL,
													pApplicationData.ProductionUrl,
													pApplicationData.DevVersion,
													pApplicationData.DevReleaseDate,
													pApplicationData.TestVersion,
													pApplicationData.TestReleaseDate,
													pApplicationData.ProdVersion,
													pApplicationData.ProdReleaseDate,
													pApplicationData.MaintMsg,
													pApplicationData.MaintDate,
													pApplicationData.RcdState,
													WindowsIdentity.GetCurrent().Name,
													pApplicationData.ModToken);

					System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Rows Affected = " + rowsAffected.ToString(), this.ClassName + ":UpdateApplication()");
				}
				catch (SqlException sqlEx)
				{
					System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, sqlEx.Message, this.ClassName + ":UpdateApplication()");
					// SQL Server reports 50000 for a RAISERROR with an ad hoc message; here it is
					// recorded as a "Token" field error and swallowed, so the caller sees a
					// conflict through FieldErrors rather than an exception.
					if (sqlEx.Number == 50000)
					{
						FieldErrors.Set("Token", "Application has been Modified");
						return;
					}

					// Any other SQL error goes to the policy; the general catch below does not see
					// a SqlException, because the first matching catch wins.
					bool rethrow = ExceptionPolicy.HandleException(sqlEx, DefaultExceptionPolicyName);
					if (rethrow)
					{
						throw;
					}
				}
				catch (Exception ex)
				{
					System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, this.ClassName + ":UpdateApplication()");
					bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
					if (rethrow)
					{
						throw;
					}
				}
			}
		}

		/// <summary>
		/// The same checks as UpdateApplication, so the two lists of limits must be kept in step
		/// when a column size changes.
		/// </summary>
		public void AddNewApplication(ApplicationData pApplicationData)
		{
			if (pApplicationData == null) return;
			FieldErrors.Clear();
			if (pApplicationData.Name.Length == 0 || pApplicationData.Name.Length > 50) FieldErrors.Set("Name", "Length = 0 or > 50");
			if (pApplicationData.Description != null && pApplicationData.Description.Length > 100) FieldErrors.Set("Description", "Length over 100");
			if (pApplicationData.Type != null && pApplicationData.Type.Length > 4) FieldErrors.Set("Type", "Length over 4");
			if (pApplicationData.DevVersion != null && pApplicationData.DevVersion.Length > 20) FieldErrors.Set("DevVersion", "Length over 20");
			if (pApplicationData.TestVersion != null && pApplicationData.TestVersion.Length > 20) FieldErrors.Set("TestVersion", "Length over 20");
			if (pApplicationData.ProdVersion != null && pApplicationData.ProdVersion.Length > 20) FieldErrors.Set("ProdVersion", "Length over 20");
			if (pApplicationData.URL != null && pApplicationData.URL.Length > 200) FieldErrors.Set("URL", "Length over 200");
			if (pApplicationData.ProductionUrl != null && pApplicationData.ProductionUrl.Length > 200) FieldErrors.Set("ProductionUrl", "Length over 200");

			if (FieldErrors.Count > 0)
			{
				string msg = "";
				foreach (string field in FieldErrors.Keys)
				{
					msg = msg + field + " - " + FieldErrors[field] + System.Environment.NewLine;
				}
				Logger.Write("Application data field validation failure!" + System.Environment.NewLine + msg, "Field Validation", 1, 10, System.Diagnostics.TraceEventType.Warning, "Application Field Validation");
			}
			else
			{
				try
				{
					Database db = GetDatabase();
					// No id, RcdState or ModToken is sent; the procedure receives the editable
					// fields plus the current Windows identity as the creator.
					int rowsAffected = db.ExecuteNonQuery(
													"p_AddApplication",
													pApplicationData.Name,
													pApplicationData.Description,
													pApplicationData.Type,
													pApplicationData.URL,
													pApplicationData.ProductionUrl,
													pApplicationData.DevVersion,
													pApplicationData.DevReleaseDate,
													pApplicationData.TestVersion,
													pApplicationData.TestReleaseDate,
													pApplicationData.ProdVersion,
													pApplicationData.ProdReleaseDate,
													pApplicationData.MaintMsg,
													pApplicationData.MaintDate,
													WindowsIdentity.GetCurrent().Name);

					System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Rows Affected = " + rowsAffected.ToString(), this.ClassName + ":AddNewApplication()");
				}
				catch (Exception ex)
				{
					System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, this.ClassName + ":AddNewApplication()");
					bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
					if (rethrow)
					{
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Soft-delete request that reports a conflict through FieldErrors; FieldErrors is not
		/// cleared first, so older entries remain alongside any new one.
		/// </summary>
		public void DeleteApplication(int applicationID)
		{
			System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", this.ClassName + ":DeleteApplication()");
			try
			{
				Database db = GetDatabase();
				int rowsAffected = 0;

				try
				{
					// The values are the id, the deleting Windows identity and a literal 0, in the
					// procedure's parameter order.
					rowsAffected = db.ExecuteNonQuery("p_DeleteApplication", applicationID, WindowsIdentity.GetCurrent().Name, 0);
					System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Rows Affected = " + rowsAffected.ToString(), this.ClassName + ":DeleteApplication()");
				}
				catch (SqlException sqlEx)
				{
					// Error 50000 is treated as a conflict: the "Token" entry is set and the
					// method returns without rethrowing.
					if (sqlEx.Number == 50000)
					{
						FieldErrors.Set("Token", "Project has been Modified");
						return;
					}

					// If the policy asks for a rethrow, the exception leaves the inner catch and
					// reaches the outer one, which rethrows it without a second pass through the
					// policy.
					bool rethrow = ExceptionPolicy.HandleException(sqlEx, DefaultExceptionPolicyName);
					if (rethrow)
					{
						throw;
					}
				}
			}
			catch (Exception e)
			{
				System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, e.Message, this.ClassName + ":DeleteApplication()");
				// A SqlException was handled by the policy above already.
				if (e is SqlException) throw;
				bool rethrow = ExceptionPolicy.HandleException(e, DefaultExceptionPolicyName);
				if (rethrow)
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Restores a deleted application by id; no Windows identity is passed, and no conflict
		/// code is checked.
		/// </summary>
		public void UnDeleteApplication(int applicationID)
		{
			System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", this.ClassName + ":DeleteApplication()");
			int rowsAffected = 0;
			try
			{
				Database db = GetDatabase();
				// Only the id is sent; any error, including a SqlException, goes straight to the
				// policy.
				rowsAffected = db.ExecuteNonQuery("p_UnDeleteApplication", applicationID);

				System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Rows Affected = " + rowsAffected.ToString(), this.ClassName + ":UnDeleteApplication()");
			}
			catch (Exception e)
			{
				System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, e.Message, this.ClassName + ":UnDeleteApplication()");
				bool rethrow = ExceptionPolicy.HandleException(e, DefaultExceptionPolicyName);
				if (rethrow)
				{
					throw;
				}
			}

			System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Rows Affected = " + rowsAffected.ToString(), this.ClassName + ":UnDeleteApplication()");
		}

		/// <summary>
		/// Returns the procedure's presence rows for an application, or null when a swallowed error
		/// prevented the query.
		/// </summary>
		public DataSet GetUserPresence(int appID)
		{
			System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", this.ClassName + ":GetUserPresence()");
			DataSet dss = null;
			try
			{
				Database db = GetDatabase();
				dss = db.ExecuteDataSet("p_GetUserPresence", appID);
				// Tables[0] is read without a count check; an empty result goes to the catch with
				// dss already set, so it is still returned if the policy swallows the error.
				System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Row Count = " + dss.Tables[0].Rows.Count.ToString(), this.ClassName + ":GetUserPresence()");
			}
			catch (Exception e)
			{
				System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, e.Message, this.ClassName + ":GetUserPresence()");
				bool rethrow = ExceptionPolicy.HandleException(e, DefaultExceptionPolicyName);
				if (rethrow)
				{
					throw;
				}
			}
			System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", this.ClassName + ":GetUserPresence()");
			return dss;
		}

		/// <summary>
		/// Returns the presence count, or 0 when a swallowed error stopped the query.
		/// </summary>
		public int GetUserPresenceCount(int applicationID)
		{
			System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", this.ClassName + ":GetUserPresenceCount()");
			int cnt = 0;
			try
			{
				Database db = GetDatabase();
				// The cast unboxes the first column of the first row, so the procedure must return
				// an int; any other type throws InvalidCastException, and a null result throws
				// NullReferenceException, both handled by the catch below.
				cnt = (int)db.ExecuteScalar("p_GetUserPresenceCount", applicationID);
			}
			catch (Exception e)
			{
				System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, e.Message, this.ClassName + ":GetUserPresenceCount()");
				bool rethrow = ExceptionPolicy.HandleException(e, DefaultExceptionPolicyName);
				if (rethrow)
				{
					throw;
				}
			}
			System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", this.ClassName + ":GetUserPresenceCount()");
			return cnt;
		}

		/// <summary>
		/// Records the user as present in the application, through whatever the update procedure
		/// does with the pair.
		/// </summary>
		public void UpdateUserPresence(string userLogin, int applicationID)
		{
			System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", this.ClassName + ":UpdateUserPresence()");
			try
			{
				Database db = GetDatabase();
				// The application id comes before the login, the reverse of this method's
				// parameters, because values must follow the procedure's parameter order.
				int rowsAffected = db.ExecuteNonQuery("p_UpdateUserPresence", applicationID, userLogin);
				System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Rows Affected = " + rowsAffected.ToString(), this.ClassName + ":UpdateUserPresence()");
			}
			catch (Exception e)
			{
				System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, e.Message, this.ClassName + ":UpdateUserPresence()");
				bool rethrow = ExceptionPolicy.HandleException(e, DefaultExceptionPolicyName);
				if (rethrow)
				{
					throw;
				}
			}
			System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", this.ClassName + ":UpdateUserPresence()");
		}

		/// <summary>
		/// Removes the user's presence row for the application, the counterpart of
		/// UpdateUserPresence.
		/// </summary>
		public void LogoutUser(string userLogin, int applicationID)
		{
			System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", this.ClassName + ":LogoutUser()");
			System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "User = " + userLogin + "  AppID = " + applicationID.ToString(), this.ClassName + ":LogoutUser()");
			try
			{
				Database db = GetDatabase();
				// The id and login are passed in the same order as in UpdateUserPresence; the
				// affected-row count is only traced, so a login with no row passes silently.
				int rowsAffected = db.ExecuteNonQuery("p_DeleteUserPresence", applicationID, userLogin);
				System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Rows Affected = " + rowsAffected.ToString(), this.ClassName + ":LogoutUser()");
			}
			catch (Exception e)
			{
				System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, e.Message, this.ClassName + ":LogoutUser()");
				bool rethrow = ExceptionPolicy.HandleException(e, DefaultExceptionPolicyName);
				if (rethrow)
				{
					throw;
				}
			}
			System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", this.ClassName + ":LogoutUser()");
		}
	}
}
