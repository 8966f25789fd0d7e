-- Creates the ScheduledTasks table in Kotor.sdf, the SQLite database that stands in for SQL Server
-- Compact here:  sqlite3 Kotor.sdf < Kotor.sql
-- WAL lets Creator.Sync reset Crud through a second context while its own query is still being read.
PRAGMA journal_mode=WAL;

CREATE TABLE ScheduledTasks (
    OurId INTEGER PRIMARY KEY AUTOINCREMENT,
    MachineName nvarchar(100) NOT NULL,
    Name nvarchar(255) NOT NULL,
    Path nvarchar(255) NOT NULL,
    ExecutingUser nvarchar(100) NOT NULL,
    IsActive bit NOT NULL,
    LastRunTime datetime NOT NULL,
    LastTaskResult int NOT NULL,
    Password nvarchar(100) NOT NULL,
    ExecCommand nvarchar(255) NOT NULL,
    ExecArgument nvarchar(1000) NOT NULL,
    Xml nvarchar(4000) NOT NULL,
    Crud int NOT NULL
);
