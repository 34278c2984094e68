-- TALNENOR.DOT.Model: servers and services (TALNENOR.DOT.Model.Server, Service). One procedure adds (ID 0) or
-- updates (ID and the row's ModToken) a row; delete is logical. The service types list reads the
-- code table (DomCode, 04_domcode.sql).
DROP TABLE IF EXISTS Server;
CREATE TABLE Server (
  Server_ID INT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(50) NOT NULL,
  Description VARCHAR(100) NULL,
  Type VARCHAR(4) NULL,
  Version VARCHAR(20) NULL,
  Note VARCHAR(250) NULL,
  RcdState INT NOT NULL DEFAULT 1,
  Hidden BOOLEAN NOT NULL DEFAULT FALSE,
  CreatedBy VARCHAR(100) NULL, CreatedDate DATETIME NULL,
  ModifiedBy VARCHAR(100) NULL, ModifiedDate DATETIME NULL,
  DeletedBy VARCHAR(100) NULL, DeletedDate DATETIME NULL,
  ModToken INT NOT NULL DEFAULT 1
);
DROP TABLE IF EXISTS Service;
CREATE TABLE Service LIKE Server;
ALTER TABLE Service CHANGE Server_ID Service_ID INT NOT NULL AUTO_INCREMENT;

DROP PROCEDURE IF EXISTS p_GetServers;
DROP PROCEDURE IF EXISTS p_GetServerByID;
DROP PROCEDURE IF EXISTS p_AddUpdateServer;
DROP PROCEDURE IF EXISTS p_DeleteServer;
DROP PROCEDURE IF EXISTS p_GetAllServices;
DROP PROCEDURE IF EXISTS p_GetServiceByID;
DROP PROCEDURE IF EXISTS p_AddUpdateService;
DROP PROCEDURE IF EXISTS p_DeleteService;

DELIMITER //
CREATE PROCEDURE p_GetServers(IN pType VARCHAR(4), IN pSearchFor VARCHAR(100), IN pShowAll BOOLEAN)
BEGIN
  SELECT * FROM Server
  WHERE DeletedDate IS NULL AND (pShowAll OR NOT Hidden)
    AND (IFNULL(pType, '') = '' OR Type = pType)
    AND (IFNULL(pSearchFor, '') = '' OR Name LIKE CONCAT('%', pSearchFor, '%') OR Description LIKE CONCAT('%', pSearchFor, '%'))
  ORDER BY Name;
END //

CREATE PROCEDURE p_GetServerByID(IN pServerID INT)
BEGIN
  SELECT * FROM Server WHERE Server_ID = pServerID;
END //

CREATE PROCEDURE p_AddUpdateServer(IN pServerID INT, IN pName VARCHAR(50), IN pDescription VARCHAR(100), IN pType VARCHAR(4),
  IN pVersion VARCHAR(20), IN pRcdState INT, IN pUser VARCHAR(100), IN pNote VARCHAR(250), IN pModToken INT)
BEGIN
  IF pServerID = 0 THEN
    INSERT INTO Server (Name, Description, Type, Version, Note, RcdState, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
    VALUES (pName, pDescription, pType, pVersion, pNote, pRcdState, pUser, NOW(), pUser, NOW());
  ELSE
    UPDATE Server SET Name = pName, Description = pDescription, Type = pType, Version = pVersion, Note = pNote,
      RcdState = pRcdState, ModifiedBy = pUser, ModifiedDate = NOW(), ModToken = ModToken + 1
    WHERE Server_ID = pServerID AND ModToken = pModToken;
    IF ROW_COUNT() = 0 THEN
      SIGNAL SQLSTATE '45000' SET MYSQL_ERRNO = 50000, MESSAGE_TEXT = 'Server has been modified or removed';
    END IF;
  END IF;
END //

CREATE PROCEDURE p_DeleteServer(IN pServerID INT)
BEGIN
  UPDATE Server SET DeletedDate = NOW() WHERE Server_ID = pServerID AND DeletedDate IS NULL;
END //

CREATE PROCEDURE p_GetAllServices(IN pType VARCHAR(4), IN pSearchFor VARCHAR(100), IN pShowAll BOOLEAN, IN pUser VARCHAR(100))
BEGIN
  SELECT * FROM Service
  WHERE DeletedDate IS NULL AND (pShowAll OR NOT Hidden)
    AND (IFNULL(pType, '') = '' OR Type = pType)
    AND (IFNULL(pSearchFor, '') = '' OR Name LIKE CONCAT('%', pSearchFor, '%') OR Description LIKE CONCAT('%', pSearchFor, '%'))
  ORDER BY Name;
END //

CREATE PROCEDURE p_GetServiceByID(IN pServiceID INT, IN pUser VARCHAR(100))
BEGIN
  SELECT * FROM Service WHERE Service_ID = pServiceID;
END //

CREATE PROCEDURE p_AddUpdateService(IN pServiceID INT, IN pName VARCHAR(50), IN pDescription VARCHAR(100), IN pType VARCHAR(4),
  IN pVersion VARCHAR(20), IN pRcdState INT, IN pUser VARCHAR(100), IN pNote VARCHAR(250), IN pModToken INT)
BEGIN
  IF pServiceID = 0 THEN
    INSERT INTO Service (Name, Description, Type, Version, Note, RcdState, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
    VALUES (pName, pDescription, pType, pVersion, pNote, pRcdState, pUser, NOW(), pUser, NOW());
  ELSE
    UPDATE Service SET Name = pName, Description = pDescription, Type = pType, Version = pVersion, Note = pNote,
      RcdState = pRcdState, ModifiedBy = pUser, ModifiedDate = NOW(), ModToken = ModToken + 1
    WHERE Service_ID = pServiceID AND ModToken = pModToken;
    IF ROW_COUNT() = 0 THEN
      SIGNAL SQLSTATE '45000' SET MYSQL_ERRNO = 50000, MESSAGE_TEXT = 'Service has been modified or removed';
    END IF;
  END IF;
END //

CREATE PROCEDURE p_DeleteService(IN pServiceID INT)
BEGIN
  UPDATE Service SET DeletedDate = NOW() WHERE Service_ID = pServiceID AND DeletedDate IS NULL;
END //
DELIMITER ;
