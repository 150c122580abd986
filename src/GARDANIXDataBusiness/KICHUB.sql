-- The KICHUB data: the maker's tables, kept in the application's SQLite database.
CREATE TABLE IF NOT EXISTS DatabaseVersion (version TEXT NOT NULL, updatedDate DATETIME);
CREATE TABLE IF NOT EXISTS BackupHistory (Id INTEGER PRIMARY KEY AUTOINCREMENT, Action TEXT NOT NULL, Status TEXT NOT NULL, UserName TEXT, BackupName TEXT, ActionTime DATETIME NOT NULL);
-- The ovens, one row per lane: the oven PC (ComputerID) and the lane it reports on.
CREATE TABLE IF NOT EXISTS Oven (OvenID TEXT PRIMARY KEY, OvenName TEXT NOT NULL, ComputerID TEXT, LaneID INTEGER NOT NULL DEFAULT 0);
