/*============================================================================
'
' TALNENOR.DOT.WRS.Model.ReportData
'
' A Business Data Class
'==========================================================================*/

using System;
using System.IO;
using System.Security.Principal;
using TALNENOR.DOT.Common;
using TALNENOR.DOT.Validation;
using TALNENOR.DOT.WRS.Model.Properties;

namespace TALNENOR.DOT.WRS.Model
{
    /// <summary>
    /// Holds one report's values: editable public fields, plus readonly audit fields that only the
    /// constructors can set. Report.GetReport fills it through the full constructor, while new
    /// records start from the parameterless one, which records the current Windows user.
    /// Report.AddReport and UpdateReport call ValidateAllFields and read the resulting FieldErrors
    /// before writing.
    /// </summary>
    public class ReportData : BusinessDataClassBase
    {

        /// <summary>
        /// Stays 0 on a new object until Report.AddReport writes the inserted key into it.
        /// </summary>
        public int ID = 0;
        public string Name;
        public string Description;
        public string Category;
        public string GetData;
        public string ReportConnectionString;
        public string ReportPath;
        public int Cacheable = 0;
        public string Comments;
        public int RecordState;

        /// <summary>
        /// The full constructor overwrites this value. The parameterless one keeps the construction
        /// time here and leaves ModDt and DelDt at DateTime.MinValue.
        /// </summary>
        public readonly DateTime AddDt = DateTime.Now;
        /// <summary>
        /// Stays false for objects built with the parameterless constructor; Report.GetReport
        /// passes true when the column is null.
        /// </summary>
        public readonly bool IsDeletable = false;
        public readonly string AddByWhom;
        public readonly DateTime ModDt;
        public readonly string ModByWhom;
        public readonly DateTime DelDt;
        public readonly string DelByWhom;
        public readonly int ModToken = 0;

        public ReportData(int pReportID, DateTime pAddDt, string pAddByWhom, DateTime pModDt, string pModByWhom, DateTime pDelDt, string pDelByWhom, int pModToken, bool pIsDeletable) : base("ReportData", "TALNENOR.DOT.WRS.Model.ReportData.Switch")
        {
            ID = pReportID;
            AddDt = pAddDt;
            AddByWhom = pAddByWhom;
            ModDt = pModDt;
            ModByWhom = pModByWhom;
            DelDt = pDelDt;
            DelByWhom = pDelByWhom;
            ModToken = pModToken;
            IsDeletable = pIsDeletable;
        }

        public ReportData() : base("ReportData", "TALNENOR.DOT.WRS.Model.ReportData.Switch")
        {
            // Both names are set to the current Windows account at construction, so AddByWhom and
            // ModByWhom start out equal.
            AddByWhom = WindowsIdentity.GetCurrent().Name;
            ModByWhom = WindowsIdentity.GetCurrent().Name;
        }

        /// <summary>
        /// Returns the path relative to C:\REPORTS\ and upper-cases only the directory part. For
        /// example, "c:\reports\sales\q1.rdl" gives "SALES\q1.rdl". A path outside that root keeps
        /// its full upper-cased directory, and a file in the root itself or a name without a directory
        /// gives "\name". The stored Windows path is split at its last '\' on any platform.
        /// </summary>
        public string ReportTemplate 
        {
            get
            {
                if (!string.IsNullOrEmpty(ReportPath))
                {
                    string adjustedDir = ReportPath.Substring(0, Math.Max(ReportPath.LastIndexOf('\\'), 0)).ToUpper();
                    string reportsRoot = "C:\\REPORTS\\";
                    // Replace removes the root wherever it appears, not only at the start.
                    // Appending '\' first lets a directory of exactly C:\REPORTS match the root
                    // and then trim to empty.
                    string adjustedPath = (adjustedDir + "\\").Replace(reportsRoot, "").TrimEnd('\\') + "\\" + ReportPath.Substring(ReportPath.LastIndexOf('\\') + 1);
                    return adjustedPath;
                }
                else
                {
                    return "";
                }
            }
        }

        public override void ValidateAllFields()
        {
            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":ValidateAllFields()");

            // The three checks run in this fixed order, and any errors they record stay in this
            // object's FieldErrors for Report to copy.
            ValidateReportCode();
            ValidateReportName();
            ValidateReportDescription();
        }

        public void ValidateReportCode()
        {
        }

        public void ValidateReportName()
        {
        }

        public void ValidateReportDescription()
        {
        }
    }
}
