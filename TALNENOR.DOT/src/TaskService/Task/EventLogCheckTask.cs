/*
 * Watches a Windows event log on a given server and emails alerts for recent entries that pass the
 * configured filters. ExecuteTask parses the settings string into TaskSettings, checks the
 * required keys, and builds the filter and recipient lists. It then walks the log from its last
 * entry backwards until it reaches an entry older than TimeFrame hours. Each entry that passes the
 * source, type, category and message filters produces one email from a stored template, with its
 * placeholders filled in, up to ReturnLimit plus one emails. Failures inside the scan go to the
 * exception policy, and the event log handle is disposed in every case.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using TALNENOR.DOT.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;


namespace TALNENOR.DOT.TaskService.Task
{
    public class EventLogCheckTask : ServiceTaskBase, IServiceTask
    {
        #region Variables

        /// <summary>
        /// Holds the message of the last exception caught by ExecuteTask. Nothing clears it, so a
        /// later successful run leaves the old message in place.
        /// </summary>
        public string ErrorMsg = "";

        #endregion
        #region Constructors / Destructors
        public EventLogCheckTask() : base("EventLogCheckTask", "0.6") { }
        #endregion
        #region Method Declarations

        /// <summary>
        /// The shorter overloads pass a fixed connection key and an empty settings string.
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
            Debug.WriteLineIf(TheSwitch.TraceVerbose,"-->","EventLogCheckTask:ExecuteTask()");
            Debug.WriteLineIf(TheSwitch.TraceVerbose,"pDBConnectionKey=" + pDBConnectionKey, "EventLogCheckTask:ExecuteTask()");
            Debug.WriteLineIf(TheSwitch.TraceVerbose,"pSettings=" + pSettings, "EventLogCheckTask:ExecuteTask()");
            string EventLogName;
            string Server;

            string Source;
            List<string> SourceList;
            string ExcludeSource;
            List<string> ExcludeSourceList;

            string Type;
            List<string> TypeList;

            string Category;
            List<string> CategoryList;
            string ExcludeCategory;
            List<string> ExcludeCategoryList;

            string Exclude;
            List<string> ExcludeList;

            string EmailTo;
            List<string> EmailList;

            // Defaults used when TIMEFRAME or RETURNLIMIT is absent: entries up to one hour old,
            // and ten alerts before the overflow template is used.
            int TimeFrame = 1;
            int ReturnLimit = 10;
            int ReturnCount = 0;

            string FromEmail = "";
            // Replaced by the EMAILSERVER setting when that setting is present.
            string EmailServer = "webmail.district.example";

            string TaskServerID;
            EventLog TheEvents = null;

            if (LogSwitch.TraceInfo)  Logger.Write("EventLog Check Executed", "BackgroundTask", 3, 1, TraceEventType.Information, "Background Task Executed");
            GetSettingsFromMap(pSettings);
            // Thrown before the try block, so a missing required setting bypasses the exception
            // policy and propagates straight to the caller.
            if (String.IsNullOrEmpty(TaskSettings["EVENTLOG"]) || String.IsNullOrEmpty(TaskSettings["SERVER"]) || String.IsNullOrEmpty(TaskSettings["SOURCE"]) || String.IsNullOrEmpty(TaskSettings["EMAIL"]) || String.IsNullOrEmpty(TaskSettings["CATEGORY"]) || String.IsNullOrEmpty(TaskSettings["TYPE"])) throw new System.ApplicationException("One or more required settings are missing; EventLog, Server, Source, Email, Category, or Type.  Optional settings are:  TimeFrame, ReturnLimit, FromEmail, EmailServer ");
            try
            {
                EventLogName = TaskSettings["EVENTLOG"];
                Server = TaskSettings["SERVER"];
                Source = TaskSettings["SOURCE"];
                // Names are split on commas and trimmed, so "App1, App2" gives "App1" and "App2".
                // The type and category lists and both exclusion lists are built the same way.
                SourceList = new List<string>(Source.Split(',').Select(name => name.Trim()));
                ExcludeSource = TaskSettings["EXCLUDESOURCE"];
                // A missing exclusion setting becomes "None", which the loop treats as no
                // exclusion at all.
                if (ExcludeSource == null) ExcludeSource = "None";
                ExcludeSourceList = new List<string>(ExcludeSource.Split(',').Select(name => name.Trim()));

                Type = TaskSettings["TYPE"];
                TypeList = new List<string>(Type.Split(',').Select(name => name.Trim()));             

                Category = TaskSettings["CATEGORY"];
                CategoryList = new List<string>(Category.Split(',').Select(name => name.Trim()));
                ExcludeCategory = TaskSettings["EXCLUDECATEGORY"];
                if (ExcludeCategory == null) ExcludeCategory = "None";
                ExcludeCategoryList = new List<string>(ExcludeCategory.Split(',').Select(name => name.Trim()));

                Exclude = TaskSettings["EXCLUDE"];
                if (Exclude == null) Exclude = "None";
                // Message exclusions are not trimmed, so "timeout, denied" matches the text "
                // denied" including its leading space.
                ExcludeList = new List<string>(Exclude.Split(','));

                EmailTo = TaskSettings["EMAIL"];
                EmailList = new List<string>(EmailTo.Split(','));

                // A non-numeric value makes Convert.ToInt32 throw inside the try, which sends the
                // error to the exception policy before any mail goes out.
                if (TaskSettings["TIMEFRAME"] != null) TimeFrame = Convert.ToInt32(TaskSettings["TIMEFRAME"]);
                if (TaskSettings["RETURNLIMIT"] != null) ReturnLimit = Convert.ToInt32(TaskSettings["RETURNLIMIT"]);
                ReturnCount = 0;

                if (TaskSettings["FROMEMAIL"] != null) FromEmail = TaskSettings["FROMEMAIL"];
                // An empty or absent FROMEMAIL falls back to the sender address of the configured
                // email delivery system.
                if (FromEmail == "") FromEmail = TALNENOR.DOT.EmailSubSystem.EmailDeliverySystem.FromConfig().FromEmailAddr;
                if (TaskSettings["EMAILSERVER"] != null) EmailServer = TaskSettings["EMAILSERVER"];

                // This local TaskServerID defaults to "All" and is the value that replaces the
                // {TaskServerID} placeholder.
                TaskServerID = ConfigManager.GetSetting("TaskServerID");
                if (String.IsNullOrEmpty(TaskServerID)) TaskServerID = "All";

                TheEvents = new EventLog(EventLogName, Server);
                Debug.WriteLineIf(TheSwitch.TraceVerbose, "Opened Event Log!", "EventLogCheckTask:ExecuteTask()");
                Debug.WriteLineIf(TheSwitch.TraceVerbose, "Entries: " + TheEvents.Entries.Count.ToString(), "EventLogCheckTask:ExecuteTask()");
                // Walks from the highest index down so the newest entries are seen first, which
                // lets the age check below end the scan early.
                for (int i = TheEvents.Entries.Count - 1; i >= 0; i--)
                {
                    EventLogEntry ent = TheEvents.Entries[i];
                    Debug.WriteLineIf(TheSwitch.TraceVerbose, "Event " + ent.Index.ToString(), "EventLogCheckTask:ExecuteTask()");
                    TimeSpan ts = DateTime.Now.Subtract(ent.TimeWritten);
                    Debug.WriteLineIf(TheSwitch.TraceVerbose, "TimeSpan.TotalHours =  " + ts.TotalHours.ToString(), "EventLogCheckTask:ExecuteTask()");
                    // With TimeFrame 1, an entry written 90 minutes ago gives TotalHours 1.5 and
                    // ends the loop, so no older entry is examined.
                    if (ts.TotalHours > TimeFrame) break;
                    // "Any" turns the source filter off. Otherwise ent.Source must equal a listed
                    // name exactly, including case.
                    if (Source != null && !Source.Equals("Any") && !SourceList.Contains(ent.Source))
                    {
                        Debug.WriteLineIf(TheSwitch.TraceVerbose, "Source " + ent.Source + " not in Source List.", "EventLogCheckTask:ExecuteTask()");
                        continue;
                    }
                    if (ExcludeSource != null && !ExcludeSource.Equals("None") && ExcludeSourceList.Contains(ent.Source))
                    {
                        Debug.WriteLineIf(TheSwitch.TraceVerbose, "Source " + ent.Source + " in Exclusion Source List.", "EventLogCheckTask:ExecuteTask()");
                        continue;
                    }

                    // Types are compared by enum name, such as Error or Warning, so the TYPE
                    // setting must use those spellings.
                    if (Type != null && !Type.Equals("Any") && !TypeList.Contains(ent.EntryType.ToString()))
                    {
                        Debug.WriteLineIf(TheSwitch.TraceVerbose, "Type " + ent.EntryType.ToString() + " not in Type List.", "EventLogCheckTask:ExecuteTask()");
                        continue;
                    }

                    if (Category != null && !Category.Equals("Any") && !CategoryList.Contains(ent.Category))
                    {
                        Debug.WriteLineIf(TheSwitch.TraceVerbose, "Category " + ent.Category + " not in Category List.", "EventLogCheckTask:ExecuteTask()");
                        continue;
                    }
                    if (ExcludeCategory != null && !ExcludeCategory.Equals("None") && ExcludeCategoryList.Contains(ent.Category))
                    {
                        Debug.WriteLineIf(TheSwitch.TraceVerbose, "Category " + ent.Category + " in Exclusion Category List.", "EventLogCheckTask:ExecuteTask()");
                        continue;
                    }


             
                    // Excludes the entry if its message contains any of the listed substrings.
                    if (Exclude != null && !Exclude.Equals("None") && ContainsMsg(ent.Message, ExcludeList))
                    {
                        Debug.WriteLineIf(TheSwitch.TraceVerbose, "Message contains [" + ExcludeList.ToString() + "] so excluding.", "EventLogCheckTask:ExecuteTask()");
                        continue;
                    }

                    Debug.WriteLineIf(TheSwitch.TraceVerbose, "This one is good!", "EventLogCheckTask:ExecuteTask()");
                    // Only entries that passed every filter are counted, so filtered-out entries
                    // never use up the limit.
                    ReturnCount++;

                    // Get the email to send.
                    TALNENOR.DOT.EmailSubSystem.Model.EmailManager TheMgr = new TALNENOR.DOT.EmailSubSystem.Model.EmailManager();
                    TALNENOR.DOT.EmailSubSystem.Model.EmailTemplateData EmailInfo;
                    // Entries up to ReturnLimit use template 27, and the first entry past it uses
                    // template 28, after which the loop stops. With ReturnLimit 10, matches one to
                    // ten get template 27 and the eleventh gets template 28.
                    if (ReturnCount > ReturnLimit) EmailInfo = TheMgr.GetEmailTemplate(28); else EmailInfo = TheMgr.GetEmailTemplate(27);
                    Debug.WriteLineIf(TheSwitch.TraceVerbose, "Email Template = " + EmailInfo.Title, "EventLogCheckTask:ExecuteTask()");

                    System.Net.Mail.MailMessage Email = new System.Net.Mail.MailMessage();

                    // Set From Address
                    if (!String.IsNullOrEmpty(EmailInfo.FromAddress))
                        Email.From = new System.Net.Mail.MailAddress(EmailInfo.FromAddress);
                    else
                        Email.From = new System.Net.Mail.MailAddress(FromEmail);


                    // Set To Address
                    foreach (string s in EmailList)
                    {
                        Email.To.Add(s);
                    }

                    if (!String.IsNullOrEmpty(EmailInfo.ToAddress))
                    {
                        List<string> TemplateEmailList = new List<string>(EmailInfo.ToAddress.Split(','));
                        foreach (string s in TemplateEmailList)
                        {
                            Email.To.Add(s);
                        }
                    }

                    // Subject
                    string Subject = EmailInfo.Subject;
                    // The subject supports fewer placeholders than the body: {Source}, {Type},
                    // {Category}, {ent.TimeGenerated}, {ent.UserName}, {ent.Message} and
                    // {ent.Data} stay as typed in the subject.
                    Subject = Subject.Replace("{Server}", Server);
                    Subject = Subject.Replace("{EventLog}", EventLogName);
                    Subject = Subject.Replace("{ent.Source}", ent.Source);
                    Subject = Subject.Replace("{ent.EntryType}", ent.EntryType.ToString());
                    Subject = Subject.Replace("{ent.Category}", ent.Category);
                    Subject = Subject.Replace("{TaskServerID}", TaskServerID);
                    Subject = Subject.Replace("{ComputerName}", System.Windows.Forms.SystemInformation.ComputerName);
                    Subject = Subject.Replace("{EventLimit}", ReturnLimit.ToString());
                    Email.Subject = Subject;

                    // Body and Format
                    // Subject Format - always text
                    // Body - can be HTML
                    Debug.WriteLineIf(TheSwitch.TraceVerbose, "FormatCode = '" + EmailInfo.FormatCode + "'", "EventLogCheckTask:ExecuteTask()");
                    string Body = string.Empty;
                    // Any FormatCode containing HTML selects the HTML body; every other code sends
                    // the plain body.
                    if (EmailInfo.FormatCode.Equals("HTML") || EmailInfo.FormatCode.Contains("HTML"))
                    {
                        Body = EmailInfo.BodyHTML;
                        Email.IsBodyHtml = true;
                    }
                    else
                    {
                        Body = EmailInfo.Body;
                        Email.IsBodyHtml = false;
                    }
                    Debug.WriteLineIf(TheSwitch.TraceVerbose, "Body = " + Body, "EventLogCheckTask:ExecuteTask()");
                    Body = Body.Replace("{Server}", Server);
                    Body = Body.Replace("{ComputerName}", System.Windows.Forms.SystemInformation.ComputerName);
                    Body = Body.Replace("{TaskServerID}", TaskServerID);
                    Body = Body.Replace("{EventLog}", EventLogName);
                    // {Source}, {Type} and {Category} receive the raw setting strings, such as
                    // "Any", not this entry's values.
                    Body = Body.Replace("{Source}", Source);
                    Body = Body.Replace("{Type}", Type);
                    Body = Body.Replace("{Category}", Category);
                    Body = Body.Replace("{ent.Source}", ent.Source);
                    Body = Body.Replace("{ent.EntryType}", ent.EntryType.ToString());
                    Body = Body.Replace("{ent.Category}", ent.Category);
                    Body = Body.Replace("{ent.TimeGenerated}", ent.TimeGenerated.ToShortDateString() + " " + ent.TimeGenerated.ToShortTimeString());
                    Body = Body.Replace("{ent.UserName}", ent.UserName);
                    Body = Body.Replace("{EventLimit}", ReturnLimit.ToString());
                    if (Email.IsBodyHtml)
                    {
                        Debug.WriteLineIf(TheSwitch.TraceVerbose, "Body is Html", "EventLogCheckTask:ExecuteTask()");
                        // Windows line breaks are replaced first and lone newlines second, so
                        // "a\r\nb\nc" becomes "a<br>b<br>c" with no doubled breaks.
                        string Message = ent.Message.Replace(Environment.NewLine, "<br>");
                        Body = Body.Replace("{ent.Message}", Message.Replace("\n", "<br>"));
                        // The entry's insertion strings are joined with <br> here and with
                        // newlines in the plain-text branch.
                        Body = Body.Replace("{ent.Data}", String.Join("<br>",ent.ReplacementStrings));             
                    }
                    else
                    {
                        Body = Body.Replace("{ent.Message}", ent.Message);
                        Body = Body.Replace("{ent.Data}", String.Join(Environment.NewLine,ent.ReplacementStrings));              
                    }

                    Debug.WriteLineIf(TheSwitch.TraceVerbose, "Body = " + Body, "EventLogCheckTask:ExecuteTask()");
                    Email.Body = Body;

                    // One message is sent for each matching entry, and each uses its own
                    // EmailManager and MailMessage.
                    TheMgr.SendEmailDirect(EmailServer, Email);

                    // Placed after the send so the overflow email for the entry past the limit
                    // still goes out before the scan ends.
                    if (ReturnCount > ReturnLimit) break;
                }




            }
            catch (Exception ex)
            {
                ErrorMsg = ex.Message;

                Debug.WriteLineIf(TheSwitch.TraceVerbose, "An Error was encountered EventLog Check Task" + Environment.NewLine + "Error was:" + Environment.NewLine + ex.Message, "EventLogCheckTask:ExecuteTask()");
                // Attaches the raw settings so the policy's handlers can see which configuration
                // failed.
                ex.Data.Add("Settings", pSettings);
                // The policy named by DefaultExceptionPolicyName decides whether the exception
                // propagates. If it does not, the method returns normally with ErrorMsg set.
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow) throw;
            }
            finally
            {
                // Runs after success, failure and the limit break alike, releasing the handle to
                // the log, which may be on another server.
                if (TheEvents != null) TheEvents.Dispose();
                Debug.WriteLineIf(TheSwitch.TraceVerbose,"<--","EventLogCheckTask:ExecuteTask()");
            }
        }

        /// <summary>
        /// Returns true at the first item that occurs in Msg, comparing case-sensitively. An empty
        /// item, such as the one produced by "a,,b", matches every message.
        /// </summary>
        private bool ContainsMsg(string Msg, List<string> TextList)
        {
            foreach (String s in TextList)
            {
                if (Msg.Contains(s))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
