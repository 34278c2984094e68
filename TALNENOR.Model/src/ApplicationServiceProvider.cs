/*
 * Reads application service provider records from a database through stored procedures and refuses
 * every add, update or delete with NotSupportedException. Each read asks the base class for a
 * Database built from DBConnectionKey, runs one procedure, and traces table and row counts under
 * TheSwitch. A failure goes to the Enterprise Library exception policy, which either rethrows it
 * or lets the method return null. The ID and code lookups pass their two result sets to
 * MakeApplicationServiceProviderData: the provider comes from the first and its services from the
 * second. ValidateApplicationServiceProvider is a thin wrapper over the code lookup.
 */
using System;
using System.Data;
using System.Diagnostics;

using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;

using TALNENOR.DOT.Common;
using TALNENOR.DOT.Util.Database;
using TALNENOR.DOT.Validation;

namespace TALNENOR.Model
{
	/// <summary>
	/// ApplicationServiceProvider business object
	/// </summary>
	/// <MetaDataID>{e47d1ded-7f74-4829-a601-16ff06d28b2c}</MetaDataID>
	public class ApplicationServiceProvider : BusinessObjectBase, IApplicationServiceProvider
	{
		/// <summary>
		/// Uses the fixed connection key "TALNENOR.Model.DBConn" and the class-specific trace
		/// switch; the exception policy falls back to the base class default.
		/// </summary>
		public ApplicationServiceProvider()
			:base("ApplicationServiceProvider","1.0","TALNENOR.Model.ApplicationServiceProvider.Switch","TALNENOR.Model.DBConn")
		{}
		/// <summary>
		/// The argument is used as DBConnectionKey, the configured connection name that every lookup
		/// reads.
		/// </summary>
		public ApplicationServiceProvider(string pDBConnectionKey)
			:base("ApplicationServiceProvider","1.0","TALNENOR.Model.ApplicationServiceProvider.Switch",pDBConnectionKey)
		{}
		/// <summary>
		/// GetAllApplicationServiceProviders
		/// </summary>
		/// <returns></returns>
		public System.Data.DataSet GetAllApplicationServiceProviders( ) 
		{
			// Empty type, empty search text and showAll false stand for the unfiltered listing.
			return this.GetAllApplicationServiceProviders("","",false);
		}
		/// <summary>
		/// GetAllApplicationServiceProviders using search criteria.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="searchFor"></param>
		/// <param name="showAll"></param>
		/// <returns></returns>
		public System.Data.DataSet GetAllApplicationServiceProviders( string type, string searchFor, bool showAll) 
		{
			Debug.WriteLineIf(TheSwitch.TraceVerbose,"-->",ClassName + ":GetAllApplicationServiceProviders()");
			// Validate Input
			if( searchFor == null ) searchFor = string.Empty;
			// Null is turned into an empty string first, so the length test cannot fail on null;
			// 100 characters pass and 101 do not. This check sits outside the try, so its failure
			// skips the exception policy.
			ValidationUtils.ArgumentConditionTrue(searchFor.Length <= 100, "SearchFor", "SearchFor string max length is 100!");
			// Fetch Data
			DataSet TheDataSet = null;
			try 
			{
				// Uses DBConnectionKey, as do the ByID and ByCode lookups.
				Database TheDB = GetDatabase();
				// DAAB matches these values to the procedure's parameters by position, so the
				// order type, searchFor, showAll must follow the procedure's parameter order.
				TheDataSet = TheDB.ExecuteDataSet("p_GetAllApplicationServiceProviders",type,searchFor,showAll);
				Debug.WriteLineIf(TheSwitch.TraceInfo,"Table Count = " + TheDataSet.Tables.Count,
					ClassName + ":GetAllApplicationServiceProviders()");
				Debug.WriteLineIf(TheSwitch.TraceInfo,"Row Count = " + TheDataSet.Tables[0].Rows.Count,
					ClassName + ":GetAllApplicationServiceProviders()");
			} 
			catch( Exception e ) 
			{
				Debug.WriteLineIf(TheSwitch.TraceError, e.Message, ClassName + ":GetAllApplicationServiceProviders()");
				// HandleException returns true when the policy asks for a rethrow; otherwise the
				// exception is swallowed and TheDataSet stays null.
				if( ExceptionPolicy.HandleException(e, DefaultExceptionPolicyName) ) 
				{
					throw;
				}
			}
			Debug.WriteLineIf(TheSwitch.TraceVerbose,"<--",ClassName + ":GetAllApplicationServiceProviders()");
			// Null here means a failure was swallowed by the exception policy.
			return TheDataSet;
		}
		/// <summary>
		/// GetApplicationServiceProviderByID
		/// </summary>
		/// <param name="ApplicationServiceProviderid"></param>
		/// <returns></returns>
		public ApplicationServiceProviderData GetApplicationServiceProviderByID( int ApplicationServiceProviderid ) 
		{
			Debug.WriteLineIf(TheSwitch.TraceVerbose,"-->",ClassName + ":GetApplicationServiceProviderByID()");
			ApplicationServiceProviderData TheData = null;
			// This empty DataSet is replaced by the procedure's result; only TheData is returned.
			DataSet TheDataSet = new DataSet();
			try 
			{
				Database TheDB = GetDatabase();
				TheDataSet = TheDB.ExecuteDataSet("p_GetAppServiceProvider",ApplicationServiceProviderid);
				Debug.WriteLineIf(TheSwitch.TraceInfo,"Table Count = " + TheDataSet.Tables.Count,
					ClassName + ":GetApplicationServiceProviderByID()");
				if (TheDataSet.Tables.Count > 0) Debug.WriteLineIf(TheSwitch.TraceInfo,"Table[0] Row Count = " + TheDataSet.Tables[0].Rows.Count,
					ClassName + ":GetApplicationServiceProviderByID()");
				// Both checks return before MakeApplicationServiceProviderData, which reads
				// Tables[0].Rows[0] and would fail on an empty result.
				if (!(TheDataSet.Tables.Count > 0)) return null;
				if (!(TheDataSet.Tables[0].Rows.Count > 0)) return null;
				// Create Data Object
				TheData = MakeApplicationServiceProviderData(TheDataSet);
			} 
			catch( Exception e ) 
			{
				Debug.WriteLineIf(TheSwitch.TraceError, e.Message, ClassName + ":GetApplicationServiceProviderByID()");
				// If the policy swallows the failure, TheData is still null, so a caller sees the
				// same result as for an unknown ID.
				if( ExceptionPolicy.HandleException(e, DefaultExceptionPolicyName) ) 
				{
					throw;
				}
			}
			return TheData;
		}
		/// <summary>
		/// GetApplicationServiceProviderByCode
		/// </summary>
		/// <param name="ApplicationServiceProviderCode"></param>
		/// <returns></returns>
		public ApplicationServiceProviderData GetApplicationServiceProviderByCode( string ApplicationServiceProviderCode ) 
		{
			Debug.WriteLineIf(TheSwitch.TraceVerbose,"-->",ClassName + ":GetApplicationServiceProviderByCode()");
			ApplicationServiceProviderData TheData = null;
			DataSet TheDataSet = new DataSet();
			try 
			{
				Database TheDB = GetDatabase();
				// The code is passed as is; a null or unmatched code ends at one of the null
				// returns below when the procedure yields no rows.
				TheDataSet = TheDB.ExecuteDataSet("p_GetAppServiceProviderByCode",ApplicationServiceProviderCode);
				Debug.WriteLineIf(TheSwitch.TraceInfo,"Table Count = " + TheDataSet.Tables.Count,
					ClassName + ":GetApplicationServiceProviderByCode()");
				if (TheDataSet.Tables.Count > 0) Debug.WriteLineIf(TheSwitch.TraceInfo,"Table[0] Row Count = " + TheDataSet.Tables[0].Rows.Count,
					ClassName + ":GetApplicationServiceProviderByCode()");
				if (!(TheDataSet.Tables.Count > 0)) return null;
				if (!(TheDataSet.Tables[0].Rows.Count > 0)) return null;
				TheData = MakeApplicationServiceProviderData(TheDataSet);
			} 
			catch( Exception e ) 
			{
				// Only this lookup also traces the connection key on failure, to show which
				// configured database was used.
				Debug.WriteLineIf(TheSwitch.TraceError, "DBConnectionKey = " + DBConnectionKey, ClassName + ":GetApplicationServiceProviderByCode()");
				Debug.WriteLineIf(TheSwitch.TraceError, e.Message, ClassName + ":GetApplicationServiceProviderByCode()");
				if( ExceptionPolicy.HandleException(e, DefaultExceptionPolicyName) ) 
				{
					throw;
				}
			}
			return TheData;
		}
		/// <summary>
		/// UpdateApplicationServiceProvider - this is no longer supported,
		/// </summary>
		/// <param name="pApplicationServiceProviderData"></param>
		public void UpdateApplicationServiceProvider( ApplicationServiceProviderData pApplicationServiceProviderData ) 
		{
			// Every call throws, whatever the argument, so callers through
			// IApplicationServiceProvider cannot update providers.
			throw new NotSupportedException("The authority to update Application Service Providers is held by Wise and/or Network Operations.");
		}
		/// <summary>
		/// AddNewApplicationServiceProvider
		/// </summary>
		/// <param name="pApplicationServiceProviderData"></param>
		public void AddNewApplicationServiceProvider( ApplicationServiceProviderData pApplicationServiceProviderData ) 
		{
			// Adding is refused in the same way.
			throw new NotSupportedException("The authority to add ApplicationServiceProviders is held by Wise and/or Network Operations.");
		}
		/// <summary>
		/// DeleteApplicationServiceProvider
		/// </summary>
		/// <param name="ApplicationServiceProviderid"></param>
		public void DeleteApplicationServiceProvider( int ApplicationServiceProviderid) 
		{
			// Deleting is refused in the same way.
			throw new NotSupportedException("The authority to delete Application Service Providers is held by Wise and/or Network Operations.");
		}
		/// <summary>
		/// MakeApplicationServiceProviderData
		/// </summary>
		/// <param name="dsApplicationServiceProvider"></param>
		/// <returns></returns>
		private ApplicationServiceProviderData MakeApplicationServiceProviderData( DataSet dsApplicationServiceProvider ) 
		{
			// Any further rows in the first table are ignored.
			DataRow row = dsApplicationServiceProvider.Tables[0].Rows[0]; //only return one record
			// These defaults survive when a column is DBNull: dates fall back to the current time
			// and user names to "". For example, a null ModDt gives ModDt = DateTime.Now.
			DateTime AddDt = DateTime.Now;
			string AddUID = "";
			DateTime ModDt = DateTime.Now;
			string ModUID = "";
			DateTime DelDt = DateTime.Now;
			string DelUID = "";
			int theToken = 0;
			// Get Row Record State
			int RcdState;
			// Throws on DBNull; copied onto the returned object below.
			RcdState = Convert.ToInt32(row["RcdState"]);

			// Get Add User and Date
			if (!DatabaseUtils.IsNull(row["AddByWhom"])) AddUID = row["AddByWhom"].ToString();
			// DatabaseUtils.IsNull guards each audit column, so only non-null values replace the
			// defaults above.
			if (!DatabaseUtils.IsNull(row["AddDt"]))     AddDt = Convert.ToDateTime(row["AddDt"]);

			// Get Mod User and Date
			if (!DatabaseUtils.IsNull(row["ModByWhom"])) ModUID = row["ModByWhom"].ToString();
			if (!DatabaseUtils.IsNull(row["ModDt"]))     ModDt  = Convert.ToDateTime(row["ModDt"]);

			// Get Del User and Date
			if (!DatabaseUtils.IsNull(row["DelByWhom"])) DelUID = row["DelByWhom"].ToString();
			if (!DatabaseUtils.IsNull(row["DelDt"]))     DelDt  = Convert.ToDateTime(row["DelDt"]);

			// Get Token
			theToken  = Convert.ToInt32(row["ModToken"]);

			// Get IsDeletable property
			bool Deletable = Convert.ToBoolean(row["IsDeletable"]);

			// Create Object and Assign to Attributes
			ApplicationServiceProviderData theData = new ApplicationServiceProviderData(Convert.ToInt32(row["Provider_ID"]),
				AddUID,AddDt,ModUID,ModDt,DelUID,DelDt,theToken,Deletable);
			// Code and Name are not null-checked; DBNull.ToString() gives an empty string.
			theData.Code = row["Code"].ToString();
			theData.Name = row["Name"].ToString();
			theData.RcdState = RcdState;
			// The second result set holds the provider's services; it must exist, since Tables[1]
			// is read even when it has no rows.
			foreach( DataRow r in dsApplicationServiceProvider.Tables[1].Rows )
			{
				// The parameterless constructor sets AddByWhom to the current Windows identity,
				// not to a database value.
				ApplicationServiceData TheService = new ApplicationServiceData();
				// ApplicationService_ID is converted without a null check, unlike the text columns
				// below.
				TheService.ID = Convert.ToInt32(r["ApplicationService_ID"]);
				// A null text column leaves the service's string.Empty default in place.
				if (!DatabaseUtils.IsNull(r["Name"])) TheService.Name = r["Name"].ToString();
				if (!DatabaseUtils.IsNull(r["Code"])) TheService.Code = r["Code"].ToString();
				if (!DatabaseUtils.IsNull(r["AuthorizedRoles"])) TheService.AuthorizedRoles = r["AuthorizedRoles"].ToString();
				if (!DatabaseUtils.IsNull(r["RelatedRoles"])) TheService.RelatedRoles = r["RelatedRoles"].ToString();
				theData.ApplicationServices.Add(TheService);
			}
			// The result pairs one provider with zero or more services in second-table row order.
			return theData;
		}
		/// <summary>
		/// Validate Application Service Provider.
		/// </summary>
		/// <param name="pVendorCode"></param>
		/// <returns></returns>
		public bool ValidateApplicationServiceProvider(string pVendorCode)
		{
			// A deleted or unknown code is not found.
			return GetApplicationServiceProviderByCode(pVendorCode) != null;
		}
	}

}
