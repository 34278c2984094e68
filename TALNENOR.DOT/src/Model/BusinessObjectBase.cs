using System.Diagnostics;				//For Trace and Debug support

namespace TALNENOR.DOT.Model
{
	/// <summary>
	/// Summary description for BusinessObjectBase.
	/// </summary>
	/// 
	public class BusinessObjectBase :
		TALNENOR.Model.BusinessObjectBase 
		{

			public BusinessObjectBase(string pObjName) : base (pObjName){}
			public BusinessObjectBase(string pObjName, string pObjVersion) : base (pObjName, pObjVersion){}
			/// <summary>
			/// This overload fills in "TALNENOR.DOT.Model.DBConn" as the default database key, so
			/// callers here need not pass one.
			/// </summary>
			public BusinessObjectBase(string pObjName, string pObjVersion, 
				string pSwitchName) : base (pObjName, pObjVersion, pSwitchName, "TALNENOR.DOT.Model.DBConn"){}
            /// <summary>
            /// Passing an explicit key here replaces that default.
            /// </summary>
            public BusinessObjectBase(string pObjName, string pObjVersion,
                string pSwitchName, string pDefaultDBKey)
                : base(pObjName, pObjVersion, pSwitchName, pDefaultDBKey) { }
	    }
}
