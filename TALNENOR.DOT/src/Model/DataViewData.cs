using System;
using System.Security.Principal;

namespace TALNENOR.DOT.Model
{
	#region DataView Data Transport Object
	/// <summary>
	/// This class is a data container used to access and store all data related to an object
	/// typically, one would associate this with a particular table in the database
	/// </summary>
	public class DataViewData
	{
		#region DataView Instance Constructors
		/// <summary>
		/// Sets AddByWhom and ModByWhom to the current Windows user. ModToken is left at 0, and the
		/// audit dates keep their defaults.
		/// </summary>
		public DataViewData()
		{
			AddByWhom = WindowsIdentity.GetCurrent().Name;
            ModByWhom = WindowsIdentity.GetCurrent().Name;
		}
		/// <summary>
		/// This is the only way to set ModToken and the audit fields, because they are readonly.
		/// </summary>
		public DataViewData(int pDataViewID, DateTime pAddDt, string pAddByWhom, DateTime pModDt, string pModByWhom, DateTime pDelDt, string pDelByWhom, int pModToken)
		{
			this.ID = pDataViewID;
			this.AddDt = pAddDt;
			this.AddByWhom = pAddByWhom;
			this.ModDt = pModDt;
			this.ModByWhom = pModByWhom;
			this.DelDt = pDelDt;
			this.DelByWhom = pDelByWhom;
			this.ModToken = pModToken;
		}
		#endregion DataView Instance Constructors

		#region DataView Public Members
		public int ID;
		public string Type;
		public string Title;
		public string ProcName;
		public string Description;
		public int RcdState;
		public readonly int ModToken = 0;
		/// <summary>
		/// Never assigned in this class, so it is always false.
		/// </summary>
		public readonly bool IsDeletable;
		public readonly DateTime AddDt = DateTime.Now;
		public readonly string AddByWhom;
		public readonly DateTime ModDt;
		public readonly string ModByWhom;
		public readonly DateTime DelDt;
		public readonly string DelByWhom;
		#endregion DataView Public Members
	}
	#endregion DataView Data Transport Object
}
