using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace TALNENOR.DOT.EmailSubSystem.Model
{
    #region EmailManager Interface

    /// <summary>
    /// This is the Data Access Layer facade interface for Email subsystem
    /// </summary>
    public interface IEmailManager
    {
        #region Email Template Maintenance Methods
        /// <summary>
        /// Returns al email template from application
        /// </summary>
        /// <returns>Dataset containing tables</returns>
        /// <remarks>EmailTemplate</remarks>
        DataSet GetAllEmailTemplates();

        /// <summary>
        /// Returns email template from application
        /// </summary>
        /// <param name="pShowAll">to show all templates</param>
        /// <returns>Dataset containing Email template tables</returns>
        /// <remarks>EmailTemplate</remarks>
        DataSet GetAllEmailTemplates(Boolean pShowAll);

        /// <summary>
        /// Returns email template from application
        /// </summary>
        /// <param name="type">Type of the email template </param>
        /// <returns>Dataset containing Email template tables</returns>
        /// <remarks>EmailTemplate</remarks>
        DataSet GetAllEmailTemplates(string[] type);

        /// <summary>
        /// Returns email template from application
        /// </summary>
        /// <param name="type">Type of the email template </param> 
        /// <param name="pShowAll">to show all templates</param>
        /// <returns>Dataset containing Email template tables</returns>
        /// <remarks>EmailTemplate</remarks>
        DataSet GetAllEmailTemplates(string[] type,Boolean pShowAll);

        /// <summary>
        /// Returns email template from application
        /// </summary>
        /// <param name="type">Type of the email template </param>
        /// <param name="SearchFor">Filter text for search</param>
        /// <returns>Dataset containing Email template tables</returns>
        /// <remarks>EmailTemplate</remarks>
        DataSet GetAllEmailTemplates(string[] type, string SearchFor);

        /// <summary>
        /// Returns email template from application
        /// </summary>
        /// <param name="type">Type of the email template </param>
        /// <returns>Dataset containing Email template tables</returns>
        /// <remarks>EmailTemplate</remarks>
        DataSet GetAllEmailTemplates(string type);

        /// <summary>
        /// Returns email template from application
        /// </summary>
        /// <param name="type">Type of the email template </param>
        /// <param name="pShowAll">to show all templates</param>
        /// <returns>Dataset containing Email template tables</returns>
        /// <remarks>EmailTemplate</remarks>
        DataSet GetAllEmailTemplates(string type,Boolean pShowAll);

        /// <summary>
        /// Returns email template from application
        /// </summary>
        /// <param name="type">Type of the email template </param>
        /// <param name="SearchFor">Filter text for search</param>
        /// <returns>Dataset containing Email template tables</returns>
        /// <remarks>EmailTemplate</remarks>
        DataSet GetAllEmailTemplates(string type, string SearchFor);

        /// <summary>
        /// Returns email template from application
        /// </summary>
        /// <param name="type">Type of the email template </param>
        /// <param name="SearchFor">Filter text for search</param>
        /// <param name="pShowAll">to show all templates</param>
        /// <returns>Dataset containing Email template tables</returns>
        /// <remarks>EmailTemplate</remarks>
        DataSet GetAllEmailTemplates(string type, string SearchFor,Boolean pShowAll);

        /// <summary>
        /// Returns email template from application
        /// </summary>
        /// <param name="type">Type of the email template </param>
        /// <param name="SearchFor">Filter text for search</param>
        /// <param name="pShowAll">to show all templates</param>
        /// <returns>Dataset containing Email template tables</returns>
        /// <remarks>EmailTemplate</remarks>
        DataSet GetAllEmailTemplates(string[] type,string SearchFor,Boolean pShowAll);

        /// <summary>
        /// Returns a single email template row
        /// </summary>
        /// <param name="pEmailTemplateID">Identity of the email template record</param>
        /// <returns>EmailTemplateData</returns>
        /// <remarks>EmailTemplate</remarks>
        EmailTemplateData GetEmailTemplate(int pEmailTemplateID);

        /// <summary>
        /// Add's an email template
        /// </summary>
        /// <param name="pEmailTemplateData">EmailTemplateData record</param>
        /// <remarks>EmailTemplate</remarks>
        void AddEmailTemplate(EmailTemplateData pEmailTemplateData);

        /// <summary>
        /// Updates an email template
        /// </summary>
        /// <param name="pEmailTemplateData">EmailTemplateData record</param>
        /// <remarks>EmailTemplate</remarks>
        void UpdateEmailTemplate(EmailTemplateData pEmailTemplateData);

        /// <summary>
        /// Delete an email template record, in reality this is a soft delete and will just update the record.
        /// </summary>
        /// <param name="pEmailTemplateID">Identity of the email template record</param>
        /// <remarks>EmailTemplate</remarks>
        void DeleteEmailTemplate(int pEmailTemplateID);

        /// <summary>
        /// UnDelete an email template record.
        /// </summary>
        /// <param name="pEmailTemplateID">Identity of the record being restored</param>
        /// <remarks>EmailTemplate</remarks>
        void UnDeleteEmailTemplate(int pEmailTemplateID);

        /// <summary>
        /// Physically delete all soft deleted records from the database.
        /// </summary>
        /// <remarks>EmailTemplate</remarks>
        void PurgeEmailTemplates();

        /// <summary>
        /// Hides a row from view, you can also restore this record
        /// </summary>
        /// <param name="pEmailTemplateID">Identity of the record being hidden</param>
        /// <param name="pShow">Whether to show or hide</param>
        void HideShowEmailTemplate(int pEmailTemplateID, bool pShow);

        /// <summary>
        /// Hides a row from view, you can also restore this record
        /// </summary>
        /// <param name="pEmailTemplateID">Identity of the record being hidden</param>
        /// <remarks>EmailTemplate</remarks>
        void HideEmailTemplate(int pEmailTemplateID);

        /// <summary>
        /// Shows a hidden or soft-deleted record
        /// </summary>
        /// <param name="pEmailTemplateID">Identity of the record being restored</param>
        /// <remarks>EmailTemplate</remarks>
        void ShowEmailTemplate(int pEmailTemplateID);

        #endregion

        #region Email Worker Que Methods

        /// <summary>
        /// Returns all emails that have not been processed
        /// </summary>
        /// <remarks>Email</remarks>
        /// <returns></returns>
        DataSet GetEmailsInQue();
       
        /// <summary>
        /// Returns email(s) in the system
        /// </summary>
        /// <param name="pIncludeProcessed">Pending or all?</param>
        /// <returns></returns>
        /// <remarks>Email</remarks>
        DataSet GetEmailsInQue(bool pIncludeProcessed);
        
        /// <summary>
        /// Given an email, returns the recipients for the given email
        /// </summary>
        /// <param name="pEmailID">the email ID</param>
        /// <returns></returns>
        /// <remarks>email recipient</remarks>
        DataSet GetEmailRecipientsForEmail(int pEmailID);

        /// <summary>
        /// Updates the email recipient status information,
        /// </summary>
        /// <param name="pEmailRecpID">the email recipient id</param>
        /// <param name="pStatus">true if the email was sent successfully</param>
        /// <param name="pErrMsg">the error message of the email delivery attempt, if any</param>
        /// <remarks>email recipient</remarks>
        void UpdateEmailRecipientStatus(int pEmailRecpID, bool pStatus, string pErrMsg);

        /// <summary>
        /// Updates the Email recipient delivery status.
        /// </summary>
        /// <param name="pEmailRecpID">the email recipient id</param>
        /// <param name="pStatus">true if the email was sent successfully</param>
        /// <remarks>email recipient</remarks>
        void UpdateEmailRecipientStatus(int pEmailRecpID, bool pStatus);

        /// <summary>
        /// Updates the email status, if the email was delivered, or to some recipients
        /// </summary>
        /// <param name="pEmailID">the email ID</param>
        /// <param name="pStatus">the status of the email, sent successfully</param>
        /// <remarks>Email</remarks>
        void UpdateEmailStatus(int pEmailID, bool pStatus);
        
        /// <summary>
        /// Send the email notification directly, only used when a delivery process is not watching the email que
        /// </summary>
        /// <param name="pEmailServer">the email server address</param>
        /// <param name="pPort">The smtp port</param>
        /// <param name="pSendTimeOut">SMTP send timeout</param>
        /// <param name="pSystemUserID">System User ID</param>
        /// <param name="pSystemUserPassword">Pass for system user</param>
        /// <param name="pFrom">From email address</param>
        /// <param name="pFromDisplayName">From email display name</param>
        /// <param name="pTo">Send to email address</param>
        /// <param name="pSubject">Subject Email</param>
        /// <param name="pBody">Email Contents</param>
        /// <param name="pIsHTML">is the email contents HTML formatted</param>
        void SendEmailDirect(string pEmailServer, int pPort, int pSendTimeOut, string pSystemUserID, string pSystemUserPassword,
            string pFrom, string pFromDisplayName, string pTo, string pSubject, string pBody, bool pIsHTML);

        /// <summary>
        /// Send the email notification directly, using the database settings.
        /// </summary>
        /// <param name="pFrom">From email address</param>
        /// <param name="pFromDisplayName">From email display name</param>
        /// <param name="pTo">Send to email address</param>
        /// <param name="pSubject">Subject Email</param>
        /// <param name="pBody">Email Contents</param>
        /// <param name="pIsHTML">is the email contents HTML formatted</param>
        void SendEmailNow(string pFrom, string pFromDisplayName, string pTo, string pSubject, string pBody, bool pIsHTML);

        #endregion

    }
    #endregion
}
