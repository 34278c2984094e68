-- TALNENOR.DOT.WRS.Model: procedures of ReportParameter, named as ReportParameter.cs adds them (Description
-- carries the Label; NewProjName/NewProjDescr the copy's Name and Label). A parameter's name is
-- unique within its report. User errors raise 50000.
DROP PROCEDURE IF EXISTS p_GetAllReportParameters;
DROP PROCEDURE IF EXISTS p_GetReportParameter;
DROP PROCEDURE IF EXISTS p_InsertReportParameter;
DROP PROCEDURE IF EXISTS p_UpdateReportParameter;
DROP PROCEDURE IF EXISTS p_DeleteReportParameter;
DROP PROCEDURE IF EXISTS p_UnDeleteReportParameter;
DROP PROCEDURE IF EXISTS p_DuplicateReportParameter;
DROP PROCEDURE IF EXISTS p_PurgeReportParameters;
DROP PROCEDURE IF EXISTS p_HideShowReportParameter;

DELIMITER //

-- Report_ID 0 lists the parameters of every report.
CREATE PROCEDURE p_GetAllReportParameters(IN Report_ID INT, IN SearchFor VARCHAR(100), IN ByWhom VARCHAR(100),
  IN ShowAll BOOLEAN)
BEGIN
  SELECT p.ReportParameter_ID, p.Report_ID, p.Parent_Param_ID, p.Name, p.Label, p.InputControlType, p.DataType,
         p.RowSequence, p.ColSequence, p.DefaultValue, p.RcdState, p.ModToken
  FROM ReportParameter p
  WHERE (IFNULL(Report_ID, 0) = 0 OR p.Report_ID = Report_ID)
    AND (IFNULL(ShowAll, 0) OR p.RcdState = 1)
    AND (IFNULL(SearchFor, '') = '' OR p.Name LIKE CONCAT('%', SearchFor, '%')
         OR p.Label LIKE CONCAT('%', SearchFor, '%'))
  ORDER BY p.Report_ID, p.RowSequence, p.ColSequence;
END //

CREATE PROCEDURE p_GetReportParameter(IN ReportParameter_ID INT, IN ByWhom VARCHAR(100))
BEGIN
  SELECT p.* FROM ReportParameter p WHERE p.ReportParameter_ID = ReportParameter_ID;
END //

CREATE PROCEDURE p_InsertReportParameter(IN ReportID INT, IN Name VARCHAR(100), IN Description VARCHAR(400),
  IN ByWhom VARCHAR(100), OUT RowsUpdated INT, OUT InsertedID INT)
BEGIN
  IF EXISTS (SELECT 1 FROM ReportParameter p WHERE p.Report_ID = ReportID AND p.Name = Name AND p.RcdState <> 3) THEN
    SIGNAL SQLSTATE '45000' SET MYSQL_ERRNO = 50000, MESSAGE_TEXT = 'The report already has a parameter with this name';
  END IF;
  INSERT INTO ReportParameter (Report_ID, Name, Label, AddByWhom) VALUES (ReportID, Name, Description, ByWhom);
  SET RowsUpdated = ROW_COUNT(), InsertedID = LAST_INSERT_ID();
END //

CREATE PROCEDURE p_UpdateReportParameter(IN ReportParameterID INT, IN Name VARCHAR(100), IN Description VARCHAR(400),
  IN ByWhom VARCHAR(100), IN ModToken INT, OUT RowsUpdated INT)
BEGIN
  IF EXISTS (SELECT 1 FROM ReportParameter p WHERE p.ReportParameter_ID = ReportParameterID AND p.ModToken <> ModToken) THEN
    SIGNAL SQLSTATE '45000' SET MYSQL_ERRNO = 50000, MESSAGE_TEXT = 'The report parameter has been changed since it was read';
  END IF;
  IF EXISTS (SELECT 1 FROM ReportParameter p JOIN ReportParameter s ON s.Report_ID = p.Report_ID
             WHERE s.ReportParameter_ID = ReportParameterID AND p.ReportParameter_ID <> ReportParameterID
               AND p.Name = Name AND p.RcdState <> 3) THEN
    SIGNAL SQLSTATE '45000' SET MYSQL_ERRNO = 50000, MESSAGE_TEXT = 'The report already has a parameter with this name';
  END IF;
  UPDATE ReportParameter p SET p.Name = Name, p.Label = Description, p.ModDt = NOW(), p.ModByWhom = ByWhom,
    p.ModToken = p.ModToken + 1
  WHERE p.ReportParameter_ID = ReportParameterID;
  SET RowsUpdated = ROW_COUNT();
END //

CREATE PROCEDURE p_DeleteReportParameter(IN ReportParameterID INT, IN ByWhom VARCHAR(100), IN ModToken INT,
  OUT RowsUpdated INT)
BEGIN
  IF EXISTS (SELECT 1 FROM ReportParameter p WHERE p.ReportParameter_ID = ReportParameterID AND p.ModToken <> ModToken) THEN
    SIGNAL SQLSTATE '45000' SET MYSQL_ERRNO = 50000, MESSAGE_TEXT = 'The report parameter has been changed since it was read';
  END IF;
  IF EXISTS (SELECT 1 FROM ReportParameter p WHERE p.ReportParameter_ID = ReportParameterID AND NOT p.IsDeletable) THEN
    SIGNAL SQLSTATE '45000' SET MYSQL_ERRNO = 50000, MESSAGE_TEXT = 'This report parameter can not be deleted';
  END IF;
  UPDATE ReportParameter p SET p.RcdState = 3, p.DelDt = NOW(), p.DelByWhom = ByWhom, p.ModToken = p.ModToken + 1
  WHERE p.ReportParameter_ID = ReportParameterID AND p.RcdState <> 3;
  SET RowsUpdated = ROW_COUNT();
END //

CREATE PROCEDURE p_UnDeleteReportParameter(IN ReportParameterID INT, IN ByWhom VARCHAR(100), OUT RowsUpdated INT)
BEGIN
  UPDATE ReportParameter p SET p.RcdState = 1, p.DelDt = NULL, p.DelByWhom = NULL, p.ModDt = NOW(),
    p.ModByWhom = ByWhom, p.ModToken = p.ModToken + 1
  WHERE p.ReportParameter_ID = ReportParameterID AND p.RcdState = 3;
  SET RowsUpdated = ROW_COUNT();
END //

-- Copies the parameter within its report under the new name and label; InsertedReportID is the
-- copy's id, or -1 when nothing was copied.
CREATE PROCEDURE p_DuplicateReportParameter(IN ReportParameterID INT, IN ModToken INT, IN ByWhom VARCHAR(100),
  IN NewProjName VARCHAR(100), IN NewProjDescr VARCHAR(400), OUT InsertedReportID INT,
  OUT ReportRowsAdded INT, OUT RoomRowsAdded INT, OUT EquipmentRowsAdded INT)
BEGIN
  IF EXISTS (SELECT 1 FROM ReportParameter p WHERE p.ReportParameter_ID = ReportParameterID AND p.ModToken <> ModToken) THEN
    SIGNAL SQLSTATE '45000' SET MYSQL_ERRNO = 50000, MESSAGE_TEXT = 'The report parameter has been changed since it was read';
  END IF;
  IF EXISTS (SELECT 1 FROM ReportParameter p JOIN ReportParameter s ON s.Report_ID = p.Report_ID
             WHERE s.ReportParameter_ID = ReportParameterID AND p.Name = NewProjName AND p.RcdState <> 3) THEN
    SIGNAL SQLSTATE '45000' SET MYSQL_ERRNO = 50000, MESSAGE_TEXT = 'The report already has a parameter with this name';
  END IF;
  INSERT INTO ReportParameter (Report_ID, Parent_Param_ID, Name, Label, UncheckedLabel, InputControlType, DataType,
    RowSequence, ColSequence, SQLString, ConnectionString, DefaultValue, AddByWhom)
  SELECT p.Report_ID, p.Parent_Param_ID, NewProjName, NewProjDescr, p.UncheckedLabel, p.InputControlType, p.DataType,
    p.RowSequence, p.ColSequence, p.SQLString, p.ConnectionString, p.DefaultValue, ByWhom
  FROM ReportParameter p WHERE p.ReportParameter_ID = ReportParameterID;
  SET ReportRowsAdded = ROW_COUNT(), RoomRowsAdded = 0, EquipmentRowsAdded = 0;
  SET InsertedReportID = IF(ReportRowsAdded > 0, LAST_INSERT_ID(), -1);
END //

-- Removes for good the parameters that ByWhom deleted.
CREATE PROCEDURE p_PurgeReportParameters(IN ByWhom VARCHAR(100), OUT RowsUpdated INT)
BEGIN
  DELETE p FROM ReportParameter p WHERE p.RcdState = 3 AND p.DelByWhom = ByWhom;
  SET RowsUpdated = ROW_COUNT();
END //

CREATE PROCEDURE p_HideShowReportParameter(IN ReportParameterID INT, IN ShowHide BOOLEAN, IN ByWhom VARCHAR(100),
  OUT RowsUpdated INT)
BEGIN
  UPDATE ReportParameter p SET p.RcdState = IF(ShowHide, 1, 2), p.ModDt = NOW(), p.ModByWhom = ByWhom,
    p.ModToken = p.ModToken + 1
  WHERE p.ReportParameter_ID = ReportParameterID AND p.RcdState = IF(ShowHide, 2, 1);
  SET RowsUpdated = ROW_COUNT();
END //

DELIMITER ;
