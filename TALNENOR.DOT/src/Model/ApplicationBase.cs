/*
 * Ties a business object to one application ID and passes user-presence, logout and
 * application-data requests for that ID to a new Application instance on each call. The ID is set
 * only by the constructors, and the application record is fetched lazily and cached. Defining
 * DEBUG here keeps the Debug trace calls compiled in, gated at run time by TheSwitch.TraceVerbose.
 */
#define DEBUG
using System.Collections;
using System.Collections.Specialized;			//For NameValueCollection object
using System.Diagnostics;						//For Trace and Debug support
using System.Resources;
using System.Runtime.Serialization;				//For SerializationInfo
using TALNENOR.DOT.Common;
using TALNENOR.DOT.Model;

namespace TALNENOR.DOT.Model
{
	/// <summary>
	/// Summary description for ApplicationBase.
	/// </summary>
	public abstract class ApplicationBase : BusinessObjectBase
	{
		//-Private data members
		private int _AppID = 0;
		/// <summary>
		/// Holds the application record once AppData first loads it and stays null until then.
		/// </summary>
		private ApplicationData _AppData= null;

		//-Shared, public properties
		public int ID
		{
			get {return _AppID;}
		}

		public ApplicationData AppData 
		{
			get 
			{
				// Fetches by _AppID only on the first read; if the lookup returns null, the next
				// read queries again.
				if (_AppData == null) _AppData = new Application().GetApplicationByID(_AppID);
				return _AppData;
			}
		}

		//-Protected data members
		protected IList m_Errors = new ArrayList();
		protected NameValueCollection m_MetaData = new NameValueCollection();
	
		//------------- Constructors ------------------
		public ApplicationBase(int pAppID, string pObjName) : base (pObjName)
		{
			_AppID = pAppID;
		}

		public ApplicationBase(int pAppID, string pObjName, string pObjVersion) : base (pObjName, pObjVersion)
		{
			_AppID = pAppID;
		}

		public ApplicationBase(int pAppID, string pObjName, string pObjVersion, 
			string pSwitchName) : base (pObjName, pObjVersion, pSwitchName)
		{
			_AppID = pAppID;
		}

		/// <summary>
		/// Each overload stores pAppID after its base call and differs only in what it forwards to
		/// the base class.
		/// </summary>
		public ApplicationBase(int pAppID, string pObjName, string pObjVersion, 
            string pSwitchName, string pDefaultDBKey)
            : base(pObjName, pObjVersion, pSwitchName, pDefaultDBKey)
		{
			_AppID = pAppID;
		}

		public NameValueCollection MetaData
		{
			get{return m_MetaData;}
			set{m_MetaData = value;}
		}


		//Methods
		public void UpdateUserPresence(string pUserName)
		{
			// The enter and exit markers around the call are written only when
			// TheSwitch.TraceVerbose is on.
			Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "ApplicationBase:UpdateUserPresence()");
			new Application().UpdateUserPresence(pUserName, _AppID);
			Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "ApplicationBase:UpdateUserPresence()");
		}

		public void LogoutUser(string pUserName)
		{
			Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "ApplicationBase:LogoutUser()");
			new Application().LogoutUser(pUserName, _AppID);
			Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "ApplicationBase:LogoutUser()");
		}

		public System.Data.DataSet GetUserPresence()
		{
			Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "ApplicationBase:GetUserPresence()");
			return new Application().GetUserPresence(_AppID);
		}
    }
}
