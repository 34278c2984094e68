-- Courses (Course.cs): online courses, courses of a course year, one course. A course year is
-- written 'YYYY-YYYY' and runs from July 1st; '' stands for the current one. Type 'O' is online.
DROP TABLE IF EXISTS Courses;
CREATE TABLE Courses (
  Courses_ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  CourseNum VARCHAR(10) NOT NULL,
  Title VARCHAR(50) NOT NULL,
  LongTitle VARCHAR(200) NULL,
  CourseAbrv VARCHAR(20) NULL,
  CourseType VARCHAR(4) NOT NULL,
  CourseYear CHAR(9) NOT NULL,
  Is_SummerCourse BOOLEAN NOT NULL DEFAULT FALSE
);

DROP PROCEDURE IF EXISTS p_GetAllOnlineCourses;
DROP PROCEDURE IF EXISTS p_GetAllCoursesByYear;
DROP PROCEDURE IF EXISTS p_GetCourse;
DELIMITER //
CREATE PROCEDURE p_GetAllOnlineCourses()
BEGIN
  SELECT Courses_ID, CourseNum, Title, LongTitle, CourseAbrv, CourseType, CourseYear, Is_SummerCourse
  FROM Courses WHERE CourseType = 'O' ORDER BY CourseYear, CourseNum;
END //
-- Types: one code or a comma list in either p_Type or p_TypeList; none gives every type.
CREATE PROCEDURE p_GetAllCoursesByYear(IN p_Type VARCHAR(100), IN p_CourseYear VARCHAR(9), IN p_TypeList VARCHAR(1000), IN p_IncludeSummerCourses BOOLEAN)
BEGIN
  DECLARE v_Year CHAR(9) DEFAULT IFNULL(NULLIF(p_CourseYear, ''),
    CONCAT(YEAR(CURDATE()) - (MONTH(CURDATE()) < 7), '-', YEAR(CURDATE()) + (MONTH(CURDATE()) >= 7)));
  SELECT Courses_ID, CourseNum, Title, LongTitle, CourseAbrv, CourseType, CourseYear, Is_SummerCourse
  FROM Courses
  WHERE (IFNULL(p_Type, '') = '' AND IFNULL(p_TypeList, '') = ''
         OR FIND_IN_SET(CourseType, p_Type) > 0 OR FIND_IN_SET(CourseType, p_TypeList) > 0)
    AND (p_IncludeSummerCourses OR NOT Is_SummerCourse)
    AND CourseYear = v_Year
  ORDER BY CourseNum;
END //
CREATE PROCEDURE p_GetCourse(IN p_Courses_ID INT)
BEGIN
  SELECT Courses_ID, CourseNum, Title, LongTitle, CourseAbrv, CourseType, CourseYear, Is_SummerCourse
  FROM Courses WHERE Courses_ID = p_Courses_ID;
END //
DELIMITER ;
