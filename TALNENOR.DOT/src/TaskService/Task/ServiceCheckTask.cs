/*
 * Checks a list of Windows services on one server and emails an alert, built from a stored
 * template, for each service that is not running. ExecuteTask first has the base class parse the
 * settings map into TaskSettings and checks the required keys. It then reads the sender, mail host
 * and TaskServerID once, before the loop. Each service gets its own ServiceController and its own
 * try block, so a failure is logged and the loop moves on to the next name. Only errors outside
 * the loop reach the exception policy, which decides whether the caller sees them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Net.Mail;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using TALNENOR.DOT.Common;


using TALNENOR.DOT.Configuration;
using TALNENOR.DOT.EmailSubSystem.Model;
using System.Windows.Forms;

namespace TALNENOR.DOT.TaskService.Task
{
    /// <summary>
    /// Checks each listed Windows service on a server and emails template 26 for any service not in
    /// the Running state.
    /// </summary>
    public class ServiceCheckTask : ServiceTaskBase, IServiceTask
    {

        /// <summary>
        /// Only the outer catch sets this, to the last message it handled; failures inside the
        /// per-service loop are only logged and leave it unchanged.
        /// </summary>
        public string ErrorMsg = "";

        public ServiceCheckTask()
            : base("ServiceCheckTask", "0.1")
        {

        }

        /// <summary>
        /// Passes a fixed connection key and empty settings; in this class the key is only traced
        /// and never opens a database.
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
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", "ServiceCheckTask:ExecuteTask()");
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "pDBConnectionKey=" + pDBConnectionKey, "ServiceCheckTask:ExecuteTask()");
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "pSettings=" + pSettings, "ServiceCheckTask:ExecuteTask()");

            if (LogSwitch.TraceInfo) Logger.Write("Service Check Executed", "TALNENOR.DOT.TaskService.Task.ServiceCheckTask", 3, 1, TraceEventType.Information, "Background Task Executed");

            GetSettingsFromMap(pSettings);

            // This check runs before the try, so the ApplicationException goes straight to the
            // caller with no Settings data and no exception policy call, and the exit trace in the
            // finally is not written.
            if (string.IsNullOrEmpty(TaskSettings["SERVER"]) || string.IsNullOrEmpty(TaskSettings["SERVICES"]) || string.IsNullOrEmpty(TaskSettings["EMAIL"]))
                throw new ApplicationException("One or more required setting are missing; Server, Services, Email");

            try
            {
                string myServer = TaskSettings["SERVER"];
                string myServices = TaskSettings["SERVICES"];
                // Names are trimmed, so "SvcA, SvcB" checks SvcB.
                string[] mySplitServices = myServices.Split(',');
                List<string> myServicesToCheck = new List<string>(mySplitServices.Select(name => name.Trim()));

                string myEmails = TaskSettings["EMAIL"];
                string[] mySplitEmails = myEmails.Split(',');
                // Addresses are passed to To.Add as split, so an empty piece, such as the one
                // after a trailing comma, makes To.Add throw for every failing service; the
                // per-service catch logs it and no mail is sent.
                List<string> myAppEmails = new List<string>(mySplitEmails);

                string myFromEmail = "";
                if (TaskSettings["FROMEMAIL"] != null) myFromEmail = TaskSettings["FROMEMAIL"];
                // The sender is resolved once per run. An empty FROMEMAIL falls back to the
                // delivery configuration, and a template FromAddress still overrides both below.
                if (myFromEmail == "") myFromEmail = TALNENOR.DOT.EmailSubSystem.EmailDeliverySystem.FromConfig().FromEmailAddr;
                string myEmailServer = "mail.district.example";
                // Only a missing key falls back to the default host; a key present with an empty
                // value is used as given.
                if (TaskSettings["EMAILSERVER"] != null) myEmailServer = TaskSettings["EMAILSERVER"];

                string TaskServerID = ConfigManager.GetSetting("TaskServerID");
                // The ID is read once and fills {TaskServerID} in both the subject and the body of
                // every alert.
                if (string.IsNullOrEmpty(TaskServerID)) TaskServerID = "All";


                // Names are checked in list order. A name listed twice is checked twice and can
                // send two alerts in one run.
                foreach (string myService in myServicesToCheck)
                {
                    // Each service has its own try block, so one missing or unreachable service is
                    // logged and the remaining services are still checked.
                    try
                    {
                        // Status is read when the property is first used. Lines below read it
                        // again and may get a newer value, such as Paused, Stopped or
                        // StartPending.
                        using (ServiceController serviceToCheck = new ServiceController(myService, myServer))
                        {
                            Debug.WriteLineIf(TheSwitch.TraceVerbose, "Opened Service " + myService, "ServiceCheckTask:ExecuteTask()");
                            // In a DEBUG build this reads Status even with tracing off, because
                            // the argument is built before the call. In other builds the call is
                            // removed, and the first read is the test below. An unknown service or
                            // an unreachable server throws on that first read.
                            Debug.WriteLineIf(TheSwitch.TraceVerbose, "Status: " + serviceToCheck.Status.ToString(), "ServiceCheckTask:ExecuteTask()");

                            // Any state other than Running triggers the email, including StartPending
                            // and Paused.
                            if (serviceToCheck.Status != ServiceControllerStatus.Running)
                            {
                                // The template is loaded once for each failing service, so three
                                // stopped services mean three template loads and three separate
                                // emails.
                                EmailManager TheMgr = new EmailManager();
                                EmailTemplateData msgtemplate = TheMgr.GetEmailTemplate(26);
                                Debug.WriteLineIf(TheSwitch.TraceVerbose, "Email Template = " + msgtemplate.Title, "EventLogCheckTask:ExecuteTask()");

                                MailMessage msgout = new MailMessage();
                                // Precedence for the sender is the template's FromAddress, then
                                // FROMEMAIL, then the configured FromEmailAddr.
                                if (!string.IsNullOrEmpty(msgtemplate.FromAddress))
                                    msgout.From = new MailAddress(msgtemplate.FromAddress);
                                else
                                    msgout.From = new MailAddress(myFromEmail);

                                foreach (string toAdd in myAppEmails)
                                {
                                    msgout.To.Add(toAdd);
                                }

                                // Template recipients are added after the configured ones. An address
                                // present in both lists is added twice.
                                if (!string.IsNullOrEmpty(msgtemplate.ToAddress))
                                {
                                    List<string> myMessageAddresses = new List<string>(msgtemplate.ToAddress.Split(','));
                                    foreach (string toAdd in myMessageAddresses)
                                    {
                                        msgout.To.Add(toAdd);
                                    }
                                }

                                string Subject = msgtemplate.Subject;

                                Subject = Subject.Replace("{Service}", myService);
                                Subject = Subject.Replace("{Service.Status}", serviceToCheck.Status.ToString());
                                Subject = Subject.Replace("{Service.Status}", serviceToCheck.Status.ToString());
                                // The controller accepts a display name or a service name, so
                                // these values can differ from the text given in SERVICES;
                                // {Service} keeps the configured text.
                                Subject = Subject.Replace("{Service.DisplayName}", serviceToCheck.DisplayName);
                                Subject = Subject.Replace("{Service.ServiceName}", serviceToCheck.ServiceName);
                                Subject = Subject.Replace("{TaskServerID}", TaskServerID);
                                Subject = Subject.Replace("{ComputerName}", SystemInformation.ComputerName);

                                msgout.Subject = Subject;

                                Debug.WriteLineIf(TheSwitch.TraceVerbose, "FormatCode = '" + msgtemplate.FormatCode + "'", "EventLogCheckTask:ExecuteTask()");

                                string Body = string.Empty;
                                // Any FormatCode containing "HTML" selects BodyHTML. A null
                                // FormatCode throws here, and the per-service catch logs it.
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

                                // The body accepts {Server}, but the subject does not; a {Server} in
                                // the subject is sent as written.
                                Body = Body.Replace("{Server}", myServer);
                                // Replacement values are inserted as plain text with no HTML
                                // encoding, even when the HTML body was chosen.
                                Body = Body.Replace("{Service}", myService);
                                Body = Body.Replace("{Service.Status}", serviceToCheck.Status.ToString());
                                Body = Body.Replace("{Service.DisplayName}", serviceToCheck.DisplayName);
                                Body = Body.Replace("{Service.ServiceName}", serviceToCheck.ServiceName);
                                Body = Body.Replace("{ComputerName}", SystemInformation.ComputerName);
                                Body = Body.Replace("{TaskServerID}", TaskServerID);

                                msgout.Body = Body;

                                // A send failure is caught by the per-service catch below, so the
                                // remaining services are still checked and alerted.
                                TheMgr.SendEmailDirect(myEmailServer, msgout);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only ex.Message is logged, without the stack trace, under this class's
                        // own log category at priority 1.
                        Logger.Write("An Error was encountered checking service status: " + myService + Environment.NewLine + "Error was:" + Environment.NewLine + ex.Message, "TALNENOR.DOT.TaskService.Task.ServiceCheckTask", 1, 1, TraceEventType.Error, "Service Check Task Error");
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.Message;

                Debug.WriteLineIf(TheSwitch.TraceVerbose, "An Error was encountered in Service Check Task" + Environment.NewLine + "Error was:" + Environment.NewLine + ex.Message, "ServiceCheckTask:ExecuteTask()");

                // Only failures outside the per-service loop get here, such as errors from
                // splitting or reading the settings.
                ex.Data.Add("Settings", pSettings);
                // DefaultExceptionPolicyName comes from the base class. A true result rethrows
                // with throw; so the original stack trace is kept for the scheduler.
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow)
                {
                    throw;
                }
            }
            finally
            {
                // Runs on every exit from the try, including a rethrow from the policy, so the
                // exit trace pairs with the entry trace above.
                Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", "ServiceCheckTask:ExecuteTask()");
            }
        }

    }
}
