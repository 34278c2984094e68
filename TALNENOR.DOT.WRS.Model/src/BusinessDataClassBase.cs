/*
 * Abstract data-class base for this namespace; its constructor only forwards the object and switch
 * names to the shared base.
 */
using Microsoft.Practices.EnterpriseLibrary.Data;
using TALNENOR.DOT.Common;

namespace TALNENOR.DOT.WRS.Model
{
    public abstract class BusinessDataClassBase : TALNENOR.Model.BusinessDataClassBase
    {
        public BusinessDataClassBase(string pObjName, string pSwitchName) : base(pObjName, pSwitchName) { }
    }
}
