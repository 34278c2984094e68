-- TALNENOR.DOT.WRS.Model: procedures of ReportOldCommon and ReportParameterOldCommon (a user's reports, a
-- report or parameter by key, a report's parameters, the run log) over the same tables, under the
-- column names those classes read.
DROP PROCEDURE IF EXISTS p_WRSDOTNET_SelectReportsByUserID;
DROP PROCEDURE IF EXISTS p_SC_SelectReportByKey;
DROP PROCEDURE IF EXISTS p_SC_SelectReportParametersByReportkeyforWRS;
DROP PROCEDURE IF EXISTS p_SC_SelectReportParameterByKey;
DROP PROCEDURE IF EXISTS p_SC_InsertReportLog;

DELIMITER //

-- The shown reports listed for UserID in ReportUser; an empty UserID lists every shown report.
CREATE PROCEDURE p_WRSDOTNET_SelectReportsByUserID(IN UserID VARCHAR(100))
BEGIN
  SELECT r.Report_ID AS Report_key, r.Name, r.Description, r.Category, r.GetData, r.Path, r.Cacheable, r.Comments
  FROM Report r
  WHERE r.RcdState = 1
    AND (IFNULL(UserID, '') = '' OR EXISTS (SELECT 1 FROM ReportUser u WHERE u.Report_ID = r.Report_ID AND u.UserID = UserID))
  ORDER BY r.Category, r.Name;
END //

CREATE PROCEDURE p_SC_SelectReportByKey(IN Report_key INT)
BEGIN
  SELECT r.Report_ID AS Report_key, IFNULL(r.ModDt, r.AddDt) AS ChangedDate, IFNULL(r.ModByWhom, r.AddByWhom) AS ChangedBy,
         r.Name, r.Description, r.Category, r.GetData, r.ConnectionString, r.Path, r.Cacheable, r.Comments
  FROM Report r WHERE r.Report_ID = Report_key;
END //

-- The shown parameters of a report in screen order; Report_key 0 gives those of every report.
CREATE PROCEDURE p_SC_SelectReportParametersByReportkeyforWRS(IN Report_key INT, IN UserID VARCHAR(100))
BEGIN
  SELECT p.ReportParameter_ID AS ReportParams_key, p.Report_ID AS Report_key, p.Parent_Param_ID AS Parent_Param_key,
         p.Name, p.Label, p.UncheckedLabel, p.InputControlType, p.DataType, p.RowSequence, p.ColSequence,
         p.SQLString, p.ConnectionString, p.DefaultValue
  FROM ReportParameter p
  WHERE p.RcdState = 1 AND (IFNULL(Report_key, 0) = 0 OR p.Report_ID = Report_key)
  ORDER BY p.Report_ID, p.RowSequence, p.ColSequence;
END //

CREATE PROCEDURE p_SC_SelectReportParameterByKey(IN reportParams_key INT)
BEGIN
  SELECT p.ReportParameter_ID AS ReportParams_key, IFNULL(p.ModDt, p.AddDt) AS ChangedDate,
         IFNULL(p.ModByWhom, p.AddByWhom) AS ChangedBy, p.Report_ID AS Report_key, p.Parent_Param_ID AS Parent_Param_key,
         p.Name, p.Label, p.UncheckedLabel, p.InputControlType, p.DataType, p.RowSequence, p.ColSequence,
         p.SQLString, p.ConnectionString, p.DefaultValue
  FROM ReportParameter p WHERE p.ReportParameter_ID = reportParams_key;
END //

CREATE PROCEDURE p_SC_InsertReportLog(IN ReportKey INT, IN ReportFormat VARCHAR(20), IN UserID VARCHAR(100),
  IN `Date` DATETIME, IN ReportParameters TEXT)
BEGIN
  INSERT INTO ReportLog (Report_ID, ReportFormat, UserID, RunDt, ReportParameters)
  VALUES (ReportKey, ReportFormat, UserID, `Date`, ReportParameters);
END //

DELIMITER ;
