-- The KICHUB tables, kept in the application's SQLite database.
CREATE TABLE IF NOT EXISTS DatabaseVersion (version TEXT NOT NULL, updatedDate DATETIME);
CREATE TABLE IF NOT EXISTS BackupHistory (Id INTEGER PRIMARY KEY AUTOINCREMENT, Action TEXT NOT NULL, Status TEXT NOT NULL, UserName TEXT, BackupName TEXT, ActionTime DATETIME NOT NULL);
-- The ovens: one row per oven lane, with the oven PC (ComputerID) that reports on it.
CREATE TABLE IF NOT EXISTS Oven (OvenID TEXT PRIMARY KEY, OvenName TEXT NOT NULL, ComputerID TEXT, LaneID INTEGER NOT NULL DEFAULT 0, CreatedDate DATETIME);
CREATE TABLE IF NOT EXISTS ProfileHeader (ProfileID TEXT PRIMARY KEY, OvenID TEXT NOT NULL REFERENCES Oven (OvenID), ProductName TEXT, ProfileName TEXT, ProcessWindowName TEXT, ProfileDescription TEXT, ComputerID TEXT, HighestPWI REAL NOT NULL, StartTime INTEGER NOT NULL, LastModified INTEGER NOT NULL);
CREATE INDEX IF NOT EXISTS ProfileHeader_StartTime ON ProfileHeader (StartTime);
CREATE TABLE IF NOT EXISTS ProfileData (ProfileID TEXT PRIMARY KEY REFERENCES ProfileHeader (ProfileID), ProfileXML TEXT NOT NULL);
-- Production runs: the boards of a VP (one or more VP data files, continued ones too) on one oven lane, with their events.
CREATE TABLE IF NOT EXISTS ProductionRun (ProductionRunID TEXT PRIMARY KEY, OvenID TEXT NOT NULL REFERENCES Oven (OvenID), VPDataName TEXT NOT NULL, ProductName TEXT, ProcessWindowName TEXT, LotID TEXT, ComputerID TEXT, LaneID INTEGER NOT NULL DEFAULT 0, VPStartTime INTEGER NOT NULL, LastUpdatedTime INTEGER NOT NULL);
CREATE INDEX IF NOT EXISTS ProductionRun_VPStartTime ON ProductionRun (VPStartTime);
-- One row per VP data file: its header and baseline profile (the VP data XML without its boards).
CREATE TABLE IF NOT EXISTS VPData (VPID TEXT PRIMARY KEY, ProductionRunID TEXT NOT NULL REFERENCES ProductionRun (ProductionRunID), StartBoardIndex INTEGER NOT NULL, UseCompensation INTEGER NOT NULL, HeaderXML TEXT NOT NULL);
CREATE TABLE IF NOT EXISTS VPBoard (ProductionRunID TEXT NOT NULL REFERENCES ProductionRun (ProductionRunID), VPID TEXT NOT NULL REFERENCES VPData (VPID), BoardIndex INTEGER NOT NULL, Barcode TEXT, TimeBoardEnteredOven INTEGER NOT NULL, HighestPWI REAL NOT NULL, BoardXML TEXT NOT NULL, PRIMARY KEY (ProductionRunID, BoardIndex));
CREATE INDEX IF NOT EXISTS VPBoard_Barcode ON VPBoard (Barcode);
CREATE TABLE IF NOT EXISTS VPEvent (ProductionRunID TEXT NOT NULL REFERENCES ProductionRun (ProductionRunID), CurrentTime INTEGER NOT NULL, EventType INTEGER NOT NULL, EventText TEXT);
-- The SPC chart setting of each oven and product (products are identified by a GUID derived from their name).
CREATE TABLE IF NOT EXISTS SPCSetting (OvenID TEXT NOT NULL, ProductID TEXT NOT NULL, SPCSpecSettingJson TEXT, Minimum TEXT, PRIMARY KEY (OvenID, ProductID));
-- The uploader locations: one row per computer, with its licences (IsMapPing: holds a location licence, in TimeConnect order) and its ovens per lane.
CREATE TABLE IF NOT EXISTS ComputerInfor (ComputerID TEXT PRIMARY KEY, ComputerName TEXT, IsMapPing BOOLEAN, TimeConnect DATETIME NOT NULL, LastTimeConnect DATETIME NOT NULL, NumberOfLicence INTEGER, CurrentOvenInfo TEXT);
