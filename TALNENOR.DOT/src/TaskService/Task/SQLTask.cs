/*
 * Runs one SQL statement as a background task: the three-argument ExecuteTask resolves a database
 * from the connection key, applies a configurable command timeout and executes the text as a
 * non-query. The shorter overloads forward to it with defaults. Failures are recorded in ErrorMsg,
 * tagged with the SQL text and handed to the Enterprise Library exception policy, which decides
 * whether they propagate.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace TALNENOR.DOT.TaskService.Task
{
	public class SQLTask : ServiceTaskBase, IServiceTask
	{
		/// <summary>
		/// Holds the message of the last caught failure; a later successful run does not reset it.
		/// </summary>
		public string ErrorMsg = "";
		public SQLTask(): base("SQLTask", "0.1") { }

        public void ExecuteTask()
        {
            // Passes an empty SQL string, which the full overload rejects with an
            // ApplicationException.
            ExecuteTask("TALNENOR.DOT.TaskService", "");
        }
        public void ExecuteTask(string pDBConnectionKey)
        {
            ExecuteTask(pDBConnectionKey, "");
        }
		public void ExecuteTask(string pDBConnectionKey, string strSQL)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "SQLTask:ExecuteTask()");
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "pDBConnectionKey=" + pDBConnectionKey, "SQLTask:ExecuteTask()");
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "strSQL=" + strSQL, "SQLTask:ExecuteTask()");

            if (LogSwitch.TraceInfo)
                Logger.Write("SQL Task Executed", "BackgroundTask", 3, 1, System.Diagnostics.TraceEventType.Information, "Background Task Executed");

            // Thrown before the try block, so this case neither sets ErrorMsg nor goes through the
            // exception policy.
            if (string.IsNullOrEmpty(strSQL)) throw new ApplicationException("SQL command string is missing");
            try
            {
                // Seconds; the SQLTimeout app setting overrides it, and a non-numeric setting
                // fails inside the try.
                int CommandTimeout = 300;
                if (System.Configuration.ConfigurationManager.AppSettings["SQLTimeout"] != null)
                    CommandTimeout = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["SQLTimeout"]);

                Database db = DatabaseFactory.CreateDatabase(pDBConnectionKey);
                System.Data.Common.DbCommand dbCommand = db.GetSqlStringCommand(strSQL);
                dbCommand.CommandTimeout = CommandTimeout;

                db.ExecuteNonQuery(dbCommand);

                Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "SQLTask:ExecuteTask()");
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.Message;
                Debug.WriteLineIf(TheSwitch.TraceVerbose, "An Error was encountered Executing SQL Task" + Environment.NewLine + "Error was:" + Environment.NewLine + ex.Message, "SQLTask:ExecuteTask()");
                Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "SQLTask:ExecuteTask()");

                // If the key already exists, the SQL is stored under a fresh GUID key, because
                // Data.Add throws on a duplicate key.
                if (!ex.Data.Contains("SQLString")) ex.Data.Add("SQLString", strSQL);
                else ex.Data.Add(Guid.NewGuid().ToString(), strSQL);

                bool rethrow = Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                // A bare throw keeps the original stack trace.
                if (rethrow) throw;
            }
        }
	}
}
