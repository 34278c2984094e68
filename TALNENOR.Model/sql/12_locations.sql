-- Locations (Location.cs): list by type and subtype, one location, add or update with its
-- ModToken checked, delete. RcdState -1 marks a deleted row, listed only with showAll.
DROP TABLE IF EXISTS Locations;
CREATE TABLE Locations (
  Location_ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  Code VARCHAR(10) NOT NULL,
  Name VARCHAR(100) NOT NULL,
  Description VARCHAR(255) NULL,
  Type VARCHAR(4) NOT NULL,
  SchoolType VARCHAR(4) NULL,
  SchoolNum VARCHAR(3) NULL,
  Address VARCHAR(255) NULL,
  RcdState INT NOT NULL DEFAULT 1,
  IsDeletable BOOLEAN NOT NULL DEFAULT TRUE,
  ModToken INT NOT NULL DEFAULT 1,
  AddDt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  AddByWhom VARCHAR(100) NOT NULL,
  ModDt DATETIME NULL,
  ModByWhom VARCHAR(100) NULL,
  DelDt DATETIME NULL,
  DelByWhom VARCHAR(100) NULL
);

DROP PROCEDURE IF EXISTS p_GetAllLocations;
DROP PROCEDURE IF EXISTS p_GetLocation;
DROP PROCEDURE IF EXISTS p_UpdateLocation;
DROP PROCEDURE IF EXISTS p_DeleteLocation;
DELIMITER //
CREATE PROCEDURE p_GetAllLocations(IN p_Type VARCHAR(4), IN p_SubType VARCHAR(4), IN p_ShowAll INT)
BEGIN
  SELECT Location_ID, Code, Name, Description, Type, SchoolType, SchoolNum, Address, RcdState, IsDeletable, ModToken
  FROM Locations
  WHERE (IFNULL(p_Type, '') = '' OR Type = p_Type) AND (IFNULL(p_SubType, '') = '' OR SchoolType = p_SubType)
    AND (p_ShowAll = 1 OR RcdState <> -1)
  ORDER BY Name;
END //
CREATE PROCEDURE p_GetLocation(IN p_Location_ID INT)
BEGIN
  SELECT Location_ID, Code, Name, Description, Type, SchoolType, SchoolNum, Address, RcdState, IsDeletable, ModToken,
         AddDt, AddByWhom, ModDt, ModByWhom, DelDt, DelByWhom
  FROM Locations WHERE Location_ID = p_Location_ID;
END //
-- Id 0 adds a location; otherwise the row is updated when p_ModToken is still its token, and a
-- stale token raises user error 50000.
CREATE PROCEDURE p_UpdateLocation(IN p_Location_ID INT, IN p_Code VARCHAR(10), IN p_Name VARCHAR(100),
  IN p_Description VARCHAR(255), IN p_Type VARCHAR(4), IN p_SchoolType VARCHAR(4), IN p_SchoolNum VARCHAR(3),
  IN p_Address VARCHAR(255), IN p_ByWhom VARCHAR(100), IN p_RcdState INT, IN p_IsDeletable BOOLEAN, IN p_ModToken INT)
BEGIN
  IF p_Location_ID = 0 THEN
    INSERT INTO Locations (Code, Name, Description, Type, SchoolType, SchoolNum, Address, RcdState, IsDeletable, AddByWhom)
    VALUES (p_Code, p_Name, p_Description, p_Type, p_SchoolType, p_SchoolNum, p_Address, p_RcdState, p_IsDeletable, p_ByWhom);
  ELSE
    IF (SELECT ModToken FROM Locations WHERE Location_ID = p_Location_ID) <> p_ModToken THEN
      SIGNAL SQLSTATE '45000' SET MYSQL_ERRNO = 50000, MESSAGE_TEXT = 'Location has been modified since it was read';
    END IF;
    UPDATE Locations SET Code = p_Code, Name = p_Name, Description = p_Description, Type = p_Type,
      SchoolType = p_SchoolType, SchoolNum = p_SchoolNum, Address = p_Address, RcdState = p_RcdState,
      IsDeletable = p_IsDeletable, ModToken = ModToken + 1, ModDt = NOW(), ModByWhom = p_ByWhom
    WHERE Location_ID = p_Location_ID;
  END IF;
END //
-- A token of 0 deletes whatever the row's token.
CREATE PROCEDURE p_DeleteLocation(IN p_Location_ID INT, IN p_ByWhom VARCHAR(100), IN p_ModToken INT)
BEGIN
  IF p_ModToken <> 0 AND (SELECT ModToken FROM Locations WHERE Location_ID = p_Location_ID) <> p_ModToken THEN
    SIGNAL SQLSTATE '45000' SET MYSQL_ERRNO = 50000, MESSAGE_TEXT = 'Location has been modified since it was read';
  END IF;
  UPDATE Locations SET RcdState = -1, ModToken = ModToken + 1, DelDt = NOW(), DelByWhom = p_ByWhom
  WHERE Location_ID = p_Location_ID;
END //
DELIMITER ;
