/*
 * Sends every email waiting in the queue and records the result for each recipient and for each
 * email. ExecuteTask asks EmailManager for the queued emails, loads each email's recipients, and
 * sends one message per non-empty address through the configured delivery system. It stores each
 * recipient's outcome, then records a status for the email as a whole. Send failures are counted
 * across the whole run; at four, the run stops with an exception that the outer handler passes to
 * the default exception policy.
 */
using System;
using System.Data;
using System.Diagnostics;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.Practices.EnterpriseLibrary.Logging;


namespace TALNENOR.DOT.TaskService.Task
{
    public class MAILTask : ServiceTaskBase, IServiceTask
    {
        #region Declarations
        #region Variables
        /// <summary>
        /// Both datasets are overwritten on each run and for each email, so after a run they hold
        /// the last queue and recipient list that were read.
        /// </summary>
        private DataSet dsEmails = null;
        private DataSet dsEmailRecps = null;      
        /// <summary>
        /// Cleared before each recipient and set by every catch, so it is passed to
        /// UpdateEmailRecipientStatus as that recipient's own error text.
        /// </summary>
        public string ErrorMsg = "";
        #endregion
        #region Constructors / Destructors
        public MAILTask() : base("MAILTask", "0.1") { }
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
            Debug.WriteLineIf(TheSwitch.TraceVerbose, "--> pDBConnectionKey=" + pDBConnectionKey, "MAILTask:ExecuteTask()");
            int Email_ID = 0;
            int EmailRecp_ID = 0;
            int RetryCount = 0;

            string FromEmail = "";
            string ToEmail = "";
            string Subject = "";
            string Format = "";
            string Body = "";

            bool MsgError = false;

            string SQL = "";

            bool SendSuccess = true;


            if (LogSwitch.TraceInfo || LogSwitch.TraceVerbose) Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("Mail Task Executed.", "TALNENOR.DOT.TaskService.Task.MailTask", 3, 1, TraceEventType.Information, "Background Task Executed");
            try
            {
                TALNENOR.DOT.EmailSubSystem.IEmailDeliverySystem TheMail = TALNENOR.DOT.EmailSubSystem.EmailDeliverySystem.FromConfig();
                TALNENOR.DOT.EmailSubSystem.Model.EmailManager TheMgr = new TALNENOR.DOT.EmailSubSystem.Model.EmailManager();

                dsEmails = TheMgr.GetEmailsInQue();
                Debug.WriteLineIf(TheSwitch.TraceVerbose, "Got " + dsEmails.Tables[0].Rows.Count.ToString() + " Emails...", "MAILTask:ExecuteTask()");
                SendSuccess = true;

                int ErrorCount = 0;

                foreach (DataRow TheRow in dsEmails.Tables[0].Rows)
                {
                    try
                    {
                        Email_ID = Convert.ToInt32(TheRow["Email_ID"]);
                        // Reset for each email; any failed recipient makes it false in that
                        // email's final status.
                        SendSuccess = true;
                        
                        FromEmail = TheRow["FromAddress"].ToString();
                        Subject = TheRow["Subject"].ToString();
                        Format = TheRow["Format"].ToString();
                        Body = TheRow["Body"].ToString();

                        // An empty sender on the queued email falls back to the delivery system's
                        // configured address.
                        if (FromEmail == "") FromEmail = TheMail.FromEmailAddr;

                        dsEmailRecps = TheMgr.GetEmailRecipientsForEmail(Email_ID);
                        Debug.WriteLineIf(TheSwitch.TraceVerbose, "Got " + dsEmailRecps.Tables[0].Rows.Count.ToString() + " Recipients!", "MAILTask:ExecuteTask()");
                        foreach (DataRow TheRecpRow in dsEmailRecps.Tables[0].Rows)
                        {
                            // Cleared for each recipient so one failure is not recorded against
                            // the next address.
                            MsgError = false;
                            ErrorMsg = string.Empty;
                            EmailRecp_ID = Convert.ToInt32(TheRecpRow["EmailRecp_ID"]);
                            ToEmail = TheRecpRow["EmailAddress"].ToString();
                            RetryCount = Convert.ToInt32(TheRecpRow["RetryCount"]);


                            // An empty address is not sent to, yet it is still recorded as
                            // delivered because MsgError stays false.
                            if (ToEmail != "")
                            {
                                try
                                {
                                    TheMail.SendMail(FromEmail, ToEmail, Subject, Body, Format);
                                }
                                catch (Exception ex)
                                {
                                    ErrorMsg = ex.Message;
                                    MsgError = true;
                                    SendSuccess = false;
                                    ErrorCount++;
                                    Debug.WriteLineIf(TheSwitch.TraceError, "An Error was encountered sending email message: " + Email_ID.ToString() + " to " + ToEmail + Environment.NewLine + "Error was:" + Environment.NewLine + ex.Message, "MAILTask:ExecuteTask()");
                                    if (ex.InnerException != null) Debug.WriteLineIf(TheSwitch.TraceError, "Inner Error was:" + Environment.NewLine + ex.InnerException.Message, "MAILTask:ExecuteTask()");
                                    Logger.Write("An Error was encountered sending email message: " + Email_ID.ToString() + " to " + ToEmail + Environment.NewLine + "Error was:" + Environment.NewLine + ex.Message, "TALNENOR.DOT.TaskService.Task.MailTask", 1, 1, TraceEventType.Error, "eMail Task Error");
                                }
                            }
                            TheMgr.UpdateEmailRecipientStatus(EmailRecp_ID, !MsgError, ErrorMsg);
                        }

                        Debug.WriteLineIf(TheSwitch.TraceVerbose, "Updating message " + Email_ID.ToString() + "  SQL = " + SQL, "MAILTask:ExecuteTask()");
                        // Reached only if nothing above threw. With three recipients of which one
                        // failed, the email is marked false while the other two are recorded as
                        // sent.
                        TheMgr.UpdateEmailStatus(Email_ID, SendSuccess);

                    }
                    catch (Exception ex)
                    {
                        ErrorMsg = ex.Message;
                        Debug.WriteLineIf(TheSwitch.TraceError, "An Error was encountered!" + Environment.NewLine + "Error was:" + Environment.NewLine + ex.Message, "MAILTask:ExecuteTask()");
                        SendSuccess = false;
                        bool rethrow = ExceptionPolicy.HandleException(ex, "TALNENOR.DOT.Model.TaskService.Task.MAILTask");
                        if (rethrow) throw;
                    }

                    // If we get 4 errors, exit
                    if (ErrorCount >= 4) throw new ApplicationException("More than 4 errors were encountered while processing emails. The last error was: " + ErrorMsg);

                }

                // Reports the number of queued emails read, not the number sent successfully.
                Debug.WriteLineIf(TheSwitch.TraceInfo, dsEmails.Tables[0].Rows.Count.ToString() + " emails processed.", "MAILTask:ExecuteTask()");


            }
            catch (Exception ex)
            {
                ErrorMsg = ex.Message;
                Debug.WriteLineIf(TheSwitch.TraceError, "An Error was encountered Executing MAIL Task." + Environment.NewLine + "Error was:" + Environment.NewLine + ex.Message, "MAILTask:ExecuteTask()");
                SendSuccess = false;
                // The outer catch also receives the four-failure exception and anything the inner
                // policy rethrew, and the default policy decides whether it leaves the method.
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow) throw;
            }
            finally
            {
                Debug.WriteLineIf(TheSwitch.TraceVerbose, "--> pDBConnectionKey=" + pDBConnectionKey, "MAILTask:ExecuteTask()");
            }
        }
        #endregion
        #endregion
    }
}
