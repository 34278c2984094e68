/*
 * Location reads and writes location records through stored procedures, using the Enterprise
 * Library Database that the base class's GetDatabase returns. All the list overloads end in the
 * three-argument GetAllLocations, which checks the code lengths and then runs p_GetAllLocations.
 * GetLocation maps the first returned row into a LocationData. UpdateLocation first fills the
 * shared FieldErrors collection. If any check fails it logs the errors and skips the database;
 * otherwise it calls p_UpdateLocation and records a concurrency conflict under "Token". Other
 * failures go to the Enterprise Library exception policy, and they are rethrown only when the
 * policy asks for it.
 */
namespace TALNENOR.Model {
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Diagnostics;
	using System.Security.Cryptography;
    using Microsoft.Practices.EnterpriseLibrary.Data;
    using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
    using TALNENOR;
	
	using TALNENOR.DOT.Util.Database;
	using TALNENOR.DOT.Validation;

		/// <remarks> 
		/// Common Data Access Layer<br/>
		/// [TALNENOR.Model.Location] class<br/>
		/// =========================================================<br/>
		/// NOTE: Every data access class you create must inherit<br/>
		/// from the BusinessObjectBase Class.<br/>
		/// <br/>
		/// [BusinessObjectBase(string, string, string)] = <br/>
		/// <br/>
		/// in this this class we pass string, string, string<br/>
		/// 1. CLASSNAME --> is the same name as the class ADO.NET object, in this the name is "Location"<br/>
		/// 2. CLASSVERSION --> sSets the ID used for version control
		/// 3. ASSEMBLYAPPNAME --> <br/>
		/// <br/>

		///</remarks>
	public class Location : BusinessObjectBase, ILocation {

		#region Fields

		/// <summary>
		/// Version string handed to the base class by both constructors.
		/// </summary>
		private const string _ObjectVersion="1.1";

		#endregion
		#region Constructor(s)

		/// <summary>
		/// Passes the class name, the version and the trace switch name to the base class; the
		/// second constructor also hands over a database connection key.
		/// </summary>
		public Location() : base("Location",_ObjectVersion,"TALNENOR.Model.Switch"){}

		public Location(string pDBConnectionKey) : base("Location",_ObjectVersion,"TALNENOR.Model.Switch",pDBConnectionKey){}
		#endregion

		#region Public Methods (DA Layer) Calls to Server

		/// <summary>
		/// Empty type and subtype pass both length checks, and pShowAll false is sent to the
		/// procedure as 0.
		/// </summary>
		public DataSet GetAllLocations(){return GetAllLocations("","",false);}
		
		public DataSet GetAllLocations(string type){return GetAllLocations(type,"",false);}

		public DataSet GetAllLocations(string type, string subtype){return GetAllLocations(type,subtype,false);}
		
		/// <summary>
		/// This overload is not part of ILocation. An empty array returns null, and a null array
		/// throws in the foreach. For {"SCHL","ADMN"} two queries run, and the ADMN rows are merged
		/// into the SCHL DataSet, which is the one returned.
		/// </summary>
		public DataSet GetAllLocations(string[] types){
			DataSet ret_val=null;
			// One call per type, merged into the first result.
			foreach(string type in types){
				DataSet ds=GetAllLocations(type,"",false);
				if(ret_val==null) ret_val=ds; else if(ds!=null) ret_val.Merge(ds);
			}
			return ret_val;
		}
			
		/// <summary>
		/// "SCHL" and "HIGH" are each four characters, so they pass the length checks in the
		/// three-argument overload.
		/// </summary>
		public DataSet GetAllHighSchools(){return GetAllLocations("SCHL", "HIGH", false);}

		public DataSet GetAllMiddleSchools(){return GetAllLocations("SCHL", "MIDL", false);}

		public DataSet GetAllElementarySchools(){return GetAllLocations("SCHL", "ELEM", false);}		

		public DataSet GetAllAdminLocations(){return GetAllLocations("ADMN", "", false);}		

		/// <summary>
		/// The length checks run before any database work, and a null Type or SubType throws on
		/// .Length. "SCHL" passes, but a six-character type fails the check.
		/// </summary>
		public DataSet GetAllLocations(string Type, string SubType, bool pShowAll){
			Debug.WriteLineIf(TheSwitch.TraceVerbose,"-->", ClassName+":GetAllLocations()");
			
			ValidationUtils.ArgumentConditionTrue(Type.Length<=4, "Type","Type string max length is 4!");
			ValidationUtils.ArgumentConditionTrue(SubType.Length<=4, "SubType","SubType string max length is 4!");

			DataSet ret_val=null;
			Database db;

			try{
				db = GetDatabase();

				// Arguments are matched to the procedure's parameters by position, and the bool is
				// sent as 1 or 0.
				ret_val= db.ExecuteDataSet("p_GetAllLocations",Type,SubType, (pShowAll)?1:0);
				Debug.WriteLineIf(TheSwitch.TraceInfo,"Table Count = " + ret_val.Tables.Count.ToString(),ClassName + ":GetAllLocations()");
				Debug.WriteLineIf(TheSwitch.TraceInfo,"Table[0] Row Count = " + ret_val.Tables[0].Rows.Count.ToString(),ClassName + ":GetAllLocations()");
			}catch(Exception ex){
				Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, ClassName + ":GetAllLocations()");
				// HandleException reports whether to rethrow. When it does not, execution
				// continues and returns whatever ret_val holds, which is null if the query itself
				// failed.
				if(ExceptionPolicy.HandleException(ex,DefaultExceptionPolicyName))throw;
			}
			Debug.WriteLineIf(TheSwitch.TraceVerbose,"<--", ClassName+":GetAllLocations()");
			return ret_val;
		}

		public LocationData GetLocation(int pLocationID){	
			Debug.WriteLineIf(TheSwitch.TraceVerbose,"-->", ClassName+":GetLocation()");
			DataSet ds=null;
			LocationData ret_val=null;

			Database db;
			int LocationID=0;
			// These defaults are kept whenever the matching column is null. Dates become the time
			// of this call, names become empty, ModToken becomes 0 and IsDeletable becomes true.
			DateTime AddDt=DateTime.Now;
			string AddByWhom=string.Empty;
			DateTime ModDt=DateTime.Now;
			string ModByWhom=string.Empty;
			DateTime DelDt=DateTime.Now;
			string DelByWhom=string.Empty;
			int ModToken=0;


			bool IsDeletable=true;

			try{
				db = GetDatabase();

				ds = db.ExecuteDataSet("p_GetLocation",pLocationID);
				Debug.WriteLineIf(TheSwitch.TraceInfo,"Table Count = " + ds.Tables.Count.ToString(),ClassName + ":GetLocation()");
				if(ds.Tables.Count>0) Debug.WriteLineIf(TheSwitch.TraceInfo,"Table[0] Row Count = " + ds.Tables[0].Rows.Count.ToString(),ClassName + ":GetLocation()");			
				// A missing table or an empty result returns null before any mapping is done;
				// these early returns skip the exit trace.
				if(ds.Tables.Count<=0) return null;
				if(ds.Tables[0].Rows.Count<=0) return null;

				// Location_ID has no null guard, so a null value fails the conversion and ends in
				// the catch.
				LocationID=Convert.ToInt32(ds.Tables[0].Rows[0]["Location_ID"]);
				// A column is read only when DatabaseUtils.IsNull does not flag it. A null DelDt
				// therefore comes back as DateTime.Now from the start of the call.
				if(!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["AddDt"]))AddDt=Convert.ToDateTime(ds.Tables[0].Rows[0]["AddDt"]);
				if(!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["AddByWhom"]))AddByWhom=ds.Tables[0].Rows[0]["AddByWhom"].ToString();
				if(!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["ModDt"]))ModDt=Convert.ToDateTime(ds.Tables[0].Rows[0]["ModDt"]);
				if(!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["ModByWhom"]))ModByWhom=ds.Tables[0].Rows[0]["ModByWhom"].ToString();
				if(!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["DelDt"]))DelDt=Convert.ToDateTime(ds.Tables[0].Rows[0]["DelDt"]);
				if(!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["DelByWhom"]))DelByWhom=ds.Tables[0].Rows[0]["DelByWhom"].ToString();
				if(!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["ModToken"]))ModToken=Convert.ToInt32(ds.Tables[0].Rows[0]["ModToken"]);

				if(!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["IsDeletable"]))IsDeletable=Convert.ToBoolean(ds.Tables[0].Rows[0]["IsDeletable"]);

				// The audit fields are readonly in LocationData, so they can only be set through
				// this constructor; the editable fields are assigned afterwards.
				LocationData location= new LocationData(
					LocationID,
					AddDt,
					AddByWhom,
					ModDt,
					ModByWhom,
					DelDt,
					DelByWhom,
					ModToken,							  
					IsDeletable);

				// DBNull.ToString gives an empty string, so null text columns become "".
				location.Code = ds.Tables[0].Rows[0]["Code"].ToString();
				location.Name = ds.Tables[0].Rows[0]["Name"].ToString();
				location.Description = ds.Tables[0].Rows[0]["Description"].ToString();
				location.Type = ds.Tables[0].Rows[0]["Type"].ToString();
				location.SchoolType = ds.Tables[0].Rows[0]["SchoolType"].ToString();
				location.SchoolNum = ds.Tables[0].Rows[0]["SchoolNum"].ToString();
				location.Address = ds.Tables[0].Rows[0]["Address"].ToString();
				// RcdState has no null guard, so a null value throws into the catch.
				location.RcdState = Convert.ToInt32(ds.Tables[0].Rows[0]["RcdState"]);
				ret_val = location;
				
			}catch(Exception ex){
				Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, ClassName + ":GetLocation()");
				if(ExceptionPolicy.HandleException(ex,DefaultExceptionPolicyName))throw;
			}
			Debug.WriteLineIf(TheSwitch.TraceVerbose,"<--", ClassName+":GetLocation()");
			return ret_val;
		}
		
		public void UpdateLocation(LocationData pLocationData){
			Debug.WriteLineIf(TheSwitch.TraceVerbose,"-->", ClassName+":UpdateLocation()");
			
			// The null check runs before FieldErrors is touched.
			ValidationUtils.ArgumentNotNull(pLocationData, "pLocationData");
						
			string ObjectErrors;
			Database db;
			int RowsAffected = 0;

			// FieldErrors lives on the base class and is cleared on each call. Because the method
			// returns nothing, FieldErrors is where a caller finds validation and token failures
			// afterwards.
			FieldErrors.Clear();

			bool Code_OK = pLocationData.Code.Length<=10 && pLocationData.Name.Length!=0; 
			if(!Code_OK) FieldErrors.Set("Code","Code max length is 10 characters");

			// Type must be 1 to 4 characters: "" fails and "SCHL" passes.
			bool Type_OK = pLocationData.Type.Length<=4 && pLocationData.Type.Length!=0; 
			if(!Type_OK) FieldErrors.Set("Type","Type max length is 4 characters.  This is a DomCode CodeKey value.");

			bool SchoolType_OK = pLocationData.SchoolType.Length<=4; 
			if(!SchoolType_OK) FieldErrors.Set("SchoolType","SchoolType max length is 4 characters.  This is a DomCode CodeKey value.");

			// SchoolNum may be empty or up to 3 characters: "123" passes and "1234" fails.
			bool SchoolNum_OK = pLocationData.SchoolNum.Length<=3; 
			if(!SchoolNum_OK) FieldErrors.Set("SchoolNum","SchoolNum max length is 3 characters.");




			// On any error, each entry is written as "key - message" on its own line, logged once
			// as a warning, and no database call is made; nothing is thrown.
			if(FieldErrors.Count>0) {
				ObjectErrors = "";
				foreach(string key in FieldErrors.Keys){
					ObjectErrors = ObjectErrors + key + " - " + FieldErrors[key] + Environment.NewLine;
				}

				Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("Location Data Field Validation Failure!" + Environment.NewLine + ObjectErrors, "Field Validation",1,10,TraceEventType.Warning,"Location Field Validation");
			}else{
				try{
					db = GetDatabase();

					// The current Windows identity name is sent as the modifier, and ModToken from
					// the earlier read is sent with the update.
					RowsAffected = db.ExecuteNonQuery("p_UpdateLocation",pLocationData.ID, pLocationData.Code, pLocationData.Name,pLocationData.Description,pLocationData.Type,pLocationData.SchoolType,pLocationData.SchoolNum,pLocationData.Address, System.Security.Principal.WindowsIdentity.GetCurrent().Name, pLocationData.RcdState, pLocationData.IsDeletable, pLocationData.ModToken);
					
					Debug.WriteLineIf(TheSwitch.TraceInfo,"Rows Affected = " + RowsAffected.ToString(),ClassName + ":UpdateLocation()");
				}catch(SqlException ex){
					Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, ClassName + ":UpdateLocation()");

					// Number 50000 is what SQL Server reports for RAISERROR with a message string.
					// It is recorded as a Token field error and the method returns without calling
					// the exception policy; any other SqlException goes to the policy.
					if(ex.Number==50000){ // MAY HAVE CHANGED IN BETWEEN THE TIME YOU RETRIEVED IT AND SUBMITTED IT
						FieldErrors.Set("Token","Location has been Modified");
						return;
					}

					if(ExceptionPolicy.HandleException(ex,DefaultExceptionPolicyName))throw;
				}catch(Exception ex){
					Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, ClassName + ":UpdateLocation()");
					if(ExceptionPolicy.HandleException(ex,DefaultExceptionPolicyName))throw;
				}
				Debug.WriteLineIf(TheSwitch.TraceVerbose,"<--", ClassName+":UpdateLocation()");
			}
		}

		/// <summary>
		/// Adding goes through the same validation and p_UpdateLocation call, and pLocationData.ID
		/// is passed unchanged.
		/// </summary>
		public void AddLocation(LocationData pLocationData){UpdateLocation(pLocationData);}

		public void DeleteLocation(int LocationID){
			Debug.WriteLineIf(TheSwitch.TraceVerbose,"-->", ClassName+":DeleteLocation()");

			int RowsAffected = 0;

			Database db;

			try{
				db = GetDatabase();

				// The current Windows identity name and a fixed 0 are passed after the ID.
				RowsAffected = db.ExecuteNonQuery("p_DeleteLocation",LocationID , System.Security.Principal.WindowsIdentity.GetCurrent().Name, 0);
				Debug.WriteLineIf(TheSwitch.TraceInfo,"Rows Affected = " + RowsAffected.ToString(),ClassName + ":DeleteLocation()");
			}catch(Exception ex){
				Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, ClassName + ":DeleteLocation()");
				if(ExceptionPolicy.HandleException(ex,DefaultExceptionPolicyName))throw;
			}
		}

		public void UnDeleteLocation(int pLocationID){
			Debug.WriteLineIf(TheSwitch.TraceVerbose,"-->", ClassName+":UnDeleteLocation()");
			
			ValidationUtils.ArgumentNotNegative(pLocationID, "pLocationID");
			
			throw new
				NotImplementedException("Undelete of Locations has not been implemented yet.");
		}

		public void PurgeLocations(){
			Debug.WriteLineIf(TheSwitch.TraceVerbose,"-->", ClassName+":PurgeLocations()");
			throw new
				NotImplementedException("Purge of Locations has not been implemented yet.");
		}
		#endregion

		#region Public Shared or Helper Methods

		/// <summary>
		/// Hide and show both go through HideShowLocation, with false for hide and true for show.
		/// </summary>
		public void HideLocation(int pLocationID){HideShowLocation(pLocationID, false);}

		public void ShowLocation(int pLocationID){HideShowLocation(pLocationID, true);}

		public void HideShowLocation(int pLocationID, bool pShow){
			Debug.WriteLineIf(TheSwitch.TraceVerbose,"-->", ClassName+":HideShowLocation()");
			
			ValidationUtils.ArgumentNotNegative(pLocationID, "pLocationID");
			
			throw new
				NotImplementedException("Hide and Show of Locations has not been implemented yet.");
		}
		#endregion

		#region Private Methods

		#endregion
	}

	/// <summary>
	/// The editable strings default to empty so the length checks in UpdateLocation never meet
	/// null, and RcdState defaults to 1.
	/// </summary>
	public class LocationData{
		public readonly int ModToken=0;

		public int ID;
		/// <summary>
		/// AddDt defaults to the creation time, while ModDt and DelDt stay at DateTime.MinValue
		/// unless the full constructor sets them.
		/// </summary>
		public readonly DateTime AddDt=DateTime.Now;
		public readonly string AddByWhom=string.Empty;
		public readonly DateTime ModDt;
		public readonly string ModByWhom=string.Empty;
		public readonly DateTime DelDt;
		public readonly string DelByWhom=string.Empty;

		public string Code=string.Empty;
		public string Name=string.Empty;
		public string Description=string.Empty;
		public string Type=string.Empty;
		public string SchoolType=string.Empty;
		public string SchoolNum=string.Empty;
		public string Address=string.Empty;
		public string LocationType=string.Empty;
		public string LocationSchoolType=string.Empty;

		public int RcdState=1;
		
		public readonly bool IsDeletable=true;

		/// <summary>
		/// GetLocation builds the object with this constructor, supplying every readonly audit
		/// value.
		/// </summary>
		public LocationData(
			int pLocationID, DateTime pAddDt, string pAddByWhom, DateTime pModDt, string pModByWhom, DateTime pDelDt, string pDelByWhom, int pModToken, bool pIsDeletable
			){
			ID=pLocationID;
			AddDt=pAddDt;
			AddByWhom=pAddByWhom;
			ModDt=pModDt;
			ModByWhom=pModByWhom;
			DelDt=pDelDt;
			DelByWhom=pDelByWhom;
			ModToken=pModToken;
			IsDeletable=pIsDeletable;
		}

		/// <summary>
		/// Used for new records: it sets AddByWhom to the current Windows identity and leaves ID
		/// and ModToken at 0.
		/// </summary>
		public LocationData(){
			AddByWhom=System.Security.Principal.WindowsIdentity.GetCurrent().Name;
		}
	}
}
