-- TALNENOR.DOT.Model: cities, states and countries (TALNENOR.DOT.Model.DomCode), code tables of the DomCode shape.
-- A city's CodeType is its state's CodeKey, and a state's CodeType its country's CodeKey: the lists
-- by state and by country follow that link (0 lists all). Deleted rows stay out of lists, hidden
-- rows unless showAll; purge removes the rows that the caller deleted.
DROP TABLE IF EXISTS City;
DROP TABLE IF EXISTS State;
DROP TABLE IF EXISTS Country;
CREATE TABLE Country LIKE DomCode;
ALTER TABLE Country CHANGE DomCode_ID CountryID INT NOT NULL AUTO_INCREMENT;
CREATE TABLE State LIKE Country;
ALTER TABLE State CHANGE CountryID StateID INT NOT NULL AUTO_INCREMENT;
CREATE TABLE City LIKE Country;
ALTER TABLE City CHANGE CountryID CityID INT NOT NULL AUTO_INCREMENT;
DROP PROCEDURE IF EXISTS p_GetAllCities;
DROP PROCEDURE IF EXISTS p_GetCity;
DROP PROCEDURE IF EXISTS p_UpdateCity;
DROP PROCEDURE IF EXISTS p_DeleteCity;
DROP PROCEDURE IF EXISTS p_UnDeleteCity;
DROP PROCEDURE IF EXISTS p_PurgeCites;
DROP PROCEDURE IF EXISTS p_HideShowCity;
DROP PROCEDURE IF EXISTS p_GetAllStates;
DROP PROCEDURE IF EXISTS p_GetState;
DROP PROCEDURE IF EXISTS p_UpdateState;
DROP PROCEDURE IF EXISTS p_DeleteState;
DROP PROCEDURE IF EXISTS p_UnDeleteState;
DROP PROCEDURE IF EXISTS p_PurgeStates;
DROP PROCEDURE IF EXISTS p_HideShowState;
DROP PROCEDURE IF EXISTS p_GetAllCountries;
DROP PROCEDURE IF EXISTS p_GetCountry;
DROP PROCEDURE IF EXISTS p_UpdateCountry;
DROP PROCEDURE IF EXISTS p_DeleteCountry;
DROP PROCEDURE IF EXISTS p_UnDeleteCountry;
DROP PROCEDURE IF EXISTS p_PurgeCountries;
DROP PROCEDURE IF EXISTS p_HideShowCountry;

DELIMITER //
CREATE PROCEDURE p_GetAllCities(IN pStateID INT, IN pSearchFor VARCHAR(100), IN pUser VARCHAR(100), IN pShowAll BOOLEAN)
BEGIN
  SELECT * FROM City
  WHERE DelDt IS NULL AND (pShowAll OR NOT Hidden)
    AND (pStateID = 0 OR CodeType = (SELECT CodeKey FROM State WHERE StateID = pStateID))
    AND (IFNULL(pSearchFor, '') = '' OR CodeKey LIKE CONCAT('%', pSearchFor, '%') OR CodeValue LIKE CONCAT('%', pSearchFor, '%')
      OR Descr LIKE CONCAT('%', pSearchFor, '%'))
  ORDER BY CodeValue;
END //

CREATE PROCEDURE p_GetCity(IN pID INT, IN pUser VARCHAR(100))
BEGIN
  SELECT * FROM City WHERE CityID = pID;
END //

-- ID 0 adds a row; otherwise the row's ModToken must match.
CREATE PROCEDURE p_UpdateCity(IN pID INT, IN pType VARCHAR(4), IN pKey VARCHAR(4), IN pValue VARCHAR(200),
  IN pDescr VARCHAR(300), IN pUser VARCHAR(100), IN pModToken INT)
BEGIN
  IF pID = 0 THEN
    INSERT INTO City (CodeType, CodeKey, CodeValue, Descr, AddByWhom, AddDt, ModByWhom, ModDt)
    VALUES (pType, pKey, pValue, pDescr, pUser, NOW(), pUser, NOW());
  ELSE
    UPDATE City SET CodeType = pType, CodeKey = pKey, CodeValue = pValue, Descr = pDescr, ModByWhom = pUser,
      ModDt = NOW(), ModToken = ModToken + 1
    WHERE CityID = pID AND ModToken = pModToken;
    IF ROW_COUNT() = 0 THEN
      SIGNAL SQLSTATE '45000' SET MYSQL_ERRNO = 50000, MESSAGE_TEXT = 'City has been modified or removed';
    END IF;
  END IF;
END //

-- A token of 0 deletes without a token check.
CREATE PROCEDURE p_DeleteCity(IN pID INT, IN pUser VARCHAR(100), IN pModToken INT)
BEGIN
  IF pModToken <> 0 AND NOT EXISTS (SELECT 1 FROM City WHERE CityID = pID AND ModToken = pModToken) THEN
    SIGNAL SQLSTATE '45000' SET MYSQL_ERRNO = 50000, MESSAGE_TEXT = 'City has been modified or removed';
  END IF;
  UPDATE City SET DelByWhom = pUser, DelDt = NOW() WHERE CityID = pID AND DelDt IS NULL;
END //

CREATE PROCEDURE p_UnDeleteCity(IN pID INT, IN pUser VARCHAR(100))
BEGIN
  UPDATE City SET DelByWhom = NULL, DelDt = NULL, ModByWhom = pUser, ModDt = NOW() WHERE CityID = pID;
END //

-- Removes the rows that the caller deleted.
CREATE PROCEDURE p_PurgeCites(IN pUser VARCHAR(100))
BEGIN
  DELETE FROM City WHERE DelDt IS NOT NULL AND DelByWhom = pUser;
END //

CREATE PROCEDURE p_HideShowCity(IN pID INT, IN pShow BOOLEAN, IN pUser VARCHAR(100))
BEGIN
  UPDATE City SET Hidden = NOT pShow, ModByWhom = pUser, ModDt = NOW() WHERE CityID = pID;
END //

CREATE PROCEDURE p_GetAllStates(IN pCountryID INT, IN pSearchFor VARCHAR(100), IN pUser VARCHAR(100), IN pShowAll BOOLEAN)
BEGIN
  SELECT * FROM State
  WHERE DelDt IS NULL AND (pShowAll OR NOT Hidden)
    AND (pCountryID = 0 OR CodeType = (SELECT CodeKey FROM Country WHERE CountryID = pCountryID))
    AND (IFNULL(pSearchFor, '') = '' OR CodeKey LIKE CONCAT('%', pSearchFor, '%') OR CodeValue LIKE CONCAT('%', pSearchFor, '%')
      OR Descr LIKE CONCAT('%', pSearchFor, '%'))
  ORDER BY CodeValue;
END //

CREATE PROCEDURE p_GetState(IN pID INT, IN pUser VARCHAR(100))
BEGIN
  SELECT * FROM State WHERE StateID = pID;
END //

-- ID 0 adds a row; otherwise the row's ModToken must match.
CREATE PROCEDURE p_UpdateState(IN pID INT, IN pType VARCHAR(4), IN pKey VARCHAR(4), IN pValue VARCHAR(200),
  IN pDescr VARCHAR(300), IN pUser VARCHAR(100), IN pModToken INT)
BEGIN
  IF pID = 0 THEN
    INSERT INTO State (CodeType, CodeKey, CodeValue, Descr, AddByWhom, AddDt, ModByWhom, ModDt)
    VALUES (pType, pKey, pValue, pDescr, pUser, NOW(), pUser, NOW());
  ELSE
    UPDATE State SET CodeType = pType, CodeKey = pKey, CodeValue = pValue, Descr = pDescr, ModByWhom = pUser,
      ModDt = NOW(), ModToken = ModToken + 1
    WHERE StateID = pID AND ModToken = pModToken;
    IF ROW_COUNT() = 0 THEN
      SIGNAL SQLSTATE '45000' SET MYSQL_ERRNO = 50000, MESSAGE_TEXT = 'State has been modified or removed';
    END IF;
  END IF;
END //

-- A token of 0 deletes without a token check.
CREATE PROCEDURE p_DeleteState(IN pID INT, IN pUser VARCHAR(100), IN pModToken INT)
BEGIN
  IF pModToken <> 0 AND NOT EXISTS (SELECT 1 FROM State WHERE StateID = pID AND ModToken = pModToken) THEN
    SIGNAL SQLSTATE '45000' SET MYSQL_ERRNO = 50000, MESSAGE_TEXT = 'State has been modified or removed';
  END IF;
  UPDATE State SET DelByWhom = pUser, DelDt = NOW() WHERE StateID = pID AND DelDt IS NULL;
END //

CREATE PROCEDURE p_UnDeleteState(IN pID INT, IN pUser VARCHAR(100))
BEGIN
  UPDATE State SET DelByWhom = NULL, DelDt = NULL, ModByWhom = pUser, ModDt = NOW() WHERE StateID = pID;
END //

-- Removes the rows that the caller deleted.
CREATE PROCEDURE p_PurgeStates(IN pUser VARCHAR(100))
BEGIN
  DELETE FROM State WHERE DelDt IS NOT NULL AND DelByWhom = pUser;
END //

CREATE PROCEDURE p_HideShowState(IN pID INT, IN pShow BOOLEAN, IN pUser VARCHAR(100))
BEGIN
  UPDATE State SET Hidden = NOT pShow, ModByWhom = pUser, ModDt = NOW() WHERE StateID = pID;
END //

CREATE PROCEDURE p_GetAllCountries(IN pSearchFor VARCHAR(100), IN pUser VARCHAR(100), IN pShowAll BOOLEAN)
BEGIN
  SELECT * FROM Country
  WHERE DelDt IS NULL AND (pShowAll OR NOT Hidden)
    AND (IFNULL(pSearchFor, '') = '' OR CodeKey LIKE CONCAT('%', pSearchFor, '%') OR CodeValue LIKE CONCAT('%', pSearchFor, '%')
      OR Descr LIKE CONCAT('%', pSearchFor, '%'))
  ORDER BY CodeValue;
END //

CREATE PROCEDURE p_GetCountry(IN pID INT, IN pUser VARCHAR(100))
BEGIN
  SELECT * FROM Country WHERE CountryID = pID;
END //

-- ID 0 adds a row; otherwise the row's ModToken must match.
CREATE PROCEDURE p_UpdateCountry(IN pID INT, IN pType VARCHAR(4), IN pKey VARCHAR(4), IN pValue VARCHAR(200),
  IN pDescr VARCHAR(300), IN pUser VARCHAR(100), IN pModToken INT)
BEGIN
  IF pID = 0 THEN
    INSERT INTO Country (CodeType, CodeKey, CodeValue, Descr, AddByWhom, AddDt, ModByWhom, ModDt)
    VALUES (pType, pKey, pValue, pDescr, pUser, NOW(), pUser, NOW());
  ELSE
    UPDATE Country SET CodeType = pType, CodeKey = pKey, CodeValue = pValue, Descr = pDescr, ModByWhom = pUser,
      ModDt = NOW(), ModToken = ModToken + 1
    WHERE CountryID = pID AND ModToken = pModToken;
    IF ROW_COUNT() = 0 THEN
      SIGNAL SQLSTATE '45000' SET MYSQL_ERRNO = 50000, MESSAGE_TEXT = 'Country has been modified or removed';
    END IF;
  END IF;
END //

-- A token of 0 deletes without a token check.
CREATE PROCEDURE p_DeleteCountry(IN pID INT, IN pUser VARCHAR(100), IN pModToken INT)
BEGIN
  IF pModToken <> 0 AND NOT EXISTS (SELECT 1 FROM Country WHERE CountryID = pID AND ModToken = pModToken) THEN
    SIGNAL SQLSTATE '45000' SET MYSQL_ERRNO = 50000, MESSAGE_TEXT = 'Country has been modified or removed';
  END IF;
  UPDATE Country SET DelByWhom = pUser, DelDt = NOW() WHERE CountryID = pID AND DelDt IS NULL;
END //

CREATE PROCEDURE p_UnDeleteCountry(IN pID INT, IN pUser VARCHAR(100))
BEGIN
  UPDATE Country SET DelByWhom = NULL, DelDt = NULL, ModByWhom = pUser, ModDt = NOW() WHERE CountryID = pID;
END //

-- Removes the rows that the caller deleted.
CREATE PROCEDURE p_PurgeCountries(IN pUser VARCHAR(100))
BEGIN
  DELETE FROM Country WHERE DelDt IS NOT NULL AND DelByWhom = pUser;
END //

CREATE PROCEDURE p_HideShowCountry(IN pID INT, IN pShow BOOLEAN, IN pUser VARCHAR(100))
BEGIN
  UPDATE Country SET Hidden = NOT pShow, ModByWhom = pUser, ModDt = NOW() WHERE CountryID = pID;
END //
DELIMITER ;
