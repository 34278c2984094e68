using System;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using TALNENOR.DOT.Util.Database;
using TALNENOR.DOT.Validation;

namespace TALNENOR.Model
{
    /// <summary>
    /// This is data access for employees. Lookups go by login or by employee number, and many
    /// overloads mark "not given" with an empty string or 0 so one stored procedure serves both
    /// keys.
    /// </summary>
    public class Employee : User, IEmployee
    {
        public Employee()
            : base( "Employee", "1.0", "TALNENOR.Model.Employee.Switch", "TALNENOR.Model.Employee.DBConn" )
		{
		}

		/// <summary>
		/// The caller-supplied string replaces the default connection key used by the parameterless
		/// constructor.
		/// </summary>
		public Employee( string pDBConnectionKey )
            : base( "Employee", "1.0", "TALNENOR.Model.Employee.Switch", pDBConnectionKey )
		{
		}


		/// <summary>
		/// This method gets all the Employee in the Employee tables.
		/// It calls the GetAllEmployees() overload with only the if worked by by whom param, 
		/// then all else defaults.
		/// <seealso cref="GetAllEmployees(string , string , int , string , string , string )"/>
		///
		/// </summary>
		/// <param name="pByWhom">user that is requesting the information.</param>
		/// <returns>A DataSet usually containing one Table with a single row per requested Employee</returns>
		public DataSet GetAllEmployees( string pByWhom )
		{
			// The empty strings and 0 are passed as filters that the procedure receives unchanged.
			// Only the requester is required.
			return GetAllEmployees( "", "", 0, "", "", pByWhom );
		}

		/// <summary>
		/// This method gets all the Employee in the Employee tables.
		/// </summary>
		/// <param name="pFirstName">First Name of an Employee.</param>
		/// <param name="pLastName">Last Name of an Employee.</param>
		/// <param name="pEmployeeID">Employee ID of an Employee.</param>
		/// <param name="pSSN">Social Security Number of an Employee</param>
		/// <param name="pAddress">Street address of an Employee.</param>
		/// <param name="pByWhom">user that is requesting the information.</param>
		/// <returns>A DataSet usually containing one Table with a single row per requested Employee</returns>
		public DataSet GetAllEmployees( string pFirstName, string pLastName, int pEmployeeID, string pSSN, string pAddress,
		                                string pByWhom )
		{
			Debug.WriteLineIf( TheSwitch.TraceVerbose, "-->", ClassName + ":GetAllEmployees()" );

			//Validate Arguments
			ValidationUtils.ArgumentConditionTrue( pFirstName.Length <= 20, "pFirstName",
			                                       "Employee First Name string max length is 20!" );
			ValidationUtils.ArgumentConditionTrue( pLastName.Length <= 20, "pLastName",
			                                       "Employee Last Name string max length is 20!" );
			ValidationUtils.ArgumentNotNegative( pEmployeeID, "pEmployeeID" );
			ValidationUtils.ArgumentConditionTrue( pSSN.Length <= 10, "pSSN",
			                                       "Employee SSN string max length is 10!" );
			ValidationUtils.ArgumentConditionTrue( pAddress.Length <= 35, "pAddress",
			                                       "Employee Address string max length is 35!" );
			// The length is read before the null-or-empty check, so a null pByWhom fails with a
			// NullReferenceException.
			ValidationUtils.ArgumentConditionTrue( pByWhom.Length <= 12, "pByWhom", "By Whom User string max length is 12!" );
			ValidationUtils.ArgumentNotNullOrEmpty( pByWhom, "pByWhom" );

			DataSet ds = null;
			var connectionString = "";
			try
			{
				var db = GetDatabase();
				connectionString = db.ConnectionString;
				// The arguments are matched to the procedure's parameters by position, so their
				// order must follow the procedure's declaration.
				ds = db.ExecuteDataSet( "p_GetAllEmployees", pFirstName, pLastName, pEmployeeID, pSSN, pAddress, pByWhom );
				Debug.WriteLineIf( TheSwitch.TraceInfo, "Table Count = " + ds.Tables.Count.ToString(), ClassName + ":GetAllEmployees()" );
				Debug.WriteLineIf( TheSwitch.TraceInfo, "Row Count = " + ds.Tables[ 0 ].Rows.Count.ToString(), ClassName + ":GetAllEmployees()" );
			}
			catch( Exception ex )
			{
				Debug.WriteLineIf( TheSwitch.TraceError, string.Format( "{0}\nConnection String is '{1}'.\nDBKey is '{2}'.", ex.Message, connectionString, DBConnectionKey ), ClassName + ":GetAllEmployees()" );
				// Data.Add throws if the key already exists, so this relies on the exception not
				// having passed through a handler that added "Connection String" before.
				ex.Data.Add( "Connection String", connectionString );
				// HandleException returns true when the configured policy asks for a rethrow.
				// Otherwise the exception is swallowed and the method returns whatever ds held,
				// which may be null.
				if( ExceptionPolicy.HandleException( ex, DefaultExceptionPolicyName ) )
				{
					throw;
				}
			}

			Debug.WriteLineIf( TheSwitch.TraceVerbose, "<--", ClassName + ":GetAllEmployees()" );
			return ds;
		}

		/// <summary>
		/// This method gets all the Employee information from the Employee tables for a given
		/// user login.  
		/// </summary>
		///
		/// <param name="pUserLogin">Login name of a User.</param>
		/// <param name="pByWhom">user that is requesting the information.</param>
		/// <returns>A EmployeeData object with all the attributes.</returns>
		public EmployeeData GetEmployeeInfo( string pUserLogin, string pByWhom, string pAppRole )
		{
			Debug.WriteLineIf( TheSwitch.TraceVerbose, "-->", ClassName + ":GetEmployeeInfo()" );

			//Validate Input.
			ValidationUtils.ArgumentNotNullOrEmpty( pUserLogin, "pUserLogin" );
			EmployeeData edResult = null;
			DataSet dsEmployee = new DataSet();

			try
			{
				Database db = GetDatabase();
				// Passing 0 as the employee number leaves the login as the selector for the
				// procedure.
				dsEmployee = db.ExecuteDataSet( "p_GetEmployee", pUserLogin, 0, pByWhom, pAppRole );
				Debug.WriteLineIf( TheSwitch.TraceInfo, "Table Count = " + dsEmployee.Tables.Count.ToString(), ClassName + ":GetEmployeeInfo()" );
				if( dsEmployee.Tables.Count > 0 ) Debug.WriteLineIf( TheSwitch.TraceInfo, "Table[0] Row Count = " + dsEmployee.Tables[0].Rows.Count.ToString(), ClassName + ":GetEmployeeInfo()" );

				// The procedure returning no table, or a table with no rows, means no such
				// employee, and null is returned rather than an exception.
				if( dsEmployee.Tables.Count <= 0 )
				{
					return null;
				}
				if( dsEmployee.Tables[ 0 ].Rows.Count <= 0 )
				{
					return null;
				}

				// Only the first row is mapped. Any further rows returned for the same login are
				// ignored.
				edResult = MakeEmployeeData( dsEmployee );
			}

			catch( Exception ex )
			{
				Debug.WriteLineIf( TheSwitch.TraceError, ex.Message, ClassName + ":GetEmployeeInfo()" );
				// When the policy does not rethrow, the caller gets null, the same result as for a
				// missing employee.
				if( ExceptionPolicy.HandleException( ex, DefaultExceptionPolicyName ) )
				{
					throw;
				}
			}

			return edResult;
		}

		///<summary>
		///This method gets all the Employee information from the Employee tables for a given
		///EmployeeID.
		///</summary>
		public EmployeeData GetEmployeeInfo( int pEmployeeID, string pByWhom, string pAppRole )
		{
			Debug.WriteLineIf( TheSwitch.TraceVerbose, "-->", ClassName + ":GetEmployeeInfo()" );

			//Validate Input.
			ValidationUtils.ArgumentIsPositive( pEmployeeID, "pEmployeeID" );
			EmployeeData edResult = null;
			DataSet dsEmployee = new DataSet();
			try
			{
				Database db = GetDatabase();
				// An empty login tells the procedure to select by employee number instead.
				dsEmployee = db.ExecuteDataSet( "p_GetEmployee", "", pEmployeeID, pByWhom, pAppRole );
				Debug.WriteLineIf( TheSwitch.TraceInfo, "Table Count = " + dsEmployee.Tables.Count.ToString(), ClassName + ":GetEmployeeInfo()" );
				if( dsEmployee.Tables.Count > 0 ) Debug.WriteLineIf( TheSwitch.TraceInfo, "Table[0] Row Count = " + dsEmployee.Tables[0].Rows.Count.ToString(), ClassName + ":GetEmployeeInfo()" );

				// A missing table or an empty result means no such employee, and null is returned.
				if( dsEmployee.Tables.Count <= 0 )
				{
					return null;
				}
				if( dsEmployee.Tables[ 0 ].Rows.Count <= 0 )
				{
					return null;
				}

				edResult = MakeEmployeeData( dsEmployee );
			}

			catch( Exception ex )
			{
				Debug.WriteLineIf( TheSwitch.TraceError, ex.Message, ClassName + ":GetEmployeeInfo()" );
				if( ExceptionPolicy.HandleException( ex, DefaultExceptionPolicyName ) )
				{
					throw;
				}
			}

			return edResult;
		}

		/// <summary>
		/// This method gets all the Employee info from the Employee, and the Active Directory.
		/// </summary>
		/// <param name="pUserLogin">Login name of a User.</param>
		/// <param name="pByWhom">user that is requesting the information.</param>
		/// <returns>A EmployeeData object with all the attributes from all sources.</returns>
		public EmployeeData GetEmployeeFullInfo( string pUserLogin, string pByWhom, string pAppRole )
		{
			Debug.WriteLineIf( TheSwitch.TraceVerbose, "-->", ClassName + ":GetEmployeeFullInfo()" );

			//Validate Input.
			ValidationUtils.ArgumentNotNullOrEmpty( pUserLogin, "pUserLogin" );
			UserData udInfo = null;
			EmployeeData edEmployeeInfo = null;
			EmployeeData edResult = null;

			try
			{
				// The directory lookup runs before the database lookup, and both must finish
				// before merging. A missing directory record still yields the database record, and
				// a missing database row yields null.
				udInfo = GetUserInfo( pUserLogin, pByWhom, pAppRole );
				edEmployeeInfo = GetEmployeeInfo( pUserLogin, pByWhom, pAppRole );
				edResult = MergeUserData( edEmployeeInfo, udInfo );
			}
			catch( Exception ex )
			{
				Debug.WriteLineIf( TheSwitch.TraceError, ex.Message, ClassName + ":GetEmployeeFullInfo()" );
				if( ExceptionPolicy.HandleException( ex, DefaultExceptionPolicyName ) )
				{
					throw;
				}
			}

			return edResult;
		}

		/// <summary>
		/// This method gets all the Employee info from the Employee, and the Active Directory.
		/// </summary>
		/// <param name="pEmployeeID">Employee ID of a User.</param>
		/// <param name="pByWhom">user that is requesting the information.</param>
		/// <returns>A EmployeeData object with all the attributes from all sources.</returns>
		public EmployeeData GetEmployeeFullInfo( int pEmployeeID, string pByWhom, string pAppRole )
		{
			Debug.WriteLineIf( TheSwitch.TraceVerbose, "-->", ClassName + ":GetEmployeeFullInfo()" );

			//Validate Input.
			ValidationUtils.ArgumentIsPositive( pEmployeeID, "pEmployeeID" );
			UserData udInfo = null;
			EmployeeData edEmployeeInfo = null;
			EmployeeData edResult = null;

			try
			{
				// This follows the same order and merge rule as the login overload, keyed by
				// employee number instead.
				udInfo = GetUserInfo( pEmployeeID, pByWhom, pAppRole );
				edEmployeeInfo = GetEmployeeInfo( pEmployeeID, pByWhom, pAppRole );
				edResult = MergeUserData( edEmployeeInfo, udInfo );
			}
			catch( Exception ex )
			{
				Debug.WriteLineIf( TheSwitch.TraceError, ex.Message, ClassName + ":GetEmployeeFullInfo()" );
				if( ExceptionPolicy.HandleException( ex, DefaultExceptionPolicyName ) )
				{
					throw;
				}
			}

			return edResult;
		}


		/// <summary>
		/// This method gathers all of the custom roles, the user is assigned to.
		/// </summary>
		/// <param name="pUserLogin">Login of the current employee.</param>
		/// <param name="pEmployeeID">EmployeeID of the current Employee.</param>
		/// <param name="pUser_ID">Unique Employee identifier.</param>
		/// <returns>DataSet</returns>
		public DataSet GetAssignedCustomRoles( string pUserLogin, int pEmployeeID, int pUser_ID )
		{
			Debug.WriteLineIf( TheSwitch.TraceVerbose, "-->", ClassName + ":GetAssignedCustomRoles()" );

			//Validate Input.
			ValidationUtils.ArgumentNotNegative( pEmployeeID, "pEmployeeID" );
			ValidationUtils.ArgumentNotNegative( pUser_ID, "pUser_ID" );
			// A null login is allowed and means pUser_ID is used as given. A login longer than 10
			// characters is rejected.
			ValidationUtils.ArgumentConditionTrue( pUserLogin == null || pUserLogin.Length <= 10, "pUserLogin", "Employee Login string max length is 10!" );

			DataSet dsCustomRoles = null;
			var connectionString = "";
			try
			{
				// The custom roles, groups and sites come from the database under the
				// "TALNENOR.Model.Custom.DBConn" key, not the class's own key. The DBConnectionKey
				// logged on failure is still the class key.
				var db = GetDatabase( "TALNENOR.Model.Custom.DBConn" );
				connectionString = db.ConnectionString;
				if( pUserLogin != null )
				{
					// A login given here takes precedence. The caller's pUser_ID is replaced by
					// the user_key found for that login. If no row matches, ExecuteScalar returns
					// null and Convert.ToInt32 turns that into 0.
					DbCommand cmdUser = db.GetSqlStringCommand( "SELECT TOP 1 user_key FROM dbo.UserInfo WHERE userid = @userid" );
					db.AddInParameter( cmdUser, "@userid", DbType.String, pUserLogin );
					pUser_ID = Convert.ToInt32( db.ExecuteScalar( cmdUser ) );
				}
				// The first argument selects the section of user data to return, here "AppRoles",
				// for the resolved user key.
				dsCustomRoles = db.ExecuteDataSet( "p_SC_SelectSectionByUserkey", "AppRoles", pUser_ID );
				Debug.WriteLineIf( TheSwitch.TraceInfo, "Table Count = " + dsCustomRoles.Tables.Count.ToString(), ClassName + ":GetAssignedCustomRoles()" );
				Debug.WriteLineIf( TheSwitch.TraceInfo, "Row Count = " + dsCustomRoles.Tables[ 0 ].Rows.Count.ToString(), ClassName + ":GetAssignedCustomRoles()" );
			}
			catch( Exception ex )
			{
				Debug.WriteLineIf( TheSwitch.TraceError, string.Format( "{0}\nConnection String is '{1}'.\nDBKey is '{2}'.", ex.Message, connectionString, DBConnectionKey ), ClassName + ":GetAssignedCustomRoles()" );
				ex.Data.Add( "Connection String", connectionString );
				if( ExceptionPolicy.HandleException( ex, DefaultExceptionPolicyName ) )
				{
					throw;
				}
			}

			Debug.WriteLineIf( TheSwitch.TraceVerbose, "<--", ClassName + ":GetAssignedCustomRoles()" );
			return dsCustomRoles;
		}



		/// <summary>
		/// This method gathers all of the groups, the user is assigned to.
		/// </summary>
		/// <param name="pUserLogin">Login of the current employee.</param>
		/// <param name="pEmployeeID">EmployeeID of the current Employee.</param>
		/// <param name="pUser_ID">Unique Employee identifier.</param>
		/// <returns>DataSet</returns>
		public DataSet GetAssignedCustomGroups( string pUserLogin, int pEmployeeID, int pUser_ID )
		{
			Trace.WriteLineIf( TheSwitch.TraceVerbose, "-->", ClassName + ":GetAssignedCustomGroups()" );

			//Validate Input.
			ValidationUtils.ArgumentNotNegative( pEmployeeID, "pEmployeeID" );
			ValidationUtils.ArgumentNotNegative( pUser_ID, "pUser_ID" );
			ValidationUtils.ArgumentConditionTrue( pUserLogin == null || pUserLogin.Length <= 10, "pUserLogin", "Employee Login string max length is 10!" );

			DataSet dsCustomGroups = null;
			var connectionString = "";
			try
			{
				var db = GetDatabase( "TALNENOR.Model.Custom.DBConn" );
				connectionString = db.ConnectionString;
				if( pUserLogin != null )
				{
					// A non-null login overrides pUser_ID with the looked-up user_key, which is 0
					// when the login has no row.
					DbCommand cmdUser = db.GetSqlStringCommand( "SELECT TOP 1 user_key FROM dbo.UserInfo WHERE userid = @userid" );
					db.AddInParameter( cmdUser, "@userid", DbType.String, pUserLogin );
					pUser_ID = Convert.ToInt32( db.ExecuteScalar( cmdUser ) );
				}
				// The "Groups" section is requested for the resolved user key.
				dsCustomGroups = db.ExecuteDataSet( "p_SC_SelectSectionByUserkey", "Groups", pUser_ID );
				Debug.WriteLineIf( TheSwitch.TraceInfo, "Table Count = " + dsCustomGroups.Tables.Count.ToString(), ClassName + ":GetAssignedCustomGroups()" );
				Debug.WriteLineIf( TheSwitch.TraceInfo, "Row Count = " + dsCustomGroups.Tables[ 0 ].Rows.Count.ToString(), ClassName + ":GetAssignedCustomGroups()" );
			}
			catch( Exception ex )
			{
				Debug.WriteLineIf( TheSwitch.TraceError, string.Format( "{0}\nConnection String is '{1}'.\nDBKey is '{2}'.", ex.Message, connectionString, DBConnectionKey ), ClassName + ":GetAssignedCustomGroups()" );
				ex.Data.Add( "Connection String", connectionString );
				if( ExceptionPolicy.HandleException( ex, DefaultExceptionPolicyName ) )
				{
					throw;
				}
			}

			Trace.WriteLineIf( TheSwitch.TraceVerbose, "<--", ClassName + ":GetAssignedCustomGroups()" );
			return dsCustomGroups;
		}

		/// <summary>
		/// This method gathers all of the choice sites the user is assigned to
		/// </summary>
		/// <param name="pUserLogin">Login of the current employee.</param>
		/// <param name="pEmployeeID">EmployeeID of the current Employee.</param>
		/// <param name="pUser_ID">Unique Employee identifier.</param>
		/// <returns>DataSet</returns>
		public DataSet GetAssignedCustomSites( string pUserLogin, int pEmployeeID, int pUser_ID )
		{
			Trace.WriteLineIf( TheSwitch.TraceVerbose, "-->", ClassName + ":GetAssignedCustomSites()" );
			//Validate Input.
			ValidationUtils.ArgumentNotNegative( pEmployeeID, "pEmployeeID" );
			ValidationUtils.ArgumentNotNegative( pUser_ID, "pUser_ID" );
			ValidationUtils.ArgumentConditionTrue( pUserLogin == null || pUserLogin.Length <= 10, "pUserLogin", "Employee Login string max length is 10!" );

			DataSet dsCustomSites = null;
			var connectionString = "";
			try
			{
				var db = GetDatabase( "TALNENOR.Model.Custom.DBConn" );
				connectionString = db.ConnectionString;
				if( pUserLogin != null )
				{
					// A non-null login overrides pUser_ID with the looked-up user_key, which is 0
					// when the login has no row.
					DbCommand cmdUser = db.GetSqlStringCommand( "SELECT TOP 1 user_key FROM dbo.UserInfo WHERE userid = @userid" );
					db.AddInParameter( cmdUser, "@userid", DbType.String, pUserLogin );
					pUser_ID = Convert.ToInt32( db.ExecuteScalar( cmdUser ) );
				}
				// The "Sites" section is requested for the resolved user key.
				dsCustomSites = db.ExecuteDataSet( "p_SC_SelectSectionByUserkey", "Sites", pUser_ID );
				Debug.WriteLineIf( TheSwitch.TraceInfo, "Table Count = " + dsCustomSites.Tables.Count.ToString(), ClassName + ":GetAssignedCustomSites()" );
				Debug.WriteLineIf( TheSwitch.TraceInfo, "Row Count = " + dsCustomSites.Tables[ 0 ].Rows.Count.ToString(), ClassName + ":GetAssignedCustomSites()" );
			}
			catch( Exception ex )
			{
				Debug.WriteLineIf( TheSwitch.TraceError, string.Format( "{0}\nConnection String is '{1}'.\nDBKey is '{2}'.", ex.Message, connectionString, DBConnectionKey ), ClassName + ":GetAssignedCustomSites()" );
				ex.Data.Add( "Connection String", connectionString );
				if( ExceptionPolicy.HandleException( ex, DefaultExceptionPolicyName ) )
				{
					throw;
				}
			}

			Trace.WriteLineIf( TheSwitch.TraceVerbose, "<--", ClassName + ":GetAssignedCustomSites()" );
			return dsCustomSites;
		}

		/// <summary>
		/// This method gets leave balances for a specific Employee.
		/// calls the GetLeaveBalances(string pUserLogin, string pByWhom, string pAppRole) overload.
		/// </summary>
		/// <param name="pUserLogin">Login name of a User.</param>
		/// <returns>DataSet usually containing 1 table with leave balance information.</returns>
		public DataSet GetLeaveBalances( string pUserLogin )
		{
			// The default call passes no requester and the "Basic" role.
			return GetLeaveBalances( pUserLogin, "", "Basic" );
		}

		/// <summary>
		/// This method gets leave balances for a specific Employee.
		/// </summary>
		/// <param name="pUserLogin">Login name of a User.</param>
		/// <param name="pByWhom">user that is requesting the information.</param>
		/// <param name="pAppRole">Type of Data requested: Basic.</param>
		/// <returns>DataSet usually containing 1 table with leave balance information.</returns>
		public DataSet GetLeaveBalances( string pUserLogin, string pByWhom, string pAppRole )
		{
			Debug.WriteLineIf( TheSwitch.TraceVerbose, "-->", ClassName + ":GetLeaveBalances()" );

			//Validate Input.
			ValidationUtils.ArgumentNotNullOrEmpty( pUserLogin, "pUserLogin" );
			DataSet dsLeaveBalances = new DataSet();

			try
			{
				Database db = GetDatabase();
				// Passing 0 as the employee number makes the login the selector, the same
				// convention as p_GetEmployee.
				dsLeaveBalances = db.ExecuteDataSet( "p_GetEmployeeLeaveBalances", pUserLogin, 0, pByWhom, pAppRole );
				Debug.WriteLineIf( TheSwitch.TraceInfo, "Table Count = " + dsLeaveBalances.Tables.Count.ToString(), ClassName + ":GetLeaveBalances()" );
				if( dsLeaveBalances.Tables.Count > 0 ) Debug.WriteLineIf( TheSwitch.TraceInfo, "Table[0] Row Count = " + dsLeaveBalances.Tables[0].Rows.Count.ToString(), ClassName + ":GetLeaveBalances()" );

				// An empty result becomes null. The balance methods below turn that null into an
				// ApplicationException.
				if( dsLeaveBalances.Tables.Count <= 0 )
				{
					return null;
				}
				if( dsLeaveBalances.Tables[ 0 ].Rows.Count <= 0 )
				{
					return null;
				}
			}

			catch( Exception ex )
			{
				Debug.WriteLineIf( TheSwitch.TraceError, ex.Message, ClassName + ":GetLeaveBalances()" );
				if( ExceptionPolicy.HandleException( ex, DefaultExceptionPolicyName ) )
				{
					throw;
				}
			}

			return dsLeaveBalances;
		}

		/// <summary>
		/// This method gets leave balances for a specific Employee.
		/// calls the GetLeaveBalances(int pEmployeeID, string pByWhom, string pAppRole) overload.
		/// </summary>
		/// <param name="pEmployeeID">EmployeeID of a User.</param>
		/// <returns>DataSet usually containing 1 table of leave balance information.</returns>
		public DataSet GetLeaveBalances( int pEmployeeID )
		{
			return GetLeaveBalances( pEmployeeID, "", "Basic" );
		}

		/// <summary>
		/// This method gets leave balances for a specific Employee.
		/// </summary>
		/// <param name="pEmployeeID">EmployeeID of a User.</param>
		/// <param name="pByWhom">user that is requesting the information.</param>
		/// <param name="pAppRole">Type of Data requested: Basic.</param>
		/// <returns>DataSet usually containing 1 table of leave balance information.</returns>
		public DataSet GetLeaveBalances( int pEmployeeID, string pByWhom, string pAppRole )
		{
			Debug.WriteLineIf( TheSwitch.TraceVerbose, "-->", ClassName + ":GetLeaveBalances()" );

			//Validate Input.
			ValidationUtils.ArgumentIsPositive( pEmployeeID, "pEmployeeID" );
			DataSet dsLeaveBalances = new DataSet();

			try
			{
				Database db = GetDatabase();
				// An empty login makes the employee number the selector.
				dsLeaveBalances = db.ExecuteDataSet( "p_GetEmployeeLeaveBalances", "", pEmployeeID, pByWhom, pAppRole );
				Debug.WriteLineIf( TheSwitch.TraceInfo, "Table Count = " + dsLeaveBalances.Tables.Count.ToString(), ClassName + ":GetLeaveBalances()" );
				if( dsLeaveBalances.Tables.Count > 0 ) Debug.WriteLineIf( TheSwitch.TraceInfo, "Table[0] Row Count = " + dsLeaveBalances.Tables[0].Rows.Count.ToString(), ClassName + ":GetLeaveBalances()" );

				if( dsLeaveBalances.Tables.Count <= 0 )
				{
					return null;
				}
				if( dsLeaveBalances.Tables[ 0 ].Rows.Count <= 0 )
				{
					return null;
				}
			}

			catch( Exception ex )
			{
				Debug.WriteLineIf( TheSwitch.TraceError, ex.Message, ClassName + ":GetLeaveBalances()" );
				if( ExceptionPolicy.HandleException( ex, DefaultExceptionPolicyName ) )
				{
					throw;
				}
			}

			return dsLeaveBalances;
		}

		/// <summary>
		/// This method gets the Annual Leave balance for a specific Employee.
		/// Calls the GetAnnualLeaveBalance(string pUserLogin, string pByWhom, string pAppRole) overload,
		/// calling with empty ByWhom and AppRole.
		/// <seealso cref="GetAnnualLeaveBalance(string pUserLogin, string pByWhom, string pAppRole)"/>
		/// </summary>
		/// <param name="pUserLogin">Login name of a User.</param>
		/// <returns>double Annual Leave Balance.</returns>
		public double GetAnnualLeaveBalance( string pUserLogin )
		{
			// Unlike GetLeaveBalances(string), both the requester and the role are passed empty
			// here, not "Basic".
			return GetAnnualLeaveBalance( pUserLogin, "", "" );
		}

		/// <summary>
		/// This method gets the Annual Leave balance for a specific Employee.
		/// </summary>
		/// <param name="pUserLogin">Login name of a User.</param>
		/// <param name="pByWhom">user that is requesting the information.</param>
		/// <param name="pAppRole">Type of Data requested: Basic.</param>
		/// <returns>double Annual Leave Balance.</returns>
		public double GetAnnualLeaveBalance( string pUserLogin, string pByWhom, string pAppRole )
		{
			Debug.WriteLineIf( TheSwitch.TraceVerbose, "-->", ClassName + ":GetAnnualLeaveBalance()" );

			//Validate Input.
			ValidationUtils.ArgumentNotNullOrEmpty( pUserLogin, "pUserLogin" );
			DataSet dsLeaveBalances = GetLeaveBalances( pUserLogin, pByWhom, pAppRole );

			// No balance row is a hard failure, thrown outside the try so the exception policy
			// does not see it. A null balance column, by contrast, yields 0.0.
			if( dsLeaveBalances == null )
			{
				throw new ApplicationException( string.Format( "No Balances found for User {0}!", pUserLogin ) );
			}

			double dALBalance = 0.0;

			try
			{
				// Only the first row of the first table is read. A DBNull AnnualLeave gives 0.0,
				// so a null balance and a zero balance cannot be told apart.
				DataRow drBalance = dsLeaveBalances.Tables[ 0 ].Rows[ 0 ];
				if( !DatabaseUtils.IsNull( drBalance[ "AnnualLeave" ] ) )
				{
					dALBalance = Convert.ToDouble( drBalance[ "AnnualLeave" ] );
				}
			}
			catch( Exception ex )
			{
				Debug.WriteLineIf( TheSwitch.TraceError, ex.Message, ClassName + ":GetAnnualLeaveBalance()" );
				if( ExceptionPolicy.HandleException( ex, DefaultExceptionPolicyName ) )
				{
					throw;
				}
			}

			return dALBalance;
		}

		/// <summary>
		/// This method gets the Annual Leave balance for a specific Employee.
		/// Calls the GetAnnualLeaveBalance(int pEmployeeID, string pByWhom, string pAppRole) overload,
		/// calling with empty ByWhom and AppRole.
		/// <seealso cref="GetAnnualLeaveBalance(int pEmployeeID, string pByWhom, string pAppRole)"/>
		/// </summary>
		/// <param name="pEmployeeID">EmployeeID of a User.</param>
		/// <returns>double Annual Leave Balance.</returns>
		public double GetAnnualLeaveBalance( int pEmployeeID )
		{
			return GetAnnualLeaveBalance( pEmployeeID, "", "" );
		}

		/// <summary>
		/// This method gets the Annual Leave balance for a specific Employee.
		/// </summary>
		/// <param name="pEmployeeID">EmployeeID of a User.</param>
		/// <param name="pByWhom">user that is requesting the information.</param>
		/// <param name="pAppRole">Type of Data requested: Basic.</param>
		/// <returns>double Annual Leave Balance.</returns>
		public double GetAnnualLeaveBalance( int pEmployeeID, string pByWhom, string pAppRole )
		{
			Debug.WriteLineIf( TheSwitch.TraceVerbose, "-->", ClassName + ":GetAnnualLeaveBalance()" );
			//Validate Input.
			ValidationUtils.ArgumentIsPositive( pEmployeeID, "pEmployeeID" );
			DataSet dsLeaveBalances = GetLeaveBalances( pEmployeeID, pByWhom, pAppRole );

			// A missing balance row throws outside the policy handling, and the message shows the
			// employee number where the login would appear.
			if( dsLeaveBalances == null )
			{
				throw new ApplicationException( string.Format( "No Balances found for User {0}!", pEmployeeID ) );
			}

			double dALBalance = 0.0;

			try
			{
				// A null AnnualLeave value gives 0.0.
				DataRow drBalance = dsLeaveBalances.Tables[ 0 ].Rows[ 0 ];
				if( !DatabaseUtils.IsNull( drBalance[ "AnnualLeave" ] ) )
				{
					dALBalance = Convert.ToDouble( drBalance[ "AnnualLeave" ] );
				}
			}
			catch( Exception ex )
			{
				Debug.WriteLineIf( TheSwitch.TraceError, ex.Message, ClassName + ":GetAnnualLeaveBalance()" );
				if( ExceptionPolicy.HandleException( ex, DefaultExceptionPolicyName ) )
				{
					throw;
				}
			}

			return dALBalance;
		}

		/// <summary>
		/// This method gets the Personal Leave balance for a specific Employee.
		/// Calls the GetPerLeaveBalance(string pUserLogin, string pByWhom, string pAppRole) overload,
		/// calling with empty ByWhom and AppRole.
		/// </summary>
		/// <see cref="GetPersonalLeaveBalance(string pUserLogin, string pByWhom, string pAppRole)"/>
		/// <param name="pUserLogin">Login name of a User.</param>
		/// <returns>double Personal Leave Balance.</returns>
		public double GetPersonalLeaveBalance( string pUserLogin )
		{
			return GetPersonalLeaveBalance( pUserLogin, "", "" );
		}

		/// <summary>
		/// This method gets the Personal Leave balance for a specific Employee.
		/// </summary>
		/// <param name="pUserLogin">Login name of a User.</param>
		/// <param name="pByWhom">user that is requesting the information.</param>
		/// <param name="pAppRole">Type of Data requested: Basic.</param>
		/// <returns>double Personal Leave Balance.</returns>
		public double GetPersonalLeaveBalance( string pUserLogin, string pByWhom, string pAppRole )
		{
			Debug.WriteLineIf( TheSwitch.TraceVerbose, "-->", ClassName + ":GetPersonalLeaveBalance()" );

			//Validate Input.
			ValidationUtils.ArgumentNotNullOrEmpty( pUserLogin, "pUserLogin" );
			DataSet dsLeaveBalances = GetLeaveBalances( pUserLogin, pByWhom, pAppRole );
			// This throws when no balance row exists. A null PersonalLeave value later gives 0.0.
			if( dsLeaveBalances == null )
			{
				throw new ApplicationException( string.Format( "No Balances found for User {0}!", pUserLogin ) );
			}
			double dPLBalance = 0.0;

			try
			{
				// The value is taken from the first row only. A null column leaves the 0.0
				// default.
				DataRow drBalance = dsLeaveBalances.Tables[ 0 ].Rows[ 0 ];
				if( !DatabaseUtils.IsNull( drBalance[ "PersonalLeave" ] ) )
				{
					dPLBalance = Convert.ToDouble( drBalance[ "PersonalLeave" ] );
				}
			}
			catch( Exception ex )
			{
				Debug.WriteLineIf( TheSwitch.TraceError, ex.Message, ClassName + ":GetPersonalLeaveBalance()" );
				if( ExceptionPolicy.HandleException( ex, DefaultExceptionPolicyName ) )
				{
					throw;
				}
			}

			return dPLBalance;
		}

		/// <summary>
		/// This method gets the Personal Leave balance for a specific Employee.
		/// Calls the GetPerLeaveBalance(int pEmployeeID, string pByWhom, string pAppRole) overload,
		/// calling with empty ByWhom and AppRole.
		/// </summary>
		/// <see cref="GetPersonalLeaveBalance(int pEmployeeID, string pByWhom, string pAppRole)"/>
		/// <param name="pEmployeeID">EmployeeID of a User.</param>
		/// <returns>double Personal Leave Balance.</returns>
		public double GetPersonalLeaveBalance( int pEmployeeID )
		{
			return GetPersonalLeaveBalance( pEmployeeID, "", "" );
		}

		/// <summary>
		/// This method gets the Personal Leave balance for a specific Employee.
		/// </summary>
		/// <param name="pEmployeeID">EmployeeID of a User.</param>
		/// <param name="pByWhom">user that is requesting the information.</param>
		/// <param name="pAppRole">Type of Data requested: Basic.</param>
		/// <returns>double Personal Leave Balance.</returns>
		public double GetPersonalLeaveBalance( int pEmployeeID, string pByWhom, string pAppRole )
		{
			Debug.WriteLineIf( TheSwitch.TraceVerbose, "-->", ClassName + ":GetPersonalLeaveBalance()" );

			//Validate Input.
			ValidationUtils.ArgumentIsPositive( pEmployeeID, "pEmployeeID" );
			DataSet dsLeaveBalances = GetLeaveBalances( pEmployeeID, pByWhom, pAppRole );

			if( dsLeaveBalances == null )
			{
				throw new ApplicationException( string.Format( "No Balances found for User {0}!", pEmployeeID ) );
			}

			double dPLBalance = 0.0;

			try
			{
				// A null PersonalLeave value gives 0.0.
				DataRow drBalance = dsLeaveBalances.Tables[ 0 ].Rows[ 0 ];
				if( !DatabaseUtils.IsNull( drBalance[ "PersonalLeave" ] ) )
				{
					dPLBalance = Convert.ToDouble( drBalance[ "PersonalLeave" ] );
				}
			}
			catch( Exception ex )
			{
				Debug.WriteLineIf( TheSwitch.TraceError, ex.Message, ClassName + ":GetPersonalLeaveBalance()" );
				if( ExceptionPolicy.HandleException( ex, DefaultExceptionPolicyName ) )
				{
					throw;
				}
			}

			return dPLBalance;
		}

		/// <summary>
		/// This method gets the Sick Leave balance for a specific Employee.
		/// calls the GetSickLeaveBalance(string pUserLogin, string pByWhom, string pAppRole) overload,
		/// calling with empty ByWhom and AppRoles.
		/// </summary>
		/// <see cref="GetSickLeaveBalance(string pUserLogin, string pByWhom, string pAppRole)"/>
		/// <param name="pUserLogin">Login name of a User.</param>
		/// <returns>double Sick Leave Balance.</returns>
		public double GetSickLeaveBalance( string pUserLogin )
		{
			return GetSickLeaveBalance( pUserLogin, "", "" );
		}

		/// <summary>
		/// This method gets the Sick Leave balance for a specific Employee.
		/// </summary>
		/// <param name="pUserLogin">Login name of a User.</param>
		/// <param name="pByWhom">user that is requesting the information.</param>
		/// <param name="pAppRole">Type of Data requested: Basic.</param>
		/// <returns>double Sick Leave Balance.</returns>
		public double GetSickLeaveBalance( string pUserLogin, string pByWhom, string pAppRole )
		{
			Debug.WriteLineIf( TheSwitch.TraceVerbose, "-->", ClassName + ":GetSickLeaveBalance()" );

			//Validate Input.
			ValidationUtils.ArgumentNotNullOrEmpty( pUserLogin, "pUserLogin" );
			DataSet dsLeaveBalances = GetLeaveBalances( pUserLogin, pByWhom, pAppRole );

			// This throws when no balance row exists. A null SickLeave value later gives 0.0.
			if( dsLeaveBalances == null )
			{
				throw new ApplicationException( string.Format( "No Balances found for User {0}!", pUserLogin ) );
			}

			double dSLBalance = 0.0;

			try
			{
				// The value is taken from the first row only. A null column leaves the 0.0
				// default.
				DataRow drBalance = dsLeaveBalances.Tables[ 0 ].Rows[ 0 ];
				if( !DatabaseUtils.IsNull( drBalance[ "SickLeave" ] ) )
				{
					dSLBalance = Convert.ToDouble( drBalance[ "SickLeave" ] );
				}
			}
			catch( Exception ex )
			{
				Debug.WriteLineIf( TheSwitch.TraceError, ex.Message, ClassName + ":GetSickLeaveBalance()" );
				if( ExceptionPolicy.HandleException( ex, DefaultExceptionPolicyName ) )
				{
					throw;
				}
			}

			return dSLBalance;
		}

		/// <summary>
		/// This method gets the Sick Leave balance for a specific Employee.
		/// Calls the GetSickLeaveBalance(int pEmployeeID, string pByWhom, string pAppRole) overload.
		/// </summary>
		/// <see cref="GetSickLeaveBalance(int pEmployeeID, string pByWhom, string pAppRole)"/>
		/// <param name="pEmployeeID">EmployeeID of a User.</param>
		/// <returns>double Sick Leave Balance.</returns>
		public double GetSickLeaveBalance( int pEmployeeID )
		{
			return GetSickLeaveBalance( pEmployeeID, "", "" );
		}

		/// <summary>
		/// This method gets the Sick Leave balance for a specific Employee.
		/// </summary>
		/// <param name="pEmployeeID">EmployeeID of a User.</param>
		/// <param name="pByWhom">user that is requesting the information.</param>
		/// <param name="pAppRole">Type of Data requested: Basic.</param>
		/// <returns>double Sick Leave Balance.</returns>
		public double GetSickLeaveBalance( int pEmployeeID, string pByWhom, string pAppRole )
		{
			Debug.WriteLineIf( TheSwitch.TraceVerbose, "-->", ClassName + ":GetSickLeaveBalance()" );
			//Validate Input.
			ValidationUtils.ArgumentIsPositive( pEmployeeID, "pEmployeeID" );
			DataSet dsLeaveBalances = GetLeaveBalances( pEmployeeID, pByWhom, pAppRole );

			if( dsLeaveBalances == null )
			{
				throw new ApplicationException( string.Format( "No Balances found for User {0}!", pEmployeeID ) );
			}

			double dSLBalance = 0.0;

			try
			{
				DataRow drBalance = dsLeaveBalances.Tables[ 0 ].Rows[ 0 ];
				// A null SickLeave value gives 0.0.
				if( !DatabaseUtils.IsNull( drBalance[ "SickLeave" ] ) )
				{
					dSLBalance = Convert.ToDouble( drBalance[ "SickLeave" ] );
				}
			}
			catch( Exception ex )
			{
				Debug.WriteLineIf( TheSwitch.TraceError, ex.Message, ClassName + ":GetSickLeaveBalance()" );
				if( ExceptionPolicy.HandleException( ex, DefaultExceptionPolicyName ) )
				{
					throw;
				}
			}

			return dSLBalance;
		}

		public bool IsBenefitEligible( string pUserLogin, string pBenefitCodes )
		{
			Debug.WriteLineIf( TheSwitch.TraceVerbose, "-->", ClassName + ":IsBenefitEligible()" );
			// A null or empty login returns false without a database call, instead of throwing as
			// the other login methods do.
			if( string.IsNullOrEmpty( pUserLogin ) )
			{//no userlogin
				return false;
			}

			bool bResult = false;
			try
			{
				// GetDatabase() follows the connection key given to the constructor.
				Database db = GetDatabase();
				DbCommand cmd = db.GetStoredProcCommand( "p_ValidateEmpBenefit" );
				Debug.WriteLineIf( TheSwitch.TraceVerbose, "Parameters " + cmd.Parameters.Count.ToString(), ClassName + ":IsBenefitEligible()" );
				db.AddInParameter( cmd, "@p_username", DbType.String, pUserLogin );
				// The procedure takes either a login or an employee number. Passing 0 here leaves
				// the login as the selector.
				db.AddInParameter( cmd, "@p_wiseno", DbType.Int32, 0 );
				db.AddInParameter( cmd, "@p_benefitCodes", DbType.String, pBenefitCodes );
				// The output value is read back only after ExecuteNonQuery, and Convert.ToBoolean
				// turns a DBNull result into false.
				db.AddOutParameter( cmd, "@p_eligible", DbType.Boolean, 1 );

				db.ExecuteNonQuery( cmd );
				bResult = Convert.ToBoolean( db.GetParameterValue( cmd, "@p_eligible" ) );
			}
			catch( Exception ex )
			{
				Debug.WriteLineIf( TheSwitch.TraceError, ex.Message, ClassName + ":IsBenefitEligible()" );
				if( ExceptionPolicy.HandleException( ex, DefaultExceptionPolicyName ) )
				{
					throw;
				}
			}

			Debug.WriteLineIf( TheSwitch.TraceVerbose, "<--", ClassName + ":IsBenefitEligible()" );
			return bResult;
		}

		public bool IsBenefitEligible( int pEmployeeID, string pBenefitCodes )
		{
			Debug.WriteLineIf( TheSwitch.TraceVerbose, "-->", ClassName + ":IsBenefitEligible()" );
			bool bResult = false;
			try
			{
				Database db = GetDatabase();
				DbCommand cmd = db.GetStoredProcCommand( "p_ValidateEmpBenefit" );
				Debug.WriteLineIf( TheSwitch.TraceVerbose, "Parameters " + cmd.Parameters.Count.ToString(), ClassName + ":IsBenefitEligible()" );
				// An empty login is passed so that the employee number selects the record. No
				// range check is made on pEmployeeID here, unlike the other number overloads.
				db.AddInParameter( cmd, "@p_username", DbType.String, "" );
				db.AddInParameter( cmd, "@p_wiseno", DbType.Int32, pEmployeeID );
				db.AddInParameter( cmd, "@p_benefitCodes", DbType.String, pBenefitCodes );
				db.AddOutParameter( cmd, "@p_eligible", DbType.Boolean, 1 );

				db.ExecuteNonQuery( cmd );
				bResult = Convert.ToBoolean( db.GetParameterValue( cmd, "@p_eligible" ) );
			}
			catch( Exception ex )
			{
				Debug.WriteLineIf( TheSwitch.TraceError, ex.Message, ClassName + ":IsBenefitEligible()" );
				if( ExceptionPolicy.HandleException( ex, DefaultExceptionPolicyName ) )
				{
					throw;
				}
			}

			Debug.WriteLineIf( TheSwitch.TraceVerbose, "<--", ClassName + ":IsBenefitEligible()" );
			return bResult;
		}

		/// <summary>
		/// Helper method that takes the the DataSet returned by GetEmpoyeeInfo stored procedure,
		/// and creates a single EmployeeData object.
		/// </summary>
		/// <param name="dsEmployee">DataSet returned by the GetEmployeeInfo stored procedure. Should have at least 1 Table,
		/// with at least one Row, with useful inforamtion.</param>
		/// <returns>EmployeeData class.</returns>
		private EmployeeData MakeEmployeeData( DataSet dsEmployee )
		{
			// The caller must have checked that table 0 has at least one row. Only that first row
			// is read.
			DataRow drInfo = dsEmployee.Tables[ 0 ].Rows[ 0 ];
			DateTime dtCreatedDate = DateTime.Now;
			string sModifiedBy = "";
			DateTime dtModifiedDate = DateTime.Now;
			string sCreatedBy = "";
			DateTime dtDeletedDate = DateTime.Now;
			string sDeletedBy = "";
			int iToken = 0;

			// The audit fields are fixed values and do not come from the row: "System"
			// as creator and modifier, and token 1.
			sCreatedBy = "System";
			if( !DatabaseUtils.IsNull( drInfo[ "CREATION_DATE" ] ) )
				dtCreatedDate = Convert.ToDateTime( drInfo[ "CREATION_DATE" ] );
			sModifiedBy = "System";
			iToken = 1;
			bool bIsDeletable = false;


			// The constructor receives sDeletedBy as "" and the modified and deleted dates
			// as the time of the call.
			EmployeeData edResult = new EmployeeData( Convert.ToInt32( drInfo[ "EMPLOYEE" ] ), sCreatedBy, dtCreatedDate, sModifiedBy, dtModifiedDate, sDeletedBy, dtDeletedDate, iToken, bIsDeletable );

			edResult.EmployeeID = Convert.ToInt32( drInfo[ "EMPLOYEE" ].ToString() );
			edResult.EmployeeFirstName = drInfo[ "FIRST_NAME" ].ToString().Trim();
			edResult.EmployeeMI = drInfo[ "MIDDLE_INIT" ].ToString().Trim();
			edResult.EmployeeMiddleName = drInfo[ "MIDDLE_NAME" ].ToString().Trim();
			edResult.EmployeeLastName = drInfo[ "LAST_NAME" ].ToString().Trim();
			if( !DatabaseUtils.IsNull( drInfo[ "ADDR1" ] ) )
				edResult.Address1 = drInfo[ "ADDR1" ].ToString().Trim();
			if( !DatabaseUtils.IsNull( drInfo[ "ADDR2" ] ) )
				edResult.Address2 = drInfo[ "ADDR2" ].ToString().Trim();
			if( !DatabaseUtils.IsNull( drInfo[ "ADDR3" ] ) )
				edResult.Address3 = drInfo[ "ADDR3" ].ToString().Trim();
			if( !DatabaseUtils.IsNull( drInfo[ "ADDR4" ] ) )
				edResult.Address4 = drInfo[ "ADDR4" ].ToString().Trim();
			if( !DatabaseUtils.IsNull( drInfo[ "CITY" ] ) )
				edResult.AddressCity = drInfo[ "CITY" ].ToString().Trim();
			if( !DatabaseUtils.IsNull( drInfo[ "STATE" ] ) )
				edResult.AddressState = drInfo[ "STATE" ].ToString().Trim();
			if( !DatabaseUtils.IsNull( drInfo[ "ZIP" ] ) )
				edResult.AddressZIP = drInfo[ "ZIP" ].ToString().Trim();
			if( !DatabaseUtils.IsNull( drInfo[ "EMP_STATUS" ] ) )
				edResult.EMPStatus = drInfo[ "EMP_STATUS" ].ToString().Trim();
			if( !DatabaseUtils.IsNull( drInfo[ "FICA_NBR" ] ) )
				edResult.FICANumber = drInfo[ "FICA_NBR" ].ToString().Trim();
			// Fields converted without a null check throw on DBNull, because DBNull.ToString() is
			// "" and Convert.ToInt32("") fails. The whole row is then rejected through the
			// caller's exception policy.
			edResult.EICStatus = Convert.ToInt32( drInfo[ "EIC_STATUS" ].ToString() );
			if( !DatabaseUtils.IsNull( drInfo[ "PROCESS_LEVEL" ] ) )
				edResult.ProcessLevel = drInfo[ "PROCESS_LEVEL" ].ToString().Trim();
			if( !DatabaseUtils.IsNull( drInfo[ "USER_LEVEL" ] ) )
				edResult.UserLevel = drInfo[ "USER_LEVEL" ].ToString().Trim();
			if( !DatabaseUtils.IsNull( drInfo[ "HM_DIST_CO" ] ) )
				edResult.HMDistributionCompany = drInfo[ "HM_DIST_CO" ].ToString().Trim();
			edResult.HMAccountingUnit = drInfo[ "HM_ACCT_UNIT" ].ToString().Trim();
			edResult.HMAccount = Convert.ToInt32( drInfo[ "HM_ACCOUNT" ].ToString() );
			edResult.HMSubAccount = Convert.ToInt32( drInfo[ "HM_SUB_ACCT" ].ToString() );
			if( !DatabaseUtils.IsNull( drInfo[ "JOB_CODE" ] ) )
				edResult.JobCode = drInfo[ "JOB_CODE" ].ToString().Trim();
			if( !DatabaseUtils.IsNull( drInfo[ "UNION_CODE" ] ) )
				edResult.UnionCode = drInfo[ "UNION_CODE" ].ToString().Trim();
			if( !DatabaseUtils.IsNull( drInfo[ "SUPERVISOR" ] ) )
				edResult.SupervisorCode = drInfo[ "SUPERVISOR" ].ToString().Trim();
			// Date columns are parsed from their string form, so the parse depends on the current
			// culture and a null date throws.
			edResult.DateHired = Convert.ToDateTime( drInfo[ "DATE_HIRED" ].ToString() );
			edResult.PayFrequency = Convert.ToInt32( drInfo[ "PAY_FREQUENCY" ].ToString() );
			edResult.Shift = Convert.ToInt32( drInfo[ "SHIFT" ].ToString() );
			if( !DatabaseUtils.IsNull( drInfo[ "SALARY_CLASS" ] ) )
				edResult.SalaryClass = drInfo[ "SALARY_CLASS" ].ToString().Trim();
			// Only an exact "Y" sets the flag. Anything else, including null, lowercase "y" or
			// padded values, gives false because the value is not trimmed.
			if( drInfo[ "EXEMPT_EMP" ].ToString() == "Y" ) edResult.IsExempt = true; else edResult.IsExempt = false;
			edResult.StandardHours = Convert.ToDecimal( drInfo[ "STAND_HOURS" ].ToString() );
			edResult.StandardAmount = Convert.ToDecimal( drInfo[ "STAND_AMT" ].ToString() );
			if( !DatabaseUtils.IsNull( drInfo[ "WARN_FLAG" ] ) )
				edResult.WarnFlag = drInfo[ "WARN_FLAG" ].ToString().Trim();
			edResult.WarnAdditionalPercentage = Convert.ToDecimal( drInfo[ "ADD_ALLOW_PER" ].ToString() );
			edResult.WarnAdditionalHours = Convert.ToDecimal( drInfo[ "ADD_ALLOW_HRS" ].ToString() );
			// This amount is stored as an int, so a value with a fractional part in text form
			// fails to convert.
			edResult.WarnAdditionalAmount = Convert.ToInt32( drInfo[ "ADD_ALLOW_AMT" ].ToString() );
			edResult.W2InsuranceCost = Convert.ToDecimal( drInfo[ "RPT_INS_COST" ].ToString() );
			if( !DatabaseUtils.IsNull( drInfo[ "AUTO_TIME_REC" ] ) )
				edResult.AutoGeneratedTimeRecords = drInfo[ "AUTO_TIME_REC" ].ToString().Trim();
			edResult.LastDeductableSequenceNumber = Convert.ToInt32( drInfo[ "LAST_DED_SEQ" ].ToString() );
			if( !DatabaseUtils.IsNull( drInfo[ "AUTO_DEPOSIT" ] ) )
				edResult.AutoDeposit = drInfo[ "AUTO_DEPOSIT" ].ToString().Trim();
			edResult.AdjustedHireDate = Convert.ToDateTime( drInfo[ "ADJ_HIRE_DATE" ].ToString() );
			edResult.AnniversaryDate = Convert.ToDateTime( drInfo[ "ANNIVERS_DATE" ].ToString() );
			// TerminationDate and DeathDate have no null check, so employees without these dates
			// rely on the procedure returning a non-null value.
			edResult.TerminationDate = Convert.ToDateTime( drInfo[ "TERM_DATE" ].ToString() );
			edResult.LastCommentSequenceNumber = Convert.ToInt32( drInfo[ "LAST_CMT_SEQ" ].ToString() );
			edResult.CreatedDate = Convert.ToDateTime( drInfo[ "CREATION_DATE" ].ToString() );
			edResult.FullTimeEquivalencyFactor = Convert.ToDecimal( drInfo[ "NBR_FTE" ].ToString() );
			if( drInfo[ "PENSION_PLAN" ].ToString() == "Y" ) edResult.IsPensionPlan = true; else edResult.IsPensionPlan = false;
			if( !DatabaseUtils.IsNull( drInfo[ "SCHEDULE" ] ) )
				edResult.PayGradeSchedule = drInfo[ "SCHEDULE" ].ToString().Trim();
			edResult.W2EBEAmount = Convert.ToDecimal( drInfo[ "EBE_AMOUNT" ].ToString() );
			edResult.W2SickPay = Convert.ToDecimal( drInfo[ "SICK_PAY" ].ToString() );
			if( !DatabaseUtils.IsNull( drInfo[ "OT_PLAN_CODE" ] ) )
				edResult.PayPlanCode = drInfo[ "OT_PLAN_CODE" ].ToString().Trim();
			if( drInfo[ "DECEASED" ].ToString() == "Y" ) edResult.IsDeceased = true; else edResult.IsDeceased = false;
			edResult.DeathDate = Convert.ToDateTime( drInfo[ "DEATH_DATE" ].ToString() );
			if( !DatabaseUtils.IsNull( drInfo[ "BSI_GROUP" ] ) )
				edResult.BSIGroupCode = drInfo[ "BSI_GROUP" ].ToString().Trim();
			if( !DatabaseUtils.IsNull( drInfo[ "WORK_STATE" ] ) )
				edResult.WorkState = drInfo[ "WORK_STATE" ].ToString().Trim();
			if( !DatabaseUtils.IsNull( drInfo[ "TAX_STATE" ] ) )
				edResult.TaxState = drInfo[ "TAX_STATE" ].ToString().Trim();
			if( !DatabaseUtils.IsNull( drInfo[ "TAX_PROVINCE" ] ) )
				edResult.TaxProvince = drInfo[ "TAX_PROVINCE" ].ToString().Trim();
			if( !DatabaseUtils.IsNull( drInfo[ "TAX_COUNTY" ] ) )
				edResult.CountyTaxingAuthority = drInfo[ "TAX_COUNTY" ].ToString().Trim();
			if( !DatabaseUtils.IsNull( drInfo[ "TAX_CITY" ] ) )
				edResult.CityTaxingAuthority = drInfo[ "TAX_CITY" ].ToString().Trim();
			edResult.W2MovingExpenses = Convert.ToDecimal( drInfo[ "MOVING_EXP" ].ToString() );
			if( drInfo[ "ALT_RATE_EXIST" ].ToString() == "Y" ) edResult.AlternatePayRatesExist = true; else edResult.AlternatePayRatesExist = false;
			if( !DatabaseUtils.IsNull( drInfo[ "PIN" ] ) )
				edResult.PIN = drInfo[ "PIN" ].ToString().Trim();
			if( !DatabaseUtils.IsNull( drInfo[ "TIPPED" ] ) )
				edResult.Tipped = drInfo[ "TIPPED" ].ToString().Trim();
			if( !DatabaseUtils.IsNull( drInfo[ "EMAIL_ADDRESS" ] ) )
				edResult.HomeEmailAddress = drInfo[ "EMAIL_ADDRESS" ].ToString().Trim();
			if( drInfo[ "MAX_LIMIT_OVRD" ].ToString() == "Y" ) edResult.IsCompensationLimitOverriden = true; else edResult.IsCompensationLimitOverriden = false;
			edResult.SecurityLevel = Convert.ToInt32( drInfo[ "SEC_LVL" ].ToString() );
			if( !DatabaseUtils.IsNull( drInfo[ "SEC_LOCATION" ] ) )
				edResult.SecurityLocation = drInfo[ "SEC_LOCATION" ].ToString().Trim();
			if( !DatabaseUtils.IsNull( drInfo[ "WORK_SCHED" ] ) )
				edResult.WorkSchedule = drInfo[ "WORK_SCHED" ].ToString().Trim();
			edResult.AnnualHours = Convert.ToInt32( drInfo[ "ANNUAL_HOURS" ].ToString() );
			if( !DatabaseUtils.IsNull( drInfo[ "WORK_COUNTY" ] ) )
				edResult.WorkCounty = drInfo[ "WORK_COUNTY" ].ToString().Trim();
			if( !DatabaseUtils.IsNull( drInfo[ "WORK_CITY" ] ) )
				edResult.WorkCity = drInfo[ "WORK_CITY" ].ToString().Trim();
			if( !DatabaseUtils.IsNull( drInfo[ "WORK_SCHOOL" ] ) )
				edResult.WorkSchool = drInfo[ "WORK_SCHOOL" ].ToString().Trim();
			if( !DatabaseUtils.IsNull( drInfo[ "WORK_COUNTRY" ] ) )
				edResult.WorkCountry = drInfo[ "WORK_COUNTRY" ].ToString().Trim();
			if( !DatabaseUtils.IsNull( drInfo[ "WORK_TRANSPORT" ] ) )
				edResult.WorkTransportation = drInfo[ "WORK_TRANSPORT" ].ToString().Trim();
			if( !DatabaseUtils.IsNull( drInfo[ "TAX_SCHOOL" ] ) )
				edResult.SchoolTaxAuthority = drInfo[ "TAX_SCHOOL" ].ToString().Trim();
			if( !DatabaseUtils.IsNull( drInfo[ "TAX_TRANSPORT" ] ) )
				edResult.TransportationTaxAuthority = drInfo[ "TAX_TRANSPORT" ].ToString().Trim();
			edResult.TotalFullTimeEquivalent = Convert.ToDecimal( drInfo[ "FTE_TOTAL" ].ToString() );
			edResult.NewHireDate = Convert.ToDateTime( drInfo[ "NEW_HIRE_DATE" ].ToString() );
			if( !DatabaseUtils.IsNull( drInfo[ "CURRENCY_CODE" ] ) )
				edResult.CurrencyCode = drInfo[ "CURRENCY_CODE" ].ToString().Trim();
			// The currency decimal count is taken as given, with no range check.
			edResult.CurrencyNumberOfDecimals = Convert.ToInt32( drInfo[ "CURR_ND" ].ToString() );
			if( !DatabaseUtils.IsNull( drInfo[ "COUNTRY_CODE" ] ) )
				edResult.HomeCountry = drInfo[ "COUNTRY_CODE" ].ToString().Trim();
			if( !DatabaseUtils.IsNull( drInfo[ "NAME_PREFIX" ] ) )
				edResult.NamePrefix = drInfo[ "NAME_PREFIX" ].ToString().Trim();
			if( !DatabaseUtils.IsNull( drInfo[ "NAME_SUFFIX" ] ) )
				edResult.NameSuffix = drInfo[ "NAME_SUFFIX" ].ToString().Trim();
			if( !DatabaseUtils.IsNull( drInfo[ "LAST_NAME_PRE" ] ) )
				edResult.PreviousLastName = drInfo[ "LAST_NAME_PRE" ].ToString().Trim();
			if( !DatabaseUtils.IsNull( drInfo[ "BUS_NBR_GRP" ] ) )
				edResult.BusinessNumberGroup = drInfo[ "BUS_NBR_GRP" ].ToString().Trim();
			if( !DatabaseUtils.IsNull( drInfo[ "COUNTY" ] ) )
				edResult.County = drInfo[ "COUNTY" ].ToString().Trim();
			edResult.FirstDayWorked = Convert.ToDateTime( drInfo[ "FST_DAY_WORKED" ].ToString() );
			edResult.LastDayPaid = Convert.ToDateTime( drInfo[ "LAST_DAY_PAID" ].ToString() );
			edResult.TaxFilterCode = Convert.ToInt32( drInfo[ "TAX_FILTER" ].ToString() );
			if( drInfo[ "REMOTE" ].ToString() == "Y" ) edResult.IsRemote = true; else edResult.IsRemote = false;

			// Columns checked with IsNull keep the EmployeeData defaults when null. The rest are
			// required to be present and convertible.
			return edResult;
		}

		/// <summary>
		/// This method tries to return an EmployeeData object, by merging an EmployeeInfo and ADInfo
		/// object.  If the ADInfo is null, it just returns the EmployeeInfo.
		/// </summary>
		private EmployeeData MergeUserData( EmployeeData EmployeeInfo, UserData ADInfo )
		{
			//if ADInfo is null, just return the employee info
			if( ADInfo == null || EmployeeInfo == null )
			{
				// With no directory record the database record is returned unchanged, and with no
				// employee row the result is null.
				return EmployeeInfo;
			}

			//replace all the active directory data.
			EmployeeInfo.ADID = ADInfo.ADID;
			// Every directory value below overwrites the database value, even when the directory
			// value is empty, so the directory is the source of truth for these fields after a
			// merge. EmployeeID keeps the database value.
			EmployeeInfo.WISEID = ADInfo.WISEID;
			EmployeeInfo.UserLastName = ADInfo.UserLastName;
			EmployeeInfo.UserFirstName = ADInfo.UserFirstName;
			EmployeeInfo.UserMI = ADInfo.UserMI;
			EmployeeInfo.SSN = ADInfo.SSN;
			EmployeeInfo.Type = ADInfo.Type;
			EmployeeInfo.TypeCode = ADInfo.TypeCode;
			EmployeeInfo.WorkLocation = ADInfo.WorkLocation;
			EmployeeInfo.Position = ADInfo.Position;
			EmployeeInfo.Title = ADInfo.Title;
			EmployeeInfo.PositionCode = ADInfo.PositionCode;
			EmployeeInfo.EmailAddress = ADInfo.EmailAddress;
			EmployeeInfo.DistinguishedName = ADInfo.DistinguishedName;
			EmployeeInfo.PrincipalName = ADInfo.PrincipalName;
			EmployeeInfo.LoginName = ADInfo.LoginName;
			EmployeeInfo.DisplayName = ADInfo.DisplayName;
			EmployeeInfo.WorkEmailAddress = ADInfo.WorkEmailAddress;
			EmployeeInfo.WorkPhone = ADInfo.WorkPhone;
			EmployeeInfo.HomeDirectory = ADInfo.HomeDirectory;
			EmployeeInfo.HomeDrive = ADInfo.HomeDrive;
			EmployeeInfo.ObjCategory = ADInfo.ObjCategory;
			EmployeeInfo.IsLogonScript = ADInfo.IsLogonScript;
			EmployeeInfo.IsDisabled = ADInfo.IsDisabled;
			EmployeeInfo.IsHomeDirRequired = ADInfo.IsHomeDirRequired;
			EmployeeInfo.IsLockedOut = ADInfo.IsLockedOut;
			EmployeeInfo.IsPasswordNotRequired = ADInfo.IsPasswordNotRequired;
			EmployeeInfo.IsPasswordChangable = ADInfo.IsPasswordChangable;
			EmployeeInfo.IsEncryptedPasswordAllowed = ADInfo.IsEncryptedPasswordAllowed;
			EmployeeInfo.IsTempDuplicateAccount = ADInfo.IsTempDuplicateAccount;
			EmployeeInfo.IsNormalAccount = ADInfo.IsNormalAccount;
			EmployeeInfo.IsInterDomainTrustAccount = ADInfo.IsInterDomainTrustAccount;
			EmployeeInfo.IsServerTrustAccount = ADInfo.IsServerTrustAccount;
			EmployeeInfo.IsPasswordNeverExpire = ADInfo.IsPasswordNeverExpire;
			EmployeeInfo.IsMNSLogonAccount = ADInfo.IsMNSLogonAccount;
			EmployeeInfo.IsSmartCardRequired = ADInfo.IsSmartCardRequired;
			EmployeeInfo.IsTrustedForDelegation = ADInfo.IsTrustedForDelegation;
			EmployeeInfo.IsNotDelegated = ADInfo.IsNotDelegated;
			EmployeeInfo.IsUseDesKeyOnly = ADInfo.IsUseDesKeyOnly;
			EmployeeInfo.IsPreAuthRequired = ADInfo.IsPreAuthRequired;
			EmployeeInfo.IsPasswordExpired = ADInfo.IsPasswordExpired;
			EmployeeInfo.IsDelegatable = ADInfo.IsDelegatable;
			EmployeeInfo.NickName = ADInfo.NickName;
			EmployeeInfo.ExchangeHomeServer = ADInfo.ExchangeHomeServer;
			EmployeeInfo.ExchangeMailBoxGuid = ADInfo.ExchangeMailBoxGuid;
			EmployeeInfo.ObjGUID = ADInfo.ObjGUID;
			EmployeeInfo.ObjSid = ADInfo.ObjSid;
			EmployeeInfo.Company = ADInfo.Company;
			EmployeeInfo.Department = ADInfo.Department;
			EmployeeInfo.PhysicalDeliveryOfficeName = ADInfo.PhysicalDeliveryOfficeName;

			//return result
			return EmployeeInfo;
		}

	}
}
