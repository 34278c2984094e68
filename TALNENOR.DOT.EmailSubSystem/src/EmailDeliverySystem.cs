/*
 * Sends email over SMTP using settings read once from a dictionary. EmailDeliverySystemBase copies
 * those settings into read-only fields behind virtual properties, and its SendMail overloads do
 * nothing. SMTPEmailDeliverySystem overrides them so that each string overload widens to the
 * nine-argument one. That overload builds a MailMessage and hands it to the MailMessage overload,
 * which builds an SmtpClient from the stored settings and sends. EmailDeliverySystem is a static
 * factory that creates the configured provider, caches it per thread, and substitutes a stub that
 * throws on every send when nothing is configured.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Net.Mail;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using TALNENOR.DOT.Common;

namespace TALNENOR.DOT.EmailSubSystem
{
    public abstract class EmailDeliverySystemBase : IEmailDeliverySystem
    {
        protected TraceSwitch TheSwitch = new TraceSwitch("TALNENOR.DOT.EmailSubSystem.Switch", "");

        /// <summary>
        /// Stays null when the settings dictionary is null; only the dictionary constructor assigns
        /// it.
        /// </summary>
        private readonly string _realm;
        private readonly string _EmailServer = "";
        private readonly string _FromEmailAddr = "";
        private readonly string _EmailFormat = "";
        private readonly string _SysUser = "";
        private readonly string _SysPwd = "";

        private readonly int _Port = 0;
        private readonly int _SendTimeOut = 0;

        //setup default email settings == sense we should always have these
        //incase web.config has client settings
        private string DefaultEmailServer = "mail.district.example";
        /// <summary>
        /// Used only by the dictionary constructor, when FromEmailAddr comes out empty after
        /// masking.
        /// </summary>
        private string DefaultFromEmailAddr = "support@district.example";

        protected EmailDeliverySystemBase() : this(null) { }

        /// <summary>
        /// A null settings dictionary leaves every field at its initializer, so the server is empty
        /// rather than the default server.
        /// </summary>
        protected EmailDeliverySystemBase(IDictionary settings)
        {
            if (settings != null)
            {
                try
                {
                    // An empty realm becomes "district". A null value is passed to Mask as is.
                    _realm = Mask.EmptyString((string)settings["realm"], "district");

                    // A non-generic IDictionary yields null for a missing key, and casting null to
                    // string succeeds, so only a non-string value makes this cast throw.
                    _EmailServer = Mask.NullString((string)settings["EmailServer"]);
                    _EmailServer = Mask.EmptyString(_EmailServer, DefaultEmailServer);

                    // Null Port resolves to 0; a present value must be a string, because the cast
                    // below fails on any other type.
                    if (settings["Port"] == null)
                    {
                        _Port = Convert.ToInt32(Mask.NullObject(settings["Port"], 0));
                    }
                    else
                    {
                        // A non-numeric string makes Convert.ToInt32 throw a FormatException; for
                        // example "25" gives 25, while "smtp" fails construction.
                        _Port = Convert.ToInt32(Mask.EmptyString((string)settings["Port"], "0"));
                    }

                    // The SendTimeOut branch tests Port, so a null Port with a string SendTimeOut
                    // still takes the NullObject path.
                    if (settings["Port"] == null)
                    {
                        // The timeout is in milliseconds.
                        _SendTimeOut = Convert.ToInt32(Mask.NullObject(settings["SendTimeOut"], 0));
                    }
                    else
                    {
                        // With Port present, SendTimeOut is cast to string as well, so for example
                        // Port "25" with SendTimeOut "30000" gives a 30-second timeout.
                        _SendTimeOut = Convert.ToInt32(Mask.EmptyString((string)settings["SendTimeOut"], "0"));
                    }

                    _FromEmailAddr = Mask.NullString((string)settings["FromEmailAddr"]);
                    _FromEmailAddr = Mask.EmptyString(_FromEmailAddr, DefaultFromEmailAddr);

                    // No default is substituted here, unlike the server and sender addresses.
                    _EmailFormat = Mask.NullString((string)settings["EmailFormat"]);

                    _SysUser = Mask.NullString((string)settings["SysUser"]);
                    _SysPwd = Mask.NullString((string)settings["SysPwd"]);
                }
                catch(Exception)
                {
                    // Any cast or conversion failure propagates unchanged, so no partly configured
                    // instance is ever returned to the caller.
                    throw;
                }             
            }
        }

        public virtual string RealmName { get { return _realm; } }
        public virtual string EmailServer { get { return _EmailServer; } }
        public virtual int Port { get { return _Port; } }
        public virtual int SendTimeOut { get { return _SendTimeOut; } }
        public virtual string FromEmailAddr { get { return _FromEmailAddr; } }
        public virtual string EmailFormat { get { return _EmailFormat; } }
        public virtual string SysUser { get { return _SysUser; } }
        /// <summary>
        /// Protected, unlike the other settings, so the password is reachable from subclasses but
        /// is not part of the public surface.
        /// </summary>
        protected virtual string SysPwd { get { return _SysPwd; } }

        /// <summary>
        /// The base sends nothing; only overridden overloads deliver mail.
        /// </summary>
        public virtual void SendMail(string pTo, string pSubject, string pBody){}
        
        public virtual void SendMail(string pTo, string pSubject, string pBody, string pBodyFormat) {}
        
        public virtual void SendMail(string pFrom, string pTo, string pSubject, string pBody, string pBodyFormat){}
        
        public virtual void SendMail(string pFrom, string pTo, string pCCTo, string pBCCTo, string pSubject, string pBody, string pBodyFormat) {}
        
        public virtual void SendMail(string pFrom, string pTo, string pCCTo, string pBCCTo, string pReplyTo, string pSubject, string pBody, string pBodyFormat) {}

        public virtual void SendMail(string pFrom, string pTo, string pCCTo, string pBCCTo, string pReplyTo, string pSubject, string pBody, string pBodyFormat, bool pIsHighPriority) {}
        
        public virtual void SendMail(MailMessage pMsg) {}
    }

    public sealed class SMTPEmailDeliverySystem : EmailDeliverySystemBase
    {
        public SMTPEmailDeliverySystem() : this(null) { }

        public SMTPEmailDeliverySystem(IDictionary settings) : base(settings) { }
        
        #region IEmailDeliverySystem Members

        /// <summary>
        /// Shared end point of every string overload; the client is built fresh from the stored
        /// settings for each message.
        /// </summary>
        public override void SendMail(MailMessage pMsg)
        {
            try
            {
                SmtpClient smtpClient;

                // With no server configured, the parameterless SmtpClient takes its host and port
                // from the application's mail settings.
                if (!string.IsNullOrEmpty(EmailServer))
                {
                    // Port 0 means "not configured", so the host-only constructor keeps
                    // SmtpClient's default port.
                    if (Port != 0)
                    {
                        smtpClient = new SmtpClient(EmailServer, Port);
                    }
                    else
                    {
                        smtpClient = new SmtpClient(EmailServer);
                    }
                }
                else
                {
                    smtpClient = new SmtpClient();
                }

                // Zero keeps SmtpClient's own default timeout of 100 seconds; any other value is
                // taken as milliseconds.
                if (SendTimeOut != 0)
                {
                    smtpClient.Timeout = SendTimeOut;
                }

                // The process's own credentials are used unless both a user name and a password
                // are configured (Mono supports no default credentials, so it needs the account).
                if (!string.IsNullOrEmpty(SysUser) &&
                    !string.IsNullOrEmpty(SysPwd))
                {
                    smtpClient.UseDefaultCredentials = false;
                    smtpClient.Credentials = new System.Net.NetworkCredential(SysUser, SysPwd);
                }
                else
                {
                    smtpClient.UseDefaultCredentials = true;
                }
                // The client is disposed after Send, including when Send throws; the message is
                // not disposed here, so the caller still owns it.
                using (smtpClient)
                {
                    smtpClient.Send(pMsg);
                }
            }
            catch(Exception ex)
            {
                // Logged as a warning under the EmailDelivery category and then rethrown. A
                // failure reached through the nine-argument overload is therefore logged twice,
                // here and in that overload's catch.
                Logger.Write("An Error was encountered sending a email message: " + pMsg.From + " to " + pMsg.To + Environment.NewLine + "Error was:" + Environment.NewLine + ex.Message
                              , "EmailDelivery", 1, 1, TraceEventType.Warning);
                throw;
            }
        }

        public override void SendMail(string pTo, string pSubject, string pBody)
        {
            // Sends plain text from the configured sender, with no copies, no reply-to and normal
            // priority.
            SendMail(FromEmailAddr, pTo, null, null, pSubject, pBody, "TEXT");
        }
        /// <summary>
        /// The format string is passed through unchanged; only an exact "TEXT" later yields a
        /// plain-text body.
        /// </summary>
        public override void SendMail(string pTo, string pSubject, string pBody, string pBodyFormat)
        {
            SendMail(FromEmailAddr, pTo, null, null, pSubject, pBody, pBodyFormat);
        }
        public override void SendMail(string pFrom, string pTo, string pSubject, string pBody, string pBodyFormat)
        {
            SendMail(pFrom, pTo, null, null, pSubject, pBody, pBodyFormat);
        }

        public override void SendMail(string pFrom, string pTo, string pCCTo, string pBCCTo, string pSubject, string pBody, string pBodyFormat)
        {
            // This passes an empty reply-to and normal priority.
            SendMail(pFrom, pTo, pCCTo, pBCCTo, "", pSubject, pBody, pBodyFormat, false);
        }

        public override void SendMail(string pFrom, string pTo, string pCCTo, string pBCCTo, string pReplyTo, string pSubject, string pBody, string pBodyFormat)
        {
            SendMail(pFrom, pTo, pCCTo, pBCCTo, pReplyTo, pSubject, pBody, pBodyFormat, false);
        }

        /// <summary>
        /// pReplyTo, when given, becomes the message's reply-to address.
        /// </summary>
        public override void SendMail(string pFrom, string pTo, string pCCTo, string pBCCTo, string pReplyTo, string pSubject, string pBody, string pBodyFormat, bool pIsHighPriority)
        {
            try
            {
                // MailAddress throws on a null, empty or malformed address, and the catch below
                // logs and rethrows that. A "Name <address>" form is accepted, which is how
                // SendEmailNow passes the display name.
                MailAddress from = new MailAddress(pFrom);
                // pTo must hold a single address; the message gets exactly one To recipient.
                MailAddress to = new MailAddress(pTo);
                MailMessage msg = new MailMessage();

                msg.From = from;
                msg.To.Add(to);

                // CC and BCC each take at most one address and are skipped when null or empty.
                if (!string.IsNullOrEmpty(pCCTo))
                {
                    MailAddress cc = new MailAddress(pCCTo);
                    msg.CC.Add(cc);
                }

                if (!string.IsNullOrEmpty(pBCCTo))
                {
                    MailAddress bcc = new MailAddress(pBCCTo);
                    msg.Bcc.Add(bcc);
                }

                if (!string.IsNullOrEmpty(pReplyTo))
                {
                    msg.ReplyTo = new MailAddress(pReplyTo);
                }

                msg.Subject = pSubject;
                msg.Body = pBody;

                if (pIsHighPriority)
                {
                    msg.Priority = MailPriority.High;
                }

                // The comparison is exact and case-sensitive: only "TEXT" gives plain text, and a
                // null pBodyFormat throws.
                if (pBodyFormat.Equals("TEXT"))
                {
                    msg.IsBodyHtml = false;
                }
                else
                {
                    msg.IsBodyHtml = true;
                }

                // The message is disposed here after the MailMessage overload returns or throws.
                using (msg)
                {
                    // Calls the overridable MailMessage overload, so the message goes through the
                    // same client-building path as a caller-built message.
                    SendMail(msg);
                }
            }
            catch(Exception ex)
            {
                Logger.Write("An Error was encountered sending a email message: " + pFrom + " to " + pTo + Environment.NewLine + "Error was:" + Environment.NewLine + ex.Message
                        , "EmailDelivery");
                throw;
            }

        } 
 
        #endregion

    }

    /// <summary>
    /// Static-only factory; the private constructor throws, so no instance can be created.
    /// </summary>
    public sealed class EmailDeliverySystem
    {
        /// <summary>
        /// Each thread keeps its own cached instance, so configuration is read once per thread and
        /// later changes to it are not seen.
        /// </summary>
        [ThreadStatic]
        private static IEmailDeliverySystem _EmailSystem;

        public static IEmailDeliverySystem FromConfig()
        {
            return FromConfig("TALNENOR/EmailDeliverySystem");
        }

        public static IEmailDeliverySystem FromConfig(string ConfigSection)
        {
            // The cache ignores ConfigSection once set: after a thread has cached a system, a call
            // with a different section name still returns the first one.
            if (_EmailSystem == null)
            {
                // The provider named by the section's "provider" attribute must implement
                // IEmailDeliverySystem, or this cast throws.
                IEmailDeliverySystem emailSystem = (IEmailDeliverySystem)ServiceProviderFactory.CreateFromConfigSection(ConfigSection, "provider");
                // When configuration is missing, a stub is cached that throws on every send.
                if (emailSystem == null)
                {
                    // The stub holds no state, so one shared instance serves every thread.
                    emailSystem = _nullEmailSystem;
                }
                // Cached even when it is the stub, so a thread that found no configuration keeps
                // failing until the thread ends.
                _EmailSystem = emailSystem;
            }
            return _EmailSystem;
        }

        /// <summary>
        /// This stub lets callers hold a non-null system and fail only when they try to send.
        /// </summary>
        private class EmailDeliveryNullSystem : IEmailDeliverySystem
        {
            /// <summary>
            /// Matches the "district" realm that the base class uses for an empty realm setting.
            /// </summary>
            public string RealmName { get { return "district"; } }

            public virtual string EmailServer { get { return ""; } }
            public virtual string FromEmailAddr { get { return ""; } }
            public virtual string EmailFormat { get { return ""; } }
            public virtual string SysUser { get { return ""; } }
            public virtual int Port { get { return 0; } }
            public virtual int SendTimeOut { get { return 0; } }

            public void SendMail(MailMessage pMsg) {   throw new NotImplementedException("Email Delivery System not configured!"); }

            public void SendMail(string pTo, string pSubject, string pBody){   throw new NotImplementedException("Email Delivery System not configured!"); }

            public void SendMail(string pTo, string pSubject, string pBody, string pBodyFormat) { throw new NotImplementedException("Email Delivery System not configured!"); }

            public void SendMail(string pFrom, string pTo, string pSubject, string pBody, string pBodyFormat) { throw new NotImplementedException("Email Delivery System not configured!"); }

            public void SendMail(string pFrom, string pTo, string pCCTo, string pBCCTo, string pSubject, string pBody, string pBodyFormat) { throw new NotImplementedException("Email Delivery System not configured!"); }

            public void SendMail(string pFrom, string pTo, string pCCTo, string pBCCTo, string pReplyTo, string pSubject, string pBody, string pBodyFormat) { throw new NotImplementedException("Email Delivery System not configured!"); }

            public void SendMail(string pFrom, string pTo, string pCCTo, string pBCCTo, string pReplyTo, string pSubject, string pBody, string pBodyFormat, bool pIsHighPriority) { throw new NotImplementedException("Email Delivery System not configured!"); }
        } 

        /// <summary>
        /// Static field initialization creates the stub before FromConfig can first read it.
        /// </summary>
        private static readonly IEmailDeliverySystem _nullEmailSystem = new EmailDeliveryNullSystem();

        private EmailDeliverySystem() { throw new NotSupportedException(); }
    }
}
