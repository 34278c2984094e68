/*
 * Abstract base for Windows services that sets each instance's identity and diagnostics when it is
 * constructed. Every constructor overload passes its arguments, plus the private default constants
 * for any it omits, to the five-argument constructor. That constructor stores the names, takes a
 * sequential instance number from static counters shared by all subclasses, and then calls init.
 * init builds the TraceSwitch from SwitchKey and lets the TaskServerID app setting override the
 * default "All", so SwitchKey must already be set when init runs.
 */
using System;
using System.Diagnostics;
using System.Collections.Specialized;


namespace TALNENOR.DOT.TaskService
{
	[Serializable()]
	public abstract class ServiceBase : System.ServiceProcess.ServiceBase
	{
		// The TraceSwitch is a convient application debug setting which
		//   is simple to set in the config file.
		protected TraceSwitch TheSwitch;

        // This is the static value of the default product name and version
		private const string _Product = "TALNENOR";
		private const string _DefaultObjVersion = "Unknown";
        private const string _DefaultObjSwitch = "TALNENOR.DOT.TaskService.Switch";
        private const string _DefaultObjDBKey = "TALNENOR.DOT.TaskService";
        private const string _DefaultObjPolicy = "TALNENOR.DOT.TaskService.Policy";

		/// <summary>
		/// Taken from NextInstanceID at construction: the first instance built in the process gets
		/// 0, the next gets 1, and so on.
		/// </summary>
		public readonly int InstanceID;

		// Class-specific constants
		public readonly string ClassVersion;
		public readonly string ClassName;
		public readonly string ExceptionPolicy;
		public readonly string DBConnectionKey;
		public readonly string SwitchKey;
		public string TaskServerID = "All";
		protected static int NextInstanceID = 0;
		/// <summary>
		/// Each constructor increments this and only the finalizer decrements it, so it counts
		/// instances not yet finalized, not instances still in use.
		/// </summary>
		protected static long ClassInstanceCount = 0;

		public ServiceBase(string pSrvName) : this(pSrvName,_DefaultObjVersion,_DefaultObjSwitch,_DefaultObjDBKey,_DefaultObjPolicy){}
		public ServiceBase(string pSrvName, string pObjVersion) : this(pSrvName,pObjVersion,_DefaultObjSwitch,_DefaultObjDBKey,_DefaultObjPolicy){}
        public ServiceBase(string pSrvName, string pObjVersion, string pSwitchName) : this(pSrvName, pObjVersion, pSwitchName, _DefaultObjDBKey, _DefaultObjPolicy) { }
        public ServiceBase(string pSrvName, string pObjVersion, string pSwitchName, string pDefaultDBKey) : this(pSrvName, pObjVersion, pSwitchName, pDefaultDBKey, _DefaultObjPolicy) { }
		public ServiceBase(string pSrvName, string pObjVersion, string pSwitchName, string pDefaultDBKey, string pDefaultPolicy)
		{
			ClassVersion = pObjVersion;
			ClassName = pSrvName;   
			ExceptionPolicy = pDefaultPolicy;
			DBConnectionKey = pDefaultDBKey;
			SwitchKey = pSwitchName;

			InstanceID = NextInstanceID;
			NextInstanceID++;
			ClassInstanceCount++;
            // This call must come after the field assignments above, because init reads SwitchKey
            // and ClassName.
            init();
		}
		~ServiceBase()
		{
			ClassInstanceCount--;
		}
        #region Declarations
        public string    ConfigFile  = "";
        public string    WebAppRoot      = "";
        public string    CompanyOrProductName    = "";
        protected NameValueCollection m_MetaData = new NameValueCollection();
        #endregion
        #region Declarations of Initializers
        public void init()
        {
            init("", "", _Product);
        }
        public void init(string ConfigFile)
        {
            init(ConfigFile, "", _Product);
        }
        public void init(string ConfigFile, string WebAppRoot)
        {
            init(ConfigFile, WebAppRoot, _Product);
        }
        /// <summary>
        /// Calling init again rebuilds TheSwitch and rereads TaskServerID. The parameterless
        /// overload passes empty config and web-root values and the default product name.
        /// </summary>
        public void init(string pConfigFile, string pWebAppRoot, string pCompanyOrProductName)
        {
            System.Diagnostics.Debug.WriteLine("Initializing object " + ClassName + " with " + pConfigFile, "ServiceBase:init()");
            ConfigFile = pConfigFile;
            WebAppRoot = pWebAppRoot;
            CompanyOrProductName = pCompanyOrProductName;
            TheSwitch = new TraceSwitch(SwitchKey, "TALNENOR.DOT.TaskService Switch");
            // An empty or absent setting keeps the current value, which is "All" on the first
            // call.
            if (!String.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["TaskServerID"])) TaskServerID = System.Configuration.ConfigurationManager.AppSettings["TaskServerID"];
        }
        #endregion
        #region MetaData Properties
        public NameValueCollection MetaData
        {
            get { return m_MetaData; }
            // The setter replaces the whole collection rather than merging into it.
            set { m_MetaData = value; }
        }
        #endregion
    }
}
