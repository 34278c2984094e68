-- TALNENOR.DOT.WRS.Model (WRS report model): tables. Re-runnable.
-- RcdState of reports and parameters: 1 shown, 2 hidden, 3 deleted (restorable until purged).
DROP TABLE IF EXISTS ReportParameter;
DROP TABLE IF EXISTS ReportUser;
DROP TABLE IF EXISTS ReportLog;
DROP TABLE IF EXISTS Report;
DROP TABLE IF EXISTS BidCategory;
DROP TABLE IF EXISTS Buyer;

-- GetData and ConnectionString are handed to ReportOldCommon.RunReport by the caller.
CREATE TABLE Report (
  Report_ID INT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(100) NOT NULL,
  Description VARCHAR(400) NULL,
  Category VARCHAR(100) NULL,
  GetData VARCHAR(128) NULL,
  ConnectionString VARCHAR(400) NULL,
  Path VARCHAR(400) NULL,
  Cacheable INT NOT NULL DEFAULT 0,
  Comments VARCHAR(1000) NULL,
  RcdState INT NOT NULL DEFAULT 1,
  IsDeletable BOOLEAN NOT NULL DEFAULT 1,
  ModToken INT NOT NULL DEFAULT 0,
  AddDt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  AddByWhom VARCHAR(100) NULL,
  ModDt DATETIME NULL,
  ModByWhom VARCHAR(100) NULL,
  DelDt DATETIME NULL,
  DelByWhom VARCHAR(100) NULL
);

-- SQLString is the choice list's query on ConnectionString, with *USERID* and *PARENTVALUE*.
CREATE TABLE ReportParameter (
  ReportParameter_ID INT AUTO_INCREMENT PRIMARY KEY,
  Report_ID INT NOT NULL,
  Parent_Param_ID INT NOT NULL DEFAULT 0,
  Name VARCHAR(100) NOT NULL,
  Label VARCHAR(400) NULL,
  UncheckedLabel VARCHAR(400) NULL,
  InputControlType VARCHAR(50) NULL,
  DataType VARCHAR(50) NULL,
  RowSequence INT NOT NULL DEFAULT 0,
  ColSequence INT NOT NULL DEFAULT 0,
  SQLString TEXT NULL,
  ConnectionString VARCHAR(400) NULL,
  DefaultValue VARCHAR(400) NULL,
  RcdState INT NOT NULL DEFAULT 1,
  IsDeletable BOOLEAN NOT NULL DEFAULT 1,
  ModToken INT NOT NULL DEFAULT 0,
  AddDt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  AddByWhom VARCHAR(100) NULL,
  ModDt DATETIME NULL,
  ModByWhom VARCHAR(100) NULL,
  DelDt DATETIME NULL,
  DelByWhom VARCHAR(100) NULL,
  FOREIGN KEY (Report_ID) REFERENCES Report (Report_ID) ON DELETE CASCADE
);

-- The reports a user may run (p_WRSDOTNET_SelectReportsByUserID).
CREATE TABLE ReportUser (
  Report_ID INT NOT NULL,
  UserID VARCHAR(100) NOT NULL,
  PRIMARY KEY (Report_ID, UserID),
  FOREIGN KEY (Report_ID) REFERENCES Report (Report_ID) ON DELETE CASCADE
);

-- One row per report run; ReportParameters holds the run's parameters as XML.
CREATE TABLE ReportLog (
  ReportLog_ID INT AUTO_INCREMENT PRIMARY KEY,
  Report_ID INT NULL,
  ReportFormat VARCHAR(20) NULL,
  UserID VARCHAR(100) NULL,
  RunDt DATETIME NULL,
  ReportParameters TEXT NULL
);

CREATE TABLE BidCategory (
  BidCategory_ID INT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(100) NOT NULL,
  Description VARCHAR(400) NULL,
  RcdState INT NOT NULL DEFAULT 1
);

CREATE TABLE Buyer (
  Buyer_ID INT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(100) NOT NULL,
  RcdState INT NOT NULL DEFAULT 1
);
