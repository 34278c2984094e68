-- Application service providers (ApplicationServiceProvider.cs): the list, and one provider by
-- id or by code with its application services in a second result set. RcdState -1 marks a
-- deleted row: listed only with showAll, never read as one provider or service.
DROP TABLE IF EXISTS ApplicationServices;
DROP TABLE IF EXISTS ApplicationServiceProviders;
CREATE TABLE ApplicationServiceProviders (
  Provider_ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  Code VARCHAR(50) NOT NULL UNIQUE,
  Name VARCHAR(100) NOT NULL,
  Type VARCHAR(4) NOT NULL DEFAULT '',
  RcdState INT NOT NULL DEFAULT 1,
  IsDeletable BOOLEAN NOT NULL DEFAULT TRUE,
  ModToken INT NOT NULL DEFAULT 1,
  AddDt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  AddByWhom VARCHAR(100) NULL,
  ModDt DATETIME NULL,
  ModByWhom VARCHAR(100) NULL,
  DelDt DATETIME NULL,
  DelByWhom VARCHAR(100) NULL
);
-- AuthorizedRoles and RelatedRoles: comma lists of role names, or "All".
CREATE TABLE ApplicationServices (
  ApplicationService_ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  Provider_ID INT NOT NULL REFERENCES ApplicationServiceProviders (Provider_ID),
  Code VARCHAR(50) NOT NULL,
  Name VARCHAR(100) NULL,
  AuthorizedRoles VARCHAR(1000) NULL,
  RelatedRoles VARCHAR(1000) NULL,
  RcdState INT NOT NULL DEFAULT 1
);

DROP PROCEDURE IF EXISTS p_GetAllApplicationServiceProviders;
DROP PROCEDURE IF EXISTS p_GetAppServiceProvider;
DROP PROCEDURE IF EXISTS p_GetAppServiceProviderByCode;
DELIMITER //
-- An empty type gives every type; the search text is looked for in the code and the name.
CREATE PROCEDURE p_GetAllApplicationServiceProviders(IN p_Type VARCHAR(4), IN p_SearchFor VARCHAR(100), IN p_ShowAll BOOLEAN)
BEGIN
  SELECT Provider_ID, Code, Name, Type, RcdState, IsDeletable, ModToken
  FROM ApplicationServiceProviders
  WHERE (IFNULL(p_Type, '') = '' OR Type = p_Type)
    AND (IFNULL(p_SearchFor, '') = '' OR INSTR(Code, p_SearchFor) > 0 OR INSTR(Name, p_SearchFor) > 0)
    AND (p_ShowAll OR RcdState <> -1)
  ORDER BY Name;
END //
CREATE PROCEDURE p_GetAppServiceProvider(IN p_Provider_ID INT)
BEGIN
  SELECT Provider_ID, Code, Name, Type, RcdState, IsDeletable, ModToken,
         AddDt, AddByWhom, ModDt, ModByWhom, DelDt, DelByWhom
  FROM ApplicationServiceProviders WHERE Provider_ID = p_Provider_ID AND RcdState <> -1;
  SELECT s.ApplicationService_ID, s.Code, s.Name, s.AuthorizedRoles, s.RelatedRoles
  FROM ApplicationServices s JOIN ApplicationServiceProviders p ON p.Provider_ID = s.Provider_ID
  WHERE p.Provider_ID = p_Provider_ID AND p.RcdState <> -1 AND s.RcdState <> -1
  ORDER BY s.Code;
END //
CREATE PROCEDURE p_GetAppServiceProviderByCode(IN p_Code VARCHAR(50))
BEGIN
  CALL p_GetAppServiceProvider((SELECT Provider_ID FROM ApplicationServiceProviders WHERE Code = p_Code));
END //
DELIMITER ;
