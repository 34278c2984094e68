/*
 * Holds one email template. Callers set its editable fields directly, while its audit fields are
 * readonly and so can be set only by a constructor: who added, changed or deleted it and when,
 * plus ModToken and IsDeletable. The full constructor takes values read from the database, and the
 * parameterless one stamps the current Windows user for a new template.
 */
using System;
using System.Security.Principal;

namespace TALNENOR.DOT.EmailSubSystem.Model
{
    public class EmailTemplateData
    {
        public int ID;
        public int TaskID;

        public string Title = String.Empty;
        public string Abrv = String.Empty;
        public string Description = String.Empty;

        public string FromAddress = String.Empty;
        public string ToAddress = String.Empty;
        
        public string TypeCode = String.Empty;
        public string Type = String.Empty;

        public string Subject = String.Empty;

        public string Body = String.Empty;
        public string BodyHTML = String.Empty;
        public string FormatCode = String.Empty;

        public int RcdState = 1;

        public readonly bool IsDeletable = true;
        public readonly int ModToken;

        public readonly DateTime AddDt = DateTime.Now;
        public readonly string AddByWhom = String.Empty;

        public readonly DateTime ModDt;
        public readonly string ModByWhom = String.Empty;

        public readonly DateTime DelDt;
        public readonly string DelByWhom = String.Empty;

        public EmailTemplateData(int pEmailTemplateID, DateTime pAddDt, string pAddByWhom,
                                 DateTime pModDt, string pModByWhom, DateTime pDelDt, string pDelByWhom, 
                                 int pModToken, bool pIsDeletable)
        {
            ID = pEmailTemplateID;
            AddDt = pAddDt;
            AddByWhom = pAddByWhom;
            ModDt = pModDt;
            ModByWhom = pModByWhom;
            DelDt = pDelDt;
            DelByWhom = pDelByWhom;
            ModToken = pModToken;
            IsDeletable = pIsDeletable;
        }

        /// <summary>
        /// AddDt keeps its initializer, the time of construction, while ModDt and DelDt stay at
        /// DateTime's default value; the identity is disposed only after its name has been copied.
        /// </summary>
        public EmailTemplateData()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                AddByWhom = identity.Name;
                ModByWhom = identity.Name;
            }
        }
    }
}
