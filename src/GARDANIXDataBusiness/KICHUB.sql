-- The KICHUB data: the maker's tables, kept in the application's SQLite database.
CREATE TABLE IF NOT EXISTS DatabaseVersion (version TEXT NOT NULL, updatedDate DATETIME);
CREATE TABLE IF NOT EXISTS BackupHistory (Id INTEGER PRIMARY KEY AUTOINCREMENT, Action TEXT NOT NULL, Status TEXT NOT NULL, UserName TEXT, BackupName TEXT, ActionTime DATETIME NOT NULL);
