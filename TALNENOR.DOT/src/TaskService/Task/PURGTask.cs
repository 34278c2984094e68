/*
 * Runs a configured SQL purge against the database named by the connection key. ExecuteTask parses
 * the settings string into TaskSettings, creates the database from the key, and resolves a root
 * folder, falling back to a default. It then executes the PurgeUSP setting as a text command when
 * that key is present. Failures go to the default exception policy with the settings attached.
 */
using System;
using System.Data;
using System.Diagnostics;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Microsoft.Practices.EnterpriseLibrary.Logging;


namespace TALNENOR.DOT.TaskService.Task
{
    public class PURGTask : ServiceTaskBase, IServiceTask
    {
        #region Declarations
        #region Variables

        public string ErrorMsg = "";
        /// <summary>
        /// Used when the settings have no RootFolder value.
        /// </summary>
        public string DefaultRootFolder = @"C:\TALNENOR";
        #endregion
        #region Constructors / Destructors
        public PURGTask() : base("PURGTask", "0.1") { }
        #endregion
        #region Method Declarations

        public void ExecuteTask()
        {
            ExecuteTask("TALNENOR.DOT.TaskService", "");
        }

        public void ExecuteTask(string pDBConnectionKey)
        {
            ExecuteTask(pDBConnectionKey, "");
        }

        public void ExecuteTask(string pDBConnectionKey, string pSettings)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose,"-->","PURGTask:ExecuteTask()");
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "pDBConnectionKey=" + pDBConnectionKey, "PURGTask:ExecuteTask()");
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "pSettings=" + pSettings, "PURGTask:ExecuteTask()");

            if (LogSwitch.TraceInfo) Logger.Write("Purge Task Executed.", "BackgroundTask", 3, 1, TraceEventType.Information, "Background Task Executed");
            // Called before the try block, so any exception from parsing the settings does not go
            // through the exception policy.
            GetSettingsFromMap(pSettings);
            try
            {
                // The key is resolved through the Enterprise Library data configuration, so an
                // unknown key fails inside the try and goes to the catch below.
                Database db = DatabaseFactory.CreateDatabase(pDBConnectionKey);

                string RootFolder = "";
                string PurgeUSP = "";
                
                if (TaskSettings["RootFolder"] != null) RootFolder = TaskSettings["RootFolder"]; else RootFolder = DefaultRootFolder;

                // Without a PurgeUSP setting no command runs and the method ends quietly.
                if (TaskSettings["PurgeUSP"] != null) 
                {
                    PurgeUSP = TaskSettings["PurgeUSP"];
                    // The setting is sent as plain command text, so it can be a full statement,
                    // such as an EXEC call with arguments, rather than just a procedure name.
                    db.ExecuteNonQuery(CommandType.Text, PurgeUSP);
                } 
                
                Debug.WriteLineIf(TheSwitch.TraceVerbose,"<--","PURGTask:ExecuteTask()");
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.Message;
                Debug.WriteLineIf(TheSwitch.TraceError,"An Error was encountered Executing PURG Task" + Environment.NewLine + "Error was:" + Environment.NewLine + ex.Message, "PURGTask:ExecuteTask()");
                Debug.WriteLineIf(TheSwitch.TraceError,"<--","PURGTask:ExecuteTask()");
                ex.Data.Add("Settings", pSettings);
                // If the policy does not ask for a rethrow, the failure shows only in ErrorMsg.
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow) throw;
            }

        }
        #endregion
        #endregion
    }
}
