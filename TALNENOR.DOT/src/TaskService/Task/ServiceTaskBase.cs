/*
 * Gives service tasks a common base. Constructor overloads fill in default version, switch,
 * database key and policy names, and each instance takes its number from a counter shared by all
 * derived types. The main constructor stores the names and then calls init, which builds the debug
 * and logging TraceSwitch objects from the stored keys. GetSettingsFromMap parses a text map of
 * KEY=value entries and replaces TaskSettings as a whole.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;


namespace TALNENOR.DOT.TaskService.Task
{
    [Serializable()]
    public abstract class ServiceTaskBase
    {

        #region Private and Protected Fields

        /// <summary>
        /// These are the defaults for the shorter constructor overloads. The log switch key is
        /// always this value, since no constructor accepts another.
        /// </summary>
        private const string _Product = "TALNENOR";
        private const string _DefaultObjVersion = "Unknown";
        private const string _DefaultObjLogSwitch = "TALNENOR.DOT.TaskService.LogSwitch";
        private const string _DefaultObjSwitch = "TALNENOR.DOT.TaskService.Switch";
        private const string _DefaultObjDBKey = "TALNENOR.DOT.TaskService";
        private const string _DefaultObjPolicy = "TALNENOR.DOT.TaskService.Policy";

        protected TraceSwitch LogSwitch;
        protected TraceSwitch TheSwitch;

        #endregion

        #region Public Readonly Fields

        public readonly int InstanceID;

        public readonly string ClassVersion;
        public readonly string ClassName;
        public readonly string DefaultExceptionPolicyName;
        public readonly string DBConnectionKey;
        public readonly string SwitchKey;
        public readonly string LogSwitchKey;

        #endregion

        #region Constructors

        public ServiceTaskBase(string pTaskName)
            : this(pTaskName, _DefaultObjVersion, _DefaultObjSwitch, _DefaultObjDBKey, _DefaultObjPolicy)
        {
        }

        public ServiceTaskBase(string pTaskName, string pObjVersion)
            : this(pTaskName, pObjVersion, _DefaultObjSwitch, _DefaultObjDBKey, _DefaultObjPolicy)
        {
        }

        public ServiceTaskBase(string pTaskName, string pObjVersion, string pSwitchName)
            : this(pTaskName, pObjVersion, pSwitchName, _DefaultObjDBKey, _DefaultObjPolicy)
        {
        }

        public ServiceTaskBase(string pTaskName, string pObjVersion, string pSwitchName, string pDefaultDBKey)
            : this(pTaskName, pObjVersion, pSwitchName, pDefaultDBKey, _DefaultObjPolicy)
        {
        }

        /// <summary>
        /// Being static, one sequence serves every subclass: the first task gets InstanceID 0, the
        /// next 1, and so on. ClassInstanceCount rises in each constructor and falls in the
        /// finalizer, so it counts objects not yet finalized.
        /// </summary>
        protected static int NextInstanceID = 0;
        protected static long ClassInstanceCount = 0;
        public string ConfigFile = "";
        public string WebAppRoot = "";
        public string CompanyOrProductName = "";

        protected NameValueCollection m_MetaData = new NameValueCollection();
        protected NameValueCollection m_TaskSettings = new NameValueCollection();

        public ServiceTaskBase(string pTaskName, string pObjVersion, string pSwitchName, string pDefaultDBKey, string pDefaultPolicy)
        {
            this.ClassVersion = pObjVersion;
            this.ClassName = pTaskName;
            this.DefaultExceptionPolicyName = pDefaultPolicy;
            this.DBConnectionKey = pDefaultDBKey;
            this.SwitchKey = pSwitchName;
            this.LogSwitchKey = _DefaultObjLogSwitch;
            this.InstanceID = NextInstanceID;
            NextInstanceID++;
            ClassInstanceCount++;
            // SwitchKey and LogSwitchKey must already be set here, because init builds both
            // switches from them.
            this.init();
        }

        ~ServiceTaskBase()
        {
            ClassInstanceCount--;
        }

        #endregion

        #region Public methods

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
        /// Any init overload may be called again after construction. Each call overwrites
        /// ConfigFile, WebAppRoot and CompanyOrProductName and replaces both switches.
        /// </summary>
        public void init(string pConfigFile, string pWebAppRoot, string pCompanyOrProductName)
        {
            Trace.WriteLine(string.Format("Initializing object {0} with '{1}' config file.", this.ClassName, pConfigFile), "ServiceTaskBase:init()");
            ConfigFile = pConfigFile;
            WebAppRoot = pWebAppRoot;
            CompanyOrProductName = pCompanyOrProductName;

            // TraceSwitch takes its level from the application configuration entry named by the
            // key. A key that isn't configured leaves the level Off, and the Level values traced
            // below show what was found.
            this.TheSwitch = new TraceSwitch(SwitchKey, "Main Debug Switch");
            this.LogSwitch = new TraceSwitch(LogSwitchKey, "Main Logging Switch");

            Trace.WriteLine(string.Format("CompanyOrProductName = {0}", CompanyOrProductName), "ServiceTaskBase:init()");
            Trace.WriteLine(string.Format("TheSwitchKey = {0} ({1})", this.SwitchKey, this.TheSwitch.Level), "ServiceTaskBase:init()");
            Trace.WriteLine(string.Format("LogSwitchKey = {0} ({1})", this.LogSwitchKey, this.LogSwitch.Level), "ServiceTaskBase:init()");
            Trace.WriteLine(string.Format("DBConnectionKey = {0}", this.DBConnectionKey), "ServiceTaskBase:init()");
            Trace.WriteLine(string.Format("DefaultExceptionPolicyName = {0}", this.DefaultExceptionPolicyName), "ServiceTaskBase:init()");
        }


        public System.Collections.Specialized.NameValueCollection MetaData
        {
            get { return m_MetaData; }
            set { m_MetaData = value; }
        }


        /// <summary>
        /// Because GetSettingsFromMap swaps in a new collection, a reference taken before that call
        /// keeps the old settings.
        /// </summary>
        public System.Collections.Specialized.NameValueCollection TaskSettings
        {
            get { return m_TaskSettings; }
            set { m_TaskSettings = value; }
        }

        public void GetSettingsFromMap(string theMap)
        {
            System.Collections.Specialized.NameValueCollection tempTaskSettings = new System.Collections.Specialized.NameValueCollection();

            // See if we have multiple lines
            theMap = theMap.Replace("\r\n", "|");

            // Only the \r\n pair becomes '|', so a bare \n stays inside an entry. For example,
            // "a=1\r\nb=x=y|c=3" gives A = 1, B = x=y and C = 3, and empty entries from "||" or a
            // trailing '|' are skipped.
            string[] mapLines = theMap.Split(new Char[] { '|' });

            string[] lineParts = null;
            foreach (string mapLine in mapLines)
            {
                if (mapLine != "")
                {
                    // An entry without '=' throws IndexOutOfRangeException. The value is all the
                    // text after the first '=', so it may hold '=' itself.
                    lineParts = mapLine.Split(new Char[] { '=' }, 2);
                    // Keys are upper-cased, so lookups must use upper case.
                    // NameValueCollection.Add keeps duplicates, so "a=1|A=2" leaves
                    // TaskSettings["A"] as "1,2".
                    tempTaskSettings.Add(lineParts[0].ToUpper(), lineParts[1]);
                    Debug.WriteLineIf(this.TheSwitch.TraceVerbose, lineParts[0] + " = " + lineParts[1]);
                }
            }
            // The collection is swapped only after every entry has parsed. An entry without '='
            // throws before this line, and the old settings stay in place.
            m_TaskSettings = tempTaskSettings;
        }
        #endregion
    }
}
