/*
 * Reads course records for the business layer through stored procedures, using a database object
 * obtained from the base class, and refuses every write operation. The many query overloads only
 * normalize their arguments. They wrap a single type code in a one-element array, default the
 * summer flag to false and, for current-year calls, default the year to an empty string. They then
 * funnel into GetAllCourses(string[], bool) or GetAllCoursesByCourseYear(string[], string, bool).
 * The query methods return the procedure's DataSet as it comes back, while GetCourse copies the
 * first row into a CourseData. Trace output goes through Debug.WriteLineIf, so it appears only in
 * builds that define DEBUG.
 */
using System;
using System.Data;
using System.Security.Principal;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using TALNENOR.DOT.Validation;

namespace TALNENOR.Model
{
    /// <summary>
    /// Course business class to read course data
    /// </summary>
    public class Course : BusinessObjectBase, ICourse
    {
        /// <summary>
        /// Version string that both constructors pass to BusinessObjectBase, together with the
        /// class name and the trace switch name; the second constructor also passes a connection
        /// key.
        /// </summary>
        private const string _ObjectVersion = "1.0";

				/// <summary>
				/// Default constructor
				/// </summary>
        public Course()
            : base("Course", _ObjectVersion, "TALNENOR.Model.Switch")
        { }

				/// <summary>
				/// Constructor that accepts a database connection key
				/// </summary>
				/// <param name="pDBConnectionKey"></param>
				public Course(string pDBConnectionKey)
            : base("Course", _ObjectVersion, "TALNENOR.Model.Switch", pDBConnectionKey)
        { }

        //***************************************
        //*** GET ALL COURSES (CURRENT SESSION)
        //***************************************
        public DataSet GetAllCourses()
        {
            // One element holding an empty string rather than a zero-length array, so the array
            // path always receives at least one element to read.
            string[] TypeArray = { "" };
            return GetAllCourses(TypeArray, false);
        }

        /// <summary>
        /// Wraps one type code in a one-element array and leaves summer courses out.
        /// </summary>
        public DataSet GetAllCourses(string Type)
        {
            string[] TypeArray = { Type };
            return GetAllCourses(TypeArray, false);
        }

        /// <summary>
        /// Same as the array overload with a flag, with summer courses excluded.
        /// </summary>
        public DataSet GetAllCourses(string[] Type)
        {
            return GetAllCourses(Type, false);
        }

        public DataSet GetAllCourses(string Type, bool pIncludeSummerCourses)
        {
            string[] TypeArray = { Type };
            return GetAllCourses(TypeArray, pIncludeSummerCourses);
        }

        //************************************
        //*** GET ALL ONLINE COURSES 
        //************************************
        public DataSet GetAllOnlineCourses()
        {
            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":GetAllCourses()");
            // Run SQL
            DataSet ds = null;
            Database db;
            try
            {
                // EXEC p_GetAllOnlineCourses
                db = GetDatabase();
                // Runs the parameterless procedure and returns every table it produces; no type or
                // year filter is applied on this path.
                ds = db.ExecuteDataSet("p_GetAllOnlineCourses");

                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Table Count = " + ds.Tables.Count.ToString(), ClassName + ":GetAllCourses()");
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Table[0] Row Count = " + ds.Tables[0].Rows.Count.ToString(), ClassName + ":GetAllCourses()");
            }
            catch (Exception ex)
            {
                // After logging, the Enterprise Library policy named by DefaultExceptionPolicyName
                // decides the outcome. A true result rethrows with the original stack. A false one
                // swallows the error, and the method returns ds, which is normally still null, so
                // callers must allow for a null result.
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, ClassName + ":GetAllCourses()");
                // If exceptions are handled by the caller - throw the exception back to the caller.  Else eat the exception.
                if (ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName)) throw;
            }
            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", ClassName + ":GetAllCourses()");
            return ds;
        }
        //************************************
        //*** GET ALL COURSES (CURRENT COURSE YEAR)
        //************************************
        public DataSet GetAllCoursesForCurrentCourseYear(string Type)
        {
            // The current-year overloads differ from the by-year ones only in passing an empty
            // CourseYear to the procedure.
            string[] TypeArray = { Type };
            return GetAllCoursesByCourseYear(TypeArray, "", false);
        }
        public DataSet GetAllCoursesForCurrentCourseYear(string[] Type)
        {
            return GetAllCoursesByCourseYear(Type, "", false);
        }
        //************************************
        //*** GET ALL COURSES (Requested Year)
        //************************************
        public DataSet GetAllCoursesByCourseYear(string Type, string CourseYear)
        {
            // A comma inside Type is not split here. The whole string becomes one element and
            // reaches the procedure's first parameter unchanged.
            string[] TypeArray = { Type };
            return GetAllCoursesByCourseYear(TypeArray, CourseYear, false);
        }
        public DataSet GetAllCoursesByCourseYear(string[] Type, string CourseYear)
        {
            return GetAllCoursesByCourseYear(Type, CourseYear, false);
        }
        //************************************
        //*** GET ALL COURSES (CURRENT school year)
        //************************************
        public DataSet GetAllOnlineCoursesForCurrentCourseYear()
        {
            // Online courses are selected here by the single type code "O" through the year-based
            // procedure, not through p_GetAllOnlineCourses.
            string[] TypeArray = { "O" };
            return GetAllCoursesByCourseYear(TypeArray, "", false);
        }
        //************************************
        //*** GET ALL COURSES (Requested Year)
        //************************************
        public DataSet GetAllOnlineCoursesByCourseYear(string CourseYear)
        {
            string[] TypeArray = { "O" };
            return GetAllCoursesByCourseYear(TypeArray, CourseYear, false);
        }
        /// <summary>
        /// The only single-type overload in the year family that lets the caller choose whether
        /// summer courses are included.
        /// </summary>
        public DataSet GetAllCoursesByCourseYear(string Type, string CourseYear, bool pIncludeSummerCourses)
        {
            string[] TypeArray = { Type };
            return GetAllCoursesByCourseYear(TypeArray, CourseYear, pIncludeSummerCourses);
        }
        public DataSet GetAllCourses( string[] Type, bool pIncludeSummerCourses)
        {
            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":GetAllCourses()");
            ValidationUtils.ArgumentConditionTrue(Type.Length <= 200, "Type", "Type string max length is 200!");
            throw new NotImplementedException("Get all Courses has not been implemented yet.");
        }
        //************************************
        //*** GET ALL COURSES (Requested Year)
        //************************************
        public DataSet GetAllCoursesByCourseYear( string[] Type, string CourseYear, bool pIncludeSummerCourses)
        {
            // Every year-based overload ends here. Type must be non-null with at least one
            // element, because Length and Type[0] are read. CourseYear must be non-null because
            // its Length is read. These checks run before the try block, so a failure in them is
            // not logged by the catch below.
            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":GetAllCourses()");
            ValidationUtils.ArgumentConditionTrue(Type.Length <= 200, "Type", "Type string array element max length is 200!");
            // Nine characters fits a span such as "2008-2009": four digits, a hyphen and four
            // digits.
            ValidationUtils.ArgumentConditionTrue(CourseYear.Length <= 9, "CourseYear", "CourseYear string max length is 9! Example: 2008-2009");
            // Run SQL
            DataSet ds = null;
            
            try
            {
                Database db = GetDatabase();
                
                // The procedure takes a single code in its first parameter and a list in its
                // third. For example, {"O"} with "2008-2009" sends ("O", "2008-2009", "", false).
                // A two-element array {"A","B"} sends ("", "2008-2009", "A,B", false), with the
                // codes joined by commas and no spaces.
                if (Type.Length > 1)
                {
                    System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "Calling: Exec p_GetAllCoursesByYear '', '" + CourseYear + "', '" + string.Join(",", Type) + "', " + pIncludeSummerCourses.ToString(), ClassName + ":GetAllCourses()");
                    ds = db.ExecuteDataSet("p_GetAllCoursesByYear", "", CourseYear, string.Join(",", Type), pIncludeSummerCourses);
                }
                else
                {
                    System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "Calling: Exec p_GetAllCoursesByYear '" + Type[0] + "', '" + CourseYear + "', '', " + pIncludeSummerCourses.ToString(), ClassName + ":GetAllCourses()");
                    ds = db.ExecuteDataSet("p_GetAllCoursesByYear", Type[0], CourseYear, "", pIncludeSummerCourses);
                }
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Table Count = " + ds.Tables.Count.ToString(), ClassName + ":GetAllCourses()");
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Table[0] Row Count = " + ds.Tables[0].Rows.Count.ToString(), ClassName + ":GetAllCourses()");

            }
            catch (Exception ex)
            {
                // Unlike GetAllOnlineCourses, this method always rethrows after logging and does
                // not consult the exception policy, so every database or conversion failure
                // reaches the caller with its original stack.
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, ClassName + ":GetAllCourses()");
                throw;
            }
            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", ClassName + ":GetAllCourses()");
            return ds;
        }
        //**************************************
        //***     GET COURSE INFORMATION
        //**************************************
        public CourseData GetCourse(int pCourseID)
        {
            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":GetCourse()");
            DataSet ds = null;
            CourseData Result = null;
            try
            {
                // The course ID is the procedure's only parameter.
                ds = GetDatabase().ExecuteDataSet("p_GetCourse", pCourseID);
                
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Table Count = " + ds.Tables.Count.ToString(), ClassName + ":GetCourse()");
                // The message argument reads Tables[0] while it is built, before WriteLineIf tests
                // the switch, so the table-count check guards it against an index error on an
                // empty result.
                if (ds.Tables.Count > 0) System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Table[0] Row Count = " + ds.Tables[0].Rows.Count.ToString(), ClassName + ":GetCourse()");
                // No table or no row means nothing matched, and null is returned instead of an
                // empty CourseData. Returning here skips the exit trace at the end. When several
                // rows come back, only the first is used.
                if (ds.Tables.Count <= 0) return null;
                if (ds.Tables[0].Rows.Count <= 0) return null;
                // Dummy variable init - Overridden by actual data next
                int Courses_ID = 0; DateTime AddDt = DateTime.Now; string AddByWhom = ""; DateTime ModDt = DateTime.Now; string ModByWhom = ""; DateTime DelDt = DateTime.Now; string DelByWhom = ""; int ModToken = 0; bool IsDeletable = false;
                // Only the ID comes from the row. The audit arguments stay placeholders, so the
                // three dates become the time of this call, the by-whom fields stay empty,
                // ModToken is 0 and IsDeletable is false. Convert.ToInt32 throws on DBNull, so
                // Courses_ID must hold a value.
                Courses_ID = Convert.ToInt32(ds.Tables[0].Rows[0]["Courses_ID"]);    // ID
                Result = new CourseData(Courses_ID, AddDt, AddByWhom, ModDt, ModByWhom, DelDt, DelByWhom, ModToken, IsDeletable);	// Fills in system variables
                // String columns go through ToString, so a DBNull reads as an empty string rather
                // than failing.
                Result.CourseNum = ds.Tables[0].Rows[0]["CourseNum"].ToString();
                Result.Title = ds.Tables[0].Rows[0]["Title"].ToString();
                Result.LongTitle = ds.Tables[0].Rows[0]["LongTitle"].ToString();

                // The Abrv field is filled from the CourseAbrv column, not from a column named
                // Abrv.
                Result.Abrv = ds.Tables[0].Rows[0]["CourseAbrv"].ToString();

                Result.RcdState = 1;        // Mark as unchanged
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, ClassName + ":GetCourse()");
                throw;
            }
            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", ClassName + ":GetCourse()");
            return Result;
        }

        //**************************************
        //***     UPDATE COURSE
        //**************************************
        public void UpdateCourse(CourseData pCourseData)
        {
						// Always throws, so course records are read-only through this class.
						throw new NotSupportedException("Update of schools isn't supported because the data authority is SIS.");
        }

        //**************************************
        //***     ADD COURSE
        //**************************************
        /// <summary>
        /// AddCourse - Passes the course on to UpdateCourse
        /// </summary>
        /// <param name="pCourseData"></param>
        public void AddCourse(CourseData pCourseData)
        {
						// Forwards to UpdateCourse, so adding fails with the same
						// NotSupportedException.
						UpdateCourse(pCourseData);
        }

        //**************************************
        //***    DELETE COURSE
        //**************************************
        /// <summary>
        /// DeleteCourse.
        /// </summary>
        /// <param name="CourseID"></param>
        public void DeleteCourse(int CourseID)
        {
						// Delete, undelete and purge each throw NotSupportedException before any
						// database access.
						throw new NotSupportedException("Delete of schools isn't supported because the data authority is SIS.");
        }

        //**************************************
        //***    UNDELETE COURSE
        //**************************************
        /// <summary>
        /// UnDeleteCourse
        /// </summary>
        /// <param name="pCourseID"></param>
        public void UnDeleteCourse(int pCourseID)
        {
						throw new NotSupportedException("Undelete of schools isn't supported because the data authority is SIS.");
        }
        //*************************************
        //***    PURGE
        //*************************************
        /// <summary>
        /// PurgeCourses.
        /// </summary>
        public void PurgeCourses()
        {
						throw new NotSupportedException("Purge of schools isn't supported because the data authority is SIS.");
        }
    }
}
