-- TALNENOR.DOT.WRS.Model: procedures of Report (catalogue, read, add, update, delete, undelete, duplicate,
-- purge, hide and show). Parameters are named as Report.cs adds them; columns are always
-- qualified, since a bare name means the parameter. User errors raise 50000.
DROP PROCEDURE IF EXISTS p_GetAllReports;
DROP PROCEDURE IF EXISTS p_GetReport;
DROP PROCEDURE IF EXISTS p_InsertReport;
DROP PROCEDURE IF EXISTS p_UpdateReport;
DROP PROCEDURE IF EXISTS p_DeleteReport;
DROP PROCEDURE IF EXISTS p_UnDeleteReport;
DROP PROCEDURE IF EXISTS p_DuplicateReport;
DROP PROCEDURE IF EXISTS p_PurgeReports;
DROP PROCEDURE IF EXISTS p_HideShowReport;

DELIMITER //

-- Shown reports whose name or description holds SearchFor; ShowAll adds hidden and deleted ones.
CREATE PROCEDURE p_GetAllReports(IN SearchFor VARCHAR(100), IN UserID VARCHAR(100), IN ShowAll BOOLEAN)
BEGIN
  SELECT r.Report_ID, r.Name, r.Description, r.Category, r.GetData, r.Path, r.Cacheable, r.Comments,
         r.RcdState, r.ModToken
  FROM Report r
  WHERE (IFNULL(ShowAll, 0) OR r.RcdState = 1)
    AND (IFNULL(SearchFor, '') = '' OR r.Name LIKE CONCAT('%', SearchFor, '%')
         OR r.Description LIKE CONCAT('%', SearchFor, '%'))
  ORDER BY r.Name;
END //

CREATE PROCEDURE p_GetReport(IN Report_ID INT, IN ByWhom VARCHAR(100))
BEGIN
  SELECT r.* FROM Report r WHERE r.Report_ID = Report_ID;
END //

CREATE PROCEDURE p_InsertReport(IN Name VARCHAR(100), IN Description VARCHAR(400), IN ByWhom VARCHAR(100),
  OUT RowsUpdated INT, OUT InsertedID INT)
BEGIN
  IF EXISTS (SELECT 1 FROM Report r WHERE r.Name = Name AND r.RcdState <> 3) THEN
    SIGNAL SQLSTATE '45000' SET MYSQL_ERRNO = 50000, MESSAGE_TEXT = 'A report with this name already exists';
  END IF;
  INSERT INTO Report (Name, Description, AddByWhom) VALUES (Name, Description, ByWhom);
  SET RowsUpdated = ROW_COUNT(), InsertedID = LAST_INSERT_ID();
END //

CREATE PROCEDURE p_UpdateReport(IN ReportID INT, IN Name VARCHAR(100), IN Description VARCHAR(400),
  IN ByWhom VARCHAR(100), IN ModToken INT, OUT RowsUpdated INT)
BEGIN
  IF EXISTS (SELECT 1 FROM Report r WHERE r.Report_ID = ReportID AND r.ModToken <> ModToken) THEN
    SIGNAL SQLSTATE '45000' SET MYSQL_ERRNO = 50000, MESSAGE_TEXT = 'The report has been changed since it was read';
  END IF;
  IF EXISTS (SELECT 1 FROM Report r WHERE r.Name = Name AND r.Report_ID <> ReportID AND r.RcdState <> 3) THEN
    SIGNAL SQLSTATE '45000' SET MYSQL_ERRNO = 50000, MESSAGE_TEXT = 'A report with this name already exists';
  END IF;
  UPDATE Report r SET r.Name = Name, r.Description = Description, r.ModDt = NOW(), r.ModByWhom = ByWhom,
    r.ModToken = r.ModToken + 1
  WHERE r.Report_ID = ReportID;
  SET RowsUpdated = ROW_COUNT();
END //

CREATE PROCEDURE p_DeleteReport(IN ReportID INT, IN ByWhom VARCHAR(100), IN ModToken INT, OUT RowsUpdated INT)
BEGIN
  IF EXISTS (SELECT 1 FROM Report r WHERE r.Report_ID = ReportID AND r.ModToken <> ModToken) THEN
    SIGNAL SQLSTATE '45000' SET MYSQL_ERRNO = 50000, MESSAGE_TEXT = 'The report has been changed since it was read';
  END IF;
  IF EXISTS (SELECT 1 FROM Report r WHERE r.Report_ID = ReportID AND NOT r.IsDeletable) THEN
    SIGNAL SQLSTATE '45000' SET MYSQL_ERRNO = 50000, MESSAGE_TEXT = 'This report can not be deleted';
  END IF;
  UPDATE Report r SET r.RcdState = 3, r.DelDt = NOW(), r.DelByWhom = ByWhom, r.ModToken = r.ModToken + 1
  WHERE r.Report_ID = ReportID AND r.RcdState <> 3;
  SET RowsUpdated = ROW_COUNT();
END //

CREATE PROCEDURE p_UnDeleteReport(IN ReportID INT, IN ByWhom VARCHAR(100), OUT RowsUpdated INT)
BEGIN
  UPDATE Report r SET r.RcdState = 1, r.DelDt = NULL, r.DelByWhom = NULL, r.ModDt = NOW(), r.ModByWhom = ByWhom,
    r.ModToken = r.ModToken + 1
  WHERE r.Report_ID = ReportID AND r.RcdState = 3;
  SET RowsUpdated = ROW_COUNT();
END //

-- Copies the report under the new name and description; InsertedReportID is -1 when nothing was copied.
CREATE PROCEDURE p_DuplicateReport(IN ReportID INT, IN ModToken INT, IN ByWhom VARCHAR(100),
  IN NewProjName VARCHAR(100), IN NewProjDescr VARCHAR(400), OUT InsertedReportID INT,
  OUT ReportRowsAdded INT, OUT RoomRowsAdded INT, OUT EquipmentRowsAdded INT)
BEGIN
  IF EXISTS (SELECT 1 FROM Report r WHERE r.Report_ID = ReportID AND r.ModToken <> ModToken) THEN
    SIGNAL SQLSTATE '45000' SET MYSQL_ERRNO = 50000, MESSAGE_TEXT = 'The report has been changed since it was read';
  END IF;
  IF EXISTS (SELECT 1 FROM Report r WHERE r.Name = NewProjName AND r.RcdState <> 3) THEN
    SIGNAL SQLSTATE '45000' SET MYSQL_ERRNO = 50000, MESSAGE_TEXT = 'A report with this name already exists';
  END IF;
  INSERT INTO Report (Name, Description, Category, GetData, ConnectionString, Path, Cacheable, Comments, AddByWhom)
  SELECT NewProjName, NewProjDescr, r.Category, r.GetData, r.ConnectionString, r.Path, r.Cacheable, r.Comments, ByWhom
  FROM Report r WHERE r.Report_ID = ReportID;
  SET ReportRowsAdded = ROW_COUNT(), RoomRowsAdded = 0, EquipmentRowsAdded = 0;
  SET InsertedReportID = IF(ReportRowsAdded > 0, LAST_INSERT_ID(), -1);
END //

-- Removes for good the reports that ByWhom deleted, with their parameters.
CREATE PROCEDURE p_PurgeReports(IN ByWhom VARCHAR(100), OUT RowsUpdated INT)
BEGIN
  DELETE r FROM Report r WHERE r.RcdState = 3 AND r.DelByWhom = ByWhom;
  SET RowsUpdated = ROW_COUNT();
END //

-- ShowHide true shows a hidden report, false hides a shown one.
CREATE PROCEDURE p_HideShowReport(IN ReportID INT, IN ShowHide BOOLEAN, IN ByWhom VARCHAR(100), OUT RowsUpdated INT)
BEGIN
  UPDATE Report r SET r.RcdState = IF(ShowHide, 1, 2), r.ModDt = NOW(), r.ModByWhom = ByWhom,
    r.ModToken = r.ModToken + 1
  WHERE r.Report_ID = ReportID AND r.RcdState = IF(ShowHide, 2, 1);
  SET RowsUpdated = ROW_COUNT();
END //

DELIMITER ;
