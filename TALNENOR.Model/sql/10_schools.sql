-- Schools (School.cs): the school list, by type and school year, schools in trial, one school.
-- A school year is written 'YYYY-YYYY' and runs from July 1st; '' stands for the current one.
DROP TABLE IF EXISTS Schools;
CREATE TABLE Schools (
  Schools_ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  SchoolNum VARCHAR(10) NOT NULL,
  SchoolName VARCHAR(100) NOT NULL,
  SchoolAbrv VARCHAR(20) NULL,
  ShortName VARCHAR(50) NULL,
  CAMNumber VARCHAR(10) NULL,
  FoodServicesCode VARCHAR(10) NULL,
  SchlType VARCHAR(4) NOT NULL,
  SchoolTypes_ID INT NOT NULL DEFAULT 0,
  SchoolTypeDesc VARCHAR(50) NULL,
  Is_High_School BOOLEAN NOT NULL DEFAULT FALSE,
  Is_Middle_School BOOLEAN NOT NULL DEFAULT FALSE,
  Is_Elementary_School BOOLEAN NOT NULL DEFAULT FALSE,
  IS_SummerSchool BOOLEAN NOT NULL DEFAULT FALSE,
  SummerSchool_Label VARCHAR(50) NULL,
  SummerSchools_ID INT NOT NULL DEFAULT 0,
  HostSchools_ID INT NOT NULL DEFAULT 0,
  TargetSchools_ID INT NOT NULL DEFAULT 0,
  Is_In_District BOOLEAN NOT NULL DEFAULT TRUE,
  Is_In_Trial BOOLEAN NOT NULL DEFAULT FALSE,
  DistrictNumber VARCHAR(10) NULL,
  District VARCHAR(50) NULL,
  Address VARCHAR(100) NULL,
  City VARCHAR(50) NULL,
  State VARCHAR(2) NULL,
  Country VARCHAR(50) NULL,
  County VARCHAR(50) NULL,
  ZIPCode VARCHAR(10) NULL,
  Telephone VARCHAR(20) NULL,
  FaxNum VARCHAR(20) NULL,
  StateFinanceCode VARCHAR(10) NULL,
  FirstSchoolYear CHAR(9) NOT NULL,
  LastSchoolYear CHAR(9) NULL
);

DROP PROCEDURE IF EXISTS p_GetAllSchools;
DROP PROCEDURE IF EXISTS p_GetAllSchoolsByYear;
DROP PROCEDURE IF EXISTS p_GetAllSchoolsInTrial;
DROP PROCEDURE IF EXISTS p_GetSchool;
DELIMITER //
-- Types: one code or a comma list in either p_Type or p_TypeList; none gives every type.
CREATE PROCEDURE p_GetAllSchools(IN p_Type VARCHAR(200), IN p_TypeList VARCHAR(200), IN p_IncludeSummerSchools BOOLEAN)
BEGIN
  CALL p_GetAllSchoolsByYear(p_Type, '', p_TypeList, p_IncludeSummerSchools);
END //
CREATE PROCEDURE p_GetAllSchoolsByYear(IN p_Type VARCHAR(200), IN p_SchoolYear VARCHAR(9), IN p_TypeList VARCHAR(200), IN p_IncludeSummerSchools BOOLEAN)
BEGIN
  DECLARE v_Year CHAR(9) DEFAULT IFNULL(NULLIF(p_SchoolYear, ''),
    CONCAT(YEAR(CURDATE()) - (MONTH(CURDATE()) < 7), '-', YEAR(CURDATE()) + (MONTH(CURDATE()) >= 7)));
  SELECT Schools_ID, SchoolAbrv, SchoolNum, CAMNumber AS CAMNum, FoodServicesCode, SchoolName AS Longname,
         p_IncludeSummerSchools AS IncludeSummerSchools, IS_SummerSchool, SummerSchools_ID, HostSchools_ID,
         SummerSchool_Label, SchlType, ShortName
  FROM Schools
  WHERE (IFNULL(p_Type, '') = '' AND IFNULL(p_TypeList, '') = ''
         OR FIND_IN_SET(SchlType, p_Type) > 0 OR FIND_IN_SET(SchlType, p_TypeList) > 0)
    AND (p_IncludeSummerSchools OR NOT IS_SummerSchool)
    AND FirstSchoolYear <= v_Year AND (LastSchoolYear IS NULL OR LastSchoolYear >= v_Year)
  ORDER BY SchoolName;
END //
CREATE PROCEDURE p_GetAllSchoolsInTrial()
BEGIN
  SELECT Schools_ID, SchoolAbrv, SchoolNum, CAMNumber AS CAMNum, SchoolName AS Longname, SchlType, ShortName
  FROM Schools WHERE Is_In_Trial ORDER BY SchoolName;
END //
CREATE PROCEDURE p_GetSchool(IN p_Schools_ID INT)
BEGIN
  SELECT Schools_ID, SchoolNum, SchoolName, SchoolAbrv, ShortName, CAMNumber, FoodServicesCode, SchlType,
         SchoolTypes_ID, SchoolTypeDesc, Is_High_School, Is_Middle_School, Is_Elementary_School, IS_SummerSchool,
         SummerSchool_Label, SummerSchools_ID, HostSchools_ID, TargetSchools_ID, Is_In_District, DistrictNumber,
         District, Address, City, State, Country, County, ZIPCode, Telephone, FaxNum, StateFinanceCode
  FROM Schools WHERE Schools_ID = p_Schools_ID;
END //
DELIMITER ;
