/*
 * Abstract business-object base whose constructors forward their arguments to the shared TALNENOR
 * base, one overload supplying fixed strings, plus a helper that logs field errors under a fixed
 * label.
 */
using TALNENOR.DOT.Model;

namespace TALNENOR.DOT.WRS.Model
{
    public abstract class BusinessObjectBase: TALNENOR.Model.BusinessObjectBase
    {
        private const string _DefaultObjPolicy = "TALNENOR.DOT.WRS.Model.Policy";

        public BusinessObjectBase(string pObjName) : base(pObjName) { }
        public BusinessObjectBase(string pObjName, string pObjVersion) : base(pObjName, pObjVersion) { }
        /// <summary>
        /// Callers of this overload cannot choose the last two base arguments; use the four-name
        /// overload to pass a different fourth value.
        /// </summary>
        public BusinessObjectBase(string pObjName, string pObjVersion, string pSwitchName) :
            base(pObjName, pObjVersion, pSwitchName, "TALNENOR.DOT.WRS.Model.DBConn", _DefaultObjPolicy) { }
        public BusinessObjectBase(string pObjName, string pObjVersion, string pSwitchName, string pDefaultDBKey) :
            base(pObjName, pObjVersion, pSwitchName, pDefaultDBKey) { }

        /// <summary>
        /// Every entry logged through here carries the same second string alongside the caller's
        /// entry name.
        /// </summary>
        public void LogFieldErrors(string pLogEntryName)
        {
            base.LogFieldErrors(pLogEntryName, "WRS Field Validation");
        }
    }
}
