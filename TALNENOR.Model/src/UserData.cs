/*
 * Holds the shared user record that EmployeeData extends, as a WCF data contract. It covers
 * numeric identifiers, names, contact and account fields, boolean account flags, and readonly
 * audit fields recording who added, changed or deleted the record and when. The nine-argument
 * constructor rebuilds an existing record by copying its audit values in. The parameterless one
 * starts a new record stamped with the current Windows identity and the local time. Name derives a
 * display string from the first name, middle initial and last name.
 */
namespace TALNENOR.Model {
    using System;
    using System.Security.Principal;
    using System.Runtime.Serialization;
    using Microsoft.Practices.EnterpriseLibrary.Data;
    using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
    using Microsoft.Practices.EnterpriseLibrary.Logging;
    
    /**
    * Represents the general user class, for which the 
    * employee (Staff, teachers, adminstrational assistant's) object is
    * derived from.
    */

    [DataContract(Name = "UserData", Namespace = "http://www.district.example")]
    public class UserData {
        /// <summary>
        /// Field initializers run before this body, so AddDt is first set to DateTime.Now and
        /// ModToken to 0, and both are then overwritten by AddDate and Token. All nine arguments
        /// are stored as given, with no null or range checks, and every other field keeps its
        /// default.
        /// </summary>
        public UserData(int UserID, string AddUID, DateTime AddDate, string EditUID, DateTime EditDate, string DelUID, DateTime DelDate, int Token, bool IsDeletable) {
            this.ID = UserID;
            this.AddByWhom = AddUID;
            this.AddDt = AddDate;
            this.ModByWhom = EditUID;
            this.ModDt = EditDate;
            this.DelByWhom = DelUID;
            this.DelDt = DelDate;
            this.ModToken = Token;
            this.IsDeletable = IsDeletable;
        }


        /// <summary>
        /// Starts a new record. AddDt keeps its initializer value (the local time at construction),
        /// ModToken is 0, ID is 0, ModDt and DelDt are DateTime.MinValue, ModByWhom and DelByWhom
        /// are null, and IsDeletable is false.
        /// </summary>
        public UserData() {
            // GetCurrent returns the Windows identity of the current thread. That is the process
            // account unless the thread is impersonating, so inside a service it need not be the
            // remote caller.
            this.AddByWhom = WindowsIdentity.GetCurrent().Name;
        }
        
        /**
        * Many of these fields are used when saving the data, usually
        * they are set to readonly to make sure they are only written
        * during construction and never changed.
        */
        [DataMember(IsRequired=true)]
        public int ID;
        
        /// <summary>
        /// ADID, WISEID and EmployeeID are optional ints, so an absent value reads as 0. ID is the
        /// only numeric identifier the contract requires.
        /// </summary>
        [DataMember(IsRequired=false)]
        public int ADID;
        
        [DataMember(IsRequired=false)]
        public int WISEID;
        
        [DataMember(IsRequired=false)]
        public int EmployeeID;
        
        /// <summary>
        /// UserLastName and UserFirstName are required on deserialization, and they are the two
        /// names the Name property joins.
        /// </summary>
        [DataMember(IsRequired=true)]
        public string UserLastName;
        [DataMember(IsRequired=true)]
        public string UserFirstName;
        
        /// <summary>
        /// UserMI decides Name's format: any non-empty value, even one of several letters, is
        /// inserted followed by a period.
        /// </summary>
        [DataMember(IsRequired=false)]
        public string UserMI;
        
        [DataMember(IsRequired=false)]
        public string UserMiddleName;

        [DataMember(IsRequired=false)]
        public string SSN;

        [DataMember(IsRequired=false)]
        public string Type;

        [DataMember(IsRequired=false)]
        public string TypeCode;

        [DataMember(IsRequired=false)]
        public string WorkLocation;
        
        [DataMember(IsRequired=false)]
        public string Position;

        [DataMember(IsRequired=false)]
        public string Title;
        
        [DataMember(IsRequired=false)]
        public string PositionCode;
        
        [DataMember(IsRequired=false)]
        public string EmailAddress;
        
        [DataMember(IsRequired=false)]
        public string DistinguishedName;
        
        [DataMember(IsRequired=false)]
        public string PrincipalName;
        
        [DataMember(IsRequired=false)]
        public string LoginName;
        
        [DataMember(IsRequired=false)]
        public string DisplayName;
        
        [DataMember(IsRequired=false)]
        public string WorkEmailAddress;
        
        [DataMember(IsRequired=false)]
        public string WorkPhone;
 
        [DataMember(IsRequired=false)]
        public string HomeDirectory;
        
        [DataMember(IsRequired=false)]
        public string HomeDrive;
        
        [DataMember(IsRequired=false)]
        public string ObjCategory;
        
        /// <summary>
        /// From here through IsDelegatable the account flags are independent bools that default to
        /// false. Nothing here derives one flag from another, so whoever fills them keeps them
        /// consistent.
        /// </summary>
        [DataMember(IsRequired=false)]
        public bool IsLogonScript;
        
        [DataMember(IsRequired=false)]
        public bool IsDisabled;
        
        [DataMember(IsRequired=false)]
        public bool IsHomeDirRequired;
        
        [DataMember(IsRequired=false)]
        public bool IsLockedOut;
        
        [DataMember(IsRequired=false)]
        public bool IsPasswordNotRequired;
        
        [DataMember(IsRequired=false)]
        public bool IsPasswordChangable;
        
        [DataMember(IsRequired=false)]
        public bool IsEncryptedPasswordAllowed;
        
        [DataMember(IsRequired=false)]
        public bool IsTempDuplicateAccount;
        
        [DataMember(IsRequired=false)]
        public bool IsNormalAccount;
        
        [DataMember(IsRequired=false)]
        public bool IsInterDomainTrustAccount;
        
        [DataMember(IsRequired=false)]
        public bool IsServerTrustAccount;
        
        [DataMember(IsRequired=false)]
        public bool IsPasswordNeverExpire;
        
        [DataMember(IsRequired=false)]
        public bool IsMNSLogonAccount;
        
        [DataMember(IsRequired=false)]
        public bool IsSmartCardRequired;
        
        [DataMember(IsRequired=false)]
        public bool IsTrustedForDelegation;
        
        [DataMember(IsRequired=false)]
        public bool IsNotDelegated;
        
        [DataMember(IsRequired=false)]
        public bool IsUseDesKeyOnly;
        
        [DataMember(IsRequired=false)]
        public bool IsPreAuthRequired;
        
        [DataMember(IsRequired=false)]
        public bool IsPasswordExpired;
        
        [DataMember(IsRequired=false)]
        public bool IsDelegatable;

        [DataMember(IsRequired=false)]
        public string NickName;

        [DataMember(IsRequired=false)]
        public string ExchangeHomeServer;

        [DataMember(IsRequired=false)]
        public string ExchangeMailBoxGuid;

        [DataMember(IsRequired=false)]
        public string ObjGUID;

        [DataMember(IsRequired=false)]
        public string ObjSid;

        [DataMember(IsRequired=false)]
        public string Company;

        [DataMember(IsRequired=false)]
        public string Department;

        [DataMember(IsRequired=false)]
        public string PhysicalDeliveryOfficeName;

        /// <summary>
        /// Optional int, so a missing element reads as 0.
        /// </summary>
        [DataMember(IsRequired=false)]
        public int RcdState;

        /// <summary>
        /// The initializer gives every new instance a local-time creation stamp, which the
        /// nine-argument constructor then replaces with AddDate.
        /// </summary>
        [DataMember(IsRequired=false)]
        public readonly DateTime AddDt = DateTime.Now;
        /// <summary>
        /// Because these audit fields are readonly, code cannot reassign them after construction.
        /// Recording a change means building a new instance through the nine-argument constructor.
        /// </summary>
        [DataMember(IsRequired=false)]
        public readonly string AddByWhom;
        /// <summary>
        /// Starts at 0 for a new record; an existing record's token comes back in through the
        /// constructor's Token argument.
        /// </summary>
        [DataMember(IsRequired=false)]
        public readonly int ModToken = 0;
        [DataMember(IsRequired=false)]
        public readonly DateTime ModDt;
        [DataMember(IsRequired=false)]
        public readonly string ModByWhom;
        [DataMember(IsRequired=false)]
        public readonly DateTime DelDt;
        [DataMember(IsRequired=false)]
        public readonly string DelByWhom;
        /// <summary>
        /// False for any instance made with the parameterless constructor; only the nine-argument
        /// constructor can set it.
        /// </summary>
        [DataMember(IsRequired=false)]
        public readonly bool IsDeletable;

        /// <summary>
        /// Computed on every read and not a DataMember, so it is never serialized. For example,
        /// first "A", MI "B" and last "C" give "A B. C", and with MI null or empty they give "A C".
        /// A null first or last name concatenates as empty text, leaving a leading or trailing
        /// space.
        /// </summary>
        public string Name {
            get {
                if (string.IsNullOrEmpty(this.UserMI)) {
                    return this.UserFirstName + " " + this.UserLastName;
                }
                else {
                    return this.UserFirstName + " "
                                + this.UserMI + ". "
                                + this.UserLastName;
                }
            }
        }
    }
}
