-- TALNENOR.DOT.Security: the user store of SqlMembershipProvider and the UspMembership_* procedures it calls.
-- A user row is read by ordinal (GetUserFromReader): UserID, UserName, Email, PasswordQuestion,
-- Comment, IsApproved, IsLockedOut, CreationDate, LastLoginDate, LastActivityDate,
-- LastPasswordChangedDate, LastLockedOutDate. Passwords and answers are stored as the provider
-- encodes them. Scalars come back as INT, 0 = success where the provider reads it so (AddUser,
-- DeleteUser, ChangePasswordQuestionAnswer), a count where it wants more than 0 (UnlockUser,
-- ResetPassword).

DROP TABLE IF EXISTS MembershipUsers;
CREATE TABLE MembershipUsers (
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

DROP PROCEDURE IF EXISTS UspMembership_AddUser;
DROP PROCEDURE IF EXISTS UspMembership_ChangePassword;
DROP PROCEDURE IF EXISTS UspMembership_ChangePasswordQuestionAnswer;
DROP PROCEDURE IF EXISTS UspMembership_DeleteUser;
DROP PROCEDURE IF EXISTS UspMembership_GetAllUsers;
DROP PROCEDURE IF EXISTS UspMembership_GetPassword;
DROP PROCEDURE IF EXISTS UspMembership_GetUser;
DROP PROCEDURE IF EXISTS UspMembership_GetUserByID;
DROP PROCEDURE IF EXISTS UspMembership_GetUserNameByEmail;
DROP PROCEDURE IF EXISTS UspMembership_GetUsersByLikeEmail;
DROP PROCEDURE IF EXISTS UspMembership_GetUsersByLikeUserName;
DROP PROCEDURE IF EXISTS UspMembership_GetUsersOnline;
DROP PROCEDURE IF EXISTS UspMembership_ResetPassword;
DROP PROCEDURE IF EXISTS UspMembership_UnlockUser;
DROP PROCEDURE IF EXISTS UspMembership_UpdateLogin;
DROP PROCEDURE IF EXISTS UspMembership_UpdateLoginFailure;
DROP PROCEDURE IF EXISTS UspMembership_UpdateUser;
DROP PROCEDURE IF EXISTS UspMembership_UpdateUserOnline;
DROP PROCEDURE IF EXISTS UspMembership_UpdateUserOnlineByUserID;
DROP PROCEDURE IF EXISTS UspMembership_ValidateUser;

DELIMITER //

CREATE PROCEDURE UspMembership_AddUser(IN pUserName VARCHAR(255), IN pPassword VARCHAR(255), IN pEmail VARCHAR(255),
  IN pPasswordQuestion VARCHAR(255), IN pPasswordAnswer VARCHAR(255), IN pIsApproved BOOLEAN)
BEGIN
  DECLARE vResult INT DEFAULT 1;
  IF NOT EXISTS (SELECT 1 FROM MembershipUsers WHERE UserName = pUserName) THEN
    INSERT INTO MembershipUsers (UserName, Email, Password, PasswordQuestion, PasswordAnswer, IsApproved,
      CreationDate, LastActivityDate, LastPasswordChangedDate)
    VALUES (pUserName, pEmail, pPassword, pPasswordQuestion, pPasswordAnswer, pIsApproved, NOW(), NOW(), NOW());
    SET vResult = 0;
  END IF;
  SELECT vResult;
END //

-- The provider checks the old password itself before the call (an encrypted one never compares equal
-- here), so pOldPassword is not compared.
CREATE PROCEDURE UspMembership_ChangePassword(IN pUserName VARCHAR(255), IN pOldPassword VARCHAR(255), IN pNewPassword VARCHAR(255))
BEGIN
  UPDATE MembershipUsers SET Password = pNewPassword, LastPasswordChangedDate = NOW()
   WHERE UserName = pUserName;
END //

CREATE PROCEDURE UspMembership_ChangePasswordQuestionAnswer(IN pUserName VARCHAR(255), IN pPasswordQuestion VARCHAR(255), IN pPasswordAnswer VARCHAR(255))
BEGIN
  DECLARE vResult INT DEFAULT 1;
  IF EXISTS (SELECT 1 FROM MembershipUsers WHERE UserName = pUserName) THEN
    UPDATE MembershipUsers SET PasswordQuestion = pPasswordQuestion, PasswordAnswer = pPasswordAnswer WHERE UserName = pUserName;
    SET vResult = 0;
  END IF;
  SELECT vResult;
END //

CREATE PROCEDURE UspMembership_DeleteUser(IN pUserName VARCHAR(255))
BEGIN
  DECLARE vResult INT DEFAULT 1;
  IF EXISTS (SELECT 1 FROM MembershipUsers WHERE UserName = pUserName) THEN
    DELETE FROM MembershipUsers WHERE UserName = pUserName;
    SET vResult = 0;
  END IF;
  SELECT vResult;
END //

CREATE PROCEDURE UspMembership_GetAllUsers()
BEGIN
  SELECT UserID, UserName, Email, PasswordQuestion, Comment, IsApproved, IsLockedOut, CreationDate,
         LastLoginDate, LastActivityDate, LastPasswordChangedDate, LastLockedOutDate
    FROM MembershipUsers ORDER BY UserName;
END //

-- Password, answer ('' when none was given) and lock-out flag; the provider checks the answer itself.
CREATE PROCEDURE UspMembership_GetPassword(IN pUserName VARCHAR(255), IN pPasswordAnswer VARCHAR(255))
BEGIN
  SELECT Password, COALESCE(PasswordAnswer, ''), IsLockedOut FROM MembershipUsers WHERE UserName = pUserName;
END //

CREATE PROCEDURE UspMembership_GetUser(IN pUserName VARCHAR(255))
BEGIN
  SELECT UserID, UserName, Email, PasswordQuestion, Comment, IsApproved, IsLockedOut, CreationDate,
         LastLoginDate, LastActivityDate, LastPasswordChangedDate, LastLockedOutDate
    FROM MembershipUsers WHERE UserName = pUserName;
END //

CREATE PROCEDURE UspMembership_GetUserByID(IN pUserID INT)
BEGIN
  SELECT UserID, UserName, Email, PasswordQuestion, Comment, IsApproved, IsLockedOut, CreationDate,
         LastLoginDate, LastActivityDate, LastPasswordChangedDate, LastLockedOutDate
    FROM MembershipUsers WHERE UserID = pUserID;
END //

-- No row when the e-mail is unknown, which the provider reads as no user.
CREATE PROCEDURE UspMembership_GetUserNameByEmail(IN pEmail VARCHAR(255))
BEGIN
  SELECT UserName FROM MembershipUsers WHERE Email = pEmail ORDER BY UserName LIMIT 1;
END //

CREATE PROCEDURE UspMembership_GetUsersByLikeEmail(IN pEmailToMatch VARCHAR(255))
BEGIN
  SELECT UserID, UserName, Email, PasswordQuestion, Comment, IsApproved, IsLockedOut, CreationDate,
         LastLoginDate, LastActivityDate, LastPasswordChangedDate, LastLockedOutDate
    FROM MembershipUsers WHERE Email LIKE pEmailToMatch ORDER BY UserName;
END //

CREATE PROCEDURE UspMembership_GetUsersByLikeUserName(IN pUserNameToMatch VARCHAR(255))
BEGIN
  SELECT UserID, UserName, Email, PasswordQuestion, Comment, IsApproved, IsLockedOut, CreationDate,
         LastLoginDate, LastActivityDate, LastPasswordChangedDate, LastLockedOutDate
    FROM MembershipUsers WHERE UserName LIKE pUserNameToMatch ORDER BY UserName;
END //

-- Users whose last activity is after the given time.
CREATE PROCEDURE UspMembership_GetUsersOnline(IN pCompareTime DATETIME)
BEGIN
  DECLARE vCount INT;
  SELECT COUNT(*) INTO vCount FROM MembershipUsers WHERE LastActivityDate > pCompareTime;
  SELECT vCount;
END //

-- The number of users whose password was reset: 0 when the user is unknown or locked out.
CREATE PROCEDURE UspMembership_ResetPassword(IN pUserName VARCHAR(255), IN pNewPassword VARCHAR(255))
BEGIN
  DECLARE vCount INT;
  SELECT COUNT(*) INTO vCount FROM MembershipUsers WHERE UserName = pUserName AND IsLockedOut = 0;
  UPDATE MembershipUsers SET Password = pNewPassword, LastPasswordChangedDate = NOW()
   WHERE UserName = pUserName AND IsLockedOut = 0;
  SELECT vCount;
END //

-- The number of users unlocked: 0 when the user is unknown.
CREATE PROCEDURE UspMembership_UnlockUser(IN pUserName VARCHAR(255))
BEGIN
  DECLARE vCount INT;
  SELECT COUNT(*) INTO vCount FROM MembershipUsers WHERE UserName = pUserName;
  UPDATE MembershipUsers SET IsLockedOut = 0, FailedPasswordAttemptCount = 0, FailedPasswordAttemptWindowStart = NULL,
         FailedPasswordAnswerAttemptCount = 0, FailedPasswordAnswerAttemptWindowStart = NULL
   WHERE UserName = pUserName;
  SELECT vCount;
END //

CREATE PROCEDURE UspMembership_UpdateLogin(IN pUserName VARCHAR(255))
BEGIN
  UPDATE MembershipUsers SET LastLoginDate = NOW(), LastActivityDate = NOW(),
         FailedPasswordAttemptCount = 0, FailedPasswordAttemptWindowStart = NULL,
         FailedPasswordAnswerAttemptCount = 0, FailedPasswordAnswerAttemptWindowStart = NULL
   WHERE UserName = pUserName;
END //

-- Counts a failed password (1) or password answer (2); a count that starts after the window is
-- over starts again at 1. The user is locked out when the count reaches the maximum.
CREATE PROCEDURE UspMembership_UpdateLoginFailure(IN pUserName VARCHAR(255), IN pFailureType INT,
  IN pPasswordAttemptWindow INT, IN pMaxInvalidPasswordAttempts INT)
BEGIN
  DECLARE vCount INT;
  DECLARE vStart DATETIME;
  SELECT IF(pFailureType = 1, FailedPasswordAttemptCount, FailedPasswordAnswerAttemptCount),
         IF(pFailureType = 1, FailedPasswordAttemptWindowStart, FailedPasswordAnswerAttemptWindowStart)
    INTO vCount, vStart FROM MembershipUsers WHERE UserName = pUserName;
  IF vStart IS NULL OR vStart < NOW() - INTERVAL pPasswordAttemptWindow MINUTE THEN
    SET vCount = 1, vStart = NOW();
  ELSE
    SET vCount = vCount + 1;
  END IF;
  IF pFailureType = 1 THEN
    UPDATE MembershipUsers SET FailedPasswordAttemptCount = vCount, FailedPasswordAttemptWindowStart = vStart WHERE UserName = pUserName;
  ELSE
    UPDATE MembershipUsers SET FailedPasswordAnswerAttemptCount = vCount, FailedPasswordAnswerAttemptWindowStart = vStart WHERE UserName = pUserName;
  END IF;
  IF vCount >= pMaxInvalidPasswordAttempts THEN
    UPDATE MembershipUsers SET IsLockedOut = 1, LastLockedOutDate = NOW() WHERE UserName = pUserName AND IsLockedOut = 0;
  END IF;
END //

CREATE PROCEDURE UspMembership_UpdateUser(IN pUserName VARCHAR(255), IN pEmail VARCHAR(255), IN pComment TEXT, IN pIsApproved BOOLEAN)
BEGIN
  UPDATE MembershipUsers SET Email = pEmail, Comment = pComment, IsApproved = pIsApproved WHERE UserName = pUserName;
END //

CREATE PROCEDURE UspMembership_UpdateUserOnline(IN pUserName VARCHAR(255))
BEGIN
  UPDATE MembershipUsers SET LastActivityDate = NOW() WHERE UserName = pUserName;
END //

CREATE PROCEDURE UspMembership_UpdateUserOnlineByUserID(IN pUserID INT)
BEGIN
  UPDATE MembershipUsers SET LastActivityDate = NOW() WHERE UserID = pUserID;
END //

-- Stored password and approval of a user who is not locked out; no row otherwise.
CREATE PROCEDURE UspMembership_ValidateUser(IN pUserName VARCHAR(255))
BEGIN
  SELECT Password, IsApproved FROM MembershipUsers WHERE UserName = pUserName AND IsLockedOut = 0;
END //

DELIMITER ;
