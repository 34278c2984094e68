/*
 * Carries an employee record as a WCF data contract. It extends UserData with optional address,
 * pay, tax and work-assignment fields, and requires only the employee's last and first names.
 * Callers build it through its single constructor, which forwards identity and audit values to the
 * UserData constructor, and then fill the public fields directly. The class has no parameterless
 * constructor. On receipt, the DataContractSerializer fills the fields from the message instead of
 * running a constructor, and it writes the base class's members before this class's own.
 */
namespace TALNENOR.Model {

    using System;
    using System.Runtime.Serialization;
    
    /**
    * Data Contract for Employee data object, it allows the clients
    * to know what fields are required and to serialize the data.
    */
    
    [DataContract(Name="EmployeeData", Namespace="http://www.district.example")]
    public class EmployeeData : UserData { 		
    
        /// <summary>
        /// Passes every argument unchanged, and in the same order, to the UserData constructor,
        /// which stores them in its readonly audit fields. The body adds nothing, so each employee
        /// field starts as null, 0, false or DateTime.MinValue until the caller sets it.
        /// </summary>
        public EmployeeData(
                            int UserID, 
                            string AddUID,
                            DateTime AddDate,
                            string EditUID,
                            DateTime EditDate,
                            string DelUID,
                            DateTime DelDate,
                            int Token,
                            bool IsDeletable            
                            ) : base (
                            UserID, AddUID, AddDate,
                            EditUID, EditDate, DelUID,
                            DelDate, Token, IsDeletable
                            ) {}
    	
        /// <summary>
        /// Because this member is required, deserializing a message without an EmployeeLastName
        /// element fails with a SerializationException. It is stored apart from the base
        /// UserLastName, and the Name property reads only the base field.
        /// </summary>
        [DataMember(IsRequired=true)]
        public string EmployeeLastName;
        
        [DataMember(IsRequired=false)]
        public string PreviousLastName;
        
        /// <summary>
        /// Required like EmployeeLastName. Name does not read it, so UserFirstName must also be set
        /// for a usable display name.
        /// </summary>
        [DataMember(IsRequired=true)]
        public string EmployeeFirstName;
        
        /// <summary>
        /// EmployeeMI and EmployeeMiddleName are independent optional strings, and nothing here
        /// keeps the initial in step with the middle name.
        /// </summary>
        [DataMember(IsRequired=false)]
        public string EmployeeMI;
        
        [DataMember(IsRequired=false)]
        public string EmployeeMiddleName;

        /// <summary>
        /// The address lines, city, state and ZIP are optional strings with no format checks here.
        /// An element missing from an incoming message leaves its field null.
        /// </summary>
        [DataMember(IsRequired=false)]
        public string Address1;
        
        [DataMember(IsRequired=false)]
        public string Address2;
        
        [DataMember(IsRequired=false)]
        public string Address3;
        
        [DataMember(IsRequired=false)]
        public string Address4;
        
        [DataMember(IsRequired=false)]
        public string AddressCity;
        
        [DataMember(IsRequired=false)]
        public string AddressState;
        
        [DataMember(IsRequired=false)]
        public string AddressZIP;
        
        [DataMember(IsRequired=false)]
        public string EMPStatus;

        [DataMember(IsRequired=false)]
        public string FICANumber;

        /// <summary>
        /// An optional value-type member such as this int cannot signal absence: a missing element
        /// leaves 0, which looks the same as an explicit 0. The same holds for every int, decimal
        /// and bool field below.
        /// </summary>
        [DataMember(IsRequired=false)]
        public int EICStatus;

        [DataMember(IsRequired=false)]
        public string ProcessLevel;

        [DataMember(IsRequired=false)]
        public string UserLevel;

        [DataMember(IsRequired=false)]
        public string HMDistributionCompany;
        
        [DataMember(IsRequired=false)]
        public string HMAccountingUnit;
        
        [DataMember(IsRequired=false)]
        public int HMAccount;
        
        [DataMember(IsRequired=false)]
        public int HMSubAccount;

        [DataMember(IsRequired=false)]
        public string JobCode;

        [DataMember(IsRequired=false)]
        public string UnionCode;

        [DataMember(IsRequired=false)]
        public string SupervisorCode;

        [DataMember(IsRequired=false)]
        public string IndirectSupervisorCode;

        /// <summary>
        /// An unset or absent DateTime holds DateTime.MinValue rather than null. Compare against
        /// that value when checking whether a date was supplied; the same applies to every DateTime
        /// field below.
        /// </summary>
        [DataMember(IsRequired=false)]
        public DateTime DateHired;

        [DataMember(IsRequired=false)]
        public int PayFrequency;

        [DataMember(IsRequired=false)]
        public int Shift;

        [DataMember(IsRequired=false)]
        public string SalaryClass;

        [DataMember(IsRequired=false)]
        public bool IsExempt;

        /// <summary>
        /// Decimal stores exact base-10 values, so hours and amounts such as 37.5 round-trip
        /// through serialization without binary rounding.
        /// </summary>
        [DataMember(IsRequired=false)]
        public decimal StandardHours;

        [DataMember(IsRequired=false)]
        public decimal StandardAmount;

        [DataMember(IsRequired=false)]
        public string WarnFlag;

        [DataMember(IsRequired=false)]
        public decimal WarnAdditionalPercentage;

        [DataMember(IsRequired=false)]
        public decimal WarnAdditionalHours;

        [DataMember(IsRequired=false)]
        public int WarnAdditionalAmount;

        [DataMember(IsRequired=false)]
        public decimal W2InsuranceCost;

        [DataMember(IsRequired=false)]
        public string AutoGeneratedTimeRecords;

        [DataMember(IsRequired=false)]
        public int LastDeductableSequenceNumber;

        [DataMember(IsRequired=false)]
        public string AutoDeposit;

        [DataMember(IsRequired=false)]
        public DateTime AdjustedHireDate;

        [DataMember(IsRequired=false)]
        public DateTime AnniversaryDate;

        [DataMember(IsRequired=false)]
        public DateTime TerminationDate;

        [DataMember(IsRequired=false)]
        public DateTime DeathDate;

        [DataMember(IsRequired=false)]
        public int LastCommentSequenceNumber;

        [DataMember(IsRequired=false)]
        public DateTime CreatedDate;

        [DataMember(IsRequired=false)]
        public decimal FullTimeEquivalencyFactor;

        [DataMember(IsRequired=false)]
        public bool IsPensionPlan;

        [DataMember(IsRequired=false)]
        public string PayGradeSchedule;

        [DataMember(IsRequired=false)]
        public decimal W2EBEAmount;

        [DataMember(IsRequired=false)]
        public decimal W2SickPay;

        [DataMember(IsRequired=false)]
        public string PayPlanCode;

        /// <summary>
        /// IsDeceased and DeathDate are separate members, and nothing in this class ties them
        /// together. Either can arrive without the other.
        /// </summary>
        [DataMember(IsRequired=false)]
        public bool IsDeceased;

        [DataMember(IsRequired=false)]
        public string BSIGroupCode;

        [DataMember(IsRequired=false)]
        public string TaxState;

        [DataMember(IsRequired=false)]
        public string TaxProvince;

        [DataMember(IsRequired=false)]
        public string WorkCounty;

        [DataMember(IsRequired=false)]
        public string WorkState;

        [DataMember(IsRequired=false)]
        public string CountyTaxingAuthority;

        [DataMember(IsRequired=false)]
        public string CityTaxingAuthority;

        [DataMember(IsRequired=false)]
        public decimal W2MovingExpenses;

        [DataMember(IsRequired=false)]
        public bool AlternatePayRatesExist;

        [DataMember(IsRequired=false)]
        public string PIN;
        
        [DataMember(IsRequired=false)]
        public string Tipped;
        
        [DataMember(IsRequired=false)]
        public string HomeEmailAddress;
        
        [DataMember(IsRequired=false)]
        public bool IsCompensationLimitOverriden;
        
        [DataMember(IsRequired=false)]
        public int SecurityLevel;
        
        [DataMember(IsRequired=false)]
        public string SecurityLocation;

        [DataMember(IsRequired=false)]
        public string WorkSchedule;

        [DataMember(IsRequired=false)]
        public int AnnualHours;

        [DataMember(IsRequired=false)]
        public string WorkCountry;

        [DataMember(IsRequired=false)]
        public string WorkCity;

        [DataMember(IsRequired=false)]
        public string WorkSchool;

        [DataMember(IsRequired=false)]
        public string WorkTransportation;

        [DataMember(IsRequired=false)]
        public string SchoolTaxAuthority;

        [DataMember(IsRequired=false)]
        public string TransportationTaxAuthority;

        [DataMember(IsRequired=false)]
        public decimal TotalFullTimeEquivalent;

        [DataMember(IsRequired=false)]
        public DateTime NewHireDate;

        [DataMember(IsRequired=false)]
        public string CurrencyCode;

        /// <summary>
        /// Carried alongside CurrencyCode as plain data. No decimal amount in this class is rounded
        /// to this count here.
        /// </summary>
        [DataMember(IsRequired=false)]
        public int CurrencyNumberOfDecimals;

        [DataMember(IsRequired=false)]
        public string HomeCountry;

        [DataMember(IsRequired=false)]
        public string NamePrefix;

        [DataMember(IsRequired=false)]
        public string NameSuffix;
        
        [DataMember(IsRequired=false)]
        public string BusinessNumberGroup;

        [DataMember(IsRequired=false)]
        public string County;

        [DataMember(IsRequired=false)]
        public DateTime FirstDayWorked;

        [DataMember(IsRequired=false)]
        public DateTime LastDayPaid;

        [DataMember(IsRequired=false)]
        public int TaxFilterCode;

        /// <summary>
        /// No DataMember in either class sets Order, so the serializer writes members
        /// alphabetically within each class, not in declaration order. A field added after this one
        /// therefore takes its alphabetical place on the wire, not the last position.
        /// </summary>
        [DataMember(IsRequired=false)]
        public bool IsRemote;

        
    }
}
