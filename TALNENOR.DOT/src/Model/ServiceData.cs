/*
 * Carries one service record between Service and its callers as a data contract. The editable
 * fields are public, while the audit stamps and the concurrency token are readonly and set only by
 * the constructors.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Principal;

namespace TALNENOR.DOT.Model
{
	[DataContract]
	public class ServiceData
	{
        [DataMember]
        public Int32 ID;

        [DataMember]
        public string Name;

		[DataMember]
		public String Description;

		[DataMember]
		public String Type;

		[DataMember]
		public String Version;

		[DataMember]
		public Int32 RcdState;

		[DataMember]
		public String Note;

		[DataMember]
		public readonly DateTime CreatedDate;

		[DataMember]
		public readonly String CreatedBy;

		[DataMember]
		public readonly DateTime ModifiedDate;

		[DataMember]
		public readonly String ModifiedBy;

		[DataMember]
		public readonly DateTime DeletedDate;

		[DataMember]
		public readonly String DeletedBy;

		[DataMember]
		public readonly Int32 ModToken = 0;

		/// <summary>
		/// Service.GetService uses this constructor to fill the audit stamps and token from a
		/// database row.
		/// </summary>
		public ServiceData(Int32 ServiceID, String AddUID, DateTime AddDate, String EditUID, DateTime EditDate, String DelUID, DateTime DelDate, Int32 Token)
		{
			ID = ServiceID;
			CreatedBy = AddUID;
			CreatedDate = AddDate;
			ModifiedBy = EditUID;
			ModifiedDate = EditDate;
			DeletedBy = DelUID;
			DeletedDate = DelDate;
			ModToken = Token;
		}

		/// <summary>
		/// Used for new records: CreatedBy gets the current Windows account, and the other audit
		/// fields keep their defaults, DateTime.MinValue, null and a ModToken of 0.
		/// </summary>
		public ServiceData()
		{
			CreatedBy = WindowsIdentity.GetCurrent().Name;
		}
	}
}
