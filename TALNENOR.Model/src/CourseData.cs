using System;
using System.Security.Principal;

namespace TALNENOR.Model
{
    /// <summary>
    /// CourseData, class used for holding Course data
    /// </summary>
    public class CourseData
    {
        /// <summary>
        /// Both constructors overwrite this default. The parameterized one sets it from its first
        /// argument.
        /// </summary>
        public int ID = 0;                            // Optional, this is set by the database on select. Set it and it is ignored.
        public string CourseNum = string.Empty;
        public string Abrv = string.Empty;
        public string Title = string.Empty;
        public string LongTitle = string.Empty;
        public int RcdState = 1;
        /// <summary>
        /// Readonly fields can be set only by their initializers or a constructor. After
        /// construction, only the non-readonly fields can change.
        /// </summary>
        public readonly bool IsDeletable = true;
        public readonly int ModToken = 0;           // Used for Simultaneous Update concurrency control.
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
        /// <param name="pCourses_ID"></param>
        /// <param name="pAddDt"></param>
        /// <param name="pAddByWhom"></param>
        /// <param name="pModDt"></param>
        /// <param name="pModByWhom"></param>
        /// <param name="pDelDt"></param>
        /// <param name="pDelByWhom"></param>
        /// <param name="pModToken"></param>
        /// <param name="pIsDeletable"></param>
        public CourseData(int pCourses_ID, DateTime pAddDt, string pAddByWhom,
                           DateTime pModDt, string pModByWhom, DateTime pDelDt, string pDelByWhom,
                           int pModToken, bool pIsDeletable)
        {
            // Set the field variables.
            ID = pCourses_ID;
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
        public CourseData()
        {
            // The parameterless constructor stamps the current Windows account as both adder and
            // modifier. The other constructor takes these values from its arguments.
            AddByWhom = WindowsIdentity.GetCurrent().Name;
            ModByWhom = WindowsIdentity.GetCurrent().Name;
        }
    } // END class CourseData
} // END namespace
