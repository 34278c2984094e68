using System.Net.Mail;

namespace TALNENOR.DOT.EmailSubSystem
{
	/// <summary>
	/// Defines the interface for working with Email sending in this sub system.
	/// </summary>
    public interface IEmailDeliverySystem
    {
        /// <summary>
        /// Realm name for logging.
        /// </summary>
        string RealmName { get; }

        /// <summary>
        /// Address of the email server.
        /// </summary>
        string EmailServer { get; }

        /// <summary>
        /// Default From Email Address
        /// </summary>
        string FromEmailAddr { get; }

        /// <summary>
        /// Email Format
        /// </summary>
        string EmailFormat { get; }

        /// <summary>
        /// Smtp Port.
        /// </summary>
        int Port { get; }

        /// <summary>
        /// Smtp Send Timeout.
        /// </summary>
        int SendTimeOut { get; }

        /// <summary>
        /// System user account on the email server for authentication.
        /// </summary>
        string SysUser { get; }

        /// <summary>
        /// Send an email given a specified email message.
        /// </summary>
        /// <param name="pMsg">An email message to send.</param>
        /// <remarks>
        /// This is the overloaded operation for sending and email.  
        /// This method is meant to be the core send mail method that all
        /// other public implementations call in the end.
        /// </remarks>
        void SendMail(MailMessage pMsg);

        /// <summary>
        /// Send an email.
        /// </summary>
        /// <remarks>
        /// This is an overload of the core send mail method and represents an important
        /// default implementation wherein the From email address is provided by this
        /// sub system and people generally don't feed in that information.
        /// </remarks>
        /// <param name="pTo">Recipients address</param>
        /// <param name="pSubject">Mail Subject</param>
        /// <param name="pBody">Message Body</param>
        void SendMail(string pTo, string pSubject, string pBody);

        /// <summary>
        /// Send an email.
        /// </summary>
        /// <param name="pTo">Recipients address</param>
        /// <param name="pSubject">Mail Subject</param>
        /// <param name="pBody">Message Body</param>
        /// <param name="pBodyFormat">The body format, usually either this.EmailFormat or  "H" for HTML.</param>
        void SendMail(string pTo, string pSubject, string pBody, string pBodyFormat);

        /// <summary>
        /// Send an email.
        /// </summary>
        /// <param name="pFrom">From Address</param>
        /// <param name="pTo">Recipients address</param>
        /// <param name="pSubject">Mail Subject</param>
        /// <param name="pBody">Message Body</param>
        /// <param name="pBodyFormat">The body format, usually either this.EmailFormat or  "H" for HTML.</param>
        void SendMail(string pFrom, string pTo, string pSubject, string pBody, string pBodyFormat);

        /// <summary>
        /// Send an email.
        /// </summary>
        /// <param name="pFrom">From Address</param>
        /// <param name="pTo">Recipients address</param>
        /// <param name="pCCTo">CC Address</param>
        /// <param name="pBCCTo">BCC Address</param>
        /// <param name="pSubject">Mail Subject</param>
        /// <param name="pBody">Message Body</param>
        /// <param name="pBodyFormat">The body format, usually either this.EmailFormat or  "H" for HTML.</param>
        void SendMail(string pFrom, string pTo, string pCCTo, string pBCCTo, string pSubject, string pBody, string pBodyFormat);
        /// <summary>
        /// Send an email.
        /// </summary>
        /// <param name="pFrom">From Address</param>
        /// <param name="pTo">Recipients address</param>
        /// <param name="pCCTo">CC Address</param>
        /// <param name="pBCCTo">BCC Address</param>
        /// <param name="pReplyTo">Reply To Address</param>
        /// <param name="pSubject">Mail Subject</param>
        /// <param name="pBody">Message Body</param>
        /// <param name="pBodyFormat">The body format, usually either this.EmailFormat or  "H" for HTML.</param>
        void SendMail(string pFrom, string pTo, string pCCTo, string pBCCTo, string pReplyTo, string pSubject, string pBody, string pBodyFormat);

        /// <summary>
        /// Send an email, with optional priority.
        /// </summary>
        /// <remarks>
        /// This is the most feature rich version of the internal sender and all SendMail
        /// operations should simply call this one with the right arguments, and for the
        /// arguments they don't take, just fill those in with the defaults that the class
        /// instance is working with.  The SendMail(MailMessage) should only be used sparingly,
        /// but if I had to only allow for one method this would be the one.
        /// </remarks>
        /// <param name="pFrom">From Address</param>
        /// <param name="pTo">Recipients address</param>
        /// <param name="pCCTo">CC Address</param>
        /// <param name="pBCCTo">BCC Address</param>
        /// <param name="pReplyTo">Reply To Address</param>
        /// <param name="pSubject">Mail Subject</param>
        /// <param name="pBody">Message Body</param>
        /// <param name="pBodyFormat">The body format, usually either this.EmailFormat or  "H" for HTML.</param>
        /// <param name="pIsHighPriority">Whether to flag this message as high priority</param>
        void SendMail(string pFrom, string pTo, string pCCTo, string pBCCTo, string pReplyTo, string pSubject, string pBody, string pBodyFormat, bool pIsHighPriority);
    }
}
