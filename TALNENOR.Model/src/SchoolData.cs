using System;
using System.Security.Principal;

namespace TALNENOR.Model
{
    /// <summary>
    /// SchoolData, class used for holding School data
    /// </summary>
    public class SchoolData
	{
        /// <summary>
        /// Both constructors overwrite this default. The parameterized one sets it from its first
        /// argument.
        /// </summary>
        public int ID = 0;                            // Optional, this is set by the database on select. Set it and it is ignored.
        public string SchoolNum = string.Empty;
        public string Name = string.Empty;
        public string Abrv = string.Empty;
        public string CAMNumber = string.Empty;

        public bool IsSummerSchool = false;
        public string SummerSchoolLabel = string.Empty;
        public int HOSTSchools_ID = 0;
        public int SUMMERSchools_ID = 0;
        public string DistrictNumber = string.Empty;
        public string District = string.Empty;      // LEGACY
        /// <summary>
        /// Defaults to true, so a SchoolData built without a lookup counts as in-district.
        /// </summary>
        public bool IsInDistrict = true;
        public string FoodServicesCode = string.Empty;
        
        public string Address = string.Empty;
        public string City = string.Empty;
        public string County = string.Empty;
        public string State = string.Empty;
        public string Country = string.Empty;
        public string ZIPCode = string.Empty;
        public string Telephone = string.Empty;
        public string Fax = string.Empty;

        public string SchlType = string.Empty;
        public int SchoolTypes_ID = 0;
        /// <summary>
        /// GetSchool does not fill this field, so it stays empty on looked-up records.
        /// </summary>
        public string SchoolType = string.Empty;
        public string SchoolTypeDescription = string.Empty;
        public bool IsHighSchool = false;
        public bool IsMiddleSchool = false;
        public bool IsElementarySchool = false;
        public int TargetSchools_ID = 0;
        public string ShortName = string.Empty;
        public string StateFinanceCode = string.Empty;

        /// <summary>
        /// The lookups in this layer only ever set 1.
        /// </summary>
        public int RcdState = 1;    // Record State: = is_Deleted(-1), is_Inserted(0), or is_Unchanged(1)
       
        /// <summary>
        /// Readonly fields can be set only by their initializers or a constructor, so a caller
        /// cannot change the audit values afterwards.
        /// </summary>
        public readonly bool IsDeletable = true;

        public readonly int ModToken = 0;               // Used for Simultaneous Update concurrency control.
        /// <summary>
        /// The initializer runs before either constructor body. The parameterless constructor
        /// therefore keeps the creation time, while ModDt and DelDt stay at DateTime.MinValue.
        /// </summary>
        public readonly DateTime AddDt = DateTime.Now;
        public readonly string AddByWhom = string.Empty;
        public readonly DateTime ModDt;
        public readonly string ModByWhom = string.Empty;
        public readonly DateTime DelDt;
        public readonly string DelByWhom = string.Empty;

		/// <summary>
		/// Constructor for setting the fields of the class.
		/// </summary>
		/// <param name="pSchools_ID"></param>
		/// <param name="pAddDt"></param>
		/// <param name="pAddByWhom"></param>
		/// <param name="pModDt"></param>
		/// <param name="pModByWhom"></param>
		/// <param name="pDelDt"></param>
		/// <param name="pDelByWhom"></param>
		/// <param name="pModToken"></param>
		/// <param name="pIsDeletable"></param>
        public SchoolData(
            int pSchools_ID,
            DateTime pAddDt, string pAddByWhom, 
            DateTime pModDt, string pModByWhom, DateTime pDelDt, string pDelByWhom, 
            int pModToken, bool pIsDeletable
            )
		{
            // Set the field variables.
			ID = pSchools_ID;
			// These assignments replace the initializer values with whatever the caller passes,
			// including empty strings.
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
		/// Constructor.
		/// <para>Allows you to set fields assigned inside the constructor.</para>
		/// </summary>
		public SchoolData()
		{
			// The parameterless constructor stamps the current Windows account as both adder and
			// modifier. The other constructor takes these values from its arguments.
			AddByWhom = WindowsIdentity.GetCurrent().Name;
			ModByWhom = WindowsIdentity.GetCurrent().Name;
		}
    } // END class SchoolData
} // END namespace
