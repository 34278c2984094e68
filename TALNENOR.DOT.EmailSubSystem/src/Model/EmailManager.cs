/*
 * Provides template lookups and state changes, reads of the queue of pending messages and their
 * recipients, and mail sending for an email subsystem. Most database work calls stored procedures
 * through the base class's GetDataSet and ExecuteNonQuery. GetEmailTemplate instead runs its
 * procedure on the Database from GetDatabase and maps the first row into an EmailTemplateData.
 * Most overloads only fill in defaults and forward to one full overload, so the real logic sits in
 * a few methods. SendEmailDirect builds an SmtpClient from its arguments and sends through it,
 * while SendEmailNow hands the message to the configured delivery system.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Configuration;
using System.ComponentModel;
using System.Data;
using System.Net;
using System.Net.Mail;
using System.Security.Principal;

using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;

using TALNENOR.Model;
using TALNENOR.DOT.Common;
using TALNENOR.DOT.Util.Database;

using TALNENOR.DOT.Validation;

namespace TALNENOR.DOT.EmailSubSystem.Model
{
    /// <summary>
    /// Adds no fields of its own; everything it needs goes to BusinessObjectBase as an object name,
    /// the version constant, a switch name and a database connection key.
    /// </summary>
    public class EmailManager : BusinessObjectBase, IEmailManager
    {
        private const string _ObjectVersion = "1.1";
        
        /// <summary>
        /// Uses the fixed connection key shown; the other constructor differs only in letting the
        /// caller supply that key.
        /// </summary>
        public EmailManager() : base("EmailManager", _ObjectVersion, "TALNENOR.DOT.EmailSubSystem.Model.Switch","TALNENOR.DOT.EmailDeliverySystem.DBConn")  
        {             
        }

        public EmailManager(string pDBConnectionKey) : base("EmailManager", _ObjectVersion, "TALNENOR.DOT.EmailSubSystem.Model.Switch",pDBConnectionKey) 
        {             
        }
        
        #region EmailTemplates/Messages/Recipients

        /// <summary>
        /// Each shorter overload fills a missing search text with "" and a missing pShowAll with
        /// false, then reaches the full string[] overload; a single type code is wrapped in a
        /// one-element array.
        /// </summary>
        public DataSet GetAllEmailTemplates()
        {
            return GetAllEmailTemplates(new string[] { "" }, "", false);
        } 
        
        public DataSet GetAllEmailTemplates(bool pShowAll)
        {
            return GetAllEmailTemplates(new string[] { "" }, "", pShowAll);
        } 
 
        public DataSet GetAllEmailTemplates(string type)
        {
            return GetAllEmailTemplates(new string[] { type }, false);
        } 

        public DataSet GetAllEmailTemplates(string type, bool pShowAll)
        {
            return GetAllEmailTemplates(new string[] { type }, "", pShowAll);
        } 

        public DataSet GetAllEmailTemplates(string type,string SearchFor)
        {
            return GetAllEmailTemplates(new string[] { type }, SearchFor, false);
        }

        public DataSet GetAllEmailTemplates(string type, string SearchFor, bool pShowAll)
        {
            return GetAllEmailTemplates(new string[] { type }, SearchFor, pShowAll);
        }

        public DataSet GetAllEmailTemplates(string[] type)
        {
            return GetAllEmailTemplates(type, "", false);
        }

        public DataSet GetAllEmailTemplates(string[] type, bool pShowAll)
        {
            return GetAllEmailTemplates(type, "", pShowAll);
        }

        public DataSet GetAllEmailTemplates(string[] type, string SearchFor)
        {
            return GetAllEmailTemplates(type, SearchFor, false);
        }

        /// <summary>
        /// The array must be non-null and hold at least one element, since type[0] is read when it
        /// has fewer than two. One code goes in the procedure's first parameter with an empty
        /// second; two or more give an empty first parameter, e.g. {"A","B"} sends ("", "A,B",
        /// SearchFor, pShowAll).
        /// </summary>
        public DataSet GetAllEmailTemplates(string[] type, string SearchFor, bool pShowAll)
        {
            // Here type is an array, so this limits the number of type codes to 200, not the
            // length of any one code.
            ValidationUtils.ArgumentConditionTrue(type.Length <= 200, "Type", "Type string max length is 200!");

            DataSet ds = null;
            if (type.Length > 1)
            {
                // The codes go to the procedure as one comma-separated list.
                ds = GetDataSet("p_GetAllEmailTemplates", "GetAllEmailTemplates", new object[] { "", string.Join(",", type), SearchFor, pShowAll });
            }
            else
            {
                ds = GetDataSet("p_GetAllEmailTemplates", "GetAllEmailTemplates", new object[] { type[0], "", SearchFor, pShowAll });
            }
            return ds;
        }

        /// <summary>
        /// Returns null when the procedure yields no table or no rows, and only the first row is
        /// read.
        /// </summary>
        public EmailTemplateData GetEmailTemplate(int pEmailTemplateID)
        {
            DataSet ds = null;
            EmailTemplateData emailTemplate = null;

            try
            {
                Database db = GetDatabase();
                ds = db.ExecuteDataSet("p_GetEmailTemplate", pEmailTemplateID);

                if (ds.Tables.Count > 0)
                {
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        // These values stand when a column is DB null: dates become the time of
                        // this call, names "", ModToken 0 and IsDeletable false; EmailTemplate_ID
                        // has no such check and must be present.
                        int EmailTemplate_ID = 0;
                        DateTime AddDt = DateTime.Now;
                        string AddByWhom = "";
                        DateTime ModDt = DateTime.Now;
                        string ModByWhom = "";
                        DateTime DelDt = DateTime.Now;
                        string DelByWhom = "";
                        int modToken = 0;
                        bool isDeletable = false;

                        EmailTemplate_ID = Convert.ToInt32(ds.Tables[0].Rows[0]["EmailTemplate_ID"]);
                        if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["AddDt"])) AddDt = Convert.ToDateTime(ds.Tables[0].Rows[0]["AddDt"]);
                        if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["AddByWhom"])) AddByWhom = ds.Tables[0].Rows[0]["AddByWhom"].ToString();
                        if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["ModDt"])) ModDt = Convert.ToDateTime(ds.Tables[0].Rows[0]["ModDt"]);
                        if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["ModByWhom"])) ModByWhom = ds.Tables[0].Rows[0]["ModByWhom"].ToString();
                        if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["DelDt"])) DelDt = Convert.ToDateTime(ds.Tables[0].Rows[0]["DelDt"]);
                        if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["DelByWhom"])) DelByWhom = ds.Tables[0].Rows[0]["DelByWhom"].ToString();
                        if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["ModToken"])) modToken = Convert.ToInt32(ds.Tables[0].Rows[0]["ModToken"]);
                        if (!DatabaseUtils.IsNull(ds.Tables[0].Rows[0]["IsDeletable"])) isDeletable = Convert.ToBoolean(ds.Tables[0].Rows[0]["IsDeletable"]);

                        emailTemplate = new EmailTemplateData(EmailTemplate_ID, AddDt, AddByWhom, ModDt, ModByWhom, DelDt, DelByWhom,
                                                            modToken, isDeletable);
                        // ToString on DBNull gives an empty string, so these text columns need no
                        // null check. The TypeName column fills Type and the Type column fills
                        // TypeCode; TaskID and Abrv keep their defaults.
                        emailTemplate.Title = ds.Tables[0].Rows[0]["Title"].ToString();
                        emailTemplate.Type = ds.Tables[0].Rows[0]["TypeName"].ToString();
                        emailTemplate.TypeCode = ds.Tables[0].Rows[0]["Type"].ToString();
                        emailTemplate.Description = ds.Tables[0].Rows[0]["Descr"].ToString();
                        emailTemplate.FormatCode = ds.Tables[0].Rows[0]["Format"].ToString();
                        emailTemplate.ToAddress = ds.Tables[0].Rows[0]["ToAddress"].ToString();
                        emailTemplate.FromAddress = ds.Tables[0].Rows[0]["FromAddress"].ToString();
                        emailTemplate.Subject = ds.Tables[0].Rows[0]["SubjectText"].ToString();
                        emailTemplate.Body = ds.Tables[0].Rows[0]["BodyText"].ToString();
                        emailTemplate.BodyHTML = ds.Tables[0].Rows[0]["BodyHTML"].ToString();

                    }
                }
            }
            catch(Exception)
            {
                throw;
            }
            return emailTemplate;
        }

        public void UpdateEmailTemplate(EmailTemplateData pEmailTemplateData)
        {
            throw new NotImplementedException("Update of EmailTemplates isn't Implemented yet.");
        }

        public void AddEmailTemplate(EmailTemplateData pEmailTemplateData)
        {
            UpdateEmailTemplate(pEmailTemplateData);
        }

        public void DeleteEmailTemplate(int pEmailTemplateID)
        {
            // Zero passes this check; only negative IDs are rejected. The current Windows account
            // name goes to the procedure along with a literal 0.
            ValidationUtils.ArgumentNotNegative<int>(pEmailTemplateID, "pEmailTemplateID");
            ExecuteNonQuery("p_DeleteEmailTemplate", "DeleteEmailTemplate", pEmailTemplateID, WindowsIdentity.GetCurrent().Name, 0);
        }

        public void UnDeleteEmailTemplate(int pEmailTemplateID)
        {
            ValidationUtils.ArgumentNotNegative<int>(pEmailTemplateID, "pEmailTemplateID");
            ExecuteNonQuery("p_UnDeleteEmailTemplate", "UnDeleteEmailTemplate", pEmailTemplateID, WindowsIdentity.GetCurrent().Name, 0);
        }

        public void PurgeEmailTemplates()
        {
            // Takes no template ID; the only argument is the current Windows account name.
            ExecuteNonQuery("p_PurgeEmailTemplates", "PurgeEmailTemplates", WindowsIdentity.GetCurrent().Name); 
        }

        /// <summary>
        /// Hide and Show differ only in the flag given to HideShowEmailTemplate: false hides and
        /// true shows.
        /// </summary>
        public void HideEmailTemplate(int pEmailTemplateID)
        {
            HideShowEmailTemplate(pEmailTemplateID, false);
        }

        public void ShowEmailTemplate(int pEmailTemplateID)
        {
            HideShowEmailTemplate(pEmailTemplateID, true);
        }

        public void HideShowEmailTemplate(int pEmailTemplateID, bool pShow)
        {
            ValidationUtils.ArgumentNotNegative<int>(pEmailTemplateID, "pEmailTemplateID");
            ExecuteNonQuery("p_HideShowEmailTemplate", "HideShowEmailTemplate", pEmailTemplateID, pShow, WindowsIdentity.GetCurrent().Name);
        }

        /// <summary>
        /// By default, messages already processed are left out of the result.
        /// </summary>
        public DataSet GetEmailsInQue()
        {
            return GetEmailsInQue(false);
        }

        public DataSet GetEmailsInQue(bool pIncludeProcessed)
        {
            return GetDataSet("p_GetQuedEmailMessages", "GetEmailsInQue", pIncludeProcessed);
        }

        public DataSet GetEmailRecipientsForEmail(int pEmailID)
        {
            return GetDataSet("p_GetQuedEmailRecipients", "GetEmailRecipientsForEmail", pEmailID);
        }

        /// <summary>
        /// pErrMsg must not be null, because its Length is read. Text over 4000 characters is cut
        /// to its first 4000, so a 4500-character error is stored as characters 0 to 3999; shorter
        /// text passes unchanged.
        /// </summary>
        public void UpdateEmailRecipientStatus(int pEmailRecpID, bool pStatus, string pErrMsg)
        {
            string errorMsg = pErrMsg;
            if (pErrMsg.Length > 4000)
            {
                errorMsg = pErrMsg.Substring(0,4000);
            }
            ExecuteNonQuery("p_UpdateEmailRecipStatus", "UpdateEmailRecipientStatus", pEmailRecpID, pStatus, errorMsg);
        }

        /// <summary>
        /// Records the status with an empty error message.
        /// </summary>
        public void UpdateEmailRecipientStatus(int pEmailRecpID, bool pStatus)
        {
            UpdateEmailRecipientStatus(pEmailRecpID, pStatus, "");
        }

        public void UpdateEmailStatus(int pEmailID, bool pStatus)
        {
            ExecuteNonQuery("p_UpdateEmailMessageStatus", "UpdateEmailStatus", pEmailID, pStatus);
        }
        #endregion
        #region SendMail
        /// <summary>
        /// Returns null when the section is absent, and throws InvalidCastException if its handler
        /// returns something that is not an IDictionary.
        /// </summary>
        public IDictionary GetEmailSettings()
        {
            return (IDictionary)ConfigurationManager.GetSection("TALNENOR/EmailDeliverySystem");
        }
  
        /// <summary>
        /// Passes zero port and timeout, empty credentials, an empty display name and no reply-to,
        /// which the full overloads treat as SmtpClient defaults, no credentials and no reply-to.
        /// </summary>
        public void SendEmailDirect(string pEmailServer, string pFrom, string pTo, string pSubject, string pBody, bool pIsHTML)
        {
            SendEmailDirect(pEmailServer, 0, 0, "", "", pFrom, "", pTo, "", pSubject, pBody, pIsHTML);
        }

        public void SendEmailDirect(string pEmailServer, int pPort, int pSendTimeOut, string pSystemUserID, string pSystemUserPassword, string pFrom, string pFromDisplayName, string pTo, string pSubject, string pBody, bool pIsHTML)
        {
            SendEmailDirect(pEmailServer, pPort, pSendTimeOut, pSystemUserID, pSystemUserPassword, pFrom, pFromDisplayName, pTo, "", pSubject, pBody, pIsHTML);
        }
        /// <summary>
        /// MailAddress throws FormatException for a malformed from, to or reply-to address before
        /// any connection is made; pTo holds exactly one address.
        /// </summary>
        public void SendEmailDirect(string pEmailServer, int pPort, int pSendTimeOut, string pSystemUserID, string pSystemUserPassword, string pFrom, string pFromDisplayName, string pTo, string pReplyTo, string pSubject, string pBody, bool pIsHTML)
        {
            MailAddress from = new MailAddress(pFrom, pFromDisplayName);
            MailAddress to = new MailAddress(pTo);
            MailMessage msg = new MailMessage();

            msg.From = from;
            msg.To.Add(to);
            msg.Subject = pSubject;
            msg.Body = pBody;
            // A reply-to address is set only when one is given.
            if (!string.IsNullOrEmpty(pReplyTo))
            {
                MailAddress replyto = new MailAddress(pReplyTo);
                msg.ReplyTo = replyto;
            }

            msg.IsBodyHtml = pIsHTML;

            // The message is disposed after sending, whether Send returns or throws.
            using (msg)
            {
                SendEmailDirect(pEmailServer, pPort, pSendTimeOut, pSystemUserID, pSystemUserPassword, msg);           
            }
        }

        /// <summary>
        /// Applies the same defaults as above; unlike the string overloads, this leaves pMsg
        /// undisposed, so the caller still owns it.
        /// </summary>
        public void SendEmailDirect(string pEmailServer, MailMessage pMsg)
        {
            SendEmailDirect(pEmailServer, 0, 0, "", "", pMsg);
        }
        /// <summary>
        /// Each zero or empty argument keeps an SmtpClient default. With no server, the
        /// parameterless constructor takes host and port from the application's mail settings. Port
        /// 0 uses the host-only constructor, and timeout 0 leaves the client's own timeout.
        /// </summary>
        public void SendEmailDirect(string pEmailServer, int pPort, int pSendTimeOut, string pSystemUserID, string pSystemUserPassword, MailMessage pMsg)
        {

            SmtpClient smtpClient;
            if (pEmailServer != null && pEmailServer != "")
            {
                if (pPort != 0)
                {
                    smtpClient = new SmtpClient(pEmailServer, pPort);
                }
                else
                {
                    smtpClient = new SmtpClient(pEmailServer);
                }
            }
            else
            {
                smtpClient = new SmtpClient();
            }

            if (pSendTimeOut != 0)
            {
                smtpClient.Timeout = pSendTimeOut;
            }

            // Credentials are attached only when both the user ID and the password are non-empty;
            // if either is missing, the client sends without them.
            if (pSystemUserID != null &&
                pSystemUserID != "" &&
                pSystemUserPassword != null &&
                pSystemUserPassword != "")
            {
                smtpClient.Credentials = new NetworkCredential(pSystemUserID, pSystemUserPassword);
            }

            // The client is disposed after Send returns or throws; a failed delivery surfaces as
            // an SmtpException from Send.
            using (smtpClient)
            {
                smtpClient.Send(pMsg);
            }
        }

        /// <summary>
        /// Sends with no reply-to and normal priority.
        /// </summary>
        public void SendEmailNow(string pFrom, string pFromDisplayName, string pTo, string pSubject, string pBody, bool pIsHTML)
        {
            SendEmailNow(pFrom, pFromDisplayName, pTo, "", pSubject, pBody, pIsHTML, false);
        }

        public void SendEmailNow(string pFrom, string pFromDisplayName, string pTo, string pReplyTo, string pSubject, string pBody, bool pIsHTML, bool pIsHighPriority)
        {
            try
            {
                // Unlike SendEmailDirect, no SMTP server is chosen here; the delivery system built
                // from configuration takes the message.
                IEmailDeliverySystem es = EmailDeliverySystem.FromConfig();
                // The display name travels with the address, as the delivery system parses it.
                string from = new MailAddress(pFrom, pFromDisplayName).ToString();

                // The format argument is "HTML" or "TEXT" according to pIsHTML, and the two empty
                // strings are passed through as they are.
                if (pIsHTML)
                {
                    es.SendMail(from, pTo, "", "", pReplyTo, pSubject, pBody, "HTML", pIsHighPriority);
                }
                else
                {
                    es.SendMail(from, pTo, "", "", pReplyTo, pSubject, pBody, "TEXT", pIsHighPriority);
                }
            }
            catch (Exception ex)
            {
                // The Enterprise Library policy named by DefaultExceptionPolicyName decides the
                // outcome: the exception is rethrown only when HandleException returns true, and
                // otherwise the call returns normally.
                if (ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName))
                {
                    throw;
                }
            }
        }
        #endregion
    }
}
