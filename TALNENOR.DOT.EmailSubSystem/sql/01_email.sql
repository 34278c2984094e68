-- TALNENOR.DOT.EmailSubSystem: e-mail templates, the outgoing queue (messages and their recipients)
-- and the procedures EmailManager calls. Re-runnable: drops and creates only its own objects.

DROP TABLE IF EXISTS EmailRecipient;
DROP TABLE IF EXISTS EmailMessage;
DROP TABLE IF EXISTS EmailTemplate;
DROP TABLE IF EXISTS EmailTemplateType;

CREATE TABLE EmailTemplateType (
	Type VARCHAR(10) NOT NULL PRIMARY KEY,
	TypeName VARCHAR(100) NOT NULL
);

CREATE TABLE EmailTemplate (
	EmailTemplate_ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
	Title VARCHAR(200) NOT NULL,
	Type VARCHAR(10) NOT NULL,
	Descr VARCHAR(1000) NULL,
	Format VARCHAR(10) NOT NULL DEFAULT 'TEXT',
	ToAddress VARCHAR(1000) NULL,
	FromAddress VARCHAR(200) NULL,
	SubjectText VARCHAR(1000) NOT NULL,
	BodyText TEXT NULL,
	BodyHTML TEXT NULL,
	IsHidden BOOLEAN NOT NULL DEFAULT 0,
	IsDeletable BOOLEAN NOT NULL DEFAULT 1,
	ModToken INT NOT NULL DEFAULT 0,
	AddDt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
	AddByWhom VARCHAR(100) NULL,
	ModDt DATETIME NULL,
	ModByWhom VARCHAR(100) NULL,
	DelDt DATETIME NULL,
	DelByWhom VARCHAR(100) NULL
);

CREATE TABLE EmailMessage (
	Email_ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
	FromAddress VARCHAR(200) NULL,
	Subject VARCHAR(1000) NOT NULL,
	Format VARCHAR(10) NOT NULL DEFAULT 'TEXT',
	Body TEXT NULL,
	IsSent BOOLEAN NULL,
	AddDt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
	ProcessedDt DATETIME NULL
);

CREATE TABLE EmailRecipient (
	EmailRecp_ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
	Email_ID INT NOT NULL,
	EmailAddress VARCHAR(200) NOT NULL DEFAULT '',
	RetryCount INT NOT NULL DEFAULT 0,
	IsSent BOOLEAN NULL,
	ErrorMsg VARCHAR(4000) NULL,
	ProcessedDt DATETIME NULL,
	FOREIGN KEY (Email_ID) REFERENCES EmailMessage (Email_ID) ON DELETE CASCADE
);

-- The templates that the TaskService's monitoring tasks load, with the placeholders they replace.
INSERT INTO EmailTemplateType (Type, TypeName) VALUES ('TASK', 'TaskService alert');

INSERT INTO EmailTemplate (EmailTemplate_ID, Title, Type, Descr, Format, SubjectText, BodyText, BodyHTML, IsDeletable, AddByWhom) VALUES
(26, 'Service down', 'TASK', 'ServiceCheckTask: a listed service is not running', 'TEXT',
 '{Service} is {Service.Status} (task server {TaskServerID} on {ComputerName})',
 'The service {Service.DisplayName} ({Service.ServiceName}) on {Server} is {Service.Status}.\r\nChecked by task server {TaskServerID} on {ComputerName}.',
 '<p>The service {Service.DisplayName} ({Service.ServiceName}) on {Server} is {Service.Status}.</p><p>Checked by task server {TaskServerID} on {ComputerName}.</p>',
 0, 'setup'),
(27, 'Event-log entry', 'TASK', 'EventLogCheckTask: one matching event-log entry', 'TEXT',
 '{ent.EntryType} from {ent.Source} in {EventLog} on {Server}',
 '{ent.EntryType} in the {EventLog} log on {Server} at {ent.TimeGenerated}\r\nSource: {ent.Source} (watching {Source})\r\nType: {ent.EntryType} (watching {Type})\r\nCategory: {ent.Category} (watching {Category})\r\nUser: {ent.UserName}\r\n\r\n{ent.Message}\r\n\r\n{ent.Data}\r\n\r\nChecked by task server {TaskServerID} on {ComputerName}.',
 '<p>{ent.EntryType} in the {EventLog} log on {Server} at {ent.TimeGenerated}</p><p>Source: {ent.Source} (watching {Source})<br>Type: {ent.EntryType} (watching {Type})<br>Category: {ent.Category} (watching {Category})<br>User: {ent.UserName}</p><p>{ent.Message}</p><p>{ent.Data}</p><p>Checked by task server {TaskServerID} on {ComputerName}.</p>',
 0, 'setup'),
(28, 'Event limit reached', 'TASK', 'EventLogCheckTask: more entries than the return limit', 'TEXT',
 'More than {EventLimit} entries in {EventLog} on {Server}',
 'More than {EventLimit} matching entries were found in the {EventLog} log on {Server}; no more are sent this time.\r\nLast entry: {ent.EntryType} from {ent.Source} at {ent.TimeGenerated}\r\n\r\n{ent.Message}\r\n\r\nChecked by task server {TaskServerID} on {ComputerName}.',
 '<p>More than {EventLimit} matching entries were found in the {EventLog} log on {Server}; no more are sent this time.</p><p>Last entry: {ent.EntryType} from {ent.Source} at {ent.TimeGenerated}</p><p>{ent.Message}</p><p>Checked by task server {TaskServerID} on {ComputerName}.</p>',
 0, 'setup'),
(38, 'Application pool down', 'TASK', 'AppPoolStatusTask: a listed application pool is not started', 'TEXT',
 'Application pool {pool.Name} on {Server} is {pool.State}',
 'The application pool {pool.Name} on {Server} is {pool.State} (watching {AppPools}).\r\nChecked by task server {TaskServerID} on {ComputerName}.',
 '<p>The application pool {pool.Name} on {Server} is {pool.State} (watching {AppPools}).</p><p>Checked by task server {TaskServerID} on {ComputerName}.</p>',
 0, 'setup');

DROP PROCEDURE IF EXISTS p_GetAllEmailTemplates;
DROP PROCEDURE IF EXISTS p_GetEmailTemplate;
DROP PROCEDURE IF EXISTS p_DeleteEmailTemplate;
DROP PROCEDURE IF EXISTS p_UnDeleteEmailTemplate;
DROP PROCEDURE IF EXISTS p_PurgeEmailTemplates;
DROP PROCEDURE IF EXISTS p_HideShowEmailTemplate;
DROP PROCEDURE IF EXISTS p_GetQuedEmailMessages;
DROP PROCEDURE IF EXISTS p_GetQuedEmailRecipients;
DROP PROCEDURE IF EXISTS p_UpdateEmailRecipStatus;
DROP PROCEDURE IF EXISTS p_UpdateEmailMessageStatus;

DELIMITER //

-- One type code, or a comma list of codes, or neither for all; pSearchFor in the title or description
-- (empty: no filter); hidden and deleted rows only when pShowAll.
CREATE PROCEDURE p_GetAllEmailTemplates(IN pType VARCHAR(200), IN pTypes VARCHAR(4000), IN pSearchFor VARCHAR(200), IN pShowAll BOOLEAN)
BEGIN
	SELECT t.*, tt.TypeName
	FROM EmailTemplate t LEFT JOIN EmailTemplateType tt ON tt.Type = t.Type
	WHERE (pType = '' OR t.Type = pType)
	  AND (pTypes = '' OR FIND_IN_SET(t.Type, pTypes) > 0)
	  AND (IFNULL(pSearchFor, '') = '' OR t.Title LIKE CONCAT('%', pSearchFor, '%') OR t.Descr LIKE CONCAT('%', pSearchFor, '%'))
	  AND (pShowAll OR (t.IsHidden = 0 AND t.DelDt IS NULL))
	ORDER BY t.Title;
END //

CREATE PROCEDURE p_GetEmailTemplate(IN pEmailTemplate_ID INT)
BEGIN
	SELECT t.*, tt.TypeName
	FROM EmailTemplate t LEFT JOIN EmailTemplateType tt ON tt.Type = t.Type
	WHERE t.EmailTemplate_ID = pEmailTemplate_ID;
END //

CREATE PROCEDURE p_DeleteEmailTemplate(IN pEmailTemplate_ID INT, IN pByWhom VARCHAR(100), IN pModToken INT)
BEGIN
	UPDATE EmailTemplate SET DelDt = NOW(), DelByWhom = pByWhom, ModToken = ModToken + 1
	WHERE EmailTemplate_ID = pEmailTemplate_ID AND DelDt IS NULL AND IsDeletable = 1;
END //

CREATE PROCEDURE p_UnDeleteEmailTemplate(IN pEmailTemplate_ID INT, IN pByWhom VARCHAR(100), IN pModToken INT)
BEGIN
	UPDATE EmailTemplate SET DelDt = NULL, DelByWhom = NULL, ModDt = NOW(), ModByWhom = pByWhom, ModToken = ModToken + 1
	WHERE EmailTemplate_ID = pEmailTemplate_ID AND DelDt IS NOT NULL;
END //

CREATE PROCEDURE p_PurgeEmailTemplates(IN pByWhom VARCHAR(100))
BEGIN
	DELETE FROM EmailTemplate WHERE DelDt IS NOT NULL AND DelByWhom = pByWhom;
END //

CREATE PROCEDURE p_HideShowEmailTemplate(IN pEmailTemplate_ID INT, IN pShow BOOLEAN, IN pByWhom VARCHAR(100))
BEGIN
	UPDATE EmailTemplate SET IsHidden = NOT pShow, ModDt = NOW(), ModByWhom = pByWhom, ModToken = ModToken + 1
	WHERE EmailTemplate_ID = pEmailTemplate_ID;
END //

-- Messages not yet processed, or all of them.
CREATE PROCEDURE p_GetQuedEmailMessages(IN pIncludeProcessed BOOLEAN)
BEGIN
	SELECT Email_ID, FromAddress, Subject, Format, Body, IsSent, AddDt, ProcessedDt
	FROM EmailMessage
	WHERE pIncludeProcessed OR ProcessedDt IS NULL
	ORDER BY Email_ID;
END //

CREATE PROCEDURE p_GetQuedEmailRecipients(IN pEmail_ID INT)
BEGIN
	SELECT EmailRecp_ID, Email_ID, EmailAddress, RetryCount, IsSent, ErrorMsg, ProcessedDt
	FROM EmailRecipient
	WHERE Email_ID = pEmail_ID
	ORDER BY EmailRecp_ID;
END //

-- pStatus: true when the mail was sent; a failure counts as one more try.
CREATE PROCEDURE p_UpdateEmailRecipStatus(IN pEmailRecp_ID INT, IN pStatus BOOLEAN, IN pErrMsg VARCHAR(4000))
BEGIN
	UPDATE EmailRecipient SET IsSent = pStatus, ErrorMsg = pErrMsg, ProcessedDt = NOW(),
		RetryCount = RetryCount + IF(pStatus, 0, 1)
	WHERE EmailRecp_ID = pEmailRecp_ID;
END //

CREATE PROCEDURE p_UpdateEmailMessageStatus(IN pEmail_ID INT, IN pStatus BOOLEAN)
BEGIN
	UPDATE EmailMessage SET IsSent = pStatus, ProcessedDt = NOW() WHERE Email_ID = pEmail_ID;
END //

DELIMITER ;
