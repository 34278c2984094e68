using System;
using System.Security.Principal;
using Microsoft.Practices.EnterpriseLibrary.Data;
using TALNENOR.DOT.Util.Database;
using TALNENOR.DOT.WRS.Model.Properties;

namespace TALNENOR.DOT.WRS.Model
{
	/// <summary>
	/// Primary business data class that is used to pass all individual pieces 
	/// of data for a WRS report parameter as one single data class.
	/// This class contains data fields that map exactly to an individual row 
	/// of data in the database. 
	/// </summary>
	public class ReportParameterData : BusinessDataClassBase
	{
		/// <summary>
		/// ID is the parameter's own key, sent by update, delete and the other writes; ReportID is the
		/// report it belongs to, sent by the insert and set from the Report_ID column on load.
		/// </summary>
		public Int32 ID;
		public Int32 ReportID;
		public Int32 ParentParameterID;
		public string Name;
		public string Label;
		public string UnCheckedLabel;
		public string InputControlType;
		public string DataType;
		public Int32 RowSequence;
		public Int32 ColSequence;
		public string SQLString;
		public string ParamConnectionString;
		public string DefaultValue;

		public Int32 RecordState;

		public readonly bool IsDeletable;
		/// <summary>
		/// These initialisers run before the constructor body, which overwrites them in the full
		/// constructor.
		/// </summary>
		public readonly Int32 ModToken = 0;
		public readonly DateTime AddDt = DateTime.Now;
		public readonly string AddByWhom;
		public readonly DateTime ModDt;
		public readonly string ModByWhom;
		public readonly DateTime DelDt;
		public readonly string DelByWhom;

		public ReportParameterData(Int32 pReportParamID,
			DateTime pAddDt, string pAddByWhom,
			DateTime pModDt, string pModByWhom,
			DateTime pDelDt, string pDelByWhom,
			Int32 pModToken, bool pIsDeletable):
			base("ReportParameterData", "TALNENOR.DOT.WRS.Model.ReportParameterData.Switch")
		{
			ID = pReportParamID;
			AddDt = pAddDt;
			AddByWhom = pAddByWhom;
			ModDt = pModDt;
			ModByWhom = pModByWhom;
			DelDt = pDelDt;
			DelByWhom = pDelByWhom;

			ModToken = pModToken;
			IsDeletable = pIsDeletable;
		}

		/// <summary>
		/// A new record starts with ModToken 0 and with AddByWhom and ModByWhom set to the current
		/// Windows account name.
		/// </summary>
		public ReportParameterData():
			base("ReportParameterData", "TALNENOR.DOT.WRS.Model.ReportParameterData.Switch")
		{
			AddByWhom = WindowsIdentity.GetCurrent().Name;
			ModByWhom = WindowsIdentity.GetCurrent().Name;
		}

		#region Field Validation
		/// <summary>
		/// Earlier entries in FieldErrors are cleared before the checks run.
		/// </summary>
		public override void ValidateAllFields()
		{
			string strMethodName = ClassName + ":ValidateAllFields()";
			System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", strMethodName);

			FieldErrors.Clear();
			ValidateParameterName();
			ValidateParameterLabel();
		}
		public void ValidateParameterName()
		{
			// Name must have between 1 and 100 characters, and null is rejected.
			if (Name == null || 
				Name.Length > 100 ||
				Name.Length == 0)
			{
				FieldErrors.Set("ReportParameterName", 
					Resources.Report_NameValidation);
			}
		}
		public void ValidateParameterLabel()
		{
			// Label may be null or empty; only lengths over 400 characters are flagged.
			if (Label != null && Label.Length > 400)
			{
				FieldErrors.Set("ReportParameterLabel",
					Resources.Report_DescrValidation);
			}
		}
		#endregion
	} // End of class definition.
} // End of namespace definition.
