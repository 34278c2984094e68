using System;
using System.Collections.Specialized;
using System.Diagnostics;

namespace TALNENOR.Model
{
	/// <summary>
	/// Summary description for BusinessDataClassBase.
	/// </summary>
	/// <MetaDataID>{0f63d15d-cc65-45e5-89f6-3a680e761979}</MetaDataID>
	[Serializable]
	public abstract class BusinessDataClassBase
	{
		/// <summary>
		/// Empty until a derived class sets it; no constructor in this class assigns it.
		/// </summary>
		public string ClassVersion { get { return m_ClassVersion; } }
		public string ClassName { get { return m_ClassName; } }
		protected TraceSwitch LogSwitch = 
			new System.Diagnostics.TraceSwitch("TALNENOR.DOT.BusinessDataClassLogSwitch",
			"Business Data Class Logging Switch");

		protected TraceSwitch TheSwitch = 
			new System.Diagnostics.TraceSwitch("TALNENOR.DOT.BusinessDataClassSwitch",
			"Business Data Class Switch");

		/// <summary>
		/// Holds the switch name passed to the constructor; the constructor uses it to replace the
		/// default TheSwitch.
		/// </summary>
		private string SwitchKey = "";
        private string m_ClassVersion = "";
        private string m_ClassName = "";

		protected NameValueCollection m_FieldErrors = new NameValueCollection(); 
		protected NameValueCollection m_MetaData = new NameValueCollection(); 

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="pObjName"></param>
		/// <param name="pSwitchName"></param>
		public BusinessDataClassBase(string pObjName, string pSwitchName)
		{
			m_ClassName = pObjName;
			SwitchKey = pSwitchName;
			// Replaces the field-initialised switch, so tracing is governed by the per-class
			// switch name from configuration rather than the generic one.
			TheSwitch =
				new System.Diagnostics.TraceSwitch(SwitchKey, "Business Data Class Object Switch from Config");
		}

		/// <summary>
		/// Property FieldErrors.
		/// Field Errors collection - accepts the UI Field name as index
		/// </summary>
		public NameValueCollection FieldErrors 
		{
			// The setter can replace the collection or set it to null; callers that cache the old
			// reference will not see later errors.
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
		/// ValidateAllFields() - must be overridden.
		/// </summary>
		public abstract void ValidateAllFields();		
	}
}
