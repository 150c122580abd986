-- The KICHUB data: the maker's tables, kept in the application's SQLite database.
CREATE TABLE IF NOT EXISTS DatabaseVersion (version TEXT NOT NULL, updatedDate DATETIME);
CREATE TABLE IF NOT EXISTS BackupHistory (Id INTEGER PRIMARY KEY AUTOINCREMENT, Action TEXT NOT NULL, Status TEXT NOT NULL, UserName TEXT, BackupName TEXT, ActionTime DATETIME NOT NULL);
-- The ovens: one row per oven lane, with the oven PC (ComputerID) that reports on it.
CREATE TABLE IF NOT EXISTS Oven (OvenID TEXT PRIMARY KEY, OvenName TEXT NOT NULL, ComputerID TEXT, LaneID INTEGER NOT NULL DEFAULT 0, CreatedDate DATETIME);
CREATE TABLE IF NOT EXISTS ProfileHeader (ProfileID TEXT PRIMARY KEY, OvenID TEXT NOT NULL REFERENCES Oven (OvenID), ProductName TEXT, ProfileName TEXT, ProcessWindowName TEXT, ProfileDescription TEXT, ComputerID TEXT, HighestPWI REAL NOT NULL, StartTime INTEGER NOT NULL, LastModified INTEGER NOT NULL);
CREATE INDEX IF NOT EXISTS ProfileHeader_StartTime ON ProfileHeader (StartTime);
CREATE TABLE IF NOT EXISTS ProfileData (ProfileID TEXT PRIMARY KEY REFERENCES ProfileHeader (ProfileID), ProfileXML TEXT NOT NULL);
