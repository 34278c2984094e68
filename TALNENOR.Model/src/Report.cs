/*
 * Report implements IReport on top of BusinessObjectBase, the same base that Location uses. The
 * three shorter GetAllReports overloads all end in the four-argument one, AddReport passes
 * straight to UpdateReport, and HideReport and ShowReport share HideShowReport. The methods that
 * take an ID check it with ValidationUtils.ArgumentNotNegative before anything else. ReportData
 * holds readonly audit values that are set only in its constructors, plus editable public fields.
 */
namespace TALNENOR.Model {
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Diagnostics;

	using Microsoft.Practices.EnterpriseLibrary.Data;
	using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;

	using TALNENOR.DOT.Util.Database;
	using TALNENOR.DOT.Validation;

	/// <remarks> 
	/// Common Data Access Layer<br/>
	/// [TALNENOR.Model.Report] class<br/>
	/// =========================================================<br/>
	/// NOTE: Every data access class you create must inherit<br/>
	/// from the BusinessObjectBase Class.<br/>
	/// <br/>
	/// [BusinessObjectBase(string, string, string)] = <br/>
	/// <br/>
	/// in this this class we pass string, string, string<br/>
	/// 1. CLASSNAME --> is the same name as the class ADO.NET object, in this the name is "Report"<br/>
	/// 2. CLASSVERSION --> sSets the ID used for version control
	/// 3. ASSEMBLYAPPNAME --> <br/>
	/// <br/>

	///</remarks>
	public class Report : BusinessObjectBase, IReport{

		#region Public Methods

		/// <summary>
		/// Passes the class name, version "1.0" and the trace switch name to the base class; the
		/// next constructor also passes a connection key.
		/// </summary>
		public Report() : base("Report","1.0","TALNENOR.Model.Report.Switch"){
		}

		public Report(string pDBConnectionKey) : base("Report","1.0","TALNENOR.Model.Report.Switch",pDBConnectionKey){
		}

		/// <summary>
		/// Passes the string "p_GetAllReports" as the view argument, with no search text and
		/// pShowAll false.
		/// </summary>
		public DataSet GetAllReports(string pByWhom){
			return GetAllReports("p_GetAllReports", "", false,pByWhom);
		}

		public DataSet GetAllReports(string pView, string pByWhom){
			return GetAllReports(pView, "", false,pByWhom);
		}

		public DataSet GetAllReports(string pView, string SearchFor, string pByWhom){
			return GetAllReports(pView,SearchFor,false,pByWhom);
		}

		/// <summary>
		/// All three shorter overloads end here.
		/// </summary>
		public DataSet GetAllReports(string pView, string SearchFor, bool pShowAll, string pByWhom){			
			Debug.WriteLineIf(TheSwitch.TraceVerbose,"-->", ClassName+":GetAllReports()");

			throw new
NotImplementedException("Get All Reports has not been implemented yet.");
		}

		public ReportData GetReport(int pReportID){	
			Debug.WriteLineIf(TheSwitch.TraceVerbose,"-->", ClassName+":GetReport()");
			throw new
NotImplementedException("Get Report has not been implemented yet.");
		}
		
		/// <summary>
		/// Adding takes the same path as updating.
		/// </summary>
		public void AddReport(ReportData pReportData){UpdateReport(pReportData);}

		public void UpdateReport(ReportData pReportData){
			Debug.WriteLineIf(TheSwitch.TraceVerbose,"-->", ClassName+":UpdateReport()");
			throw new
NotImplementedException("Update of Reports has not been implemented yet.");
		}

			public void DeleteReport(int pReportID){
			Debug.WriteLineIf(TheSwitch.TraceVerbose,"-->", ClassName+":DeleteReport()");
			
			// A negative ID is rejected here, before anything further runs.
			ValidationUtils.ArgumentNotNegative(pReportID, "pReportID");
			
			throw new
NotImplementedException("Delete of Reports has not been implemented yet.");
		}

		/// <summary>
		/// UnDeleteReport is not declared in IReport, so it is reachable only through the class
		/// type.
		/// </summary>
		public void UnDeleteReport(int pReportID){
			Debug.WriteLineIf(TheSwitch.TraceVerbose,"-->", ClassName+":UnDeleteReport()");
			
			ValidationUtils.ArgumentNotNegative(pReportID, "pReportID");
			
			throw new
NotImplementedException("Undelete of Reports has not been implemented yet.");
		}

		public void PurgeReports(){
			Debug.WriteLineIf(TheSwitch.TraceVerbose,"-->", ClassName+":PurgeReports()");
			throw new
NotImplementedException("Purge of Reports has not been implemented yet.");
		}
		#endregion
		#region Public Shared or Helper Methods

		/// <summary>
		/// Hide passes false and show passes true to HideShowReport.
		/// </summary>
		public void HideReport(int pReportID){HideShowReport(pReportID, false);}

		public void ShowReport(int pReportID){HideShowReport(pReportID, true);}

		public void HideShowReport(int pReportID, bool pShow){
			Debug.WriteLineIf(TheSwitch.TraceVerbose,"-->", ClassName+":HideShowReport()");
			
			ValidationUtils.ArgumentNotNegative(pReportID, "pReportID");
			
			throw new
NotImplementedException("Hide and Show of Reports has not been implemented yet.");
		}
		#endregion
		#region Private Methods

		#endregion
	}

	/// <summary>
	/// Unlike LocationData, the string fields here default to null and RcdState defaults to 0.
	/// IsDeletable is never assigned, so it is always false.
	/// </summary>
	public class ReportData{
		public readonly int ModToken=0;


		public int ID;
		public readonly DateTime AddDt=DateTime.Now;
		public readonly string AddByWhom;
		public readonly DateTime ModDt;
		public readonly string ModByWhom;
		public readonly DateTime DelDt;
		public readonly string DelByWhom;

		public string Code;
		public string Name;
		public string TemplateFileName;
		
		public string Description;

		public int RcdState;
		public readonly bool IsDeletable;

		/// <summary>
		/// Takes no IsDeletable argument; the ID and audit values are copied into the readonly
		/// fields.
		/// </summary>
		public ReportData(
			int pReportID, DateTime pAddDt, string pAddByWhom, DateTime pModDt, string pModByWhom, DateTime pDelDt, string pDelByWhom, int pModToken
			){
			ID=pReportID;
			AddDt=pAddDt;
			AddByWhom=pAddByWhom;
			ModDt=pModDt;
			ModByWhom=pModByWhom;
			DelDt=pDelDt;
			DelByWhom=pDelByWhom;
			ModToken=pModToken;

		}

		/// <summary>
		/// For new reports, both AddByWhom and ModByWhom are set to the current Windows identity,
		/// and ModDt and DelDt stay at DateTime.MinValue.
		/// </summary>
		public ReportData(){
			AddByWhom=System.Security.Principal.WindowsIdentity.GetCurrent().Name;
			ModByWhom=System.Security.Principal.WindowsIdentity.GetCurrent().Name;
		}
	}
}
