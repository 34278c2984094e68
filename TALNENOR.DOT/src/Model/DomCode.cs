/*
 * Reads and maintains four kinds of lookup records (general codes, cities, states and countries)
 * by calling one stored procedure per operation through an Enterprise Library Database, passing
 * the current Windows account name on every call. List methods return the raw DataSet,
 * single-record methods copy the first row into a typed data object, and the write methods return
 * nothing. Each worker method follows one pattern: trace entry, optional argument checks, get a
 * Database, execute, trace exit, and hand exceptions to ExceptionPolicy, which decides whether
 * they are rethrown. After an update, callers must read FieldErrors, because validation failures
 * and SQL error 50000 end the call without an exception.
 */
using System;
using System.Diagnostics;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

using TALNENOR.DOT;
using TALNENOR.DOT.Model;
using TALNENOR.DOT.Util.Database;
using TALNENOR.DOT.Validation;


using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Microsoft.Practices.EnterpriseLibrary.Logging;


namespace TALNENOR.DOT.Model
{
    // DomCode data access
    public class DomCode : BusinessObjectBase, IDomCode
    {
        #region Constructors
        /// <summary>
        /// Passes the entity name "DomCode", a version string and a trace switch name to
        /// BusinessObjectBase. The trace calls below test TheSwitch and print ClassName, both
        /// inherited from the base, so how much tracing appears depends on that switch and not on
        /// anything set in this class.
        /// </summary>
        public DomCode() : base("DomCode", "1.1", "TALNENOR.DOT.Model.DomCode.Switch") {}
        /// <summary>
        /// This constructor gives the base class an explicit connection name instead of the
        /// default one.
        /// </summary>
        public DomCode(string pDBConnectionKey) : base("DomCode", "1.1", "TALNENOR.DOT.Model.DomCode.Switch", pDBConnectionKey) { }
        #endregion

        #region public DataSet GetAllDomCodes()
        /// <summary>
        /// Shortest overload: no type filter, no search text, and pShowAll false. Empty strings are
        /// passed rather than null because the full overload reads SearchFor.Length, which throws
        /// NullReferenceException on null.
        /// </summary>
        public DataSet GetAllDomCodes()
        {
            return GetAllDomCodes("", "", false);
        }
        #endregion

        #region public DataSet GetAllDomCodes(string pType)
        /// <summary>
        /// Filters by type only; the search text stays empty and pShowAll stays false, the same
        /// values the parameterless overload uses.
        /// </summary>
        public DataSet GetAllDomCodes(string pType)
        {
            return GetAllDomCodes(pType, "", false);
        }
        #endregion

        #region public DataSet GetAllDomCodes(string pType, string SearchFor)
        /// <summary>
        /// Forwards with pShowAll false. A null SearchFor gets a NullReferenceException from the
        /// length check in the full overload, before any database work starts.
        /// </summary>
        public DataSet GetAllDomCodes(string pType, string SearchFor)
        {
            return GetAllDomCodes(pType, SearchFor, false);
        }
        #endregion

        #region public DataSet GetAllDomCodes(string pType, string SearchFor, bool pShowAll)
        /// <summary>
        /// All four DomCode list overloads end here. The arguments reach p_GetAllDomCodes in the
        /// order type, search text, Windows account name, show-all flag, and the resulting DataSet
        /// is returned as it came back, so its columns and rows are whatever the procedure
        /// produces.
        /// </summary>
        public DataSet GetAllDomCodes(string pType, string SearchFor, bool pShowAll)
        {
            // Debug.WriteLineIf carries the Conditional("DEBUG") attribute, so when DEBUG is not
            // defined these trace calls and the string building in their arguments disappear; in
            // debug builds the argument strings are built before the switch level is tested.
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "-->", this.ClassName + ":GetAllDomCodes()");

            // Check validity of parameters
            ValidationUtils.ArgumentConditionTrue(SearchFor.Length <= 100, "SearchFor", "SearchFor string max length is 100!");

            // The 100-character limit on the search text is checked just above, outside the try
            // block, so its outcome never reaches the exception policy below. DS stays null when
            // the procedure call fails and the policy does not ask for a rethrow, and that null is
            // what the caller then gets.
            DataSet DS = null;
            // Call the sproc
            try
            {
                // These two lines only report the switch level and the connection key in effect;
                // they have no effect on the query.
                Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "this.TheSwitch= " + TheSwitch.Level.ToString(), this.ClassName + ":GetAllDomCodes()");
                Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "DBConnectionKey= " + DBConnectionKey, this.ClassName + ":GetAllDomCodes()");

                // GetDatabase() is called without a key here, as in every DomCode method except
                // HideShowDomCode. These calls therefore depend on the connection the base class
                // resolves, while the City, State and Country methods pass the fixed key
                // "TALNENOR.DBConn".
                Database db = GetDatabase();

                // ExecuteDataSet with a procedure name and a value list discovers the procedure's
                // parameters and assigns the values by position. This argument order must match
                // the parameter order of p_GetAllDomCodes; adding or reordering a parameter on
                // either side shifts every value after it.
                DS = db.ExecuteDataSet("p_GetAllDomCodes", pType, SearchFor, WindowsIdentity.GetCurrent().Name, pShowAll);

                // Counts are logged at Info level, one step below the Verbose entry and exit
                // markers. A switch set to Info therefore shows result sizes without the call
                // boundaries.
                Debug.WriteLineIf(this.TheSwitch.TraceInfo, "Table Count = " + DS.Tables.Count.ToString(), this.ClassName + ":GetAllDomCodes()");
                Debug.WriteLineIf(this.TheSwitch.TraceInfo, "Table[0] Row Count = " + DS.Tables[0].Rows.Count.ToString(), this.ClassName + ":GetAllDomCodes()");
            }
            catch (Exception ex)
            {
                // Any failure, including a database or connection error, is traced at Error level
                // first and then passed to the policy named by DefaultExceptionPolicyName.
                Debug.WriteLineIf(this.TheSwitch.TraceError, ex.Message, this.ClassName + ":GetAllDomCodes()");
                // HandleException returns true when the configured policy asks for the original
                // exception to be rethrown, and the bare throw below keeps its original stack
                // trace. When it returns false, the exception is swallowed and the method carries
                // on to return DS.
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow) // Rethrow the exception
                    throw;
            }
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "<--", this.ClassName + ":GetAllDomCodes()");
            // Callers receive null when the call failed before DS was assigned and the policy
            // swallowed the error, so they need a null check before reading Tables.
            return DS;
        }
        #endregion

        #region public DomCodeData GetDomCode( int pDomCodeID )
        // Retrieve DomCode record
        public DomCodeData GetDomCode(int pDomCodeID)
        {
            // Reads one DomCode through p_GetDomCode, passing the ID and the Windows account name.
            // Only the first row of the first table is copied into a DomCodeData, and any further
            // rows are ignored. No range check is made on pDomCodeID before the call.
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "-->", this.ClassName + ":GetDomCode()");

            DataSet DS = null;
            // retDomCode is assigned only after every field has been copied. A conversion failure
            // part way through therefore leaves it null, and if the policy swallows that exception
            // the method returns null rather than a half-filled object.
            DomCodeData retDomCode = null;

            try
            {
                Database db = GetDatabase();

                DS = db.ExecuteDataSet("p_GetDomCode", pDomCodeID, WindowsIdentity.GetCurrent().Name);

                Debug.WriteLineIf(this.TheSwitch.TraceInfo, "Table Count = " + DS.Tables.Count.ToString(), this.ClassName + ":GetDomCode()");
                // Tables.Count is tested before Tables[0] is read because, in debug builds, the
                // message string is built before WriteLineIf looks at the switch, and an empty
                // DataSet would otherwise throw here.
                if (DS.Tables.Count > 0) Debug.WriteLineIf(this.TheSwitch.TraceInfo, "Table[0] Row Count = " + DS.Tables[0].Rows.Count.ToString(), this.ClassName + ":GetDomCode()");

                // If we did not get back a record set
                if (DS.Tables.Count < 1 || DS.Tables[0].Rows.Count < 1)
                    return null;

                // An empty result (no table, or a table with no rows) has already returned null
                // above, straight from inside the try, so the exit trace is not written in that
                // case. The audit values start at the current local time and empty strings, and
                // these defaults stay in place for any column that is null.
                DateTime AddDt = System.DateTime.Now;
                string AddByWhom = "";
                DateTime ModDt = System.DateTime.Now;
                string ModByWhom = "";
                DateTime DelDt = System.DateTime.Now;
                string DelByWhom = "";
                int ModToken = 0;

                // DatabaseUtils.IsNull guards each audit column before conversion, because
                // Convert.ToDateTime cannot convert DBNull.Value. Example: a row whose DelDt is
                // null leaves DelDt at the time of this call, so by value alone a caller cannot
                // tell a null DelDt from a stored one.
                if (!DatabaseUtils.IsNull(DS.Tables[0].Rows[0]["AddDt"])) AddDt = Convert.ToDateTime(DS.Tables[0].Rows[0]["AddDt"]);
                if (!DatabaseUtils.IsNull(DS.Tables[0].Rows[0]["AddByWhom"])) AddByWhom = DS.Tables[0].Rows[0]["AddByWhom"].ToString();
                if (!DatabaseUtils.IsNull(DS.Tables[0].Rows[0]["ModDt"])) ModDt = Convert.ToDateTime(DS.Tables[0].Rows[0]["ModDt"]);
                if (!DatabaseUtils.IsNull(DS.Tables[0].Rows[0]["ModByWhom"])) ModByWhom = DS.Tables[0].Rows[0]["ModByWhom"].ToString();
                if (!DatabaseUtils.IsNull(DS.Tables[0].Rows[0]["DelDt"])) DelDt = Convert.ToDateTime(DS.Tables[0].Rows[0]["DelDt"]);
                if (!DatabaseUtils.IsNull(DS.Tables[0].Rows[0]["DelByWhom"])) DelByWhom = DS.Tables[0].Rows[0]["DelByWhom"].ToString();
                if (!DatabaseUtils.IsNull(DS.Tables[0].Rows[0]["ModToken"])) ModToken = Convert.ToInt32(DS.Tables[0].Rows[0]["ModToken"]);

                // The ID column here is DomCode_ID, while the city, state and country readers use
                // CityID, StateID and CountryID. ID and ModToken are converted with
                // Convert.ToInt32 without a null guard, so a null in either fails here and the
                // exception goes to the policy.
                DomCodeData Code = new DomCodeData(Convert.ToInt32(DS.Tables[0].Rows[0]["DomCode_ID"]),
                                                        AddDt, AddByWhom, ModDt, ModByWhom,
                                                        DelDt, DelByWhom,
                                                        Convert.ToInt32(DS.Tables[0].Rows[0]["ModToken"]));

                // The remaining properties come from the columns CodeType, CodeKey, CodeValue and
                // Descr. ToString on DBNull yields an empty string, so a null in any of these text
                // columns becomes "" rather than an error.
                Code.Type = DS.Tables[0].Rows[0]["CodeType"].ToString();
                Code.Key = DS.Tables[0].Rows[0]["CodeKey"].ToString();
                Code.Value = DS.Tables[0].Rows[0]["CodeValue"].ToString();
                Code.Description = DS.Tables[0].Rows[0]["Descr"].ToString();
                // RcdState has no null guard either; a null there fails conversion and ends the
                // mapping before retDomCode is set.
                Code.RcdState = Convert.ToInt32(DS.Tables[0].Rows[0]["RcdState"]);

                retDomCode = Code;
            }
            catch (Exception ex)
            {
                Debug.WriteLineIf(this.TheSwitch.TraceError, ex.Message, this.ClassName + ":GetDomCode()");
                // As in the list method, a false result swallows the exception. retDomCode is
                // still null at that point, so the caller sees the same null as for a missing
                // record.
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow)
                    throw;
            }
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "<--", this.ClassName + ":GetDomCode()");
            return retDomCode;
        }
        #endregion

        #region public DataSet GetAllCities()
        /// <summary>
        /// Lists cities with a state ID of 0, an empty search string and pShowAll false, all
        /// forwarded to the full GetAllCitiesForState overload.
        /// </summary>
        public DataSet GetAllCities()
        {
            return GetAllCitiesForState(0, "", false);
        }
        #endregion

        #region public DataSet GetAllCities(string SearchFor)
        /// <summary>
        /// Same as the parameterless form but with caller search text, which must be non-null and
        /// at most 100 characters, as checked in the full overload.
        /// </summary>
        public DataSet GetAllCities(string SearchFor)
        {
            return GetAllCitiesForState(0, SearchFor, false);
        }
        #endregion

        #region public DataSet GetAllCities(string SearchFor, bool pShowAll)
        /// <summary>
        /// Lets the caller set the show-all flag while keeping the state ID at 0.
        /// </summary>
        public DataSet GetAllCities(string SearchFor, bool pShowAll)
        {
            return GetAllCitiesForState(0, SearchFor, pShowAll);
        }
        #endregion

        #region public DataSet GetAllCitiesForState(int pStateID)
        /// <summary>
        /// Filters by state, keeping the empty search text and pShowAll false.
        /// </summary>
        public DataSet GetAllCitiesForState(int pStateID)
        {
            return GetAllCitiesForState(pStateID, "", false);
        }
        #endregion

        #region public DataSet GetAllCitiesForState(int pStateID, string SearchFor)
        /// <summary>
        /// Forwards with pShowAll false; the search text is checked by the full overload.
        /// </summary>
        public DataSet GetAllCitiesForState(int pStateID, string SearchFor)
        {
            return GetAllCitiesForState(pStateID, SearchFor, false);
        }
        #endregion

        #region public DataSet GetAllCitiesForState(int pStateID, string SearchFor, bool pShowAll)
        /// <summary>
        /// The six city list overloads end here. Unlike the DomCode list, the connection is chosen
        /// by the fixed key "TALNENOR.DBConn", and the values go to p_GetAllCities in the order
        /// state ID, search text, Windows account name, show-all flag.
        /// </summary>
        public DataSet GetAllCitiesForState(int pStateID, string SearchFor, bool pShowAll)
        {
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "-->", this.ClassName + ":GetAllCitiesForState()");

            // Check validity of parameters
            ValidationUtils.ArgumentConditionTrue(SearchFor.Length <= 100, "SearchFor", "SearchFor string max length is 100!");

            DataSet DS = null;
            // Call the sproc
            try
            {
                // Naming the key in the call ties every city, state and country method to the same
                // key string "TALNENOR.DBConn"; renaming it means changing each of these calls.
                Database db = GetDatabase("TALNENOR.DBConn");

                // Positional binding applies as in GetAllDomCodes: the four values must stay in
                // the parameter order of p_GetAllCities.
                DS = db.ExecuteDataSet("p_GetAllCities", pStateID, SearchFor, WindowsIdentity.GetCurrent().Name, pShowAll);

                Debug.WriteLineIf(this.TheSwitch.TraceInfo, "Table Count = " + DS.Tables.Count.ToString(), this.ClassName + ":GetAllCitiesForState()");
                Debug.WriteLineIf(this.TheSwitch.TraceInfo, "Table[0] Row Count = " + DS.Tables[0].Rows.Count.ToString(), this.ClassName + ":GetAllCitiesForState()");
            }
            catch (Exception ex)
            {
                Debug.WriteLineIf(this.TheSwitch.TraceError, ex.Message, this.ClassName + ":GetAllCitiesForState()");
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow) // Rethrow the exception
                    throw;
            }
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "<--", this.ClassName + ":GetAllCitiesForState()");
            // Returns null when the call failed and the policy swallowed the error; otherwise the
            // DataSet exactly as the procedure produced it.
            return DS;
        }
        #endregion

        #region public CityData GetCity( int pCityID )
        // Retrieve City record
        public CityData GetCity(int pCityID)
        {
            // Same first-row mapping as GetDomCode, but against p_GetCity on the fixed connection
            // key, with the ID read from CityID. The other fields are read under the code column
            // names CodeType, CodeKey, CodeValue and Descr, so the procedure's result must expose
            // those names.
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "-->", this.ClassName + ":GetCity()");

            DataSet DS = null;
            CityData retCity = null;

            try
            {
                Database db = GetDatabase("TALNENOR.DBConn");

                // Only the ID and the Windows account name are sent; no range check is made on
                // pCityID before the call.
                DS = db.ExecuteDataSet("p_GetCity", pCityID, WindowsIdentity.GetCurrent().Name);
                Debug.WriteLineIf(this.TheSwitch.TraceInfo, "Table Count = " + DS.Tables.Count.ToString(), this.ClassName + ":GetCity()");
                if (DS.Tables.Count > 0) Debug.WriteLineIf(this.TheSwitch.TraceInfo, "Table[0] Row Count = " + DS.Tables[0].Rows.Count.ToString(), this.ClassName + ":GetCity()");

                // If we did not get back a record set
                if (DS.Tables.Count < 1 || DS.Tables[0].Rows.Count < 1)
                    return null;

                // Null audit columns fall back to the current time and empty strings, exactly as
                // in GetDomCode; an empty result has already returned null without writing the
                // exit trace.
                DateTime AddDt = System.DateTime.Now;
                string AddByWhom = "";
                DateTime ModDt = System.DateTime.Now;
                string ModByWhom = "";
                DateTime DelDt = System.DateTime.Now;
                string DelByWhom = "";
                int ModToken = 0;

                if (!DatabaseUtils.IsNull(DS.Tables[0].Rows[0]["AddDt"])) AddDt = Convert.ToDateTime(DS.Tables[0].Rows[0]["AddDt"]);
                if (!DatabaseUtils.IsNull(DS.Tables[0].Rows[0]["AddByWhom"])) AddByWhom = DS.Tables[0].Rows[0]["AddByWhom"].ToString();
                if (!DatabaseUtils.IsNull(DS.Tables[0].Rows[0]["ModDt"])) ModDt = Convert.ToDateTime(DS.Tables[0].Rows[0]["ModDt"]);
                if (!DatabaseUtils.IsNull(DS.Tables[0].Rows[0]["ModByWhom"])) ModByWhom = DS.Tables[0].Rows[0]["ModByWhom"].ToString();
                if (!DatabaseUtils.IsNull(DS.Tables[0].Rows[0]["DelDt"])) DelDt = Convert.ToDateTime(DS.Tables[0].Rows[0]["DelDt"]);
                if (!DatabaseUtils.IsNull(DS.Tables[0].Rows[0]["DelByWhom"])) DelByWhom = DS.Tables[0].Rows[0]["DelByWhom"].ToString();
                if (!DatabaseUtils.IsNull(DS.Tables[0].Rows[0]["ModToken"])) ModToken = Convert.ToInt32(DS.Tables[0].Rows[0]["ModToken"]);

                // CityID and ModToken are converted without a null guard, so a null in either
                // fails here and reaches the exception policy. The result then stays unassigned,
                // and null is returned if the policy swallows the error.
                CityData City = new CityData(Convert.ToInt32(DS.Tables[0].Rows[0]["CityID"]),
                                                        AddDt, AddByWhom, ModDt, ModByWhom,
                                                        DelDt, DelByWhom,
                                                        Convert.ToInt32(DS.Tables[0].Rows[0]["ModToken"]));

                // The code column names are reused for a city. A result set that names these
                // columns differently makes the DataRow indexer throw an ArgumentException, which
                // goes to the policy like any other failure.
                City.Type = DS.Tables[0].Rows[0]["CodeType"].ToString();
                City.Key = DS.Tables[0].Rows[0]["CodeKey"].ToString();
                City.Value = DS.Tables[0].Rows[0]["CodeValue"].ToString();
                City.Description = DS.Tables[0].Rows[0]["Descr"].ToString();
                City.RcdState = Convert.ToInt32(DS.Tables[0].Rows[0]["RcdState"]);

                // Assigned last so that only a fully mapped CityData is ever returned.
                retCity = City;
            }
            catch (Exception ex)
            {
                Debug.WriteLineIf(this.TheSwitch.TraceError, ex.Message, this.ClassName + ":GetCity()");
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow)
                    throw;
            }
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "<--", this.ClassName + ":GetCity()");
            return retCity;
        }
        #endregion

        #region public DataSet GetAllStates()
        /// <summary>
        /// Lists states with a country ID of 0, an empty search text and pShowAll false, through
        /// GetAllStatesForCountry.
        /// </summary>
        public DataSet GetAllStates()
        {
            return GetAllStatesForCountry(0, "", false);
        }
        #endregion

        #region public DataSet GetAllStates(string SearchFor)
        /// <summary>
        /// Adds caller search text; the 100-character limit is enforced by the full overload.
        /// </summary>
        public DataSet GetAllStates(string SearchFor)
        {
            return GetAllStatesForCountry(0, SearchFor, false);
        }
        #endregion

        #region public DataSet GetAllStates(string SearchFor, bool pShowAll)
        /// <summary>
        /// Lets the caller set the show-all flag while the country ID stays 0.
        /// </summary>
        public DataSet GetAllStates(string SearchFor, bool pShowAll)
        {
            return GetAllStatesForCountry(0, SearchFor, pShowAll);
        }
        #endregion

        #region public DataSet GetAllStatesForCountry(int pCountryID)
        /// <summary>
        /// Filters by country, keeping the empty search text and pShowAll false.
        /// </summary>
        public DataSet GetAllStatesForCountry(int pCountryID)
        {
            return GetAllStatesForCountry(pCountryID, "", false);
        }
        #endregion

        #region public DataSet GetAllStatesForCountry(int pCountryID, string SearchFor)
        public DataSet GetAllStatesForCountry(int pCountryID, string SearchFor)
        {
            return GetAllStatesForCountry(pCountryID, SearchFor, false);
        }
        #endregion

        #region public DataSet GetAllStatesForCountry(int pCountryID, string SearchFor, bool pShowAll)
        /// <summary>
        /// All six state list overloads end here. The values reach p_GetAllStates as country ID,
        /// search text, Windows account name and show-all flag, on the "TALNENOR.DBConn" key.
        /// </summary>
        public DataSet GetAllStatesForCountry(int pCountryID, string SearchFor, bool pShowAll)
        {
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "-->", this.ClassName + ":GetAllStatesForCountry()");

            // Check validity of parameters
            ValidationUtils.ArgumentConditionTrue(SearchFor.Length <= 100, "SearchFor", "SearchFor string max length is 100!");

            DataSet DS = null;
            // Call the sproc
            try
            {
                Database db = GetDatabase("TALNENOR.DBConn");

                // Keep these four values in the procedure's parameter order, since ExecuteDataSet
                // binds them by position.
                DS = db.ExecuteDataSet("p_GetAllStates", pCountryID, SearchFor, WindowsIdentity.GetCurrent().Name, pShowAll);

                Debug.WriteLineIf(this.TheSwitch.TraceInfo, "Table Count = " + DS.Tables.Count.ToString(), this.ClassName + ":GetAllStatesForCountry()");
                Debug.WriteLineIf(this.TheSwitch.TraceInfo, "Table[0] Row Count = " + DS.Tables[0].Rows.Count.ToString(), this.ClassName + ":GetAllStatesForCountry()");
            }
            catch (Exception ex)
            {
                Debug.WriteLineIf(this.TheSwitch.TraceError, ex.Message, this.ClassName + ":GetAllStatesForCountry()");
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow) // Rethrow the exception
                    throw;
            }
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "<--", this.ClassName + ":GetAllStatesForCountry()");
            return DS;
        }
        #endregion

        #region public StateData GetState( int pStateID )
        // Retrieve State record
        public StateData GetState(int pStateID)
        {
            // Reads one state through p_GetState and maps the first row, using the StateID column
            // as the ID and the shared code columns for the rest; an empty result gives null.
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "-->", this.ClassName + ":GetState()");

            DataSet DS = null;
            StateData retState = null;

            try
            {
                Database db = GetDatabase("TALNENOR.DBConn");

                DS = db.ExecuteDataSet("p_GetState", pStateID, WindowsIdentity.GetCurrent().Name);
                Debug.WriteLineIf(this.TheSwitch.TraceInfo, "Table Count = " + DS.Tables.Count.ToString(), this.ClassName + ":GetState()");
                if (DS.Tables.Count > 0) Debug.WriteLineIf(this.TheSwitch.TraceInfo, "Table[0] Row Count = " + DS.Tables[0].Rows.Count.ToString(), this.ClassName + ":GetState()");

                // If we did not get back a record set
                if (DS.Tables.Count < 1 || DS.Tables[0].Rows.Count < 1)
                    return null;

                // Audit defaults as in the other readers: the current local time for null dates
                // and an empty string for null names.
                DateTime AddDt = System.DateTime.Now;
                string AddByWhom = "";
                DateTime ModDt = System.DateTime.Now;
                string ModByWhom = "";
                DateTime DelDt = System.DateTime.Now;
                string DelByWhom = "";
                int ModToken = 0;

                if (!DatabaseUtils.IsNull(DS.Tables[0].Rows[0]["AddDt"])) AddDt = Convert.ToDateTime(DS.Tables[0].Rows[0]["AddDt"]);
                if (!DatabaseUtils.IsNull(DS.Tables[0].Rows[0]["AddByWhom"])) AddByWhom = DS.Tables[0].Rows[0]["AddByWhom"].ToString();
                if (!DatabaseUtils.IsNull(DS.Tables[0].Rows[0]["ModDt"])) ModDt = Convert.ToDateTime(DS.Tables[0].Rows[0]["ModDt"]);
                if (!DatabaseUtils.IsNull(DS.Tables[0].Rows[0]["ModByWhom"])) ModByWhom = DS.Tables[0].Rows[0]["ModByWhom"].ToString();
                if (!DatabaseUtils.IsNull(DS.Tables[0].Rows[0]["DelDt"])) DelDt = Convert.ToDateTime(DS.Tables[0].Rows[0]["DelDt"]);
                if (!DatabaseUtils.IsNull(DS.Tables[0].Rows[0]["DelByWhom"])) DelByWhom = DS.Tables[0].Rows[0]["DelByWhom"].ToString();
                if (!DatabaseUtils.IsNull(DS.Tables[0].Rows[0]["ModToken"])) ModToken = Convert.ToInt32(DS.Tables[0].Rows[0]["ModToken"]);

                // StateID and ModToken must be non-null, because neither passes through
                // DatabaseUtils.IsNull before Convert.ToInt32.
                StateData State = new StateData(Convert.ToInt32(DS.Tables[0].Rows[0]["StateID"]),
                                                        AddDt, AddByWhom, ModDt, ModByWhom,
                                                        DelDt, DelByWhom,
                                                        Convert.ToInt32(DS.Tables[0].Rows[0]["ModToken"]));

                // State text fields are read from the same CodeType, CodeKey, CodeValue and Descr
                // columns as codes, cities and countries.
                State.Type = DS.Tables[0].Rows[0]["CodeType"].ToString();
                State.Key = DS.Tables[0].Rows[0]["CodeKey"].ToString();
                State.Value = DS.Tables[0].Rows[0]["CodeValue"].ToString();
                State.Description = DS.Tables[0].Rows[0]["Descr"].ToString();
                State.RcdState = Convert.ToInt32(DS.Tables[0].Rows[0]["RcdState"]);

                retState = State;
            }
            catch (Exception ex)
            {
                Debug.WriteLineIf(this.TheSwitch.TraceError, ex.Message, this.ClassName + ":GetState()");
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow)
                    throw;
            }
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "<--", this.ClassName + ":GetState()");
            return retState;
        }
        #endregion

        #region public DataSet GetAllCountries()
        /// <summary>
        /// Countries have no parent filter, so this overload only supplies an empty search text and
        /// pShowAll false.
        /// </summary>
        public DataSet GetAllCountries()
        {
            return GetAllCountries("", false);
        }
        #endregion

        #region public DataSet GetAllCountries(string SearchFor)
        /// <summary>
        /// Forwards the search text with pShowAll false.
        /// </summary>
        public DataSet GetAllCountries(string SearchFor)
        {
            return GetAllCountries(SearchFor, false);
        }
        #endregion

        #region public DataSet GetAllCountries(string SearchFor, bool pShowAll)
        /// <summary>
        /// The three country list overloads end here. Unlike cities and states, there is no ID
        /// argument, so p_GetAllCountries receives three values: search text, Windows account name
        /// and show-all flag.
        /// </summary>
        public DataSet GetAllCountries(string SearchFor, bool pShowAll)
        {
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "-->", this.ClassName + ":GetAllCountries()");

            // Check validity of parameters
            ValidationUtils.ArgumentConditionTrue(SearchFor.Length <= 100, "SearchFor", "SearchFor string max length is 100!");

            DataSet DS = null;
            // Call the sproc
            try
            {
                Database db = GetDatabase("TALNENOR.DBConn");

                // Three positional values; any parameter added on the procedure side needs a
                // matching value here, in the same position.
                DS = db.ExecuteDataSet("p_GetAllCountries", SearchFor, WindowsIdentity.GetCurrent().Name, pShowAll);

                Debug.WriteLineIf(this.TheSwitch.TraceInfo, "Table Count = " + DS.Tables.Count.ToString(), this.ClassName + ":GetAllCountries()");
                Debug.WriteLineIf(this.TheSwitch.TraceInfo, "Table[0] Row Count = " + DS.Tables[0].Rows.Count.ToString(), this.ClassName + ":GetAllCountries()");
            }
            catch (Exception ex)
            {
                Debug.WriteLineIf(this.TheSwitch.TraceError, ex.Message, this.ClassName + ":GetAllCountries()");
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow) // Rethrow the exception
                    throw;
            }
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "<--", this.ClassName + ":GetAllCountries()");
            return DS;
        }
        #endregion

        #region public CountryData GetCountry( int pCountryID )
        // Retrieve Country record
        public CountryData GetCountry(int pCountryID)
        {
            // Reads one country through p_GetCountry. The first row is mapped with CountryID as
            // the ID, and a missing table or row returns null straight from the try block.
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "-->", this.ClassName + ":GetCountry()");

            DataSet DS = null;
            CountryData retCountry = null;

            try
            {
                Database db = GetDatabase("TALNENOR.DBConn");

                DS = db.ExecuteDataSet("p_GetCountry", pCountryID, WindowsIdentity.GetCurrent().Name);
                Debug.WriteLineIf(this.TheSwitch.TraceInfo, "Table Count = " + DS.Tables.Count.ToString(), this.ClassName + ":GetCountry()");
                if (DS.Tables.Count > 0) Debug.WriteLineIf(this.TheSwitch.TraceInfo, "Table[0] Row Count = " + DS.Tables[0].Rows.Count.ToString(), this.ClassName + ":GetCountry()");

                // If we did not get back a record set
                if (DS.Tables.Count < 1 || DS.Tables[0].Rows.Count < 1)
                    return null;

                // Same audit defaults: the current time stands in for null dates, and empty
                // strings for null names.
                DateTime AddDt = System.DateTime.Now;
                string AddByWhom = "";
                DateTime ModDt = System.DateTime.Now;
                string ModByWhom = "";
                DateTime DelDt = System.DateTime.Now;
                string DelByWhom = "";
                int ModToken = 0;

                if (!DatabaseUtils.IsNull(DS.Tables[0].Rows[0]["AddDt"])) AddDt = Convert.ToDateTime(DS.Tables[0].Rows[0]["AddDt"]);
                if (!DatabaseUtils.IsNull(DS.Tables[0].Rows[0]["AddByWhom"])) AddByWhom = DS.Tables[0].Rows[0]["AddByWhom"].ToString();
                if (!DatabaseUtils.IsNull(DS.Tables[0].Rows[0]["ModDt"])) ModDt = Convert.ToDateTime(DS.Tables[0].Rows[0]["ModDt"]);
                if (!DatabaseUtils.IsNull(DS.Tables[0].Rows[0]["ModByWhom"])) ModByWhom = DS.Tables[0].Rows[0]["ModByWhom"].ToString();
                if (!DatabaseUtils.IsNull(DS.Tables[0].Rows[0]["DelDt"])) DelDt = Convert.ToDateTime(DS.Tables[0].Rows[0]["DelDt"]);
                if (!DatabaseUtils.IsNull(DS.Tables[0].Rows[0]["DelByWhom"])) DelByWhom = DS.Tables[0].Rows[0]["DelByWhom"].ToString();
                if (!DatabaseUtils.IsNull(DS.Tables[0].Rows[0]["ModToken"])) ModToken = Convert.ToInt32(DS.Tables[0].Rows[0]["ModToken"]);

                // CountryID and ModToken are converted directly, while the audit fields were
                // null-guarded above.
                CountryData Country = new CountryData(Convert.ToInt32(DS.Tables[0].Rows[0]["CountryID"]),
                                                        AddDt, AddByWhom, ModDt, ModByWhom,
                                                        DelDt, DelByWhom,
                                                        Convert.ToInt32(DS.Tables[0].Rows[0]["ModToken"]));

                // Text fields come from the shared code columns, with DBNull turning into empty
                // strings.
                Country.Type = DS.Tables[0].Rows[0]["CodeType"].ToString();
                Country.Key = DS.Tables[0].Rows[0]["CodeKey"].ToString();
                Country.Value = DS.Tables[0].Rows[0]["CodeValue"].ToString();
                Country.Description = DS.Tables[0].Rows[0]["Descr"].ToString();
                Country.RcdState = Convert.ToInt32(DS.Tables[0].Rows[0]["RcdState"]);

                // Assigned only after every column has converted, so a failure leaves the method
                // returning null.
                retCountry = Country;
            }
            catch (Exception ex)
            {
                Debug.WriteLineIf(this.TheSwitch.TraceError, ex.Message, this.ClassName + ":GetCountry()");
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow)
                    throw;
            }
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "<--", this.ClassName + ":GetCountry()");
            return retCountry;
        }
        #endregion

        #region public void AddDomCode( DomCodeData pDomCodeData )
        // Create DomCode record
        public void AddDomCode(DomCodeData pDomCodeData)
        {
            // Adding has no separate path. The object goes through UpdateDomCode unchanged, so
            // validation, the p_UpdateDomCode call and the 50000 handling are the same, and
            // whatever ID the object carries is sent to the procedure.
            UpdateDomCode(pDomCodeData);
        }
        #endregion

        #region public void UpdateDomCode( DomCodeData pDomCodeData )
        // Update/Create DomCode record
        public void UpdateDomCode(DomCodeData pDomCodeData)
        {
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "-->", this.ClassName + ":UpdateDomCode()");

            // FieldErrors is cleared first so that errors from an earlier call on this instance do
            // not survive into this one; the caller reads it after the call to learn the outcome.
            // Type and Key must be 1 to 4 characters, Value at most 200 and Description at most
            // 300. Example: Type "ABCDE" (length 5) fails, Type "" fails, and Type "AB" passes. A
            // null property throws NullReferenceException from .Length.
            FieldErrors.Clear();
            // Validate the .Type
            if (!(pDomCodeData.Type.Length <= 4 && pDomCodeData.Type.Length != 0))
                FieldErrors.Set("Type", Properties.Resources.DomCode_TypeValidation);
            // Validate the .Key
            if (!(pDomCodeData.Key.Length <= 4 && pDomCodeData.Key.Length != 0))
                FieldErrors.Set("Key", Properties.Resources.DomCode_KeyValidation);
            // Validate the .Value
            if (!(pDomCodeData.Value.Length <= 200))
                FieldErrors.Set("Value", Properties.Resources.DomCode_ValueValidation);
            // Validate the .Description
            if (!(pDomCodeData.Description.Length <= 300))
                FieldErrors.Set("Description", Properties.Resources.DomCode_DescrValidation);

            // Check for a validation error
            if (FieldErrors.Count > 0)
            {
                // There is a validation error... notify the caller
                string Msg = "";
                // Builds one line per failed field in the form "name - message" for the log entry;
                // with Type and Key both failing, Msg holds two lines.
                foreach (string key in FieldErrors.Keys)
                    Msg += key + " - " + FieldErrors[key] + System.Environment.NewLine;
                // Logger.Write records the failure with category "Field Validation", priority 1,
                // event ID 10 and Warning severity. The caller is told only through FieldErrors,
                // never by an exception.
                Logger.Write("DomCode Data Field Validation Failure!" + System.Environment.NewLine + Msg, "Field Validation", 1, 10, TraceEventType.Warning, "DomCode Field Validation");
                // Returns before any database call and before the exit trace, so an object that
                // fails validation never reaches p_UpdateDomCode.
                return;
            }
            else
            {
                // No validation error... perhaps the update will work this time...

                // Call update sproc
                try
                {
                    // The update runs only when FieldErrors is empty, on the same unnamed default
                    // connection as the other DomCode methods.
                    Database db = GetDatabase();

                    // Seven positional values: ID, Type, Key, Value, Description, Windows account
                    // name and ModToken. The ModToken sent is whatever the object carries, such as
                    // the value GetDomCode copied from the row.
                    int RowsAffected = db.ExecuteNonQuery("p_UpdateDomCode",
                                                            pDomCodeData.ID,
                                                            pDomCodeData.Type, pDomCodeData.Key,
                                                            pDomCodeData.Value, pDomCodeData.Description,
                                                            WindowsIdentity.GetCurrent().Name,
                                                            pDomCodeData.ModToken);

                    Debug.WriteLineIf(this.TheSwitch.TraceInfo, "Rows Affected = " + RowsAffected.ToString(), this.ClassName + ":UpdateDomCode()");
                }
                catch (SqlException ex)
                {
                    Debug.WriteLineIf(this.TheSwitch.TraceError, ex.Message, this.ClassName + ":UpdateDomCode()");
                    // SQL Server uses error number 50000 for a RAISERROR issued with message text
                    // instead of a message number. Only that number is turned into a field error:
                    // the code treats it as the record having been modified and records it under
                    // "Token" instead of rethrowing.
                    if (ex.Number == 50000)
                    {
                        // The early return skips the exit trace and leaves the exception handled,
                        // so the caller must check FieldErrors for "Token" to notice the conflict.
                        FieldErrors.Set("Token", "DomCode has been Modified");
                        return;
                    }
                    else
                    {
                        // Any other SQL error goes to the policy, which decides whether it
                        // propagates to the caller.
                        bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                        if (rethrow) throw;
                    }
                }
                catch (Exception ex)
                {
                    // Failures that are not SqlException follow the same policy path and never
                    // touch FieldErrors.
                    Debug.WriteLineIf(this.TheSwitch.TraceError, ex.Message, this.ClassName + ":UpdateDomCode()");
                    bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                    if (rethrow) throw;
                }
            }

            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "<--", this.ClassName + ":UpdateDomCode()");
            return;
        }
        #endregion

        #region public void DeleteDomCode( int pDomCodeID )
        // Delete DomCode record
        public void DeleteDomCode(int pDomCodeID)
        {
            // Deletes through p_DeleteDomCode after ArgumentNotNegative has checked the ID. Unlike
            // the city, state and country deletes, the inner handler here always rethrows, so
            // error 50000 both records "Token" in FieldErrors and still passes through the outer
            // catch to the exception policy.
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "-->", this.ClassName + ":DeleteDomCode()");

            // Check for parameter validity
            ValidationUtils.ArgumentNotNegative(pDomCodeID, "pDomCodeID");

            try
            {
                Database db = GetDatabase();
                int RowsAffected = 0;

                try
                {
                    // A constant 0 is sent as the third value after the ID and account name; the
                    // value list must keep three entries to match the procedure's parameters by
                    // position.
                    RowsAffected = db.ExecuteNonQuery("p_DeleteDomCode", pDomCodeID, WindowsIdentity.GetCurrent().Name,0);
                }
                catch (SqlException ex)
                {
                    // FieldErrors is not cleared in this method, so an entry left by an earlier
                    // call may still be present next to the one set here.
                    if (ex.Number == 50000)
                    {
                        FieldErrors.Set("Token", "DomCode has been Modified");
                    }
                    throw;
                }

                Debug.WriteLineIf(this.TheSwitch.TraceInfo, "Rows Affected = " + RowsAffected.ToString(), this.ClassName + ":DeleteDomCode()");
            }
            catch (Exception ex)
            {
                // Reached both by SqlExceptions rethrown from the inner block and by any other
                // failure, including the GetDatabase call; the policy then decides whether the
                // caller sees the exception.
                Debug.WriteLineIf(this.TheSwitch.TraceError, ex.Message, this.ClassName + ":DeleteDomCode()");
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow) throw;
            }
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "<--", this.ClassName + ":DeleteDomCode()");
        }
        #endregion

        #region public void UnDeleteDomCode( int pDomCodeID )
        // Undelete DomCode record
        public void UnDeleteDomCode(int pDomCodeID)
        {
            // Restores a deleted code through p_UnDeleteDomCode with two values, ID and account
            // name. Error handling matches DeleteDomCode: 50000 is recorded under "Token" and then
            // rethrown to the outer policy handler.
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "-->", this.ClassName + ":UnDeleteDomCode()");

            // Check for parameter validity
            ValidationUtils.ArgumentNotNegative(pDomCodeID, "pDomCodeID");

            try
            {
                Database db = GetDatabase();
                int RowsAffected = 0;

                try
                {
                    RowsAffected = db.ExecuteNonQuery("p_UnDeleteDomCode", pDomCodeID, WindowsIdentity.GetCurrent().Name);
                }
                catch (SqlException ex)
                {
                    if (ex.Number == 50000)
                    {
                        FieldErrors.Set("Token", "DomCode has been Modified");
                    }
                    throw;
                }

                Debug.WriteLineIf(this.TheSwitch.TraceInfo, "Rows Affected = " + RowsAffected.ToString(), this.ClassName + ":UnDeleteDomCode()");
            }
            catch (Exception ex)
            {
                Debug.WriteLineIf(this.TheSwitch.TraceError, ex.Message, this.ClassName + ":UnDeleteDomCode()");
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow) throw;
            }
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "<--", this.ClassName + ":UnDeleteDomCode()");
        }
        #endregion

        #region public void PurgeDomCodes()
        // Purge deleted DomCodes
        public void PurgeDomCodes()
        {
            // Sends only the Windows account name to p_PurgeDomCodes. Error 50000 is recorded
            // under "Token" as in the delete, then rethrown to the outer handler.
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "-->", this.ClassName + ":PurgeDomCodes()");

            try
            {
                Database db = GetDatabase();
                int RowsAffected = 0;

                try
                {
                    RowsAffected = db.ExecuteNonQuery("p_PurgeDomCodes", WindowsIdentity.GetCurrent().Name);
                }
                catch (SqlException ex)
                {
                    if (ex.Number == 50000)
                    {
                        FieldErrors.Set("Token", "DomCode has been Modified");
                    }
                    throw;
                }

                // The row count from ExecuteNonQuery is only traced; the caller gets no indication
                // of how many records were purged.
                Debug.WriteLineIf(this.TheSwitch.TraceInfo, "Rows Affected = " + RowsAffected.ToString(), this.ClassName + ":PurgeDomCodes()");
            }
            catch (Exception ex)
            {
                Debug.WriteLineIf(this.TheSwitch.TraceError, ex.Message, this.ClassName + ":PurgeDomCodes()");
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow) throw;
            }

            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "<--", this.ClassName + ":PurgeDomCodes()");
        }
        #endregion

        #region public void AddCity( CityData pCityData )
        // Create City record
        public void AddCity(CityData pCityData)
        {
            // Like AddDomCode, adding a city is the update path with the object passed through
            // unchanged.
            UpdateCity(pCityData);
        }
        #endregion

        #region public void UpdateCity( CityData pCityData )
        // Update/Create City record
        public void UpdateCity(CityData pCityData)
        {
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "-->", this.ClassName + ":UpdateCity()");

            // Cities are validated with the same limits and the same DomCode resource messages as
            // codes: Type and Key 1 to 4 characters, Value up to 200, Description up to 300. The
            // collection is cleared first, so only this call's errors remain.
            FieldErrors.Clear();
            // Validate the .Type
            if (!(pCityData.Type.Length <= 4 && pCityData.Type.Length != 0))
                FieldErrors.Set("Type", Properties.Resources.DomCode_TypeValidation);
            // Validate the .Key
            if (!(pCityData.Key.Length <= 4 && pCityData.Key.Length != 0))
                FieldErrors.Set("Key", Properties.Resources.DomCode_KeyValidation);
            // Validate the .Value
            if (!(pCityData.Value.Length <= 200))
                FieldErrors.Set("Value", Properties.Resources.DomCode_ValueValidation);
            // Validate the .Description
            if (!(pCityData.Description.Length <= 300))
                FieldErrors.Set("Description", Properties.Resources.DomCode_DescrValidation);

            // Check for a validation error
            if (FieldErrors.Count > 0)
            {
                // There is a validation error... notify the caller
                string Msg = "";
                foreach (string key in FieldErrors.Keys)
                    Msg += key + " - " + FieldErrors[key] + System.Environment.NewLine;
                // The log title "City Field Validation" is what marks city failures in the log,
                // since the message text starts the same way as for codes.
                Logger.Write("DomCode Data Field Validation Failure!" + System.Environment.NewLine + Msg, "Field Validation", 1, 10, TraceEventType.Warning, "City Field Validation");
                return;
            }
            else
            {
                // No validation error... perhaps the update will work this time...

                // Call update sproc
                try
                {
                    // Runs on the fixed "TALNENOR.DBConn" key; p_UpdateCity receives the same
                    // seven positional values, in the same order, as p_UpdateDomCode.
                    Database db = GetDatabase("TALNENOR.DBConn");

                    int RowsAffected = db.ExecuteNonQuery("p_UpdateCity",
                                                            pCityData.ID,
                                                            pCityData.Type, pCityData.Key,
                                                            pCityData.Value, pCityData.Description,
                                                            WindowsIdentity.GetCurrent().Name,
                                                            pCityData.ModToken);

                    Debug.WriteLineIf(this.TheSwitch.TraceInfo, "Rows Affected = " + RowsAffected.ToString(), this.ClassName + ":UpdateCity()");
                }
                catch (SqlException ex)
                {
                    Debug.WriteLineIf(this.TheSwitch.TraceError, ex.Message, this.ClassName + ":UpdateCity()");
                    // Error 50000 becomes the "Token" entry "City has been Modified" and ends the
                    // call without an exception; any other SQL error goes to the policy.
                    if (ex.Number == 50000)
                    {
                        FieldErrors.Set("Token", "City has been Modified");
                        return;
                    }
                    else
                    {
                        bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                        if (rethrow) throw;
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLineIf(this.TheSwitch.TraceError, ex.Message, this.ClassName + ":UpdateCity()");
                    bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                    if (rethrow) throw;
                }
            }

            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "<--", this.ClassName + ":UpdateCity()");
        }
        #endregion

        #region public void DeleteCity( int pCityID )
        // Delete City record
        public void DeleteCity(int pCityID)
        {
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "-->", this.ClassName + ":DeleteCity()");

            // Check for parameter validity
            ValidationUtils.ArgumentNotNegative(pCityID, "pCityID");

            try
            {
                // Unlike DeleteDomCode, error 50000 here returns at once after recording "Token",
                // so it never reaches the exception policy and the caller sees no exception.
                Database db = GetDatabase("TALNENOR.DBConn");
                int RowsAffected = 0;

                try
                {
                    // Three positional values, the last a constant 0, as in the code delete.
                    RowsAffected = db.ExecuteNonQuery("p_DeleteCity", pCityID, WindowsIdentity.GetCurrent().Name,0);
                }
                catch (SqlException ex)
                {
                    if (ex.Number == 50000)
                    {
                        FieldErrors.Set("Token", "City has been Modified");
                        return;
                    }
                    else
                    {
                        bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                        if (rethrow) throw;
                    }
                }
                // Reached only when the procedure call succeeded, or when a non-50000 SQL error
                // was swallowed by the policy, in which case RowsAffected is still 0.
                Debug.WriteLineIf(this.TheSwitch.TraceInfo, "Rows Affected = " + RowsAffected.ToString(), this.ClassName + ":DeleteCity()");
            }
            catch (Exception ex)
            {
                Debug.WriteLineIf(this.TheSwitch.TraceError, ex.Message, this.ClassName + ":DeleteCity()");
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow) throw;
            }
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "<--", this.ClassName + ":DeleteCity()");
        }
        #endregion

        #region public void UnDeleteCity( int pCityID )
        // Undelete City record
        public void UnDeleteCity(int pCityID)
        {
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "-->", this.ClassName + ":UnDeleteCity()");

            // Check for parameter validity
            ValidationUtils.ArgumentNotNegative(pCityID, "pCityID");

            try
            {
                Database db = GetDatabase("TALNENOR.DBConn");
                int RowsAffected = 0;

                try
                {
                    // Two values, ID and account name; 50000 records "City has been Modified" and
                    // returns, as in DeleteCity.
                    RowsAffected = db.ExecuteNonQuery("p_UnDeleteCity", pCityID, WindowsIdentity.GetCurrent().Name);
                }
                catch (SqlException ex)
                {
                    if (ex.Number == 50000)
                    {
                        FieldErrors.Set("Token", "City has been Modified");
                        return;
                    }
                    else
                    {
                        bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                        if (rethrow) throw;
                    }
                }

                // Shows 0 when a non-50000 SQL error was swallowed by the policy before
                // RowsAffected was set.
                Debug.WriteLineIf(this.TheSwitch.TraceInfo, "Rows Affected = " + RowsAffected.ToString(), this.ClassName + ":UnDeleteCity()");
            }
            catch (Exception ex)
            {
                Debug.WriteLineIf(this.TheSwitch.TraceError, ex.Message, this.ClassName + ":UnDeleteCity()");
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow) throw;
            }
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "<--", this.ClassName + ":UnDeleteCity()");
        }
        #endregion

        #region public void PurgeCities()
        // Purge deleted Cities
        public void PurgeCities()
        {
            // Unlike PurgeDomCodes and PurgeStates, there is no inner SqlException handler here,
            // so every failure, error 50000 included, goes straight to the exception policy and
            // nothing is written to FieldErrors.
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "-->", this.ClassName + ":PurgeCities()");

            try
            {
                Database db = GetDatabase("TALNENOR.DBConn");

                // Only the Windows account name is passed; the procedure name here must match the
                // one defined in the database exactly.
                int RowsAffected = db.ExecuteNonQuery("p_PurgeCites", WindowsIdentity.GetCurrent().Name);

                Debug.WriteLineIf(this.TheSwitch.TraceInfo, "Rows Affected = " + RowsAffected.ToString(), this.ClassName + ":PurgeCities()");
            }
            catch (Exception ex)
            {
                Debug.WriteLineIf(this.TheSwitch.TraceError, ex.Message, this.ClassName + ":PurgeCities()");
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow) throw;
            }

            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "<--", this.ClassName + ":PurgeCities()");
        }
        #endregion

        #region public void AddState( StateData pStateData )
        // Create State record
        public void AddState(StateData pStateData)
        {
            // Adding a state is the update path with the object passed through unchanged.
            UpdateState(pStateData);
        }
        #endregion

        #region public void UpdateState( StateData pStateData )
        // Update/Create State record
        public void UpdateState(StateData pStateData)
        {
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "-->", this.ClassName + ":UpdateState()");

            // Same validation as codes and cities: Type and Key 1 to 4 characters, Value up to
            // 200, Description up to 300, with FieldErrors cleared first.
            FieldErrors.Clear();
            // Validate the .Type
            if (!(pStateData.Type.Length <= 4 && pStateData.Type.Length != 0))
                FieldErrors.Set("Type", Properties.Resources.DomCode_TypeValidation);
            // Validate the .Key
            if (!(pStateData.Key.Length <= 4 && pStateData.Key.Length != 0))
                FieldErrors.Set("Key", Properties.Resources.DomCode_KeyValidation);
            // Validate the .Value
            if (!(pStateData.Value.Length <= 200))
                FieldErrors.Set("Value", Properties.Resources.DomCode_ValueValidation);
            // Validate the .Description
            if (!(pStateData.Description.Length <= 300))
                FieldErrors.Set("Description", Properties.Resources.DomCode_DescrValidation);

            // Check for a validation error
            if (FieldErrors.Count > 0)
            {
                // There is a validation error... notify the caller
                string Msg = "";
                foreach (string key in FieldErrors.Keys)
                    Msg += key + " - " + FieldErrors[key] + System.Environment.NewLine;
                // State failures are logged under the title "DomCode Field Validation", the same
                // title UpdateDomCode uses, so the log title alone does not tell the two apart.
                Logger.Write("DomCode Data Field Validation Failure!" + System.Environment.NewLine + Msg, "Field Validation", 1, 10, TraceEventType.Warning, "DomCode Field Validation");
                return;
            }
            else
            {
                // No validation error... perhaps the update will work this time...

                // Call update sproc
                try
                {
                    Database db = GetDatabase("TALNENOR.DBConn");

                    // p_UpdateState receives ID, Type, Key, Value, Description, account name and
                    // ModToken in that order.
                    int RowsAffected = db.ExecuteNonQuery("p_UpdateState",
                                                            pStateData.ID,
                                                            pStateData.Type, pStateData.Key,
                                                            pStateData.Value, pStateData.Description,
                                                            WindowsIdentity.GetCurrent().Name,
                                                            pStateData.ModToken);

                    Debug.WriteLineIf(this.TheSwitch.TraceInfo, "Rows Affected = " + RowsAffected.ToString(), this.ClassName + ":UpdateState()");
                }
                catch (SqlException ex)
                {
                    Debug.WriteLineIf(this.TheSwitch.TraceError, ex.Message, this.ClassName + ":UpdateState()");
                    // Error 50000 becomes "State has been Modified" under "Token" and returns;
                    // other SQL errors go to the policy.
                    if (ex.Number == 50000)
                    {
                        FieldErrors.Set("Token", "State has been Modified");
                        return;
                    }
                    else
                    {
                        bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                        if (rethrow) throw;
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLineIf(this.TheSwitch.TraceError, ex.Message, this.ClassName + ":UpdateState()");
                    bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                    if (rethrow) throw;
                }
            }

            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "<--", this.ClassName + ":UpdateState()");
        }
        #endregion

        #region public void DeleteState( int pStateID )
        // Delete State record
        public void DeleteState(int pStateID)
        {
            // Deletes a state after the ID check; like the city delete, error 50000 returns
            // without an exception after recording "Token".
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "-->", this.ClassName + ":DeleteState()");

            // Check for parameter validity
            ValidationUtils.ArgumentNotNegative(pStateID, "pStateID");

            try
            {
                Database db = GetDatabase("TALNENOR.DBConn");
                int RowsAffected = 0;

                try
                {
                    // ID, account name and a trailing constant 0, bound by position to
                    // p_DeleteState.
                    RowsAffected = db.ExecuteNonQuery("p_DeleteState", pStateID, WindowsIdentity.GetCurrent().Name,0);
                }
                catch (SqlException ex)
                {
                    if (ex.Number == 50000)
                    {
                        FieldErrors.Set("Token", "State has been Modified");
                        return;
                    }
                    else
                    {
                        bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                        if (rethrow) throw;
                    }
                }
                // RowsAffected stays 0 if a non-50000 SQL error was swallowed by the policy in the
                // inner block.
                Debug.WriteLineIf(this.TheSwitch.TraceInfo, "Rows Affected = " + RowsAffected.ToString(), this.ClassName + ":DeleteState()");
            }
            catch (Exception ex)
            {
                Debug.WriteLineIf(this.TheSwitch.TraceError, ex.Message, this.ClassName + ":DeleteState()");
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow) throw;
            }
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "<--", this.ClassName + ":DeleteState()");
        }
        #endregion

        #region public void UnDeleteState( int pStateID )
        // Undelete State record
        public void UnDeleteState(int pStateID)
        {
            // Restores a state through p_UnDeleteState with ID and account name; 50000 is handled
            // as in DeleteState.
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "-->", this.ClassName + ":UnDeleteState()");

            // Check for parameter validity
            ValidationUtils.ArgumentNotNegative(pStateID, "pStateID");

            try
            {
                Database db = GetDatabase("TALNENOR.DBConn");
                int RowsAffected = 0;

                try
                {
                    RowsAffected = db.ExecuteNonQuery("p_UnDeleteState", pStateID, WindowsIdentity.GetCurrent().Name);
                }
                catch (SqlException ex)
                {
                    if (ex.Number == 50000)
                    {
                        FieldErrors.Set("Token", "State has been Modified");
                        return;
                    }
                    else
                    {
                        bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                        if (rethrow) throw;
                    }
                }

                Debug.WriteLineIf(this.TheSwitch.TraceInfo, "Rows Affected = " + RowsAffected.ToString(), this.ClassName + ":UnDeleteState()");
            }
            catch (Exception ex)
            {
                Debug.WriteLineIf(this.TheSwitch.TraceError, ex.Message, this.ClassName + ":UnDeleteState()");
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow) throw;
            }
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "<--", this.ClassName + ":UnDeleteState()");
        }
        #endregion

        #region public void PurgeStates()
        // Purge deleted States
        public void PurgeStates()
        {
            // Purging states keeps an inner SqlException handler: 50000 records "State has been
            // Modified" and returns, and other SQL errors go to the policy.
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "-->", this.ClassName + ":PurgeStates()");

            try
            {
                Database db = GetDatabase("TALNENOR.DBConn");
                int RowsAffected = 0;

                try
                {
                    // Only the Windows account name is sent.
                    RowsAffected = db.ExecuteNonQuery("p_PurgeStates", WindowsIdentity.GetCurrent().Name);
                }
                catch (SqlException ex)
                {
                    if (ex.Number == 50000)
                    {
                        FieldErrors.Set("Token", "State has been Modified");
                        return;
                    }
                    else
                    {
                        bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                        if (rethrow) throw;
                    }
                }

                Debug.WriteLineIf(this.TheSwitch.TraceInfo, "Rows Affected = " + RowsAffected.ToString(), this.ClassName + ":PurgeStates()");
            }
            catch (Exception ex)
            {
                Debug.WriteLineIf(this.TheSwitch.TraceError, ex.Message, this.ClassName + ":PurgeStates()");
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow) throw;
            }

            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "<--", this.ClassName + ":PurgeStates()");
        }
        #endregion

        #region public void AddCountry( CountryData pCountryData )
        // Create Country record
        public void AddCountry(CountryData pCountryData)
        {
            // Adding a country is the update path with the object passed through unchanged.
            UpdateCountry(pCountryData);
        }
        #endregion

        #region public void UpdateCountry( CountryData pCountryData )
        // Update/Create Country record
        public void UpdateCountry(CountryData pCountryData)
        {
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "-->", this.ClassName + ":UpdateCountry()");

            // Same four length rules as the other updates, with FieldErrors cleared first.
            FieldErrors.Clear();
            // Validate the .Type
            if (!(pCountryData.Type.Length <= 4 && pCountryData.Type.Length != 0))
                FieldErrors.Set("Type", Properties.Resources.DomCode_TypeValidation);
            // Validate the .Key
            if (!(pCountryData.Key.Length <= 4 && pCountryData.Key.Length != 0))
                FieldErrors.Set("Key", Properties.Resources.DomCode_KeyValidation);
            // Validate the .Value
            if (!(pCountryData.Value.Length <= 200))
                FieldErrors.Set("Value", Properties.Resources.DomCode_ValueValidation);
            // Validate the .Description
            if (!(pCountryData.Description.Length <= 300))
                FieldErrors.Set("Description", Properties.Resources.DomCode_DescrValidation);

            // Check for a validation error
            if (FieldErrors.Count > 0)
            {
                // There is a validation error... notify the caller
                string Msg = "";
                foreach (string key in FieldErrors.Keys)
                    Msg += key + " - " + FieldErrors[key] + System.Environment.NewLine;
                // Country failures have their own message prefix and log title, "Country Data
                // Field Validation Failure!" and "Country Field Validation".
                Logger.Write("Country Data Field Validation Failure!" + System.Environment.NewLine + Msg, "Field Validation", 1, 10, TraceEventType.Warning, "Country Field Validation");
                return;
            }
            else
            {
                // No validation error... perhaps the update will work this time...

                // Call update sproc
                try
                {
                    Database db = GetDatabase("TALNENOR.DBConn");

                    // p_UpdateCountry receives the same seven positional values as the other
                    // update procedures.
                    int RowsAffected = db.ExecuteNonQuery("p_UpdateCountry",
                                                            pCountryData.ID,
                                                            pCountryData.Type, pCountryData.Key,
                                                            pCountryData.Value, pCountryData.Description,
                                                            WindowsIdentity.GetCurrent().Name,
                                                            pCountryData.ModToken);

                    Debug.WriteLineIf(this.TheSwitch.TraceInfo, "Rows Affected = " + RowsAffected.ToString(), this.ClassName + ":UpdateDomCode()");
                }
                catch (SqlException ex)
                {
                    Debug.WriteLineIf(this.TheSwitch.TraceError, ex.Message, this.ClassName + ":UpdateCountry()");
                    // Error 50000 becomes "Country has been Modified" under "Token" and ends the
                    // call without an exception.
                    if (ex.Number == 50000)
                    {
                        FieldErrors.Set("Token", "Country has been Modified");
                        return;
                    }
                    else
                    {
                        bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                        if (rethrow) throw;
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLineIf(this.TheSwitch.TraceError, ex.Message, this.ClassName + ":UpdateCountry()");
                    bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                    if (rethrow) throw;
                }
            }

            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "<--", this.ClassName + ":UpdateCountry()");
        }
        #endregion

        #region public void DeleteCountry( int pCountryID )
        // Delete Country record
        public void DeleteCountry(int pCountryID)
        {
            // Deletes a country after the ID check; error 50000 returns without an exception after
            // recording "Token", as for cities and states.
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "-->", this.ClassName + ":DeleteCountry()");

            // Check for parameter validity
            ValidationUtils.ArgumentNotNegative(pCountryID, "pCountryID");

            try
            {
                Database db = GetDatabase("TALNENOR.DBConn");
                int RowsAffected = 0;

                try
                {
                    // ID, account name and a trailing constant 0, bound by position.
                    RowsAffected = db.ExecuteNonQuery("p_DeleteCountry", pCountryID, WindowsIdentity.GetCurrent().Name,0);
                }
                catch (SqlException ex)
                {
                    if (ex.Number == 50000)
                    {
                        FieldErrors.Set("Token", "Country has been Modified");
                        return;
                    }
                    else
                    {
                        bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                        if (rethrow) throw;
                    }
                }
                // Zero when a non-50000 SQL error was swallowed in the inner block.
                Debug.WriteLineIf(this.TheSwitch.TraceInfo, "Rows Affected = " + RowsAffected.ToString(), this.ClassName + ":DeleteCountry()");
            }
            catch (Exception ex)
            {
                Debug.WriteLineIf(this.TheSwitch.TraceError, ex.Message, this.ClassName + ":DeleteCountry()");
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow) throw;
            }
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "<--", this.ClassName + ":DeleteCountry()");
        }
        #endregion

        #region public void UnDeleteCountry( int pCountryID )
        // Undelete Country record
        public void UnDeleteCountry(int pCountryID)
        {
            // Restores a country through p_UnDeleteCountry; 50000 is recorded under "Token" and
            // the method returns.
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "-->", this.ClassName + ":UnDeleteCountry()");

            // Check for parameter validity
            ValidationUtils.ArgumentNotNegative(pCountryID, "pCountryID");

            try
            {
                Database db = GetDatabase("TALNENOR.DBConn");
                int RowsAffected = 0;

                try
                {
                    RowsAffected = db.ExecuteNonQuery("p_UnDeleteCountry", pCountryID, WindowsIdentity.GetCurrent().Name);
                }
                catch (SqlException ex)
                {
                    if (ex.Number == 50000)
                    {
                        FieldErrors.Set("Token", "Country has been Modified");
                        return;
                    }
                    else
                    {
                        bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                        if (rethrow) throw;
                    }
                }

                Debug.WriteLineIf(this.TheSwitch.TraceInfo, "Rows Affected = " + RowsAffected.ToString(), this.ClassName + ":UnDeleteCountry()");
            }
            catch (Exception ex)
            {
                Debug.WriteLineIf(this.TheSwitch.TraceError, ex.Message, this.ClassName + ":UnDeleteCountry()");
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow) throw;
            }
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "<--", this.ClassName + ":UnDeleteCountry()");
        }
        #endregion

        #region public void PurgeCountries()
        // Purge deleted Countries
        public void PurgeCountries()
        {
            // Like PurgeCities, there is no inner SqlException handler: all failures go straight
            // to the policy, and FieldErrors is left as it was.
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "-->", this.ClassName + ":PurgeCountries()");

            try
            {
                Database db = GetDatabase("TALNENOR.DBConn");

                // Only the Windows account name is passed to p_PurgeCountries.
                int RowsAffected = db.ExecuteNonQuery("p_PurgeCountries", WindowsIdentity.GetCurrent().Name);

                Debug.WriteLineIf(this.TheSwitch.TraceInfo, "Rows Affected = " + RowsAffected.ToString(), this.ClassName + ":PurgeCountries()");
            }
            catch (Exception ex)
            {
                Debug.WriteLineIf(this.TheSwitch.TraceError, ex.Message, this.ClassName + ":PurgeCountries()");
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow) throw;
            }

            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "<--", this.ClassName + ":PurgeCountries()");
        }
        #endregion

        #region public void HideDomCode( int pDomCodeID )
        // Hide DomCode record
        public void HideDomCode(int pDomCodeID)
        {
            // Hiding passes false as pShow; both hiding and showing go through HideShowDomCode, so
            // they share its ID check and connection.
            HideShowDomCode(pDomCodeID, false);
        }
        #endregion

        #region public void ShowDomCode( int pDomCodeID )
        // Show DomCode record
        public void ShowDomCode(int pDomCodeID)
        {
            // pShow true is the only difference from HideDomCode.
            HideShowDomCode(pDomCodeID, true);
        }
        #endregion

        #region public void HideShowDomCode( int pDomCodeID, bool pShow )
        // Show or Hide DomCode record
        public void HideShowDomCode(int pDomCodeID, bool pShow)
        {
            // Sends ID, show flag and account name, in that order, to p_HideShowDomCode. No
            // SqlException is singled out, so error 50000 and every other failure go straight to
            // the policy, and FieldErrors is untouched.
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "-->", this.ClassName + ":HideShowDomCode()");

            // Check for parameter validity
            ValidationUtils.ArgumentNotNegative(pDomCodeID, "pDomCodeID");

            try
            {
                // The only DomCode method that names a key, and its key "TALNENOR.DOT.DBConn"
                // differs both from the unnamed default the other DomCode methods use and from
                // "TALNENOR.DBConn"; changing it moves only hide and show to another connection.
                Database db = GetDatabase("TALNENOR.DOT.DBConn");

                int RowsAffected = db.ExecuteNonQuery("p_HideShowDomCode", pDomCodeID, pShow, WindowsIdentity.GetCurrent().Name);

                Debug.WriteLineIf(this.TheSwitch.TraceInfo, "Rows Affected = " + RowsAffected.ToString(), this.ClassName + ":HideShowDomCode()");
            }
            catch (Exception ex)
            {
                Debug.WriteLineIf(this.TheSwitch.TraceError, ex.Message, this.ClassName + ":HideShowDomCode()");
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow) throw;
            }

            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "<--", this.ClassName + ":HideShowDomCode()");
        }
        #endregion

        #region public void HideCity( int pCityID )
        // Hide City record
        public void HideCity(int pCityID)
        {
            // Hiding a city passes false to HideShowCity, and showing passes true.
            HideShowCity(pCityID, false);
        }
        #endregion

        #region public void ShowCity( int pCityID )
        // Show City record
        public void ShowCity(int pCityID)
        {
            HideShowCity(pCityID, true);
        }
        #endregion

        #region public void HideShowCity( int pCityID, bool pShow )
        // Show or Hide City record
        public void HideShowCity(int pCityID, bool pShow)
        {
            // Sends ID, show flag and account name to p_HideShowCity on the "TALNENOR.DBConn" key;
            // every failure goes to the policy.
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "-->", this.ClassName + ":HideShowCity()");

            // Check for parameter validity
            ValidationUtils.ArgumentNotNegative(pCityID, "pCityID");

            try
            {
                Database db = GetDatabase("TALNENOR.DBConn");

                // Three positional values; the flag sits between the ID and the account name, and
                // that order must match the procedure.
                int RowsAffected = db.ExecuteNonQuery("p_HideShowCity", pCityID, pShow, WindowsIdentity.GetCurrent().Name);

                Debug.WriteLineIf(this.TheSwitch.TraceInfo, "Rows Affected = " + RowsAffected.ToString(), this.ClassName + ":HideShowCity()");
            }
            catch (Exception ex)
            {
                Debug.WriteLineIf(this.TheSwitch.TraceError, ex.Message, this.ClassName + ":HideShowCity()");
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow) throw;
            }

            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "<--", this.ClassName + ":HideShowCity()");
        }
        #endregion

        #region public void HideState( int pStateID )
        // Hide State record
        public void HideState(int pStateID)
        {
            // Hiding a state passes false to HideShowState, and showing passes true.
            HideShowState(pStateID, false);
        }
        #endregion

        #region public void ShowState( int pStateID )
        // Show State record
        public void ShowState(int pStateID)
        {
            HideShowState(pStateID, true);
        }
        #endregion

        #region public void HideShowState( int pStateID, bool pShow )
        // Show or Hide State record
        public void HideShowState(int pStateID, bool pShow)
        {
            // Same pattern as HideShowCity, against p_HideShowState, with the ID checked by
            // ArgumentNotNegative first.
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "-->", this.ClassName + ":HideShowState()");

            // Check for parameter validity
            ValidationUtils.ArgumentNotNegative(pStateID, "pStateID");

            try
            {
                Database db = GetDatabase("TALNENOR.DBConn");

                // ID, show flag and account name, bound by position.
                int RowsAffected = db.ExecuteNonQuery("p_HideShowState", pStateID, pShow, WindowsIdentity.GetCurrent().Name);

                Debug.WriteLineIf(this.TheSwitch.TraceInfo, "Rows Affected = " + RowsAffected.ToString(), this.ClassName + ":HideShowState()");
            }
            catch (Exception ex)
            {
                Debug.WriteLineIf(this.TheSwitch.TraceError, ex.Message, this.ClassName + ":HideShowState()");
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow) throw;
            }

            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "<--", this.ClassName + ":HideShowState()");
        }
        #endregion

        #region public void HideCountry( int pCountryID )
        // Hide Country record
        public void HideCountry(int pCountryID)
        {
            // Hiding a country passes false to HideShowCountry, and showing passes true.
            HideShowCountry(pCountryID, false);
        }
        #endregion

        #region public void ShowCountry( int pCountryID )
        // Show Country record
        public void ShowCountry(int pCountryID)
        {
            HideShowCountry(pCountryID, true);
        }
        #endregion

        #region public void HideShowCountry( int pCountryID, bool pShow )
        // Show or Hide Country record
        public void HideShowCountry(int pCountryID, bool pShow)
        {
            // Same pattern as the other hide/show methods, against p_HideShowCountry on the
            // "TALNENOR.DBConn" key.
            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "-->", this.ClassName + ":HideShowCountry()");

            // Check for parameter validity
            ValidationUtils.ArgumentNotNegative(pCountryID, "pCountryID");

            try
            {
                Database db = GetDatabase("TALNENOR.DBConn");

                // ID, show flag and account name, bound by position; the affected row count is
                // only traced.
                int RowsAffected = db.ExecuteNonQuery("p_HideShowCountry", pCountryID, pShow, WindowsIdentity.GetCurrent().Name);

                Debug.WriteLineIf(this.TheSwitch.TraceInfo, "Rows Affected = " + RowsAffected.ToString(), this.ClassName + ":HideShowCountry()");
            }
            catch (Exception ex)
            {
                Debug.WriteLineIf(this.TheSwitch.TraceError, ex.Message, this.ClassName + ":HideShowCountry()");
                bool rethrow = ExceptionPolicy.HandleException(ex, DefaultExceptionPolicyName);
                if (rethrow) throw;
            }

            Debug.WriteLineIf(this.TheSwitch.TraceVerbose, "<--", this.ClassName + ":HideShowCountry()");
        }
        #endregion
    }
}
