using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Diagnostics;

using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Microsoft.Practices.EnterpriseLibrary.Logging;

using TALNENOR.DOT.Common;
using TALNENOR.DOT.Util.Database;

namespace TALNENOR.Model
{
	/// <summary>
	/// Summary description for BusinessObjectBase.
	/// </summary>
	/// <MetaDataID>{AB934B58-831A-441A-9FB3-0E153FBFDE44}</MetaDataID>
	[Serializable]
	public abstract class BusinessObjectBase : MarshalByRefObject
	{
		/// <summary>
		/// Passed to init() as the product name whenever no other name is supplied.
		/// </summary>
		private const string _Product = "TALNENOR";
		private const string _DefaultObjVersion = "Unknown";
		private const string _DefaultObjSwitch = "TALNENOR.Model.Switch";
		/// <summary>
		/// Used as the connection key by every constructor overload that does not take a db key.
		/// </summary>
		private const string _DefaultObjDBKey = "TALNENOR.Model.DBConn";
		private const string _DefaultObjPolicy = "TALNENOR.Model.Policy";
		public readonly int InstanceID;
		public readonly string DefaultExceptionPolicyName;
		public readonly string DBConnectionKey;
		public string ClassVersion { get { return m_ClassVersion; } }
		public string ClassName { get { return m_ClassName; } }
		protected TraceSwitch LogSwitch = 
			new System.Diagnostics.TraceSwitch("TALNENOR.DOT.BusinessObjectLogSwitch",
			"Business Object Logging Switch");

		protected TraceSwitch TheSwitch = 
			new System.Diagnostics.TraceSwitch("TALNENOR.DOT.BusinessObjectSwitch",
			"Business Object Switch");

		/// <summary>
		/// Shared by all business objects, so each object gets the next InstanceID.
		/// </summary>
		protected static int NextInstanceID = 0;
		/// <summary>
		/// Shared by all business objects: the constructor increments it and the finalizer
		/// decrements it, so it counts the live objects.
		/// </summary>
		protected static long ClassInstanceCount = 0;
		private string SwitchKey = "";
        private string m_ClassVersion = "";
        private string m_ClassName = "";
		public string ConfigFile = "";
		public string WebAppRoot = "";
		public string CompanyOrProductName = "";

		/// <summary>
		/// Not read or written by any method in this class.
		/// </summary>
		protected IList m_Errors  = new ArrayList();
		/// <summary>
		/// Keyed by database column name; UpdateFieldsCollection overwrites entries with the latest
		/// single-row result.
		/// </summary>
		protected NameValueCollection m_Fields = new NameValueCollection();
		protected NameValueCollection m_FieldErrors = new NameValueCollection(); 
		protected NameValueCollection m_MetaData = new NameValueCollection(); 

		/// <summary>
		/// Construct BO with class name and current version
		/// Use DEFAULT db key, exception policy and switch
		/// </summary>
		/// <param name="pObjName"></param>
		public BusinessObjectBase(string pObjName)
			:this(pObjName,_DefaultObjVersion,_DefaultObjSwitch,_DefaultObjDBKey,_DefaultObjPolicy)
		{}

		/// <summary>
		/// Construct BO with class name and version supplied
		/// Use DEFAULT db key, exception policy and switch
		/// </summary>
		/// <param name="pObjName"></param>
		/// <param name="pObjVersion"></param>
		public BusinessObjectBase(string pObjName, string pObjVersion)
			:this(pObjName,pObjVersion,_DefaultObjSwitch,_DefaultObjDBKey,_DefaultObjPolicy)
		{}

		/// <summary>
		/// Construct BO with class name, version, switch name supplied
		/// Use DEFAULT db key and exception policy
		/// </summary>
		/// <param name="pObjName"></param>
		/// <param name="pObjVersion"></param>
		/// <param name="pSwitchName"></param>
		public BusinessObjectBase(string pObjName, string pObjVersion, string pSwitchName)
			:this(pObjName,pObjVersion,pSwitchName,_DefaultObjDBKey,_DefaultObjPolicy)
		{}

		/// <summary>
		/// Construct BO with class name, version, switch name, db key supplied
		/// Use DEFAULT exception policy
		/// </summary>
		/// <param name="pObjName"></param>
		/// <param name="pObjVersion"></param>
		/// <param name="pSwitchName"></param>
		/// <param name="pDefaultDBKey"></param>
		public BusinessObjectBase(string pObjName, string pObjVersion, string pSwitchName, string pDefaultDBKey)
			:this(pObjName,pObjVersion,pSwitchName,pDefaultDBKey,_DefaultObjPolicy)
		{}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="pObjName"></param>
		/// <param name="pObjVersion"></param>
		/// <param name="pSwitchName"></param>
		/// <param name="pDefaultDBKey"></param>
		/// <param name="pDefaultPolicy"></param>
		public BusinessObjectBase(string pObjName, string pObjVersion, string pSwitchName, string pDefaultDBKey, string pDefaultPolicy)
		{
			// All five overloads funnel here, so every object gets a name, version, switch, db key
			// and exception policy.
			m_ClassVersion = pObjVersion;
			m_ClassName = pObjName;
			DefaultExceptionPolicyName = pDefaultPolicy;
			DBConnectionKey = pDefaultDBKey;
			SwitchKey = pSwitchName;
			InstanceID = NextInstanceID;
			NextInstanceID++;
			ClassInstanceCount++;
			// Runs last, after SwitchKey is set, because init() rebuilds TheSwitch from SwitchKey.
			init();
		}
		/// <summary>
		/// Destructor
		/// </summary>
		~BusinessObjectBase()
		{
			// Runs on the finalizer thread at an unpredictable time, after the object is
			// unreachable.
			ClassInstanceCount--;
		}
		/// <summary>
		/// init() - 1st init overloaded function
		/// </summary>
		public void init()
		{ 
			// Every shorter overload passes empty strings for the missing values and the
			// "TALNENOR" product name.
			init("","",_Product);
		}
		/// <summary>
		/// init() - 2nd init overloaded function
		/// </summary>
		/// <param name="ConfigFile"></param>
		public void init(string ConfigFile)
		{ 
			init(ConfigFile,"",_Product);
		}
		/// <summary>
		/// init() - 3rd init overloaded function
		/// </summary>
		/// <param name="ConfigFile"></param>
		/// <param name="WebAppRoot"></param>
		public void init(string ConfigFile, string WebAppRoot)
		{ 
			init(ConfigFile,WebAppRoot,_Product);
		}
		/// <summary>
		/// init() 4th init overloaded function
		/// </summary>
		/// <param name="pConfigFile"></param>
		/// <param name="pWebAppRoot"></param>
		/// <param name="pCompanyOrProductName"></param>
		public void init(string pConfigFile, string pWebAppRoot, string pCompanyOrProductName)
		{
			// This trace uses the switch from before the rebuild below, so in the constructor it
			// reflects the generic field-initialised switch.
			Debug.WriteLineIf(TheSwitch.TraceVerbose,"Initializing object " + ClassName + " with " + pConfigFile,
				"BusinessObjectBase:init()");
			ConfigFile = pConfigFile;
			WebAppRoot = pWebAppRoot;
			CompanyOrProductName = pCompanyOrProductName;
			// Rebuilt on every init() call, which picks up the configured trace level for
			// SwitchKey at that moment.
			TheSwitch = 
				new System.Diagnostics.TraceSwitch(SwitchKey, "Business Object Switch from Config");
		}
		/// <summary>
		/// Property Fields.
		/// Fields collection - accepts the Database Column names as indexes.
		/// </summary>
		public NameValueCollection Fields
		{
			get { return m_Fields; }
			set { m_Fields = value; }
		}
		/// <summary>
		/// Property FieldErrors.
		/// Field Errors collection - accepts the UI Field name as index
		/// </summary>
		public NameValueCollection FieldErrors 
		{
			get { return m_FieldErrors; }
			set { m_FieldErrors = value; }
		}
		/// <summary>
		/// Property MetaData.
		/// Metadata collection
		/// </summary>
		public NameValueCollection MetaData 
		{
			get { return m_MetaData; }
			set { m_MetaData = value; }
		}
		/// <summary>
		/// DataSet Update_Fields_Collection function.
		/// Copies values from SP return dataset into 
		/// the m_Fields collection
		/// </summary>
		/// <param name="pDataSet"></param>
		protected void UpdateFieldsCollection(DataSet pDataSet)
		{
			// Copies only the first row of the first table; extra rows and tables are ignored.
			string columnName = null;
			string columnValue = null;
			// Throws if the DataSet has no tables or the first table has no rows, since Rows[0] is
			// read for each column.
			for (int i = 0; i <= pDataSet.Tables[0].Columns.Count-1; i++)
			{
				columnName = pDataSet.Tables[0].Columns[i].ColumnName;
				// DBNull becomes an empty string through ToString(), so null and empty values
				// cannot be told apart afterwards.
				columnValue = pDataSet.Tables[0].Rows[0][i].ToString();
				// Set replaces any earlier value for the column instead of appending, so a column
				// name repeated in the result keeps only the last value.
				Fields.Set(columnName,columnValue);
			}
			return;
		}
		/// <summary>
		/// CheckAccess function
		/// </summary>
		/// <param name="AccessRights"></param>
		/// <param name="pAccessLevel"></param>
		/// <param name="pToLevel"></param>
		/// <param name="pMethod"></param>
		/// <param name="pErrorMsg"></param>
		protected void CheckAccess(NameValueCollection AccessRights, 
			int pAccessLevel, int pToLevel, string pMethod, string pErrorMsg)
		{
			// Access is granted when pAccessLevel equals pToLevel; for example level 3 against a
			// required 3 passes, 2 against 3 throws. AccessRights and pMethod are not consulted.
			if (pAccessLevel < pToLevel) 
			{
				throw new AccessDeniedException(pErrorMsg);
			}
		}
		/// <summary>
		/// HandleException function with Exception only
		/// </summary>
		/// <param name="ex"></param>
		protected void HandleException(Exception ex)
		{
			// Passes the version constant as the method name, so the recorded "method" reads
			// "Unknown".
			HandleException(ex,_DefaultObjVersion,"",DefaultExceptionPolicyName);
		}
		/// <summary>
		/// HandleException function with Exception and Additional Info
		/// </summary>
		/// <param name="ex"></param>
		/// <param name="pAdditionalInfo"></param>
		protected void HandleException(Exception ex, string pAdditionalInfo)
		{
			HandleException(ex,_DefaultObjVersion,pAdditionalInfo,DefaultExceptionPolicyName);
		}
		/// <summary>
		/// HandleException function with Exception, Method, and Additional Info
		/// </summary>
		/// <param name="ex"></param>
		/// <param name="pMethod"></param>
		/// <param name="pAdditionalInfo"></param>
		protected void HandleException(Exception ex, string pMethod, string pAdditionalInfo)
		{
			HandleException(ex,pMethod,pAdditionalInfo,DefaultExceptionPolicyName);
		}
		/// <param name="ex">.Net exception</param>
		/// <param name="pMethod">Calling method identifier</param>
		/// <param name="pAdditionalInfo">Assembly specific data</param>
		/// <param name="pPolicy">Exception Policy</param>
		/// <returns>true if need to rethrow the exception</returns>
		protected bool HandleException(Exception ex, string pMethod, string pAdditionalInfo, string pPolicy)
		{
			// Set by key, so an exception handled again at another layer keeps the latest values.
			ex.Data["TALNENOR Info"] = pAdditionalInfo;
			ex.Data["TALNENOR Class"] = ClassName;
			ex.Data["TALNENOR Class Version"] = ClassVersion;
			ex.Data["TALNENOR Method"] = pMethod;
			ex.Data["TALNENOR DBKey"] = DBConnectionKey;
			ex.Data["TALNENOR Policy"] = pPolicy;
			// Always returns true, so callers that test the result always rethrow.
			return true;
		}				
		/// <summary>
		/// Get a database connection using DAAB -- with default Connection.
		/// </summary>
		/// <returns></returns>
		protected Database GetDefaultDatabase()
		{
			// Uses the database marked as default in configuration, ignoring DBConnectionKey.
			return DatabaseFactory.CreateDatabase();
		}

		/// <summary>
		/// Get a database connection using DAAB
		/// </summary>
		/// <returns></returns>
		protected Database GetDatabase()
		{
			// Resolves DBConnectionKey, which is set once in the constructor.
			return DatabaseFactory.CreateDatabase(DBConnectionKey);
		}

		/// <summary>
		/// Get a database connection using DAAB
		/// </summary>
		/// <returns></returns>
		protected Database GetDatabase(string pDBConnectionKey)
		{
			// DAAB treats this value as a connection-string name from
			// configuration, not a raw connection string.
			return DatabaseFactory.CreateDatabase(pDBConnectionKey);
		}
		/// <summary>
		/// Method: GetDataSet
		/// Executes stored proc and returns DataSet
		/// </summary>
		/// <param name="pStoredProcName"></param>
		/// <param name="pMethodName"></param>
		/// <param name="pParameterValues"></param>
		/// <returns></returns>
		public DataSet GetDataSet(string pStoredProcName, string pMethodName, params object[] pParameterValues ) 
		{
			// A null connection name makes GetDataSetFrom fall back to DBConnectionKey.
			return GetDataSetFrom(null,pStoredProcName,pMethodName,pParameterValues);
		}

		/// <summary>
		/// Method: GetDataSetFrom
		/// Executes stored proc and returns DataSet
		/// </summary>
		/// <param name="pDBConnectionKey"></param>
		/// <param name="pStoredProcName"></param>
		/// <param name="pMethodName"></param>
		/// <param name="pParameterValues"></param>
		/// <returns></returns>
		public DataSet GetDataSetFrom(string pDBConnectionKey, string pStoredProcName, string pMethodName, params object[] pParameterValues ) 
		{
			// If the policy handles an error without asking for a rethrow, callers receive this
			// empty DataSet rather than null.
			DataSet TheDataSet = new DataSet();
			try
			{
				Database TheDB;
				// Null or empty means "use this object's DBConnectionKey".
				TheDB = string.IsNullOrEmpty(pDBConnectionKey) ? 
					GetDatabase() : GetDatabase(pDBConnectionKey);
				// DAAB matches the parameter values to the procedure's parameters by position, so
				// their order must follow the stored procedure signature.
				TheDataSet = TheDB.ExecuteDataSet(pStoredProcName,pParameterValues);
				Debug.WriteLineIf(TheSwitch.TraceInfo,"Table Count = " + TheDataSet.Tables.Count,
					ClassName + ":" + pMethodName + "()");
				// Traced only when the procedure returned a result set.
				if (TheDataSet.Tables.Count > 0) Debug.WriteLineIf(TheSwitch.TraceInfo,"Table[0] Row Count = " + TheDataSet.Tables[0].Rows.Count,
					ClassName + ":" + pMethodName + "()");
			}
			catch (Exception ex)
			{
				Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, ClassName + ":" + pMethodName + "()");
				// The policy decides whether the error propagates; "throw;" keeps the original
				// stack trace.
				if (ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName)) 
				{
					throw;
				}
			}
			return TheDataSet;
		}

		/// <summary>
		/// Method: ExecuteNonQuery
		/// </summary>
		/// <param name="pStoredProcName"></param>
		/// <param name="pMethodName"></param>
		/// <param name="pParameterValues"></param>
		/// <returns></returns>
		public int ExecuteNonQuery( string pStoredProcName, string pMethodName, params object[] pParameterValues ) 
		{
			return ExecuteNonQueryOn(null,pStoredProcName,pMethodName,pParameterValues);
		}

		/// <summary>
		/// Method: ExecuteNonQueryOn
		/// </summary>
		/// <param name="pDBConnectionKey"></param>
		/// <param name="pStoredProcName"></param>
		/// <param name="pMethodName"></param>
		/// <param name="pParameterValues"></param>
		/// <returns></returns>
		public int ExecuteNonQueryOn( string pDBConnectionKey, string pStoredProcName, string pMethodName, params object[] pParameterValues ) 
		{
			// Returned as 0 when the policy swallows an error, which looks the same as "no rows
			// affected".
			int RowsAffected = 0;
			try
			{
				Database TheDB;
				TheDB = string.IsNullOrEmpty(pDBConnectionKey) ?
					GetDatabase() : GetDatabase(pDBConnectionKey);
				// The count depends on the procedure; with SET NOCOUNT ON, SQL Server reports -1.
				RowsAffected = TheDB.ExecuteNonQuery(pStoredProcName,pParameterValues);
				Debug.WriteLineIf(TheSwitch.TraceInfo,"Rows Affected = " + RowsAffected,
					ClassName + ":" + pMethodName + "()");
			}
			catch (Exception ex)
			{
				Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, ClassName + ":" + pMethodName + "()");
				// The policy decides whether the error propagates; "throw;" keeps the original
				// stack trace.
				if (ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName)) 
				{
					throw;
				}
			}
			return RowsAffected;
		}
		/// <summary>
		/// Method: LogFieldErrors
		/// </summary>
		/// <param name="pLogEntryName"></param>
		/// <param name="pTitle"></param>
		public void LogFieldErrors(string pLogEntryName,string pTitle)
		{
			string msg = "";
			foreach(string theKey in FieldErrors.Keys) 
			{
				// Indexing a NameValueCollection joins multiple values for one key with commas, so
				// each key appears once in the message.
				msg = msg + theKey + " - " + FieldErrors[theKey] + Environment.NewLine;
			}
			// Writes even when there are no field errors, producing an entry that contains only
			// the entry name. Priority 1, event id 10, Warning severity, "Field Validation"
			// category.
			Logger.Write(pLogEntryName + Environment.NewLine + msg,
				"Field Validation", 1, 10, TraceEventType.Warning, pTitle);
			return;
		}
	}
}
