namespace TALNENOR.Model {
	using System.Data;

	#region ApplicationServiceProvider

	/// <summary>
	/// Summary description for IApplicationServiceProvider.
	/// </summary>
	///<remarks> 
	/// Common Data Access Layer<br/>
	/// [TALNENOR.Model] class<br/>
	/// =========================================================<br/>
	/// NOTE:  If you are using Interface this code must have a name space<br/>
	/// in order to work!<br/>

	/// <br/>
	/// [Interface] = IApplicationServiceProvider<br/>
	/// <br/>
	/// in this this class we pass <br/>
	/// 1. CLASSNAME --> IApplicationServiceProvider
	/// 2. ASSEMBLYAPPNAME --> TALNENOR.Model<br/>
	/// <br/>
	///</remarks>
	interface IApplicationServiceProvider{
		/// <summary>
		/// The parameterless overload lists providers; the three-argument overload narrows the list
		/// by type and filter text and can include hidden rows.
		/// </summary>
		DataSet GetAllApplicationServiceProviders();
		/// <summary>
		/// In the longer overloads, showAll and pShowAll include hidden or deleted rows, by the
		/// pattern Location uses where the flag is sent to the procedure as 1 or 0.
		/// </summary>
		DataSet GetAllApplicationServiceProviders(string type, string searchFor, bool showAll);
		/// <summary>
		/// There are two lookups, one by numeric ID and one by code string.
		/// </summary>
		ApplicationServiceProviderData GetApplicationServiceProviderByID(int ApplicationServiceProviderid);
		ApplicationServiceProviderData GetApplicationServiceProviderByCode(string ApplicationServiceProviderCode);
		void AddNewApplicationServiceProvider(ApplicationServiceProviderData pApplicationServiceProviderData);
		void UpdateApplicationServiceProvider(ApplicationServiceProviderData pApplicationServiceProviderData);
		void DeleteApplicationServiceProvider(int ApplicationServiceProviderid);
	}
	#endregion

	#region Course

	/// <summary>
	/// Summary description for ICourse.
	/// </summary>
	///<remarks> 
	/// Common Data Access Layer<br/>
	/// [TALNENOR.Model] class<br/>
	/// =========================================================<br/>
	/// NOTE:  If you are using Interface this code must have a name space<br/>
	/// in order to work!<br/>

	/// <br/>
	/// [Interface] = ICourse<br/>
	/// <br/>
	/// in this this class we pass <br/>
	/// 1. CLASSNAME --> ICourse
	/// 2. ASSEMBLYAPPNAME --> TALNENOR.Model<br/>
	/// <br/>
	///			Fine grain security is provided via the <br/>
	///			FunctionName='Course'
	///			Grant= none, ro, rw
	///			Share=
	///			UserName=*
	///			UserGroup=TALNENOR\DOT_DataEntry; TALNENOR\TALNENOR_Admins; TALNENOR\DOT_AccessSearch; TALNENOR\HR_Search
	/// 
	///</remarks>

	public interface ICourse{

		#region General Get Course Methods

		/// <summary>
		/// The string[] overloads accept several type codes at once. The bool overloads decide
		/// whether summer courses are included.
		/// </summary>
		DataSet GetAllCourses();

		DataSet GetAllOnlineCourses();

		DataSet GetAllCourses(string[] type);

		DataSet GetAllCourses(string type);

		DataSet GetAllCourses(string type, bool pIncludeSummerCourses);

		DataSet GetAllCourses(string[] type, bool pIncludeSummerCourses);
		
		#endregion

		#region Get Course By Course Year Methods

		/// <summary>
		/// The current-year overloads pick the course year themselves; the ByCourseYear overloads
		/// take it as a string.
		/// </summary>
		DataSet GetAllOnlineCoursesForCurrentCourseYear();

		DataSet GetAllCoursesForCurrentCourseYear(string[] type);

		DataSet GetAllCoursesForCurrentCourseYear(string type);

		DataSet GetAllCoursesByCourseYear(string type, string CourseYear);

		DataSet GetAllCoursesByCourseYear(string type, string CourseYear, bool pIncludeSummerCourses);

		DataSet GetAllCoursesByCourseYear(string[] type, string CourseYear);

		DataSet GetAllCoursesByCourseYear(string[] type, string CourseYear, bool pIncludeSummerCourses);

		#endregion

		#region Course CRUD & Hide/Show/Post methods

		/// <summary>
		/// The data-access pattern in this assembly suggests GetCourse may return null when no row
		/// exists.
		/// </summary>
		CourseData GetCourse(int pCourseID);

		void AddCourse(CourseData pCourseData);

		void UpdateCourse(CourseData pCourseData);

		void DeleteCourse(int pCourseID);

		void UnDeleteCourse(int pCourseID);

		void PurgeCourses();

		#endregion
	}

	#endregion

	#region Employees

	/// <summary>
	/// Summary description for IEmployee.
	/// </summary>
	///<remarks> 
	/// Common Data Access Layer<br/>
	/// [TALNENOR.Model] class<br/>
	/// =========================================================<br/>
	/// NOTE:  If you are using Interface this code must have a name space<br/>
	/// in order to work!<br/>

	/// <br/>
	/// [Interface] = IEmployee<br/>
	/// <br/>
	/// in this this class we pass <br/>
	/// 1. CLASSNAME --> IEmployee
	/// 2. ASSEMBLYAPPNAME --> TALNENOR.Model<br/>
	/// <br/>
	///			Fine grain security is provided via the <br/>
	///			FunctionName='Employee'
	///			Grant= none, ro, rw
	///			Share=
	///			UserName=*
	///			UserGroup=TALNENOR\HR_Data; TALNENOR\TALNENOR_Admins; TALNENOR\HR_Search
	/// 
	///</remarks>
	internal interface IEmployee : IUser{

		/// <summary>
		/// pByWhom names the caller and pAppRole names the application role. Every lookup that
		/// takes them receives both.
		/// </summary>
		DataSet GetAllEmployees(string pByWhom);

		/// <summary>
		/// pEmployeeID and pSSN are search criteria here, alongside the name and address fields;
		/// the shape is inferred from the other members of this interface.
		/// </summary>
		DataSet GetAllEmployees(string pFirstName, string pLastName, int pEmployeeID, string pSSN, string pAddress, string pByWhom);
		
		EmployeeData GetEmployeeInfo(string pUserLogin, string pByWhom, string pAppRole);
		
		EmployeeData GetEmployeeInfo(int pEmployeeID, string pByWhom, string pAppRole);
		
		EmployeeData GetEmployeeFullInfo(string pUserLogin, string pByWhom, string pAppRole);

		EmployeeData GetEmployeeFullInfo(int pEmployeeID, string pByWhom, string pAppRole);

		/// <summary>
		/// Each leave figure can be looked up by login or by employee ID, with or without caller
		/// and role.
		/// </summary>
		DataSet GetLeaveBalances(string pUserLogin);
		
		DataSet GetLeaveBalances(int pEmployeeID);
		
		DataSet GetLeaveBalances(string pUserLogin, string pByWhom, string pAppRole);
		
		DataSet GetLeaveBalances(int pEmployeeID, string pByWhom, string pAppRole);

		double GetAnnualLeaveBalance(string pUserLogin);

		double GetPersonalLeaveBalance(string pUserLogin);
		
		double GetSickLeaveBalance(string pUserLogin);

		double GetAnnualLeaveBalance(int pEmployeeID);

		double GetPersonalLeaveBalance(int pEmployeeID);

		double GetSickLeaveBalance(int pEmployeeID);

		double GetAnnualLeaveBalance(string pUserLogin, string pByWhom, string pAppRole);

		double GetPersonalLeaveBalance(string pUserLogin, string pByWhom, string pAppRole);
		
		double GetSickLeaveBalance(string pUserLogin, string pByWhom, string pAppRole);

		double GetAnnualLeaveBalance(int pEmployeeID, string pByWhom, string pAppRole);

		double GetPersonalLeaveBalance(int pEmployeeID, string pByWhom, string pAppRole);

		double GetSickLeaveBalance(int pEmployeeID, string pByWhom, string pAppRole);

		/// <summary>
		/// pBenefitCodes is a single string, so it may hold several codes, but its format is not
		/// defined here.
		/// </summary>
		bool IsBenefitEligible(string pUserLogin, string pBenefitCodes);

		bool IsBenefitEligible(int pEmployeeID, string pBenefitCodes);
	}
	#endregion
	#region Location

	/// <summary>
	/// Summary description for ILocation.
	/// </summary>
	///<remarks> 
	/// Common Data Access Layer<br/>
	/// [TALNENOR.Model] class<br/>
	/// =========================================================<br/>
	/// NOTE:  If you are using Interface this code must have a name space<br/>
	/// in order to work!<br/>

	/// <br/>
	/// [Interface] = ILocation<br/>
	/// <br/>
	/// in this this class we pass <br/>
	/// 1. CLASSNAME --> ILocation
	/// 2. ASSEMBLYAPPNAME --> TALNENOR.Model<br/>
	/// <br/>
	///			Fine grain security is provided via the <br/>
	///			FunctionName='Location'
	///			Grant= none, ro, rw
	///			Share=
	///			UserName=*
	///			UserGroup=TALNENOR\DOT; TALNENOR\TALNENOR_Admins 
	///			SecurityFilter= 
	///			RowFilter=
	///			ColFilter=
	/// 
	///</remarks>

	public interface ILocation{

		/// <summary>
		/// Location implements each of these members. UnDelete, Purge and Hide/Show always throw
		/// NotImplementedException.
		/// </summary>
		DataSet GetAllLocations();

		DataSet GetAllHighSchools();

		DataSet GetAllMiddleSchools();

		DataSet GetAllElementarySchools();

		DataSet GetAllAdminLocations();

		DataSet GetAllLocations(string type);
		
		DataSet GetAllLocations(string type, string subType);

		/// <summary>
		/// In Location, type and subType are limited to 4 characters and pShowAll is sent to the
		/// procedure as 1 or 0.
		/// </summary>
		DataSet GetAllLocations(string type, string subType, bool pShowAll);

		LocationData GetLocation(int pLocationID);

		void AddLocation(LocationData pLocationData);

		/// <summary>
		/// Location does not throw on validation or concurrency failures; it records them in
		/// FieldErrors and returns.
		/// </summary>
		void UpdateLocation(LocationData pLocationData);

		void DeleteLocation(int pLocationID);
		
		void UnDeleteLocation(int pLocationID);

		void PurgeLocations();

		void HideShowLocation(int pLocationID, bool pShow);

		void HideLocation(int pLocationID);

		void ShowLocation(int pLocationID);

	}
	#endregion

	#region Report

	/// <remarks> 
	/// Common Data Access Layer<br/>
	/// [TALNENOR.Model] class<br/>
	/// =========================================================<br/>
	///			Fine grain security is provided via the <br/>
	///			FunctionName='Report'
	///			Grant= none, ro, rw
	///			Share=
	///			UserName=*
	///			UserGroup= 
	///			SecurityFilter= 
	///			RowFilter=
	///			ColFilter=
	/// 
	///</remarks>

	public interface IReport{

		DataSet GetAllReports(string pByWhom);

		/// <summary>
		/// Report sends this two-string call to the three-string overload, which treats the first
		/// argument as the view, not as search text.
		/// </summary>
		DataSet GetAllReports(string pView, string pByWhom);

		DataSet GetAllReports(string pView, string SearchFor, string pByWhom);

		DataSet GetAllReports(string pView, string SearchFor, bool pShowAll, string pByWhom);

		ReportData GetReport(int pReportID);
		
		/// <summary>
		/// Report handles AddReport by calling UpdateReport.
		/// </summary>
		void AddReport(ReportData pReportData);
		
		void UpdateReport(ReportData pReportData);

		/// <summary>
		/// The interface has no UnDeleteReport, although the Report class defines one.
		/// </summary>
		void DeleteReport(int pReportID);
		
		void PurgeReports();

		void ShowReport(int pReportID);

		void HideReport(int pReportID);

		void HideShowReport(int pReportID, bool pShow);
	}
	#endregion

	#region School

	/// <summary>
	/// Summary description for ISchool.
	/// </summary>
	///<remarks> 
	/// Common Data Access Layer<br/>
	/// [TALNENOR.Model] class<br/>
	/// =========================================================<br/>
	/// NOTE:  If you are using Interface this code must have a name space<br/>
	/// in order to work!<br/>

	/// <br/>
	/// [Interface] = ISchool<br/>
	/// <br/>
	/// in this this class we pass <br/>
	/// 1. CLASSNAME --> ISchool
	/// 2. ASSEMBLYAPPNAME --> TALNENOR.Model<br/>
	/// <br/>
	///</remarks>

	public interface ISchool{

		#region General Get Location Methods

		/// <summary>
		/// The parameterless list methods take no type argument, so the school kind is implied by
		/// the method name.
		/// </summary>
		DataSet GetAllSchools();

		DataSet GetAllHighSchools();

		DataSet GetAllMiddleSchools();

		DataSet GetAllElementarySchools();

		/// <summary>
		/// The string[] overloads accept several school types at once; the bool overloads decide
		/// whether summer schools are included.
		/// </summary>
		DataSet GetAllSchools(string[] type);

		DataSet GetAllSchools(string type);

		DataSet GetAllSchools(string type, bool pIncludeSummerSchools);

		DataSet GetAllSchools(string[] type, bool pIncludeSummerSchools);
		
		#endregion

		#region Get Location By School Year Methods

		/// <summary>
		/// The current-year methods pick the school year themselves; the BySchoolYear overloads
		/// take it as a string.
		/// </summary>
		DataSet GetAllHighSchoolsForCurrentSchoolYear();
		
		DataSet GetAllMiddleSchoolsForCurrentSchoolYear();

		DataSet GetAllElementarySchoolsForCurrentSchoolYear();

		DataSet GetAllSchoolsForCurrentSchoolYear(string[] type);

		DataSet GetAllSchoolsForCurrentSchoolYear(string type);

		DataSet GetAllSchoolsBySchoolYear(string type, string SchoolYear);
		
		DataSet GetAllSchoolsBySchoolYear(string type, string SchoolYear, bool pIncludeSummerSchools);

		DataSet GetAllSchoolsBySchoolYear(string[] type, string SchoolYear);

		DataSet GetAllSchoolsBySchoolYear(string[] type, string SchoolYear, bool pIncludeSummerSchools);
		
		#endregion

		#region Location CRUD & Hide/Show/Post methods

		/// <summary>
		/// Neither Purge nor Hide/Show is part of this contract.
		/// </summary>
		SchoolData GetSchool(int pSchoolID);

		void AddSchool(SchoolData pSchoolData);

		void UpdateSchool(SchoolData pSchoolData);

		void DeleteSchool(int pSchoolID);

		void UnDeleteSchool(int pSchoolID);
		#endregion
	}
	#endregion
	#region Student

	/// <summary>
	/// Summary description for IStudent.
	/// </summary>
	///<remarks> 
	/// Common Data Access Layer<br/>
	/// [TALNENOR.Model] class<br/>
	/// =========================================================<br/>
	/// NOTE:  If you are using Interface this code must have a name space<br/>
	/// in order to work!<br/>

	/// <br/>
	/// [Interface] = IStudent<br/>
	/// <br/>
	/// in this this class we pass <br/>
	/// 1. CLASSNAME --> IStudent
	/// 2. ASSEMBLYAPPNAME --> TALNENOR.Model<br/>
	/// <br/>
	///			Fine grain security is provided via the <br/>
	///			FunctionName='Student'
	///			Grant= none, ro, rw
	///			Share=
	///			UserName=*
	///			UserGroup=TALNENOR\HR_Data; TALNENOR\TALNENOR_Admins ; TALNENOR\HR_LOCAL
	/// 
	///</remarks>
	internal interface IStudent : IUser{

		/// <summary>
		/// pByWhom names the caller and pAppRole names the application role; students are looked up
		/// by their perm number.
		/// </summary>
		DataSet GetAllStudents(string pByWhom);

		/// <summary>
		/// Student and parent name fields, perm number, SSN, address, phone and test ID are search
		/// criteria.
		/// </summary>
		DataSet GetAllStudents(string pStuFirstName, string pStuLastName, string pStuPermNum, string pStuSSN, string pStuAddress, string pPntFirstName, string pPntLastName, string pPntAddress, string pPhone, string pStuTestID, string pByWhom);
		
		StudentData GetStudentInfo(string pPermNum, string pByWhom, string pAppRole);
		
		StudentData GetStudentFullInfo(string pPermNum, string pByWhom, string pAppRole);
	}
	#endregion
}
