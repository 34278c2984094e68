-- TALNENOR.DOT.Model: the application catalogue and the user presence rows (TALNENOR.DOT.Model.Application,
-- ApplicationBase). Values come by position, in the order the code passes them.
-- Release and maintenance dates travel as the strings the code holds, so they are kept as text.
-- Deleted rows (DelDt set) stay out of lists; hidden rows only show with showAll.
DROP TABLE IF EXISTS UserPresence;
DROP TABLE IF EXISTS Application;
CREATE TABLE Application (
  Application_ID INT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(50) NOT NULL,
  Description VARCHAR(100) NULL,
  Type VARCHAR(4) NULL,
  URL VARCHAR(200) NULL,
  ParentApplicationID INT NULL,
  ADServiceAccount VARCHAR(100) NULL,
  BuildPath VARCHAR(200) NULL, BuildVersion VARCHAR(20) NULL, BuildDt VARCHAR(30) NULL,
  DevPath VARCHAR(200) NULL, DevURL VARCHAR(200) NULL, DevVersion VARCHAR(20) NULL, DevReleaseDt VARCHAR(30) NULL,
  TestPath VARCHAR(200) NULL, TestURL VARCHAR(200) NULL, TestVersion VARCHAR(20) NULL, TestReleaseDt VARCHAR(30) NULL,
  ProductionPath VARCHAR(200) NULL, ProductionURL VARCHAR(200) NULL, ProductionVersion VARCHAR(20) NULL,
  ProductionReleaseDt VARCHAR(30) NULL,
  MaintMsg VARCHAR(500) NULL, MaintDate VARCHAR(30) NULL,
  RcdState INT NOT NULL DEFAULT 1,
  Hidden BOOLEAN NOT NULL DEFAULT FALSE,
  IsDeletable BOOLEAN NOT NULL DEFAULT TRUE,
  IsLocked BOOLEAN NOT NULL DEFAULT FALSE,
  AddByWhom VARCHAR(100) NULL, AddDt DATETIME NULL,
  ModByWhom VARCHAR(100) NULL, ModDt DATETIME NULL,
  DelByWhom VARCHAR(100) NULL, DelDt DATETIME NULL,
  ModToken INT NOT NULL DEFAULT 1
);
-- The applications that ApplicationBase subclasses name by number: ServerHomeApp (9), WRSApp (11).
INSERT INTO Application (Application_ID, Name, AddByWhom, AddDt) VALUES (9, 'OutageApp', 'setup', NOW()), (11, 'WRSApp', 'setup', NOW());

CREATE TABLE UserPresence (
  Application_ID INT NOT NULL,
  UserLogin VARCHAR(100) NOT NULL,
  LastSeen DATETIME NOT NULL,
  PRIMARY KEY (Application_ID, UserLogin)
);

DROP PROCEDURE IF EXISTS p_GetApplications;
DROP PROCEDURE IF EXISTS p_GetApplicationByID;
DROP PROCEDURE IF EXISTS p_AddApplication;
DROP PROCEDURE IF EXISTS p_UpdateApplication;
DROP PROCEDURE IF EXISTS p_DeleteApplication;
DROP PROCEDURE IF EXISTS p_UnDeleteApplication;
DROP PROCEDURE IF EXISTS p_GetUserPresence;
DROP PROCEDURE IF EXISTS p_GetUserPresenceCount;
DROP PROCEDURE IF EXISTS p_UpdateUserPresence;
DROP PROCEDURE IF EXISTS p_DeleteUserPresence;

DELIMITER //
CREATE PROCEDURE p_GetApplications(IN pType VARCHAR(4), IN pFilter VARCHAR(100), IN pShowAll BOOLEAN)
BEGIN
  SELECT * FROM Application
  WHERE DelDt IS NULL AND (pShowAll OR NOT Hidden)
    AND (IFNULL(pType, '') = '' OR Type = pType)
    AND (IFNULL(pFilter, '') = '' OR Name LIKE CONCAT('%', pFilter, '%') OR Description LIKE CONCAT('%', pFilter, '%'))
  ORDER BY Name;
END //

CREATE PROCEDURE p_GetApplicationByID(IN pApplicationID INT)
BEGIN
  SELECT * FROM Application WHERE Application_ID = pApplicationID;
END //

CREATE PROCEDURE p_AddApplication(IN pName VARCHAR(50), IN pDescription VARCHAR(100), IN pType VARCHAR(4),
  IN pURL VARCHAR(200), IN pProductionURL VARCHAR(200), IN pDevVersion VARCHAR(20), IN pDevReleaseDt VARCHAR(30),
  IN pTestVersion VARCHAR(20), IN pTestReleaseDt VARCHAR(30), IN pProdVersion VARCHAR(20), IN pProdReleaseDt VARCHAR(30),
  IN pMaintMsg VARCHAR(500), IN pMaintDate VARCHAR(30), IN pUser VARCHAR(100))
BEGIN
  INSERT INTO Application (Name, Description, Type, URL, ProductionURL, DevVersion, DevReleaseDt, TestVersion,
    TestReleaseDt, ProductionVersion, ProductionReleaseDt, MaintMsg, MaintDate, AddByWhom, AddDt, ModByWhom, ModDt)
  VALUES (pName, pDescription, pType, pURL, pProductionURL, pDevVersion, pDevReleaseDt, pTestVersion,
    pTestReleaseDt, pProdVersion, pProdReleaseDt, pMaintMsg, pMaintDate, pUser, NOW(), pUser, NOW());
END //

CREATE PROCEDURE p_UpdateApplication(IN pApplicationID INT, IN pName VARCHAR(50), IN pDescription VARCHAR(100),
  IN pType VARCHAR(4), IN pURL VARCHAR(200), IN pProductionURL VARCHAR(200), IN pDevVersion VARCHAR(20),
  IN pDevReleaseDt VARCHAR(30), IN pTestVersion VARCHAR(20), IN pTestReleaseDt VARCHAR(30), IN pProdVersion VARCHAR(20),
  IN pProdReleaseDt VARCHAR(30), IN pMaintMsg VARCHAR(500), IN pMaintDate VARCHAR(30), IN pRcdState INT,
  IN pUser VARCHAR(100), IN pModToken INT)
BEGIN
  UPDATE Application SET Name = pName, Description = pDescription, Type = pType, URL = pURL,
    ProductionURL = pProductionURL, DevVersion = pDevVersion, DevReleaseDt = pDevReleaseDt, TestVersion = pTestVersion,
    TestReleaseDt = pTestReleaseDt, ProductionVersion = pProdVersion, ProductionReleaseDt = pProdReleaseDt,
    MaintMsg = pMaintMsg, MaintDate = pMaintDate, RcdState = pRcdState, ModByWhom = pUser, ModDt = NOW(),
    ModToken = ModToken + 1
  WHERE Application_ID = pApplicationID AND ModToken = pModToken;
  IF ROW_COUNT() = 0 THEN
    SIGNAL SQLSTATE '45000' SET MYSQL_ERRNO = 50000, MESSAGE_TEXT = 'Application has been modified or removed';
  END IF;
END //

-- A token of 0 deletes without a token check.
CREATE PROCEDURE p_DeleteApplication(IN pApplicationID INT, IN pUser VARCHAR(100), IN pModToken INT)
BEGIN
  IF pModToken <> 0 AND NOT EXISTS (SELECT 1 FROM Application WHERE Application_ID = pApplicationID AND ModToken = pModToken) THEN
    SIGNAL SQLSTATE '45000' SET MYSQL_ERRNO = 50000, MESSAGE_TEXT = 'Application has been modified or removed';
  END IF;
  UPDATE Application SET DelByWhom = pUser, DelDt = NOW() WHERE Application_ID = pApplicationID AND DelDt IS NULL;
END //

CREATE PROCEDURE p_UnDeleteApplication(IN pApplicationID INT)
BEGIN
  UPDATE Application SET DelByWhom = NULL, DelDt = NULL WHERE Application_ID = pApplicationID;
END //

CREATE PROCEDURE p_GetUserPresence(IN pApplicationID INT)
BEGIN
  SELECT Application_ID, UserLogin, LastSeen FROM UserPresence WHERE Application_ID = pApplicationID ORDER BY UserLogin;
END //

CREATE PROCEDURE p_GetUserPresenceCount(IN pApplicationID INT)
BEGIN
  DECLARE vCount INT;
  SELECT COUNT(*) INTO vCount FROM UserPresence WHERE Application_ID = pApplicationID;
  SELECT vCount AS UserCount;
END //

CREATE PROCEDURE p_UpdateUserPresence(IN pApplicationID INT, IN pUserLogin VARCHAR(100))
BEGIN
  INSERT INTO UserPresence (Application_ID, UserLogin, LastSeen) VALUES (pApplicationID, pUserLogin, NOW())
  ON DUPLICATE KEY UPDATE LastSeen = NOW();
END //

CREATE PROCEDURE p_DeleteUserPresence(IN pApplicationID INT, IN pUserLogin VARCHAR(100))
BEGIN
  DELETE FROM UserPresence WHERE Application_ID = pApplicationID AND UserLogin = pUserLogin;
END //
DELIMITER ;
