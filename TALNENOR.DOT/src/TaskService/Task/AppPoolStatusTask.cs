/*
 * Checks the run state of each named IIS application pool on a remote server through WMI, and
 * e-mails an alert built from a stored template for every pool that is neither starting nor
 * started. ExecuteTask loads the settings string into TaskSettings and validates the required
 * keys. It then opens one WMI scope on the target server and loops over the pools. For each pool
 * it calls GetState and fills the template tokens with the server, the pool and the state text
 * from GetStateDescription. A failure on a single pool is logged and skipped; setup failures go to
 * the Enterprise Library exception policy, which decides whether to rethrow.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Net.Mail;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using TALNENOR.DOT.Common;

using TALNENOR.DOT.Configuration;
using TALNENOR.DOT.EmailSubSystem.Model;
using System.Windows.Forms;

namespace TALNENOR.DOT.TaskService.Task
{
    public class AppPoolStatusTask : ServiceTaskBase, IServiceTask
    {
        /// <summary>
        /// Assigned only in the outer catch, so per-pool errors never reach it, and a later
        /// successful run does not clear it.
        /// </summary>
        public string ErrorMsg = "";

        public AppPoolStatusTask()
            : base("AppPoolStatusTask", "0.1")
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

        /// <summary>
        /// The connection key is only traced here; the pools, server and recipients come entirely
        /// from pSettings.
        /// </summary>
        public void ExecuteTask(string pDBConnectionKey, string pSettings)
        {
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "AppPoolStatusTask:ExecuteTask()");
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "pDBConnectionKey=" + pDBConnectionKey, "AppPoolStatusTask:ExecuteTask()");
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "pSettings=" + pSettings, "AppPoolStatusTask:ExecuteTask()");

            if (LogSwitch.TraceInfo) Logger.Write("App Pool Status Executed", "BackgroundTask", 3, 1, TraceEventType.Information, "Background Task Executed");

            // Must run before any TaskSettings lookup, since every key read below comes from what
            // this loads.
            GetSettingsFromMap(pSettings);

            // This check sits outside the try, so a missing key reaches the caller directly
            // instead of passing through the exception policy.
            if (string.IsNullOrEmpty(TaskSettings["APPPOOLS"]) || string.IsNullOrEmpty(TaskSettings["SERVER"]) || string.IsNullOrEmpty(TaskSettings["EMAIL"]))
                throw new ApplicationException("One or more required settings are missing; AppPools, Server, or Email.  Optional settings are:  FromEmail, EmailServer ");

            try
            {
                string myServer = TaskSettings["SERVER"];
                string myPools = TaskSettings["APPPOOLS"];
                // Names are trimmed, so "PoolA, PoolB" checks PoolB.
                string[] mySplitPools = myPools.Split(',');
                List<string> myAppPools = new List<string>(mySplitPools.Select(name => name.Trim()));

                // EXCLUDEAPPPOOLS is optional; a missing key becomes the single entry "None".
                string myExcludePools = TaskSettings["EXCLUDEAPPPOOLS"];
                if (myExcludePools == null) myExcludePools = "None";
                string[] mySplitExcludePools = myExcludePools.Split(',');
                List<string> myExcludeAppPools = new List<string>(mySplitExcludePools);

                // Recipients are split on commas as written, and each piece is added to the To
                // list of every alert.
                string myEmails = TaskSettings["EMAIL"];
                string[] mySplitEmails = myEmails.Split(',');
                List<string> myAppEmails = new List<string>(mySplitEmails);

                // Without FROMEMAIL the alert comes from the e-mail section's FromEmailAddr,
                // unless the template supplies its own FromAddress.
                string myFromEmail = "";
                if (TaskSettings["FROMEMAIL"] != null) myFromEmail = TaskSettings["FROMEMAIL"];
                if (myFromEmail == "") myFromEmail = TALNENOR.DOT.EmailSubSystem.EmailDeliverySystem.FromConfig().FromEmailAddr;
                // EMAILSERVER, when present, replaces this default SMTP host for every alert sent
                // in the loop.
                string myEmailServer = "mail.district.example";
                if (TaskSettings["EMAILSERVER"] != null) myEmailServer = TaskSettings["EMAILSERVER"];



                // Fills the {TaskServerID} token; an empty or missing setting shows as "All".
                string TaskServerID = ConfigManager.GetSetting("TaskServerID");
                if (string.IsNullOrEmpty(TaskServerID)) TaskServerID = "All";

                // Null credentials make WMI connect as the service's own identity. Impersonate
                // lets the remote side act as that identity, and PacketPrivacy encrypts the
                // traffic.
                ConnectionOptions options = new ConnectionOptions();
                options.Username = null;
                options.Password = null;
                options.Impersonation = ImpersonationLevel.Impersonate;
                options.Authentication = AuthenticationLevel.PacketPrivacy;

                uint myAppPoolStatus = 0;
                object[] TheArgs = new object[1];

                // One scope serves all pools and is assigned to each object before the call, so
                // every lookup goes to the WebAdministration namespace on the configured server
                // rather than on the local one.
                ManagementScope scope = new ManagementScope(@"\\" + myServer + @"\root\WebAdministration", options);

                string WMIObjPath = string.Empty;

                foreach (string myPool in myAppPools)
                {
                    // Each pool has its own try block, so one failed lookup or send is logged and the
                    // remaining pools are still checked.
                    try
                    {
                        // Each pool is addressed by its Name key, e.g.
                        // ApplicationPool.Name='PoolB'.
                        WMIObjPath = string.Format("ApplicationPool.Name='{0}'", myPool);
                        using (ManagementObject WMIPool = new ManagementObject(WMIObjPath))
                        {
                            Debug.WriteLineIf(TheSwitch.TraceVerbose, "Opened Management Object!", "AppPoolStatusTask:ExecuteTask()");

                            WMIPool.Scope = scope;
                            // GetState returns the numeric state that GetStateDescription turns
                            // into text; the boxed result is unboxed as uint.
                            myAppPoolStatus = (uint)WMIPool.InvokeMethod("GetState", TheArgs);
                            Debug.WriteLineIf(TheSwitch.TraceInfo, string.Format("App State = {0}", myAppPoolStatus), "AppPoolStatusTask:ExecuteTask()");

                            // States 0 (Starting) and 1 (Started) count as healthy. Any other
                            // value falls through and sends an alert; for example, 3 appears as
                            // "Stopped" in the message.
                            if ((myAppPoolStatus == 1) || (myAppPoolStatus == 0)) continue;

                            // A new manager and a new template lookup are made for each unhealthy
                            // pool, so every failing pool gets its own message.
                            EmailManager TheMgr = new EmailManager();
                            EmailTemplateData msgtemplate = TheMgr.GetEmailTemplate(38);
                            Debug.WriteLineIf(TheSwitch.TraceVerbose, "Email Template = " + msgtemplate.Title, "AppPoolStatusTask:ExecuteTask()");

                            MailMessage msgout = new MailMessage();
                            // A FromAddress on the template takes precedence over FROMEMAIL and
                            // the configured default.
                            if (!string.IsNullOrEmpty(msgtemplate.FromAddress))
                                msgout.From = new MailAddress(msgtemplate.FromAddress);
                            else
                                msgout.From = new MailAddress(myFromEmail);

                            foreach (string toAdd in myAppEmails)
                            {
                                msgout.To.Add(toAdd);
                            }

                            // Template recipients are appended after the EMAIL list, so both sets
                            // receive the alert.
                            if (!string.IsNullOrEmpty(msgtemplate.ToAddress))
                            {
                                List<string> myMessageAddresses = new List<string>(msgtemplate.ToAddress.Split(','));
                                foreach (string toAdd in myMessageAddresses)
                                {
                                    msgout.To.Add(toAdd);
                                }
                            }
                            string Subject = msgtemplate.Subject;

                            // Tokens are replaced literally. With SERVER web01, APPPOOLS "PoolA,
                            // PoolB" and state 3, the subject "{pool.Name} on {Server}:
                            // {pool.State}" becomes "PoolB on web01: Stopped", while {AppPools}
                            // shows the raw, untrimmed setting.
                            Subject = Subject.Replace("{Server}", myServer);
                            Subject = Subject.Replace("{AppPools}", myPools);
                            Subject = Subject.Replace("{pool.Name}", myPool);
                            Subject = Subject.Replace("{pool.State}", GetStateDescription(myAppPoolStatus));
                            Subject = Subject.Replace("{TaskServerID}", TaskServerID);
                            // {ComputerName} is the machine running this task, which can differ
                            // from {Server}, the machine being checked.
                            Subject = Subject.Replace("{ComputerName}", SystemInformation.ComputerName);

                            msgout.Subject = Subject;

                            Debug.WriteLineIf(TheSwitch.TraceVerbose, "FormatCode = '" + msgtemplate.FormatCode + "'", "AppPoolStatusTask:ExecuteTask()");

                            string Body = string.Empty;
                            // Any FormatCode containing HTML selects BodyHTML and marks the
                            // message as HTML; any other code sends the plain Body.
                            if (msgtemplate.FormatCode.Equals("HTML") || msgtemplate.FormatCode.Contains("HTML"))
                            {
                                Body = msgtemplate.BodyHTML;
                                msgout.IsBodyHtml = true;
                            }
                            else
                            {
                                Body = msgtemplate.Body;
                                msgout.IsBodyHtml = false;
                            }

                            Debug.WriteLineIf(TheSwitch.TraceVerbose, "Body = " + Body, "AppPoolStatusTask:ExecuteTask()");

                            // The body takes the same tokens as the subject, so a template can use
                            // any of them in either place.
                            Body = Body.Replace("{Server}", myServer);
                            Body = Body.Replace("{AppPools}", myPools);
                            Body = Body.Replace("{pool.Name}", myPool);
                            Body = Body.Replace("{pool.State}", GetStateDescription(myAppPoolStatus));

                            Body = Body.Replace("{TaskServerID}", TaskServerID);
                            Body = Body.Replace("{ComputerName}", SystemInformation.ComputerName);

                            Debug.WriteLineIf(TheSwitch.TraceVerbose, "Body = " + Body, "AppPoolStatusTask:ExecuteTask()");

                            msgout.Body = Body;

                            TheMgr.SendEmailDirect(myEmailServer, msgout);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logged as an error with the pool name at priority 1; ErrorMsg is left
                        // untouched here.
                        Logger.Write("An Error was encountered checking application pool status: " + myPool + Environment.NewLine + "Error was:" + Environment.NewLine + ex.Message, "BackgroundTask", 1, 1, TraceEventType.Error, "App Pool Status Task Error");
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Reached only for failures outside the per-pool try, such as reading the
                // from-address configuration.
                ErrorMsg = ex.Message;

                Debug.WriteLineIf(TheSwitch.TraceVerbose, "An Error was encountered with App Pool Status Task" + Environment.NewLine + "Error was:" + Environment.NewLine + ex.Message, "AppPoolStatusTask:ExecuteTask()");

                // The raw settings string is attached so that whatever handles the exception can
                // see which configuration failed.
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
                Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "AppPoolStatusTask:ExecuteTask()");
            }

        }

        /// <summary>
        /// Maps GetState codes to the words used for the {pool.State} token; any value outside 0 to
        /// 4 reads "Undefined value.".
        /// </summary>
        private string GetStateDescription(uint StateCode)
        {
            string s = "";

            switch (StateCode)
            {
                case 0:
                    s = "Starting";
                    break;
                case 1:
                    s = "Started";
                    break;
                case 2:
                    s = "Stopping";
                    break;
                case 3:
                    s = "Stopped";
                    break;
                case 4:
                    s = "Unknown";
                    break;
                default:
                    s = "Undefined value.";
                    break;
            }

            return s;
        }

    }
}
