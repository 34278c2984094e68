-- TALNENOR.DOT.Model: data views (TALNENOR.DOT.Model.DataView). Values come by position, in the order the
-- code passes them. Deleted rows stay out of lists, hidden rows unless showAll; purge removes the
-- rows that the caller deleted.
DROP TABLE IF EXISTS DataView;
CREATE TABLE DataView (
  DataView_ID INT AUTO_INCREMENT PRIMARY KEY,
  DataType VARCHAR(4) NOT NULL,
  Title VARCHAR(100) NULL,
  ProcName VARCHAR(100) NULL,
  Descr VARCHAR(300) NULL,
  RcdState INT NOT NULL DEFAULT 1,
  Hidden BOOLEAN NOT NULL DEFAULT FALSE,
  AddByWhom VARCHAR(100) NULL, AddDt DATETIME NULL,
  ModByWhom VARCHAR(100) NULL, ModDt DATETIME NULL,
  DelByWhom VARCHAR(100) NULL, DelDt DATETIME NULL,
  ModToken INT NOT NULL DEFAULT 1
);

DROP PROCEDURE IF EXISTS p_GetAllDataViews;
DROP PROCEDURE IF EXISTS p_GetDataView;
DROP PROCEDURE IF EXISTS p_UpdateDataView;
DROP PROCEDURE IF EXISTS p_DeleteDataView;
DROP PROCEDURE IF EXISTS p_UnDeleteDataView;
DROP PROCEDURE IF EXISTS p_PurgeDataViews;
DROP PROCEDURE IF EXISTS p_HideShowDataView;

DELIMITER //
CREATE PROCEDURE p_GetAllDataViews(IN pType VARCHAR(4), IN pSearchFor VARCHAR(100), IN pUser VARCHAR(100), IN pShowAll BOOLEAN)
BEGIN
  SELECT * FROM DataView
  WHERE DelDt IS NULL AND (pShowAll OR NOT Hidden)
    AND (IFNULL(pType, '') = '' OR DataType = pType)
    AND (IFNULL(pSearchFor, '') = '' OR Title LIKE CONCAT('%', pSearchFor, '%') OR ProcName LIKE CONCAT('%', pSearchFor, '%')
      OR Descr LIKE CONCAT('%', pSearchFor, '%'))
  ORDER BY DataType, Title;
END //

CREATE PROCEDURE p_GetDataView(IN pID INT, IN pUser VARCHAR(100))
BEGIN
  SELECT * FROM DataView WHERE DataView_ID = pID;
END //

-- ID 0 adds a row; otherwise the row's ModToken must match.
CREATE PROCEDURE p_UpdateDataView(IN pID INT, IN pType VARCHAR(4), IN pTitle VARCHAR(100), IN pProcName VARCHAR(100),
  IN pDescr VARCHAR(300), IN pUser VARCHAR(100), IN pModToken INT)
BEGIN
  IF pID = 0 THEN
    INSERT INTO DataView (DataType, Title, ProcName, Descr, AddByWhom, AddDt, ModByWhom, ModDt)
    VALUES (pType, pTitle, pProcName, pDescr, pUser, NOW(), pUser, NOW());
  ELSE
    UPDATE DataView SET DataType = pType, Title = pTitle, ProcName = pProcName, Descr = pDescr, ModByWhom = pUser,
      ModDt = NOW(), ModToken = ModToken + 1
    WHERE DataView_ID = pID AND ModToken = pModToken;
    IF ROW_COUNT() = 0 THEN
      SIGNAL SQLSTATE '45000' SET MYSQL_ERRNO = 50000, MESSAGE_TEXT = 'DataView has been modified or removed';
    END IF;
  END IF;
END //

-- A token of 0 deletes without a token check.
CREATE PROCEDURE p_DeleteDataView(IN pID INT, IN pUser VARCHAR(100), IN pModToken INT)
BEGIN
  IF pModToken <> 0 AND NOT EXISTS (SELECT 1 FROM DataView WHERE DataView_ID = pID AND ModToken = pModToken) THEN
    SIGNAL SQLSTATE '45000' SET MYSQL_ERRNO = 50000, MESSAGE_TEXT = 'DataView has been modified or removed';
  END IF;
  UPDATE DataView SET DelByWhom = pUser, DelDt = NOW() WHERE DataView_ID = pID AND DelDt IS NULL;
END //

CREATE PROCEDURE p_UnDeleteDataView(IN pID INT, IN pUser VARCHAR(100))
BEGIN
  UPDATE DataView SET DelByWhom = NULL, DelDt = NULL, ModByWhom = pUser, ModDt = NOW() WHERE DataView_ID = pID;
END //

CREATE PROCEDURE p_PurgeDataViews(IN pUser VARCHAR(100))
BEGIN
  DELETE FROM DataView WHERE DelDt IS NOT NULL AND DelByWhom = pUser;
END //

CREATE PROCEDURE p_HideShowDataView(IN pID INT, IN pShow BOOLEAN, IN pUser VARCHAR(100))
BEGIN
  UPDATE DataView SET Hidden = NOT pShow, ModByWhom = pUser, ModDt = NOW() WHERE DataView_ID = pID;
END //
DELIMITER ;
