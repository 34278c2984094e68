-- TALNENOR.DOT.Model: the domain code table (DomCode): codes of a type, such as the service types that
-- Service.GetAllServiceTypes lists (TALNENOR.DOT.Model.DomCode). Values come by position, in the
-- order the code passes them. Deleted rows stay out of lists, hidden rows unless showAll.
DROP TABLE IF EXISTS DomCode;
CREATE TABLE DomCode (
  DomCode_ID INT AUTO_INCREMENT PRIMARY KEY,
  CodeType VARCHAR(4) NOT NULL,
  CodeKey VARCHAR(4) NOT NULL,
  CodeValue VARCHAR(200) NULL,
  Descr VARCHAR(300) NULL,
  RcdState INT NOT NULL DEFAULT 1,
  Hidden BOOLEAN NOT NULL DEFAULT FALSE,
  AddByWhom VARCHAR(100) NULL, AddDt DATETIME NULL,
  ModByWhom VARCHAR(100) NULL, ModDt DATETIME NULL,
  DelByWhom VARCHAR(100) NULL, DelDt DATETIME NULL,
  ModToken INT NOT NULL DEFAULT 1
);

DROP PROCEDURE IF EXISTS p_GetDomCodes;
DROP PROCEDURE IF EXISTS p_GetAllDomCodes;
DROP PROCEDURE IF EXISTS p_GetDomCode;
DROP PROCEDURE IF EXISTS p_UpdateDomCode;
DROP PROCEDURE IF EXISTS p_DeleteDomCode;
DROP PROCEDURE IF EXISTS p_UnDeleteDomCode;
DROP PROCEDURE IF EXISTS p_PurgeDomCodes;
DROP PROCEDURE IF EXISTS p_HideShowDomCode;

DELIMITER //
CREATE PROCEDURE p_GetDomCodes(IN pType VARCHAR(4), IN pSearchFor VARCHAR(100), IN pUser VARCHAR(100), IN pShowAll BOOLEAN)
BEGIN
  SELECT * FROM DomCode
  WHERE DelDt IS NULL AND (pShowAll OR NOT Hidden)
    AND (IFNULL(pType, '') = '' OR CodeType = pType)
    AND (IFNULL(pSearchFor, '') = '' OR CodeKey LIKE CONCAT('%', pSearchFor, '%') OR CodeValue LIKE CONCAT('%', pSearchFor, '%')
      OR Descr LIKE CONCAT('%', pSearchFor, '%'))
  ORDER BY CodeType, CodeKey;
END //

CREATE PROCEDURE p_GetAllDomCodes(IN pType VARCHAR(4), IN pSearchFor VARCHAR(100), IN pUser VARCHAR(100), IN pShowAll BOOLEAN)
BEGIN
  CALL p_GetDomCodes(pType, pSearchFor, pUser, pShowAll);
END //

CREATE PROCEDURE p_GetDomCode(IN pID INT, IN pUser VARCHAR(100))
BEGIN
  SELECT * FROM DomCode WHERE DomCode_ID = pID;
END //

-- ID 0 adds a row; otherwise the row's ModToken must match.
CREATE PROCEDURE p_UpdateDomCode(IN pID INT, IN pType VARCHAR(4), IN pKey VARCHAR(4), IN pValue VARCHAR(200),
  IN pDescr VARCHAR(300), IN pUser VARCHAR(100), IN pModToken INT)
BEGIN
  IF pID = 0 THEN
    INSERT INTO DomCode (CodeType, CodeKey, CodeValue, Descr, AddByWhom, AddDt, ModByWhom, ModDt)
    VALUES (pType, pKey, pValue, pDescr, pUser, NOW(), pUser, NOW());
  ELSE
    UPDATE DomCode SET CodeType = pType, CodeKey = pKey, CodeValue = pValue, Descr = pDescr, ModByWhom = pUser,
      ModDt = NOW(), ModToken = ModToken + 1
    WHERE DomCode_ID = pID AND ModToken = pModToken;
    IF ROW_COUNT() = 0 THEN
      SIGNAL SQLSTATE '45000' SET MYSQL_ERRNO = 50000, MESSAGE_TEXT = 'DomCode has been modified or removed';
    END IF;
  END IF;
END //

-- A token of 0 deletes without a token check.
CREATE PROCEDURE p_DeleteDomCode(IN pID INT, IN pUser VARCHAR(100), IN pModToken INT)
BEGIN
  IF pModToken <> 0 AND NOT EXISTS (SELECT 1 FROM DomCode WHERE DomCode_ID = pID AND ModToken = pModToken) THEN
    SIGNAL SQLSTATE '45000' SET MYSQL_ERRNO = 50000, MESSAGE_TEXT = 'DomCode has been modified or removed';
  END IF;
  UPDATE DomCode SET DelByWhom = pUser, DelDt = NOW() WHERE DomCode_ID = pID AND DelDt IS NULL;
END //

CREATE PROCEDURE p_UnDeleteDomCode(IN pID INT, IN pUser VARCHAR(100))
BEGIN
  UPDATE DomCode SET DelByWhom = NULL, DelDt = NULL, ModByWhom = pUser, ModDt = NOW() WHERE DomCode_ID = pID;
END //

-- Removes the rows that the caller deleted.
CREATE PROCEDURE p_PurgeDomCodes(IN pUser VARCHAR(100))
BEGIN
  DELETE FROM DomCode WHERE DelDt IS NOT NULL AND DelByWhom = pUser;
END //

CREATE PROCEDURE p_HideShowDomCode(IN pID INT, IN pShow BOOLEAN, IN pUser VARCHAR(100))
BEGIN
  UPDATE DomCode SET Hidden = NOT pShow, ModByWhom = pUser, ModDt = NOW() WHERE DomCode_ID = pID;
END //
DELIMITER ;
