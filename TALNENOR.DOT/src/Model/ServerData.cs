/*
 * Holds one server record. The editable fields are public and writable, while the audit values and
 * ModToken are readonly and set only by a constructor.
 */
using System;
using System.Security.Principal;
using TALNENOR.DOT.Model;

namespace TALNENOR.DOT.Model
{
    public class ServerData
    {

        #region Public Members

        public int ID;
        public string Name;
        public string Description;
        public string Type;
        public string Version;
        public int RcdState;
        public string Note;
        public readonly DateTime CreatedDate;
        public readonly string CreatedBy;
        public readonly DateTime ModifiedDate;
        public readonly string ModifiedBy;
        public readonly DateTime DeletedDate;
        public readonly string DeletedBy;
        public readonly int ModToken = 0;

        /// <summary>
        /// Used when loading a stored row. The token read with the row is kept so it goes back with
        /// the next update.
        /// </summary>
        public ServerData(int ServerID, string AddUID, DateTime AddDate, string EditUID, DateTime EditDate, string DelUID, DateTime DelDate, int Token)
        {
            ID = ServerID;
            CreatedBy = AddUID;
            CreatedDate = AddDate;
            ModifiedBy = EditUID;
            ModifiedDate = EditDate;
            DeletedBy = DelUID;
            DeletedDate = DelDate;
            ModToken = Token;
        }

        /// <summary>
        /// For a new record only CreatedBy is set, to the current Windows user. ID and ModToken
        /// stay 0, and the dates stay DateTime.MinValue.
        /// </summary>
        public ServerData()
        {
            CreatedBy = WindowsIdentity.GetCurrent().Name;
        }

        #endregion
    }
}
