using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.Security.Principal;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using TALNENOR.DOT.Model;
using TALNENOR.DOT.Util.Database;
using TALNENOR.DOT.Validation;
using TALNENOR.DOT.WRS.Model.Properties;

namespace TALNENOR.DOT.WRS.Model
{
	/// <summary>
	/// Business object that allows WRS Report Parameter data to be accessed from 
	/// the Data Architecture API.  
	/// </summary>
	public class ReportParameter : BusinessObjectBase, IReportParameter
	{
		public ReportParameter()
			: base("ReportParameter", 
			"1.0", 
			"TALNENOR.DOT.WRS.Model.ReportParameter.Switch")
		{
		}

		public ReportParameter(string pDBConnectionKey)
			: base("ReportParameter", 
			"1.0", 
			"TALNENOR.DOT.WRS.Model.ReportParameter.Switch",
			pDBConnectionKey)
		{
		}

		#region IReportParameter Members
		public System.Data.DataTable GetAllReportParametersAsDataTable()
		{
			DataSet ds = GetAllReportParameters("");
			return ds == null ? null : ds.Tables[0];
		}
		public DataSet GetAllReportParameters(string pByWhom)
		{
			return GetAllReportParameters("p_GetAllReportParameters", "", false, pByWhom);
		}

		public DataSet GetAllReportParameters(string pView, string pByWhom)
		{
			return GetAllReportParameters(pView, "", false, pByWhom);
		}

		public DataSet GetAllReportParameters(string pView, string pSearchFor, string pByWhom)
		{
			return GetAllReportParameters(pView, pSearchFor, false, pByWhom);
		}
		/// <summary>
		/// Every overload lands here with report ID 0; whether 0 means "all reports" is decided by
		/// the stored procedure, not by this class.
		/// </summary>
		public DataSet GetAllReportParameters(string pView, string pSearchFor, bool pShowAll, string pByWhom)
		{
			return GetAllReportParametersByReportID(pView, 0, pSearchFor, pShowAll, pByWhom);
		}

		public DataSet GetAllReportParametersByReportID(string pView, int pReportID, string pByWhom)
		{
			return GetAllReportParametersByReportID(pView, pReportID, "", false, pByWhom);
		}
		public DataSet GetAllReportParametersByReportID(string pView, int pReportID, string pSearchFor, string pByWhom)
		{
			return GetAllReportParametersByReportID(pView, pReportID, pSearchFor, false, pByWhom);
		}
		public DataSet GetAllReportParametersByReportID(int pReportID)
		{
			return GetAllReportParametersByReportID("p_GetAllReportParameters", pReportID, "", false, "");
		}
		/// <summary>
		/// Stored procedure parameters are bound by name, so the names Report_ID, SearchFor, ByWhom
		/// and ShowAll must match the procedure's declared parameters exactly.
		/// </summary>
		public DataSet GetAllReportParametersByReportID(string pView, int pReportID, string pSearchFor, bool pShowAll, string pByWhom)
		{
			string strMethodName = ClassName + ":GetAllReportParameters()";
			Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", strMethodName);

			// Validation.
			ValidationUtils.ArgumentConditionTrue(
				pSearchFor.Length <= 100,
				"SearchFor",
				"SearchFor string max length is 100!");

			// The length check runs before this fallback, and a null pSearchFor throws there
			// before any database work, so callers must pass an empty string rather than null.
			if (String.IsNullOrEmpty(pView))
			{
				pView = "p_GetAllReportParameters";
			}
			// Stays null when the exception policy swallows a failure, so callers can receive null
			// instead of a DataSet.
			DataSet dsReportParams = null;
			try
			{
				Database db = GetDatabase();
				DbCommand dbCommand = db.GetStoredProcCommand(pView);
				db.AddInParameter(
					dbCommand, "Report_ID", DbType.Int32, pReportID);
				db.AddInParameter(
					dbCommand, "SearchFor", DbType.String, pSearchFor);
				db.AddInParameter(
					dbCommand, "ByWhom", DbType.String, pByWhom);
				db.AddInParameter(
					dbCommand, "ShowAll", DbType.Boolean, pShowAll);

				// Execute the stored procedure.
				dsReportParams = db.ExecuteDataSet(dbCommand);

				Debug.WriteLineIf(
					TheSwitch.TraceInfo,
					"Table Count = " + dsReportParams.Tables.Count,
					strMethodName);
				// This reads Tables[0] without checking the count, so a procedure that returns no
				// result set throws here and goes through the exception policy.
				Debug.WriteLineIf(
					TheSwitch.TraceInfo,
					"Table[0] Row Count = " + dsReportParams.Tables[0].Rows.Count,
					strMethodName);
			}
			catch (Exception e)
			{
				Debug.WriteLineIf(TheSwitch.TraceError, e.Message, strMethodName);
				// The exception is rethrown only when the configured policy asks for it; otherwise
				// execution falls through and returns whatever was assigned, possibly null.
				if (ExceptionPolicy.HandleException(e, DefaultExceptionPolicyName))
				{
					throw;
				}
			}
			Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", strMethodName);
			return dsReportParams;
		}

		public ReportParameterData GetReportParameter(Int32 pReportParamID)
		{
			return GetReportParameter(pReportParamID, "");
		}

		/// <summary>
		/// Returns null when no row is found or when the exception policy swallows an error, so
		/// callers must check for null.
		/// </summary>
		public ReportParameterData GetReportParameter(Int32 pReportParamID, string pByWhom)
		{
			string strMethodName = ClassName + ":GetReportParameter()";
			Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", strMethodName);
			DataSet dsReportParams = null;
			ReportParameterData reportParamData = null;
			try
			{
				Database db = GetDatabase();
				string storedProcName = "p_GetReportParameter";
				DbCommand dbCommand = db.GetStoredProcCommand(storedProcName);

				db.AddInParameter(
					dbCommand, "ReportParameter_ID", DbType.Int32, pReportParamID);
				db.AddInParameter(
					dbCommand, "ByWhom", DbType.String, pByWhom);

				// Execute the stored procedure.
				dsReportParams = db.ExecuteDataSet(dbCommand);

				Debug.WriteLineIf(
					TheSwitch.TraceInfo,
					"Table Count = " + dsReportParams.Tables.Count,
					strMethodName);
				// Tables[0] is read only when there is one, so an empty result set reaches the
				// emptiness check below and returns null.
				if (dsReportParams.Tables.Count > 0) Debug.WriteLineIf(
					TheSwitch.TraceInfo,
					"Table[0] Row Count = " + dsReportParams.Tables[0].Rows.Count,
					strMethodName);
				if (dsReportParams.Tables.Count <= 0)
				{
					return null;
				}
				if (dsReportParams.Tables[0].Rows.Count <= 0)
				{
					return null;
				}
				// These defaults stand in for database NULLs; a NULL date becomes the current time
				// rather than a sentinel value, so it cannot be told apart from a real timestamp.
				Int32 reportParamID = 0;
				DateTime addDt = DateTime.Now;
				string addBy = "";
				DateTime modDt = DateTime.Now;
				string modBy = "";
				DateTime delDt = DateTime.Now;
				string delBy = "";
				Int32 modToken = 0;
				bool bIsDeletable = true;

				reportParamID = Convert.ToInt32(dsReportParams.Tables[0].Rows[0]["ReportParameter_ID"]);
				if (!DatabaseUtils.IsNull(dsReportParams.Tables[0].Rows[0]["AddDt"]))
				{
					addDt = Convert.ToDateTime(dsReportParams.Tables[0].Rows[0]["AddDt"]);
				}
				if (!DatabaseUtils.IsNull(dsReportParams.Tables[0].Rows[0]["AddByWhom"]))
				{
					addBy = dsReportParams.Tables[0].Rows[0]["AddByWhom"].ToString();
				}
				if (!DatabaseUtils.IsNull(dsReportParams.Tables[0].Rows[0]["ModDt"]))
				{
					modDt = Convert.ToDateTime(dsReportParams.Tables[0].Rows[0]["ModDt"]);
				}
				if (!DatabaseUtils.IsNull(dsReportParams.Tables[0].Rows[0]["ModByWhom"]))
				{
					modBy = dsReportParams.Tables[0].Rows[0]["ModByWhom"].ToString();
				}
				if (!DatabaseUtils.IsNull(dsReportParams.Tables[0].Rows[0]["DelDt"]))
				{
					delDt = Convert.ToDateTime(dsReportParams.Tables[0].Rows[0]["DelDt"]);
				}
				if (!DatabaseUtils.IsNull(dsReportParams.Tables[0].Rows[0]["DelByWhom"]))
				{
					delBy = dsReportParams.Tables[0].Rows[0]["DelByWhom"].ToString();
				}
				if (!DatabaseUtils.IsNull(dsReportParams.Tables[0].Rows[0]["ModToken"]))
				{
					modToken = Convert.ToInt32(dsReportParams.Tables[0].Rows[0]["ModToken"]);
				}
				if (!DatabaseUtils.IsNull(dsReportParams.Tables[0].Rows[0]["IsDeletable"]))
				{
					bIsDeletable = Convert.ToBoolean(dsReportParams.Tables[0].Rows[0]["IsDeletable"]);
				}
				// Audit fields and ModToken are readonly on the data class, so they can only be
				// set through this constructor.
				ReportParameterData lReportParamData = new ReportParameterData(reportParamID, addDt, addBy, modDt, modBy, delDt, delBy, modToken, bIsDeletable);

				DataRow row = dsReportParams.Tables[0].Rows[0];
				lReportParamData.ReportID = Convert.ToInt32(row["Report_ID"]);
				// Unlike the audit columns, these columns have no null check; a NULL in an Int32
				// column makes Convert throw, while a NULL string column becomes an empty string.
				lReportParamData.ParentParameterID = Convert.ToInt32(row["Parent_Param_ID"]);
				lReportParamData.Name = row["Name"].ToString();
				lReportParamData.Label = row["Label"].ToString();
				lReportParamData.UnCheckedLabel = row["UncheckedLabel"].ToString();
				lReportParamData.InputControlType = row["InputControlType"].ToString();
				lReportParamData.DataType = row["DataType"].ToString();
				lReportParamData.RowSequence = Convert.ToInt32(row["RowSequence"]);
				lReportParamData.ColSequence = Convert.ToInt32(row["ColSequence"]);
				lReportParamData.SQLString = row["SQLString"].ToString();
				lReportParamData.ParamConnectionString = row["ConnectionString"].ToString();
				lReportParamData.DefaultValue = row["DefaultValue"].ToString();

				lReportParamData.RecordState =
					Convert.ToInt32(dsReportParams.Tables[0].Rows[0]["RcdState"]);

				// Return the data class.
				reportParamData = lReportParamData;
			}
			catch (Exception e)
			{
				Debug.WriteLineIf(TheSwitch.TraceError, e.Message, strMethodName);
				if (ExceptionPolicy.HandleException(e, DefaultExceptionPolicyName))
				{
					throw;
				}
			}
			Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", strMethodName);
			return reportParamData;
		}

		/// <summary>
		/// Validation errors stop the call before any database work; callers learn about them only
		/// by checking FieldErrors afterwards, since nothing is thrown.
		/// </summary>
		public void AddReport(ReportParameterData pReportData, string ByWhom)
		{
			string strMethodName = ClassName + ":AddReport()";
			Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", strMethodName);
			// Call the field validation method on the business data object.
			pReportData.ValidateAllFields();

			// Copy the field errors found (if any) to this class.
			FieldErrors = new NameValueCollection(pReportData.FieldErrors);

			if (FieldErrors.Count > 0)
			{
				LogFieldErrors("Report Data Field Validation Failure!");
			}
			else
			{
				try
				{
					// Create the database and stored procedure access objects.
					Database db = GetDatabase();

					string storedProcName = "p_InsertReportParameter";
					DbCommand dbCommand = db.GetStoredProcCommand(storedProcName);

					// Command should include a return value variable.
					DbParameter returnValue = dbCommand.CreateParameter();
					// The return-value parameter must be added before the inputs so that
					// ReturnValue direction binds to the procedure's RETURN status.
					returnValue.ParameterName = "ReturnCode";
					returnValue.DbType = DbType.Int32;
					returnValue.Direction = ParameterDirection.ReturnValue;
					dbCommand.Parameters.Add(returnValue);

					// Parameters should also include an out parameter for the DB Table ID.
					// This will provide the DAO code with the ID of the primary key inserted
					// in the table from the auto-incrementing index.

					// Add required input parameters.
					db.AddInParameter(dbCommand, "ReportID", DbType.Int32, pReportData.ReportID);
					db.AddInParameter(dbCommand, "Name", DbType.String,
						pReportData.Name);
					db.AddInParameter(dbCommand, "Description", DbType.String,
						pReportData.Label);
					// Only ReportID, Name, Label (sent as Description) and ByWhom reach the procedure;
					// the other parameter fields are not written by this insert.
					db.AddInParameter(dbCommand, "ByWhom", DbType.String, ByWhom);

					db.AddOutParameter(dbCommand, "RowsUpdated", DbType.Int32, 0);

					// Add output parameters.
					db.AddOutParameter(dbCommand, "InsertedID", DbType.Int32, 0);

					// Execute the stored procedure.
					db.ExecuteNonQuery(dbCommand);

					// Gather return values.
					// The return code is only traced, never checked, so a non-zero status from the
					// procedure does not stop the call.
					Int32 retVal = Convert.ToInt32(returnValue.Value);

					Debug.WriteLineIf(TheSwitch.TraceInfo,
						"ReturnCode = " + retVal,
						strMethodName);

					// Get the number of rows updated.
					Int32 cntRowsUpdated =
						Convert.ToInt32(db.GetParameterValue(dbCommand, "RowsUpdated"));

					Debug.WriteLineIf(TheSwitch.TraceInfo, "Rows Updated = " +
						cntRowsUpdated, strMethodName);

					// Assign the inserted ID to the pass in data object.
					pReportData.ID =
						Convert.ToInt32(db.GetParameterValue(dbCommand, "InsertedID"));

				}
					// This is an exception that the stored procedure raised in the database.
				catch (SqlException sqlException)
				{
					Debug.WriteLineIf(TheSwitch.TraceError, sqlException.Message, strMethodName);
					// SQL Server reserves error numbers from 50000 upward for user-defined
					// RAISERROR messages. Those are treated as business errors stored in
					// FieldErrors under the number; lower numbers are system errors sent to the
					// exception policy.
					if (sqlException.Number < 50000)
					{
						if (ExceptionPolicy.HandleException(sqlException, DefaultExceptionPolicyName))
						{
							throw;
						}
					}
					else
					{
						// Custom DB Error.
						FieldErrors.Set(sqlException.Number.ToString(CultureInfo.CurrentCulture), sqlException.Message);
						// Returning here skips the exit trace, and the caller sees the error only
						// through FieldErrors.
						return;
					}

				}
				catch (Exception e)
				{
					Debug.WriteLineIf(TheSwitch.TraceError, e.Message, strMethodName);
					if (ExceptionPolicy.HandleException(e, DefaultExceptionPolicyName))
					{
						throw;
					}
				}
				Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", strMethodName);
			}
		}
		/// <summary>
		/// ModToken is passed so the procedure can reject changes made against a stale copy of the
		/// row; any such rejection raised as a custom error ends up in FieldErrors.
		/// </summary>
		public void UpdateReport(ReportParameterData pReportData, string ByWhom)
		{
			string strMethodName = ClassName + ":UpdateReport()";
			Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", strMethodName);
			// Call the field validation method on the business data object.
			pReportData.ValidateAllFields();

			// Copy the field errors found (if any) to this class.
			FieldErrors = new NameValueCollection(pReportData.FieldErrors);

			if (FieldErrors.Count > 0)
			{
				LogFieldErrors("Report Data Field Validation Failure!");
			}
			else
			{
				try
				{
					// Create the database and stored procedure access objects.
					Database db = GetDatabase();

					string storedProcName = "p_UpdateReportParameter";
					DbCommand dbCommand = db.GetStoredProcCommand(storedProcName);

					// Command should include a return value variable.
					DbParameter returnValue = dbCommand.CreateParameter();
					returnValue.ParameterName = "ReturnCode";
					returnValue.DbType = DbType.Int32;
					returnValue.Direction = ParameterDirection.ReturnValue;
					dbCommand.Parameters.Add(returnValue);

					// Add required input parameters.
					db.AddInParameter(dbCommand, "ReportParameterID", DbType.Int32,
						pReportData.ID);
					db.AddInParameter(dbCommand, "Name", DbType.String,
						pReportData.Name);
					db.AddInParameter(dbCommand, "Description", DbType.String,
						pReportData.Label);

					db.AddInParameter(dbCommand, "ByWhom", DbType.String,
						ByWhom);
					// The token comes from the value loaded by GetReportParameter; an object built
					// with the parameterless constructor sends 0.
					db.AddInParameter(dbCommand, "ModToken", DbType.Int32,
						pReportData.ModToken);

					db.AddOutParameter(dbCommand, "RowsUpdated", DbType.Int32, 0);

					// Execute the stored procedure.
					db.ExecuteNonQuery(dbCommand);

					// Gather return values.
					Int32 retVal = Convert.ToInt32(returnValue.Value);

					Debug.WriteLineIf(TheSwitch.TraceInfo,
						"ReturnCode = " + retVal,
						strMethodName);

					// Get the number of rows updated.
					Int32 cntRowsUpdated =
						Convert.ToInt32(db.GetParameterValue(dbCommand, "RowsUpdated"));

					Debug.WriteLineIf(TheSwitch.TraceInfo, "Rows Updated = " +
						cntRowsUpdated, strMethodName);
				}
					// This is an exception that the stored procedure raised in the database.
				catch (SqlException sqlException)
				{
					Debug.WriteLineIf(TheSwitch.TraceError, sqlException.Message, strMethodName);
					if (sqlException.Number < 50000)
					{
						if (ExceptionPolicy.HandleException(sqlException, DefaultExceptionPolicyName))
						{
							throw;
						}
					}
					else
					{
						// Custom DB Error.
						FieldErrors.Set(sqlException.Number.ToString(CultureInfo.CurrentCulture), sqlException.Message);
						return;
					}

				}
				catch (Exception e)
				{
					Debug.WriteLineIf(TheSwitch.TraceError, e.Message, strMethodName);
					if (ExceptionPolicy.HandleException(e, DefaultExceptionPolicyName))
					{
						throw;
					}
				}
				Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", strMethodName);
			}
		}
		/// <summary>
		/// No field validation runs here. FieldErrors is emptied first, so errors from an earlier
		/// call on this instance are gone.
		/// </summary>
		public void DeleteReport(ReportParameterData pReportData, string ByWhom)
		{
			string strMethodName = ClassName + ":DeleteReport()";
			Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", strMethodName);
			FieldErrors.Clear();
			try
			{
				// Create the database and stored procedure access objects.
				Database db = GetDatabase();

				string storedProcName = "p_DeleteReportParameter";
				DbCommand dbCommand = db.GetStoredProcCommand(storedProcName);

				// Command should include a return value variable.
				DbParameter returnValue = dbCommand.CreateParameter();
				returnValue.ParameterName = "ReturnCode";
				returnValue.DbType = DbType.Int32;
				returnValue.Direction = ParameterDirection.ReturnValue;
				dbCommand.Parameters.Add(returnValue);

				// Add required input parameters.
				db.AddInParameter(dbCommand, "ReportParameterID", DbType.Int32,
					pReportData.ID);
				db.AddInParameter(dbCommand, "ByWhom", DbType.String,
					ByWhom);
				db.AddInParameter(dbCommand, "ModToken", DbType.Int32,
					pReportData.ModToken);

				db.AddOutParameter(dbCommand, "RowsUpdated", DbType.Int32, 0);
				// Execute the stored procedure.
				db.ExecuteNonQuery(dbCommand);

				// Gather return values.
				Int32 retVal = Convert.ToInt32(returnValue.Value);

				Debug.WriteLineIf(TheSwitch.TraceInfo,
					"ReturnCode = " + retVal,
					strMethodName);

				// Get the number of rows updated.
				Int32 cntRowsUpdated =
					Convert.ToInt32(db.GetParameterValue(dbCommand, "RowsUpdated"));

				Debug.WriteLineIf(TheSwitch.TraceInfo, "Rows Updated = " +
					cntRowsUpdated, strMethodName);
			}
				// This is an exception that the stored procedure raised in the database.
			catch (SqlException sqlException)
			{
				Debug.WriteLineIf(TheSwitch.TraceError, sqlException.Message, strMethodName);
				if (sqlException.Number < 50000)
				{
					if (ExceptionPolicy.HandleException(sqlException, DefaultExceptionPolicyName))
					{
						throw;
					}
				}
				else
				{
					// Custom DB Error.
					FieldErrors.Set(sqlException.Number.ToString(CultureInfo.CurrentCulture), sqlException.Message);
					return;
				}

			}
			catch (Exception e)
			{
				Debug.WriteLineIf(TheSwitch.TraceError, e.Message, strMethodName);
				if (ExceptionPolicy.HandleException(e, DefaultExceptionPolicyName))
				{
					throw;
				}
			}
			Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", strMethodName);
		}
		/// <summary>
		/// Only the ID and caller are sent; unlike DeleteReport, no ModToken is passed.
		/// </summary>
		public void UnDeleteReport(Int32 pReportParamID, string ByWhom)
		{
			string strMethodName = ClassName + ":UnDeleteReport()";
			Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", strMethodName);
			FieldErrors.Clear();
			try
			{
				// Create the database and stored procedure access objects.
				Database db = GetDatabase();

				string storedProcName = "p_UnDeleteReportParameter";
				DbCommand dbCommand = db.GetStoredProcCommand(storedProcName);

				// Command should include a return value variable.
				DbParameter returnValue = dbCommand.CreateParameter();
				returnValue.ParameterName = "ReturnCode";
				returnValue.DbType = DbType.Int32;
				returnValue.Direction = ParameterDirection.ReturnValue;
				dbCommand.Parameters.Add(returnValue);

				// Add required input parameters.
				db.AddInParameter(dbCommand, "ReportParameterID", DbType.Int32,
					pReportParamID);
				db.AddInParameter(dbCommand, "ByWhom", DbType.String,
					ByWhom);

				db.AddOutParameter(dbCommand, "RowsUpdated", DbType.Int32, 0);

				// Execute the stored procedure.
				db.ExecuteNonQuery(dbCommand);

				// Gather return values.
				Int32 retVal = Convert.ToInt32(returnValue.Value);

				Debug.WriteLineIf(TheSwitch.TraceInfo,
					"ReturnCode = " + retVal,
					strMethodName);

				// Get the number of rows updated.
				Int32 cntRowsUpdated =
					Convert.ToInt32(db.GetParameterValue(dbCommand, "RowsUpdated"));

				Debug.WriteLineIf(TheSwitch.TraceInfo, "Rows Updated = " +
					cntRowsUpdated, strMethodName);
			}
				// This is an exception that the stored procedure raised in the database.
			catch (SqlException sqlException)
			{
				Debug.WriteLineIf(TheSwitch.TraceError, sqlException.Message, strMethodName);
				if (sqlException.Number < 50000)
				{
					if (ExceptionPolicy.HandleException(sqlException, DefaultExceptionPolicyName))
					{
						throw;
					}
				}
				else
				{
					// Custom DB Error.
					FieldErrors.Set(sqlException.Number.ToString(CultureInfo.CurrentCulture), sqlException.Message);
					return;
				}

			}
			catch (Exception e)
			{
				Debug.WriteLineIf(TheSwitch.TraceError, e.Message, strMethodName);
				if (ExceptionPolicy.HandleException(e, DefaultExceptionPolicyName))
				{
					throw;
				}
			}
			Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", strMethodName);
		}
		/// <summary>
		/// Returns the new parameter's ID, or -1 when the procedure raised a custom error or the policy
		/// swallowed an exception; callers should treat -1 as "no copy made".
		/// </summary>
		public Int32 DuplicateReport(ReportParameterData pReportData, string ByWhom)
		{
			string strMethodName = ClassName + ":DuplicateReport()";
			Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", strMethodName);
			FieldErrors.Clear();
			Int32 newReportParamID = -1;
			try
			{
				// Create the database and stored procedure access objects.
				Database db = GetDatabase();

				string storedProcName = "p_DuplicateReportParameter";
				DbCommand dbCommand = db.GetStoredProcCommand(storedProcName);

				// Command should include a return value variable.
				DbParameter returnValue = dbCommand.CreateParameter();
				returnValue.ParameterName = "ReturnCode";
				returnValue.DbType = DbType.Int32;
				returnValue.Direction = ParameterDirection.ReturnValue;
				dbCommand.Parameters.Add(returnValue);

				// Add required input parameters.
				db.AddInParameter(dbCommand, "ReportParameterID", DbType.Int32,
					pReportData.ID);
				db.AddInParameter(dbCommand, "ModToken", DbType.Int32,
					pReportData.ModToken);
				db.AddInParameter(dbCommand, "ByWhom", DbType.String,
					ByWhom);
				// Name and Label become the name and description of the copy.
				db.AddInParameter(dbCommand, "NewProjName", DbType.String,
					pReportData.Name);
				db.AddInParameter(dbCommand, "NewProjDescr", DbType.String,
					pReportData.Label);

				db.AddOutParameter(dbCommand, "InsertedReportID", DbType.Int32, 0);
				db.AddOutParameter(dbCommand, "ReportRowsAdded", DbType.Int32, 0);
				db.AddOutParameter(dbCommand, "RoomRowsAdded", DbType.Int32, 0);
				db.AddOutParameter(dbCommand, "EquipmentRowsAdded", DbType.Int32, 0);
				// Execute the stored procedure.
				db.ExecuteNonQuery(dbCommand);

				// Gather return values.
				Int32 retVal = Convert.ToInt32(returnValue.Value);

				Debug.WriteLineIf(TheSwitch.TraceInfo,
					"ReturnCode = " + retVal,
					strMethodName);

				// Read before the row counts so the new ID is already set even if a later
				// conversion fails.
				newReportParamID = Convert.ToInt32(db.GetParameterValue(dbCommand, "InsertedReportID"));
				Debug.WriteLineIf(TheSwitch.TraceInfo, "NewReportID = " + newReportParamID, strMethodName);

				// Get the number of rows added.
				Int32 cntReportRowsAdded = Convert.ToInt32(db.GetParameterValue(dbCommand, "ReportRowsAdded"));
				Debug.WriteLineIf(TheSwitch.TraceInfo, "Report Rows Added = " + cntReportRowsAdded, strMethodName);

				Int32 cntRoomRowsAdded = Convert.ToInt32(db.GetParameterValue(dbCommand, "RoomRowsAdded"));
				Debug.WriteLineIf(TheSwitch.TraceInfo, "Room Rows Added = " + cntRoomRowsAdded, strMethodName);

				Int32 cntEquipmentRowsAdded = Convert.ToInt32(db.GetParameterValue(dbCommand, "EquipmentRowsAdded"));
				Debug.WriteLineIf(TheSwitch.TraceInfo, "Equipment Rows Added = " + cntEquipmentRowsAdded, strMethodName);
			}
				// This is an exception that the stored procedure raised in the database.
			catch (SqlException sqlException)
			{
				Debug.WriteLineIf(TheSwitch.TraceError, sqlException.Message, strMethodName);
				if (sqlException.Number < 50000)
				{
					if (ExceptionPolicy.HandleException(sqlException, DefaultExceptionPolicyName))
					{
						throw;
					}
				}
				else
				{
					// Custom DB Error.
					FieldErrors.Set(sqlException.Number.ToString(CultureInfo.CurrentCulture), sqlException.Message);
					return newReportParamID;
				}

			}
			catch (Exception e)
			{
				Debug.WriteLineIf(TheSwitch.TraceError, e.Message, strMethodName);
				if (ExceptionPolicy.HandleException(e, DefaultExceptionPolicyName))
				{
					throw;
				}
			}
			Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", strMethodName);
			return newReportParamID;
		}
		/// <summary>
		/// ByWhom is the only input; the scope of what gets purged is decided entirely by the
		/// stored procedure.
		/// </summary>
		public void PurgeReports(string ByWhom)
		{
			string strMethodName = ClassName + ":PurgeReports()";
			Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", strMethodName);
			FieldErrors.Clear();
			try
			{
				// Create the database and stored procedure access objects.
				Database db = GetDatabase();

				string storedProcName = "p_PurgeReportParameters";
				DbCommand dbCommand = db.GetStoredProcCommand(storedProcName);

				// Command should include a return value variable.
				DbParameter returnValue = dbCommand.CreateParameter();
				returnValue.ParameterName = "ReturnCode";
				returnValue.DbType = DbType.Int32;
				returnValue.Direction = ParameterDirection.ReturnValue;
				dbCommand.Parameters.Add(returnValue);

				// Add required input parameters.
				db.AddInParameter(dbCommand, "ByWhom", DbType.String,
					ByWhom);

				db.AddOutParameter(dbCommand, "RowsUpdated", DbType.Int32, 0);
				// Execute the stored procedure.
				db.ExecuteNonQuery(dbCommand);

				// Gather return values.
				Int32 retVal = Convert.ToInt32(returnValue.Value);

				Debug.WriteLineIf(TheSwitch.TraceInfo,
					"ReturnCode = " + retVal,
					strMethodName);

				// Get the number of rows updated.
				Int32 cntRowsUpdated =
					Convert.ToInt32(db.GetParameterValue(dbCommand, "RowsUpdated"));

				Debug.WriteLineIf(TheSwitch.TraceInfo, "Rows Updated = " +
					cntRowsUpdated, strMethodName);
			}
				// This is an exception that the stored procedure raised in the database.
			catch (SqlException sqlException)
			{
				Debug.WriteLineIf(TheSwitch.TraceError, sqlException.Message, strMethodName);
				if (sqlException.Number < 50000)
				{
					if (ExceptionPolicy.HandleException(sqlException, DefaultExceptionPolicyName))
					{
						throw;
					}
				}
				else
				{
					// Custom DB Error.
					FieldErrors.Set(sqlException.Number.ToString(CultureInfo.CurrentCulture), sqlException.Message);
					return;
				}

			}
			catch (Exception e)
			{
				Debug.WriteLineIf(TheSwitch.TraceError, e.Message, strMethodName);
				if (ExceptionPolicy.HandleException(e, DefaultExceptionPolicyName))
				{
					throw;
				}
			}
			Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", strMethodName);
		}
		public void HideReport(Int32 pReportParamID, string ByWhom)
		{
			HideShowReport(pReportParamID, false, ByWhom);
		}

		public void ShowReport(Int32 pReportParamID, string ByWhom)
		{
			HideShowReport(pReportParamID, true, ByWhom);
		}

		/// <summary>
		/// pShow true means show and false means hide, sent as ShowHide to the procedure.
		/// </summary>
		public void HideShowReport(Int32 pReportParamID, bool pShow, string ByWhom)
		{
			string strMethodName = ClassName + ":HideShowReport()";
			Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", strMethodName);
			FieldErrors.Clear();
			try
			{
				// Create the database and stored procedure access objects.
				Database db = GetDatabase();

				string storedProcName = "p_HideShowReportParameter";
				DbCommand dbCommand = db.GetStoredProcCommand(storedProcName);

				// Command should include a return value variable.
				DbParameter returnValue = dbCommand.CreateParameter();
				returnValue.ParameterName = "ReturnCode";
				returnValue.DbType = DbType.Int32;
				returnValue.Direction = ParameterDirection.ReturnValue;
				dbCommand.Parameters.Add(returnValue);

				// Add required input parameters.
				db.AddInParameter(dbCommand, "ReportParameterID", DbType.Int32,
					pReportParamID);
				db.AddInParameter(dbCommand, "ShowHide", DbType.Boolean,
					pShow);
				db.AddInParameter(dbCommand, "ByWhom", DbType.String,
					ByWhom);

				db.AddOutParameter(dbCommand, "RowsUpdated", DbType.Int32, 0);
				// Execute the stored procedure.
				db.ExecuteNonQuery(dbCommand);

				// Gather return values.
				Int32 retVal = Convert.ToInt32(returnValue.Value);

				Debug.WriteLineIf(TheSwitch.TraceInfo,
					"ReturnCode = " + retVal,
					strMethodName);

				// Get the number of rows updated.
				Int32 cntRowsUpdated =
					Convert.ToInt32(db.GetParameterValue(dbCommand, "RowsUpdated"));

				Debug.WriteLineIf(TheSwitch.TraceInfo, "Rows Updated = " +
					cntRowsUpdated, strMethodName);
			}
				// This is an exception that the stored procedure raised in the database.
			catch (SqlException sqlException)
			{
				Debug.WriteLineIf(TheSwitch.TraceError, sqlException.Message, strMethodName);
				if (sqlException.Number < 50000)
				{
					if (ExceptionPolicy.HandleException(sqlException, DefaultExceptionPolicyName))
					{
						throw;
					}
				}
				else
				{
					// Custom DB Error.
					FieldErrors.Set(sqlException.Number.ToString(CultureInfo.CurrentCulture), sqlException.Message);
				}

			}
			catch (Exception e)
			{
				Debug.WriteLineIf(TheSwitch.TraceError, e.Message, strMethodName);
				if (ExceptionPolicy.HandleException(e, DefaultExceptionPolicyName))
				{
					throw;
				}
			}
		}

		#endregion
	}
}
