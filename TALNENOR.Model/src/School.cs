/*
 * Reads school records through stored procedures and refuses every write operation. The public
 * query overloads normalize their input and funnel into two cores: GetAllSchools(string[], bool),
 * which calls p_GetAllSchools, and GetAllSchoolsBySchoolYear(string[], string, bool), which calls
 * p_GetAllSchoolsByYear. The string overloads that split on commas turn "MDDL,SRHI" into two
 * elements, and the cores join multiple elements back with commas, so the procedures see the same
 * text either way. Named helpers fix the type codes SRHI, MDDL and ELEM. GetSchool maps the first
 * row of p_GetSchool into a SchoolData, and GetAllSchoolsInTrial runs a parameterless procedure.
 */
using System;
using System.Data;
using System.Security.Principal;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using TALNENOR.DOT.Validation;
using TALNENOR.DOT;

namespace TALNENOR.Model
{
	/// <summary>
	/// School, a business class to manage school data
	/// </summary>
	public class School : BusinessObjectBase, ISchool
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
		public School() : base("School", _ObjectVersion, "TALNENOR.Model.Switch") {}

		/// <summary>
		/// Constructor that accepts a database connection key
		/// </summary>
		/// <param name="pDBConnectionKey"></param>
		public School(string pDBConnectionKey) : base("School", _ObjectVersion, "TALNENOR.Model.Switch", pDBConnectionKey) {}

        //*** GET ALL SCHOOLS (CURRENT SESSION) ***
        public DataSet GetAllSchools()
        {
            // One empty-string element, so the core's Type[0] read has an element and
            // p_GetAllSchools receives an empty type code.
            string[] TypeArray = { "" };
            return GetAllSchools(TypeArray, false);
        }

        public DataSet GetAllSchools(string Type)
        {
            // Split keeps surrounding spaces, so "MDDL, SRHI" yields "MDDL" and " SRHI", and the
            // core rejoins them to the original text. The procedure therefore receives the same
            // string as without the split. The split matters only for the ten-element limit that
            // the core checks.
            if (Type.Contains(","))
                return GetAllSchools(Type.Split(new char[] { ',' }), false);
            else
            {
                string[] TypeArray = { Type };
                return GetAllSchools(TypeArray, false);
            }
        }

        public DataSet GetAllSchools(string[] Type)
        {
            return GetAllSchools(Type, false);
        }

        public DataSet GetAllSchools(string Type, bool pIncludeSummerSchools)
        {
            // Same comma handling as the one-argument overload, except that the caller chooses
            // whether summer schools are included.
            if (Type.Contains(","))
                return GetAllSchools(Type.Split(new char[] { ',' }), pIncludeSummerSchools);
            else
            {
                string[] TypeArray = { Type };
                return GetAllSchools(TypeArray, pIncludeSummerSchools);
            }
        }




		/// <summary>
		/// Fixed type code helpers: SRHI here, then MDDL and ELEM below, each excluding summer
		/// schools.
		/// </summary>
		public DataSet GetAllHighSchools()
		{
			string[] TypeArray = { "SRHI" };
			return GetAllSchools(TypeArray, false);
		}

		public DataSet GetAllMiddleSchools()
		{
			string[] TypeArray = { "MDDL" };
			return GetAllSchools(TypeArray, false);
		}
		
		public DataSet GetAllElementarySchools()
		{
			string[] TypeArray = { "ELEM" };
			return GetAllSchools(TypeArray, false);
		}

		public DataSet GetAllSecondarySchools()
		{
			// The middle and senior high codes go through the multi-type path and are joined back into "MDDL,SRHI".
			string[] TypeArray = { "MDDL", "SRHI" };
			return GetAllSchools(TypeArray, false);
		}

		//*******************************
		//*** GET ALL SCHOOLS for current SchoolYear ***
		//*******************************
		public DataSet GetAllSchoolsForCurrentSchoolYear(string Type)
		{
			// Same comma split as GetAllSchools(string), but the year core has no element limit.
			// Splitting and rejoining therefore changes nothing that p_GetAllSchoolsByYear
			// receives.
			if (Type.Contains(","))
				return GetAllSchoolsBySchoolYear(Type.Split(new char[] { ',' }), "", false);
			else
			{
				string[] TypeArray = { Type };
				return GetAllSchoolsBySchoolYear(TypeArray, "", false);
			}
		}

		public DataSet GetAllSchoolsForCurrentSchoolYear(string[] Type)
		{
			// An empty SchoolYear is the only thing that separates the current-year calls from the
			// by-year ones.
			return GetAllSchoolsBySchoolYear(Type, "", false);
		}

        //*******************************
        //*** GET ALL SCHOOLS BY SCHOOL YEAR - USES FISCAL YEAR ***
        //*******************************
        public DataSet GetAllSchoolsBySchoolYear(string Type, string SchoolYear)
        {
            // No comma split happens here. The whole string becomes one element and reaches the
            // procedure's first parameter unchanged, which is the same text a split and rejoin
            // would produce.
            string[] TypeArray = { Type };
            return GetAllSchoolsBySchoolYear(TypeArray, SchoolYear, false);
        }
        public DataSet GetAllSchoolsBySchoolYear(string[] Type, string SchoolYear)
        {
            return GetAllSchoolsBySchoolYear(Type, SchoolYear, false);
        }


        //***************************************
        //*** GET ALL HIGH SCHOOLS for current SCHOOLYEAR ***
        //***************************************
        public DataSet GetAllHighSchoolsForCurrentSchoolYear()
        {
            // The ForCurrentSchoolYear helpers pair a fixed code with an empty year, and the
            // BySchoolYear helpers pass the caller's year. Both kinds exclude summer schools.
            string[] TypeArray = { "SRHI" };
            return GetAllSchoolsBySchoolYear(TypeArray, "", false);
        }
        //***********************************
        //*** GET ALL HIGH SCHOOLS BY SCHOOLYEAR (3-10-09) ***
        //***********************************
        public DataSet GetAllHighSchoolsBySchoolYear(string SchoolYear)
        {
            string[] TypeArray = { "SRHI" };
            return GetAllSchoolsBySchoolYear(TypeArray, SchoolYear, false);
        }


        //***************************************
        //*** GET ALL MIDDLE SCHOOLS for current SchoolYear ***
        //***************************************
        public DataSet GetAllMiddleSchoolsForCurrentSchoolYear()
        {
            string[] TypeArray = { "MDDL" };
            return GetAllSchoolsBySchoolYear(TypeArray, "", false);
        }

        //***********************************
        //*** GET ALL MIDDLE SCHOOLS BY SCHOOLYEAR (3-10-09) ***
        //***********************************
        public DataSet GetAllMiddleSchoolsBySchoolYear(string SchoolYear)
        {
            string[] TypeArray = { "MDDL" };
            return GetAllSchoolsBySchoolYear(TypeArray, SchoolYear, false);
        }

        //***********************
        //*** GET ALL ELEMENTARY SCHOOLS for current SchoolYear ***
        //***********************
        public DataSet GetAllElementarySchoolsForCurrentSchoolYear()
        {
            string[] TypeArray = { "ELEM" };
            return GetAllSchoolsBySchoolYear(TypeArray, "", false);
        }

        //***********************
        //*** GET ALL ELEMENTARY SCHOOLS BY SchoolYear ***
        //***********************
        public DataSet GetAllElementarySchoolsBySchoolYear(string SchoolYear)
        {
            string[] TypeArray = { "ELEM" };
            return GetAllSchoolsBySchoolYear(TypeArray, SchoolYear, false);
        }

        //*******************************
        //*** GET ALL SCHOOLS BY SchoolYear ***
        //*******************************
        public DataSet GetAllSchoolsBySchoolYear(string Type, string SchoolYear, bool pIncludeSummerSchools)
        {
            // The only single-type year overload that lets the caller set the summer flag.
            string[] TypeArray = { Type };
            return GetAllSchoolsBySchoolYear(TypeArray, SchoolYear, pIncludeSummerSchools);
        }
        public DataSet GetAllSchools(string[] Type, bool pIncludeSummerSchools)
        {
            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":GetAllSchools()");
            // At most 10 elements are accepted. The check runs before the try block, so a failure
            // in it is neither logged nor passed to the exception policy. Type must also be
            // non-null with at least one element, because Length and Type[0] are read.
            ValidationUtils.ArgumentConditionTrue(Type.Length <= 10, "Type", "Type string array max length is 10!");

            DataSet ds = null;
            try
            {
                Database db = GetDatabase();
                // p_GetAllSchools receives the type text, an empty second argument and the summer
                // flag. A single element is sent as is, and several are comma-joined; for example
                // {"MDDL","SRHI"} becomes "MDDL,SRHI".
                if (Type.Length > 1)
                    ds = db.ExecuteDataSet("p_GetAllSchools", string.Join(",", Type), "", pIncludeSummerSchools);
                else
                    ds = db.ExecuteDataSet("p_GetAllSchools", Type[0], "", pIncludeSummerSchools);

                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Table Count = " + ds.Tables.Count.ToString(), ClassName + ":GetAllSchools()");
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Table[0] Row Count = " + ds.Tables[0].Rows.Count.ToString(), ClassName + ":GetAllSchools()");
            }
            catch (Exception ex)
            {
                // After logging, the policy named by DefaultExceptionPolicyName decides the
                // outcome. A true result rethrows with the original stack. A false one swallows
                // the error, and the method returns ds, normally still null, so callers must allow
                // for a null result.
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, ClassName + ":GetAllSchools()");
                // If exceptions are handled by the caller - throw the exception back to the caller.  Else eat the exception.
                if (ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName)) throw;
            }
            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", ClassName + ":GetAllSchools()");
            return ds;
        }


        /// <summary>
        /// GetAllSchoolsBySchoolYear
        /// </summary>
        /// <param name="Type">Elementary, Middle, High, Vo-Tech</param>
        /// <param name="SchoolYear">School Year - e.g., 2007-2008</param>
        /// <param name="pIncludeSummerSchools">Summer Schools - true|false</param>
        /// <returns>Dataset includes Schools_ID, SchoolAbrv, SchoolNum, CAMNum, FoodServicesCode, Longname, IncludeSummerSchools, IS_SummerSchool, SUMMERSchools_ID, HostSchools_ID, SummerSchool_Label</returns>
        public DataSet GetAllSchoolsBySchoolYear(string[] Type, string SchoolYear, bool pIncludeSummerSchools)
        {
            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":GetAllSchoolsBySchoolYear()");
            // Type is checked with ArgumentNotNull before its Length is read. SchoolYear must be
            // non-null because its Length is read on the next line. Both checks run before any
            // database work.
            ValidationUtils.ArgumentNotNull(Type, "Type");
            // Nine characters fits a span such as "2007-2008": four digits, a hyphen and four
            // digits.
            ValidationUtils.ArgumentConditionTrue(SchoolYear.Length <= 9, "SchoolYear", "SchoolYear string max length is 9! Example: 2008-2009");
            // Run SQL
            DataSet ds = null;
            try
            {
                Database db = GetDatabase();
                // Unlike the course query, the type text always goes in the first parameter and
                // the third stays empty. The two branches differ only in joining several elements
                // with commas, so {"ELEM"} and "2007-2008" send ("ELEM", "2007-2008", "", false).
                if (Type.Length > 1)
                {
                    System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "Calling: Exec p_GetAllSchoolsByYear '" + string.Join(",", Type) + "', '" + SchoolYear + "', '', " + pIncludeSummerSchools.ToString(), ClassName + ":GetAllSchoolsBySchoolYear()");
                    ds = db.ExecuteDataSet("p_GetAllSchoolsByYear", string.Join(",", Type), SchoolYear, "", pIncludeSummerSchools);
                }
                else
                {
                    System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "Calling: Exec p_GetAllSchoolsByYear '" + Type[0] + "', '" + SchoolYear + "', '', " + pIncludeSummerSchools.ToString(), ClassName + ":GetAllSchoolsBySchoolYear()");
                    ds = db.ExecuteDataSet("p_GetAllSchoolsByYear", Type[0], SchoolYear, "", pIncludeSummerSchools);
                }
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Table Count = " + ds.Tables.Count.ToString(), ClassName + ":GetAllSchoolsBySchoolYear()");
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Table[0] Row Count = " + ds.Tables[0].Rows.Count.ToString(), ClassName + ":GetAllSchoolsBySchoolYear()");

            }
            catch (Exception ex)
            {
                // This method always rethrows after logging and does not use the exception policy
                // that GetAllSchools consults, so failures here always reach the caller.
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, ClassName + ":GetAllSchoolsBySchoolYear()");
                throw;
            }
            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", ClassName + ":GetAllSchoolsBySchoolYear()");
            return ds;
        }

        // ****** In Trial ***********
        public DataSet GetAllSchoolsInTrial()
        {
            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":GetAllSchoolsInTrial()");
            // Run SQL
            DataSet ds = null;
            try
            {
                Database db = GetDatabase();
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "Calling: Exec p_GetAllSchoolsInTrial ", ClassName + ":GetAllSchoolsInTrial()");
                // Runs a parameterless procedure and returns its DataSet as is. Which schools are
                // selected is decided entirely by the procedure.
                ds = db.ExecuteDataSet("p_GetAllSchoolsInTrial");
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Table Count = " + ds.Tables.Count.ToString(), ClassName + ":GetAllSchoolsInTrial()");
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceInfo, "Table[0] Row Count = " + ds.Tables[0].Rows.Count.ToString(), ClassName + ":GetAllSchoolsInTrial()");

            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, ClassName + ":GetAllSchoolsInTrial()");
                throw;
            }
            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", ClassName + ":GetAllSchoolsInTrial()");
            return ds;
        }

        /// <summary>
        /// Gets the current school info and returns it as a SchoolData object
        /// </summary>
        /// <param name="pSchoolID"></param>
        /// <returns>SchoolData populated with current data about the school requested</returns>
        public SchoolData GetSchool(int pSchoolID)
        {
            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "-->", ClassName + ":GetSchool()");
            DataSet ds = null;
            SchoolData Result = null;
            try
            {
                // The school ID is the procedure's only parameter.
                ds = GetDatabase().ExecuteDataSet("p_GetSchool", pSchoolID);

                System.Diagnostics.Debug.WriteLineIf(
                    TheSwitch.TraceInfo,
                    "Table Count = " + ds.Tables.Count.ToString(),
                    ClassName + ":GetSchool()"
                );
                // The message argument reads Tables[0] while it is built, before WriteLineIf tests
                // the switch, so the table-count check guards it against an index error on an
                // empty result.
                if (ds.Tables.Count > 0) System.Diagnostics.Debug.WriteLineIf(
                    TheSwitch.TraceInfo,
                    "Table[0] Row Count = " + ds.Tables[0].Rows.Count.ToString(),
                    ClassName + ":GetSchool()"
                );
                // No table or no row yields null, and returning here skips the exit trace at the
                // end. When several rows come back, only the first is used.
                if (ds.Tables.Count <= 0) return null;
                if (ds.Tables[0].Rows.Count <= 0) return null;

                // Dummy variable init - Overridden by actual data next
                int Schools_ID = 0;
                // These placeholders go straight into SchoolData's readonly audit fields. The
                // three dates become the time of this call, the by-whom strings are empty,
                // ModToken is 0 and IsDeletable is false, whatever the database holds.
                DateTime AddDt = DateTime.Now;
                string AddByWhom = "";
                DateTime ModDt = DateTime.Now;
                string ModByWhom = "";
                DateTime DelDt = DateTime.Now;
                string DelByWhom = "";
                int ModToken = 0;
                bool IsDeletable = false;
                // Pass Core Data into the BusinessObject that is returned.
                Schools_ID = Convert.ToInt32(ds.Tables[0].Rows[0]["Schools_ID"]);   // ID
                // Only the ID is read before construction. Every other value is a public field,
                // filled one by one from the same first row below.
                Result = new SchoolData(Schools_ID, AddDt, AddByWhom, ModDt, ModByWhom, DelDt, DelByWhom, ModToken, IsDeletable);	// Fills in system variables
                Result.SchoolNum = ds.Tables[0].Rows[0]["SchoolNum"].ToString();
                Result.Name = ds.Tables[0].Rows[0]["SchoolName"].ToString();
                Result.Abrv = ds.Tables[0].Rows[0]["SchoolAbrv"].ToString();
                Result.CAMNumber = ds.Tables[0].Rows[0]["CAMNumber"].ToString();

                // This column is converted through its string form, so it must read as "True" or
                // "False" in any letter case. A DBNull becomes an empty string, and
                // Convert.ToBoolean then throws FormatException.
                Result.IsSummerSchool = Convert.ToBoolean(ds.Tables[0].Rows[0]["IS_SummerSchool"].ToString());
                Result.SummerSchoolLabel = ds.Tables[0].Rows[0]["SummerSchool_Label"].ToString();
                // Integer and boolean columns are converted from the raw value, which throws on
                // DBNull, so HostSchools_ID, SummerSchools_ID and the other columns read this way
                // must hold values. String columns read DBNull as an empty string.
                Result.HOSTSchools_ID = Convert.ToInt32(ds.Tables[0].Rows[0]["HostSchools_ID"]);
                Result.SUMMERSchools_ID = Convert.ToInt32(ds.Tables[0].Rows[0]["SummerSchools_ID"]);
                Result.DistrictNumber = ds.Tables[0].Rows[0]["DistrictNumber"].ToString();
                Result.District = ds.Tables[0].Rows[0]["District"].ToString(); //LEGACY
                Result.IsInDistrict = Convert.ToBoolean(ds.Tables[0].Rows[0]["Is_In_District"]);
                Result.FoodServicesCode = ds.Tables[0].Rows[0]["FoodServicesCode"].ToString();

                Result.Address = ds.Tables[0].Rows[0]["Address"].ToString();
                Result.City = ds.Tables[0].Rows[0]["City"].ToString();
                Result.State = ds.Tables[0].Rows[0]["State"].ToString();
                Result.Country = ds.Tables[0].Rows[0]["Country"].ToString();
                Result.County = ds.Tables[0].Rows[0]["County"].ToString();
                Result.ZIPCode = ds.Tables[0].Rows[0]["ZIPCode"].ToString();
                Result.Telephone = ds.Tables[0].Rows[0]["Telephone"].ToString();
                // The Fax field is filled from the FaxNum column, and the Name field above from
                // SchoolName.
                Result.Fax = ds.Tables[0].Rows[0]["FaxNum"].ToString();

                Result.SchlType = ds.Tables[0].Rows[0]["SchlType"].ToString();
                Result.SchoolTypes_ID = Convert.ToInt32(ds.Tables[0].Rows[0]["SchoolTypes_ID"]);
                Result.SchoolTypeDescription = ds.Tables[0].Rows[0]["SchoolTypeDesc"].ToString();
                // The three level flags are copied independently, and nothing here requires
                // exactly one of them to be true.
                Result.IsHighSchool = Convert.ToBoolean(ds.Tables[0].Rows[0]["Is_High_School"]);
                Result.IsMiddleSchool = Convert.ToBoolean(ds.Tables[0].Rows[0]["Is_Middle_School"]);
                Result.IsElementarySchool = Convert.ToBoolean(ds.Tables[0].Rows[0]["Is_Elementary_School"]);
                Result.TargetSchools_ID = Convert.ToInt32(ds.Tables[0].Rows[0]["TargetSchools_ID"]);
                Result.ShortName = ds.Tables[0].Rows[0]["ShortName"].ToString();
                Result.StateFinanceCode = ds.Tables[0].Rows[0]["StateFinanceCode"].ToString();

                Result.RcdState = 1;        // Mark as unchanged
            }
            catch (Exception ex)
            {
                // Rethrows after logging, so a missing column or a failed conversion in the
                // mapping above reaches the caller with its original stack.
                System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceError, ex.Message, ClassName + ":GetSchool()");
                throw;
            }
            System.Diagnostics.Debug.WriteLineIf(TheSwitch.TraceVerbose, "<--", ClassName + ":GetSchool()");
            return Result;
        }

        /// <summary>
        /// UpdateSchool
        /// </summary>
        /// <param name="pSchoolData"></param>
        public void UpdateSchool(SchoolData pSchoolData)
        {
						// Always throws, so school records are read-only through this class.
						throw new NotSupportedException("Update of schools isn't supported because the data authority is SASI.");
        }

        /// <summary>
        /// AddSchool
        /// </summary>
        /// <param name="pSchoolData"></param>
        public void AddSchool(SchoolData pSchoolData)
        {
						// Forwards to UpdateSchool, so adding fails with the same
						// NotSupportedException.
						UpdateSchool(pSchoolData);
        }

        /// <summary>
        /// DeleteSchool
        /// </summary>
        /// <param name="SchoolID"></param>
        public void DeleteSchool(int SchoolID)
        {
						// Delete, undelete and purge each throw NotSupportedException before any
						// database access.
						throw new NotSupportedException("Delete of schools isn't supported because the data authority is SASI.");
        }

        /// <summary>
        /// UnDeleteSchool
        /// </summary>
        /// <param name="pSchoolID"></param>
        public void UnDeleteSchool(int pSchoolID)
        {
						throw new NotSupportedException("Undelete of schools isn't supported because the data authority is SASI.");
        }

        /// <summary>
        /// PurgeSchools.
        /// </summary>
        public void PurgeSchools()
        {
            throw new NotSupportedException("Purge of schools isn't supported because the data authority is SIS.");
        }
    } // END CLASS School
} // END NAMESPACE
