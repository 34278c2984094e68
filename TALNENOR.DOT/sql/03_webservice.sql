-- TALNENOR.DOT.Model: web services (TALNENOR.DOT.Model.WebService). Values come by position, in the order
-- the code passes them; release and maintenance dates are kept as the text the code holds.
DROP TABLE IF EXISTS WebService;
CREATE TABLE WebService (
  WebService_ID INT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(50) NOT NULL,
  Description VARCHAR(100) NULL,
  Type VARCHAR(4) NULL,
  URL VARCHAR(200) NULL,
  ProductionURL VARCHAR(200) NULL,
  DevVersion VARCHAR(20) NULL, DevReleaseDt VARCHAR(30) NULL,
  TestVersion VARCHAR(20) NULL, TestReleaseDt VARCHAR(30) NULL,
  ProductionVersion VARCHAR(20) NULL, ProductionReleaseDt VARCHAR(30) NULL,
  MaintMsg VARCHAR(500) NULL, MaintDate VARCHAR(30) NULL,
  RcdState INT NOT NULL DEFAULT 1,
  Hidden BOOLEAN NOT NULL DEFAULT FALSE,
  IsDeletable BOOLEAN NOT NULL DEFAULT TRUE,
  AddByWhom VARCHAR(100) NULL, AddDt DATETIME NULL,
  ModByWhom VARCHAR(100) NULL, ModDt DATETIME NULL,
  DelByWhom VARCHAR(100) NULL, DelDt DATETIME NULL,
  ModToken INT NOT NULL DEFAULT 1
);

DROP PROCEDURE IF EXISTS p_GetWebServices;
DROP PROCEDURE IF EXISTS p_GetWebServiceByID;
DROP PROCEDURE IF EXISTS p_AddWebService;
DROP PROCEDURE IF EXISTS p_UpdateWebService;
DROP PROCEDURE IF EXISTS p_DeleteWebService;
DROP PROCEDURE IF EXISTS p_UnDeleteWebService;

DELIMITER //
CREATE PROCEDURE p_GetWebServices(IN pType VARCHAR(4), IN pSearchFor VARCHAR(100), IN pShowAll BOOLEAN)
BEGIN
  SELECT * FROM WebService
  WHERE DelDt IS NULL AND (pShowAll OR NOT Hidden)
    AND (IFNULL(pType, '') = '' OR Type = pType)
    AND (IFNULL(pSearchFor, '') = '' OR Name LIKE CONCAT('%', pSearchFor, '%') OR Description LIKE CONCAT('%', pSearchFor, '%'))
  ORDER BY Name;
END //

CREATE PROCEDURE p_GetWebServiceByID(IN pWebServiceID INT)
BEGIN
  SELECT * FROM WebService WHERE WebService_ID = pWebServiceID;
END //

CREATE PROCEDURE p_AddWebService(IN pName VARCHAR(50), IN pDescription VARCHAR(100), IN pType VARCHAR(4),
  IN pURL VARCHAR(200), IN pProductionURL VARCHAR(200), IN pDevVersion VARCHAR(20), IN pDevReleaseDt VARCHAR(30),
  IN pTestVersion VARCHAR(20), IN pTestReleaseDt VARCHAR(30), IN pProdVersion VARCHAR(20), IN pProdReleaseDt VARCHAR(30),
  IN pMaintMsg VARCHAR(500), IN pMaintDate VARCHAR(30), IN pUser VARCHAR(100))
BEGIN
  INSERT INTO WebService (Name, Description, Type, URL, ProductionURL, DevVersion, DevReleaseDt, TestVersion,
    TestReleaseDt, ProductionVersion, ProductionReleaseDt, MaintMsg, MaintDate, AddByWhom, AddDt, ModByWhom, ModDt)
  VALUES (pName, pDescription, pType, pURL, pProductionURL, pDevVersion, pDevReleaseDt, pTestVersion,
    pTestReleaseDt, pProdVersion, pProdReleaseDt, pMaintMsg, pMaintDate, pUser, NOW(), pUser, NOW());
END //

CREATE PROCEDURE p_UpdateWebService(IN pWebServiceID INT, IN pName VARCHAR(50), IN pDescription VARCHAR(100),
  IN pType VARCHAR(4), IN pURL VARCHAR(200), IN pProductionURL VARCHAR(200), IN pDevVersion VARCHAR(20),
  IN pDevReleaseDt VARCHAR(30), IN pTestVersion VARCHAR(20), IN pTestReleaseDt VARCHAR(30), IN pProdVersion VARCHAR(20),
  IN pProdReleaseDt VARCHAR(30), IN pMaintMsg VARCHAR(500), IN pMaintDate VARCHAR(30), IN pRcdState INT,
  IN pUser VARCHAR(100), IN pModToken INT)
BEGIN
  UPDATE WebService SET Name = pName, Description = pDescription, Type = pType, URL = pURL,
    ProductionURL = pProductionURL, DevVersion = pDevVersion, DevReleaseDt = pDevReleaseDt, TestVersion = pTestVersion,
    TestReleaseDt = pTestReleaseDt, ProductionVersion = pProdVersion, ProductionReleaseDt = pProdReleaseDt,
    MaintMsg = pMaintMsg, MaintDate = pMaintDate, RcdState = pRcdState, ModByWhom = pUser, ModDt = NOW(),
    ModToken = ModToken + 1
  WHERE WebService_ID = pWebServiceID AND ModToken = pModToken;
  IF ROW_COUNT() = 0 THEN
    SIGNAL SQLSTATE '45000' SET MYSQL_ERRNO = 50000, MESSAGE_TEXT = 'WebService has been modified or removed';
  END IF;
END //

-- A token of 0 deletes without a token check.
CREATE PROCEDURE p_DeleteWebService(IN pWebServiceID INT, IN pUser VARCHAR(100), IN pModToken INT)
BEGIN
  IF pModToken <> 0 AND NOT EXISTS (SELECT 1 FROM WebService WHERE WebService_ID = pWebServiceID AND ModToken = pModToken) THEN
    SIGNAL SQLSTATE '45000' SET MYSQL_ERRNO = 50000, MESSAGE_TEXT = 'WebService has been modified or removed';
  END IF;
  UPDATE WebService SET DelByWhom = pUser, DelDt = NOW() WHERE WebService_ID = pWebServiceID AND DelDt IS NULL;
END //

CREATE PROCEDURE p_UnDeleteWebService(IN pWebServiceID INT)
BEGIN
  UPDATE WebService SET DelByWhom = NULL, DelDt = NULL WHERE WebService_ID = pWebServiceID;
END //
DELIMITER ;
