-- TALNENOR.Model: user accounts (User.GetAllUsers, User.GetUserInfo). UserInfo holds one row per
-- login (userid) with its directory attributes under the names User.MakeUserData reads; its user_key
-- is also the key of the custom sections (21_employees.sql, Employee.GetAssignedCustom*).
-- UserSession holds the sessions that User.ValidateUser opens and User.LogoutUser ends.

DROP PROCEDURE IF EXISTS p_GetAllUsers;
DROP PROCEDURE IF EXISTS p_GetUser;
DROP PROCEDURE IF EXISTS p_AddUserSession;
DROP PROCEDURE IF EXISTS p_LogoutUser;
DROP TABLE IF EXISTS UserInfo;
DROP TABLE IF EXISTS UserSession;

CREATE TABLE UserSession (
  UserSession_ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  VendorCode VARCHAR(50) NOT NULL,
  AppCode VARCHAR(50) NOT NULL,
  UserLogin VARCHAR(50) NOT NULL,
  LoginDt DATETIME NOT NULL,
  LogoutDt DATETIME NULL,
  KEY IX_UserSession_UserLogin (UserLogin)
);

CREATE TABLE UserInfo (
  user_key INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  userid VARCHAR(12) NOT NULL,
  intEmployeeId INT NULL,
  givenName VARCHAR(50) NULL,
  initials VARCHAR(6) NULL,
  sn VARCHAR(50) NULL,
  displayName VARCHAR(100) NULL,
  distinguishedname VARCHAR(255) NULL,
  userPrincipalName VARCHAR(100) NULL,
  mail VARCHAR(100) NULL,
  telephoneNumber VARCHAR(20) NULL,
  company VARCHAR(64) NULL,
  department VARCHAR(64) NULL,
  physicalDeliveryOfficeName VARCHAR(128) NULL,
  streetAddress VARCHAR(128) NULL,
  title VARCHAR(64) NULL,
  homeDirectory VARCHAR(255) NULL,
  homeDrive VARCHAR(3) NULL,
  objectGUID VARCHAR(36) NULL,
  objectSid VARCHAR(184) NULL,
  whenCreated DATETIME NULL,
  whenChanged DATETIME NULL,
  is_logon_script BOOLEAN NOT NULL DEFAULT 0,
  is_account_disabled BOOLEAN NOT NULL DEFAULT 0,
  is_homedir_required BOOLEAN NOT NULL DEFAULT 0,
  is_account_locked_out BOOLEAN NOT NULL DEFAULT 0,
  is_pwd_notreqd BOOLEAN NOT NULL DEFAULT 0,
  is_pwd_cant_change BOOLEAN NOT NULL DEFAULT 0,
  is_temp_duplicate_account BOOLEAN NOT NULL DEFAULT 0,
  is_normal_account BOOLEAN NOT NULL DEFAULT 1,
  is_interdomain_trust_account BOOLEAN NOT NULL DEFAULT 0,
  is_server_trust_account BOOLEAN NOT NULL DEFAULT 0,
  is_pwd_never_expired BOOLEAN NOT NULL DEFAULT 0,
  is_smartcard_required BOOLEAN NOT NULL DEFAULT 0,
  is_trusted_for_delegation BOOLEAN NOT NULL DEFAULT 0,
  is_not_delegated BOOLEAN NOT NULL DEFAULT 0,
  is_pwd_expired BOOLEAN NOT NULL DEFAULT 0,
  is_enabled_for_delegation BOOLEAN NOT NULL DEFAULT 0,
  UNIQUE KEY UX_UserInfo_userid (userid),
  KEY IX_UserInfo_intEmployeeId (intEmployeeId)
);

DELIMITER //

-- Empty criteria match everything; names, login and e-mail match from the start, the phone anywhere.
CREATE PROCEDURE p_GetAllUsers(IN p_FirstName VARCHAR(20), IN p_LastName VARCHAR(20), IN p_EmployeeID VARCHAR(12),
  IN p_LoginName VARCHAR(12), IN p_EmailAddress VARCHAR(100), IN p_Phone VARCHAR(20), IN p_ByWhom VARCHAR(12))
BEGIN
  SELECT user_key AS seq, userid AS sAMAccountName, u.*
    FROM UserInfo u
   WHERE (p_FirstName = '' OR u.givenName LIKE CONCAT(p_FirstName, '%'))
     AND (p_LastName = '' OR u.sn LIKE CONCAT(p_LastName, '%'))
     AND (p_EmployeeID = '' OR CAST(u.intEmployeeId AS CHAR) = p_EmployeeID)
     AND (p_LoginName = '' OR u.userid LIKE CONCAT(p_LoginName, '%'))
     AND (p_EmailAddress = '' OR u.mail LIKE CONCAT(p_EmailAddress, '%'))
     AND (p_Phone = '' OR u.telephoneNumber LIKE CONCAT('%', p_Phone, '%'))
   ORDER BY u.sn, u.givenName, u.userid;
END //

-- By login; an empty login selects by employee id instead.
CREATE PROCEDURE p_GetUser(IN p_UserLogin VARCHAR(12), IN p_UserEmpId INT, IN p_ByWhom VARCHAR(12), IN p_AppRole VARCHAR(50))
BEGIN
  SELECT user_key AS seq, userid AS sAMAccountName, u.*
    FROM UserInfo u
   WHERE (p_UserLogin <> '' AND u.userid = p_UserLogin)
      OR (p_UserLogin = '' AND u.intEmployeeId = p_UserEmpId)
   ORDER BY u.user_key
   LIMIT 1;
END //

-- A successful sign-in opens a session.
CREATE PROCEDURE p_AddUserSession(IN p_VendorCode VARCHAR(50), IN p_AppCode VARCHAR(50), IN p_UserLogin VARCHAR(50))
BEGIN
  INSERT INTO UserSession (VendorCode, AppCode, UserLogin, LoginDt) VALUES (p_VendorCode, p_AppCode, p_UserLogin, NOW());
END //

-- Ends the login's open sessions of the vendor: of the one application, or of all when the code is blank.
CREATE PROCEDURE p_LogoutUser(IN p_VendorCode VARCHAR(50), IN p_AppCode VARCHAR(50), IN p_UserLogin VARCHAR(50))
BEGIN
  UPDATE UserSession SET LogoutDt = NOW()
   WHERE VendorCode = p_VendorCode AND UserLogin = p_UserLogin AND LogoutDt IS NULL
     AND (IFNULL(p_AppCode, '') = '' OR AppCode = p_AppCode);
END //

DELIMITER ;
