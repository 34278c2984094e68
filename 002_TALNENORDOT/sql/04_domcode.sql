-- Part 002: the domain code table (DomCode): codes of a type, such as the service types that
-- Service.GetAllServiceTypes lists.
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
DELIMITER ;
