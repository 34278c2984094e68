-- TALNENOR.DOT.Security: the WISE user store that WISEMembershipProvider reads, and the UspWiseMembership_*
-- procedures it calls. The provider adds, changes and deletes no user (its write calls throw): the
-- rows come from WISE. Rows and scalars as in 01_membership.sql.

DROP TABLE IF EXISTS WiseMembershipUsers;
CREATE TABLE WiseMembershipUsers (
  UserID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  UserName VARCHAR(255) NOT NULL UNIQUE,
  Email VARCHAR(255) NOT NULL,
  Password VARCHAR(255) NOT NULL,
  PasswordQuestion VARCHAR(255) NULL,
  PasswordAnswer VARCHAR(255) NULL,
  Comment TEXT NULL,
  IsApproved BOOLEAN NOT NULL DEFAULT 1,
  IsLockedOut BOOLEAN NOT NULL DEFAULT 0,
  CreationDate DATETIME NOT NULL,
  LastLoginDate DATETIME NULL,
  LastActivityDate DATETIME NOT NULL,
  LastPasswordChangedDate DATETIME NOT NULL,
  LastLockedOutDate DATETIME NULL,
  FailedPasswordAttemptCount INT NOT NULL DEFAULT 0,
  FailedPasswordAttemptWindowStart DATETIME NULL,
  FailedPasswordAnswerAttemptCount INT NOT NULL DEFAULT 0,
  FailedPasswordAnswerAttemptWindowStart DATETIME NULL
);

DROP PROCEDURE IF EXISTS UspWiseMembership_GetAllUsers;
DROP PROCEDURE IF EXISTS UspWiseMembership_GetPassword;
DROP PROCEDURE IF EXISTS UspWiseMembership_GetUser;
DROP PROCEDURE IF EXISTS UspWiseMembership_GetUserByID;
DROP PROCEDURE IF EXISTS UspWiseMembership_GetUserNameByEmail;
DROP PROCEDURE IF EXISTS UspWiseMembership_GetUsersByLikeEmail;
DROP PROCEDURE IF EXISTS UspWiseMembership_GetUsersByLikeUserName;
DROP PROCEDURE IF EXISTS UspWiseMembership_GetUsersOnline;
DROP PROCEDURE IF EXISTS UspWiseMembership_ResetPassword;
DROP PROCEDURE IF EXISTS UspWiseMembership_UnlockUser;
DROP PROCEDURE IF EXISTS UspWiseMembership_UpdateLogin;
DROP PROCEDURE IF EXISTS UspWiseMembership_UpdateLoginFailure;
DROP PROCEDURE IF EXISTS UspWiseMembership_UpdateUserOnline;
DROP PROCEDURE IF EXISTS UspWiseMembership_UpdateUserOnlineByUserID;
DROP PROCEDURE IF EXISTS UspWiseMembership_ValidateUser;

DELIMITER //

CREATE PROCEDURE UspWiseMembership_GetAllUsers()
BEGIN
  SELECT UserID, UserName, Email, PasswordQuestion, Comment, IsApproved, IsLockedOut, CreationDate,
         LastLoginDate, LastActivityDate, LastPasswordChangedDate, LastLockedOutDate
    FROM WiseMembershipUsers ORDER BY UserName;
END //

-- Password, answer ('' when none was given) and lock-out flag; the provider checks the answer itself.
CREATE PROCEDURE UspWiseMembership_GetPassword(IN pUserName VARCHAR(255), IN pPasswordAnswer VARCHAR(255))
BEGIN
  SELECT Password, COALESCE(PasswordAnswer, ''), IsLockedOut FROM WiseMembershipUsers WHERE UserName = pUserName;
END //

CREATE PROCEDURE UspWiseMembership_GetUser(IN pUserName VARCHAR(255))
BEGIN
  SELECT UserID, UserName, Email, PasswordQuestion, Comment, IsApproved, IsLockedOut, CreationDate,
         LastLoginDate, LastActivityDate, LastPasswordChangedDate, LastLockedOutDate
    FROM WiseMembershipUsers WHERE UserName = pUserName;
END //

CREATE PROCEDURE UspWiseMembership_GetUserByID(IN pUserID INT)
BEGIN
  SELECT UserID, UserName, Email, PasswordQuestion, Comment, IsApproved, IsLockedOut, CreationDate,
         LastLoginDate, LastActivityDate, LastPasswordChangedDate, LastLockedOutDate
    FROM WiseMembershipUsers WHERE UserID = pUserID;
END //

-- No row when the e-mail is unknown, which the provider reads as no user.
CREATE PROCEDURE UspWiseMembership_GetUserNameByEmail(IN pEmail VARCHAR(255))
BEGIN
  SELECT UserName FROM WiseMembershipUsers WHERE Email = pEmail ORDER BY UserName LIMIT 1;
END //

CREATE PROCEDURE UspWiseMembership_GetUsersByLikeEmail(IN pEmailToMatch VARCHAR(255))
BEGIN
  SELECT UserID, UserName, Email, PasswordQuestion, Comment, IsApproved, IsLockedOut, CreationDate,
         LastLoginDate, LastActivityDate, LastPasswordChangedDate, LastLockedOutDate
    FROM WiseMembershipUsers WHERE Email LIKE pEmailToMatch ORDER BY UserName;
END //

CREATE PROCEDURE UspWiseMembership_GetUsersByLikeUserName(IN pUserNameToMatch VARCHAR(255))
BEGIN
  SELECT UserID, UserName, Email, PasswordQuestion, Comment, IsApproved, IsLockedOut, CreationDate,
         LastLoginDate, LastActivityDate, LastPasswordChangedDate, LastLockedOutDate
    FROM WiseMembershipUsers WHERE UserName LIKE pUserNameToMatch ORDER BY UserName;
END //

-- Users whose last activity is after the given time.
CREATE PROCEDURE UspWiseMembership_GetUsersOnline(IN pCompareTime DATETIME)
BEGIN
  DECLARE vCount INT;
  SELECT COUNT(*) INTO vCount FROM WiseMembershipUsers WHERE LastActivityDate > pCompareTime;
  SELECT vCount;
END //

-- The number of users whose password was reset: 0 when the user is unknown or locked out.
CREATE PROCEDURE UspWiseMembership_ResetPassword(IN pUserName VARCHAR(255), IN pNewPassword VARCHAR(255))
BEGIN
  DECLARE vCount INT;
  SELECT COUNT(*) INTO vCount FROM WiseMembershipUsers WHERE UserName = pUserName AND IsLockedOut = 0;
  UPDATE WiseMembershipUsers SET Password = pNewPassword, LastPasswordChangedDate = NOW()
   WHERE UserName = pUserName AND IsLockedOut = 0;
  SELECT vCount;
END //

-- The number of users unlocked: 0 when the user is unknown.
CREATE PROCEDURE UspWiseMembership_UnlockUser(IN pUserName VARCHAR(255))
BEGIN
  DECLARE vCount INT;
  SELECT COUNT(*) INTO vCount FROM WiseMembershipUsers WHERE UserName = pUserName;
  UPDATE WiseMembershipUsers SET IsLockedOut = 0, FailedPasswordAttemptCount = 0, FailedPasswordAttemptWindowStart = NULL,
         FailedPasswordAnswerAttemptCount = 0, FailedPasswordAnswerAttemptWindowStart = NULL
   WHERE UserName = pUserName;
  SELECT vCount;
END //

CREATE PROCEDURE UspWiseMembership_UpdateLogin(IN pUserName VARCHAR(255))
BEGIN
  UPDATE WiseMembershipUsers SET LastLoginDate = NOW(), LastActivityDate = NOW(),
         FailedPasswordAttemptCount = 0, FailedPasswordAttemptWindowStart = NULL,
         FailedPasswordAnswerAttemptCount = 0, FailedPasswordAnswerAttemptWindowStart = NULL
   WHERE UserName = pUserName;
END //

-- Counts a failed password (1) or password answer (2); a count that starts after the window is
-- over starts again at 1. The user is locked out when the count reaches the maximum.
CREATE PROCEDURE UspWiseMembership_UpdateLoginFailure(IN pUserName VARCHAR(255), IN pFailureType INT,
  IN pPasswordAttemptWindow INT, IN pMaxInvalidPasswordAttempts INT)
BEGIN
  DECLARE vCount INT;
  DECLARE vStart DATETIME;
  SELECT IF(pFailureType = 1, FailedPasswordAttemptCount, FailedPasswordAnswerAttemptCount),
         IF(pFailureType = 1, FailedPasswordAttemptWindowStart, FailedPasswordAnswerAttemptWindowStart)
    INTO vCount, vStart FROM WiseMembershipUsers WHERE UserName = pUserName;
  IF vStart IS NULL OR vStart < NOW() - INTERVAL pPasswordAttemptWindow MINUTE THEN
    SET vCount = 1, vStart = NOW();
  ELSE
    SET vCount = vCount + 1;
  END IF;
  IF pFailureType = 1 THEN
    UPDATE WiseMembershipUsers SET FailedPasswordAttemptCount = vCount, FailedPasswordAttemptWindowStart = vStart WHERE UserName = pUserName;
  ELSE
    UPDATE WiseMembershipUsers SET FailedPasswordAnswerAttemptCount = vCount, FailedPasswordAnswerAttemptWindowStart = vStart WHERE UserName = pUserName;
  END IF;
  IF vCount >= pMaxInvalidPasswordAttempts THEN
    UPDATE WiseMembershipUsers SET IsLockedOut = 1, LastLockedOutDate = NOW() WHERE UserName = pUserName AND IsLockedOut = 0;
  END IF;
END //

CREATE PROCEDURE UspWiseMembership_UpdateUserOnline(IN pUserName VARCHAR(255))
BEGIN
  UPDATE WiseMembershipUsers SET LastActivityDate = NOW() WHERE UserName = pUserName;
END //

CREATE PROCEDURE UspWiseMembership_UpdateUserOnlineByUserID(IN pUserID INT)
BEGIN
  UPDATE WiseMembershipUsers SET LastActivityDate = NOW() WHERE UserID = pUserID;
END //

-- Stored password and approval of a user who is not locked out; no row otherwise.
CREATE PROCEDURE UspWiseMembership_ValidateUser(IN pUserName VARCHAR(255))
BEGIN
  SELECT Password, IsApproved FROM WiseMembershipUsers WHERE UserName = pUserName AND IsLockedOut = 0;
END //

DELIMITER ;
