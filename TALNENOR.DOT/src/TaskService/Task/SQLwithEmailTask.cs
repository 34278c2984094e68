/*
 * Runs a configured SQL statement against a named database and, when the query's first row says
 * so, e-mails a subject and HTML body that the query itself produced. ExecuteTask reads SQL and
 * EMAIL, plus the optional FROMEMAIL and EMAILSERVER, from the settings string. It executes the
 * statement with an extended command timeout. It then reads the first three columns of the first
 * row as the send flag, subject and body. Failures after the settings check go through the
 * Enterprise Library exception policy with the settings string attached.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using TALNENOR.DOT.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data;
using System.Data.Common;
using System.Configuration;
using System.Net.Mail;
using TALNENOR.DOT.EmailSubSystem.Model;


namespace TALNENOR.DOT.TaskService.Task
{
  public class SQLwithEmailTask : ServiceTaskBase, IServiceTask
    {
        /// <summary>
        /// Holds the message of the last caught exception; a later successful run does not clear
        /// it.
        /// </summary>
        public string ErrorMsg = "";

        public SQLwithEmailTask() : base("SQLwithEmailTask","0.1")
        {
           
        }

        /// <summary>
        /// Uses the default connection key and an empty settings string; all the work happens in
        /// the three-argument overload.
        /// </summary>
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
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "SQLwithEmailTask:ExecuteTask()");
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "pDBConnectionKey=" + pDBConnectionKey, "SQLwithEmailTask:ExecuteTask()");
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "pSettings=" + pSettings, "SQLwithEmailTask:ExecuteTask()");

            if (LogSwitch.TraceInfo) Logger.Write("SQL with Email Task Executed", "BackgroundTask", 3, 1, TraceEventType.Information, "Background Task Executed");

            // SQL and Email are required. pDBConnectionKey names the Enterprise Library database entry to
            // run against.
            GetSettingsFromMap(pSettings);

            // Checked outside the try, so missing keys reach the caller without passing through
            // the exception policy.
            if (string.IsNullOrEmpty(TaskSettings["SQL"]) || string.IsNullOrEmpty(TaskSettings["EMAIL"]))
                throw new ApplicationException("One ore more required settings are missing; SQL, Email");

            try
            {
                // DbCommand.CommandTimeout is in seconds, so the default allows five minutes.
                // SQLTimeout overrides it, and a non-numeric value throws into the catch.
                int Timeout = 300;
                if (System.Configuration.ConfigurationManager.AppSettings["SQLTimeout"] != null)
                    Timeout = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["SQLTimeout"]);

                string SQL = TaskSettings["SQL"];

                // Each comma-separated piece of EMAIL is added as a recipient exactly as written.
                string myEmails = TaskSettings["EMAIL"];
                string[] mySplitEmails = myEmails.Split(',');
                List<string> myAppEmails = new List<string>(mySplitEmails);

                // FROMEMAIL and EMAILSERVER are optional and replace these defaults when present.
                string myFromEmail = "TaskService@district.example";
                if (TaskSettings["FROMEMAIL"] != null) myFromEmail = TaskSettings["FROMEMAIL"];
                string myEmailServer = "mail.district.example";
                if (TaskSettings["EMAILSERVER"] != null) myEmailServer = TaskSettings["EMAILSERVER"];

                // CreateDatabase resolves pDBConnectionKey by name from the data configuration. An
                // unknown name throws before any query runs.
                Database db = DatabaseFactory.CreateDatabase(pDBConnectionKey);
                DbCommand RunSQLCmd = db.GetSqlStringCommand(SQL);

                // Extend timeout on long running SQL
                RunSQLCmd.CommandTimeout = Timeout;

                // Every result set the statement returns becomes a table, but only the first table
                // is read.
                DataSet dsRunSQLRtn = db.ExecuteDataSet(RunSQLCmd);

                Debug.WriteLineIf(TheSwitch.TraceVerbose, "Tables = " + dsRunSQLRtn.Tables.Count.ToString(), "SQLwithEmailTask:ExecuteTask()");
                if ((dsRunSQLRtn.Tables.Count > 0) && (dsRunSQLRtn.Tables[0].Rows.Count > 0))
                    Debug.WriteLineIf(TheSwitch.TraceVerbose, "Rows = " + dsRunSQLRtn.Tables[0].Rows.Count.ToString(), "SQLwithEmailTask:ExecuteTask()");


                // An empty result leaves DoEmail false, so no mail is sent. Otherwise column 0 of
                // the first row decides: a row (1, 'Late jobs', '<p>3 late</p>') sends, and a row
                // starting with 0 does not.
                bool DoEmail = false;
                if ((dsRunSQLRtn.Tables.Count > 0) && (dsRunSQLRtn.Tables[0].Rows.Count > 0))
                    DoEmail = Convert.ToBoolean(dsRunSQLRtn.Tables[0].Rows[0][0]);
                Debug.WriteLineIf(TheSwitch.TraceVerbose, "DoEmail = " + DoEmail.ToString(), "SQLwithEmailTask:ExecuteTask()");

                if (DoEmail)
                {
                    // When column 0 is true, columns 1 and 2 must exist, or the indexing throws
                    // into the catch.
                    string emailSubject = dsRunSQLRtn.Tables[0].Rows[0][1].ToString();
                    string emailBody = dsRunSQLRtn.Tables[0].Rows[0][2].ToString();


                    MailMessage msgout = new MailMessage();
                    msgout.From = new System.Net.Mail.MailAddress(myFromEmail);
                    foreach (string toAdd in myAppEmails)
                    {
                        msgout.To.Add(toAdd);
                    }

                    msgout.Subject = emailSubject;
                    // The body is always sent as HTML, whatever markup the query returns.
                    msgout.IsBodyHtml = true;
                    msgout.Body = emailBody;

                    EmailManager TheMgr = new EmailManager();
                    TheMgr.SendEmailDirect(myEmailServer, msgout);

                }
            }
            catch (System.Exception ex)
            {
                ErrorMsg = ex.Message;

                Debug.WriteLineIf(TheSwitch.TraceVerbose, "An Error was encountered Executing SQL Task" + Environment.NewLine + "Error was:" + Environment.NewLine + ex.Message, "SQLwithEmailTask:ExecuteTask()");

                Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "SQLwithEmailTask:ExecuteTask()");


                // The settings string, including the SQL, is attached so that whatever handles the
                // exception can see the query that failed.
                ex.Data.Add("Settings", pSettings);
                // The configured policy chooses between swallowing and rethrowing; the bare throw
                // keeps the original stack trace.
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow)
                {
                    throw;
                }
            }
            finally
            {
                Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "SQLwithEmailTask:ExecuteTask()");
            }
        }

    }
}
