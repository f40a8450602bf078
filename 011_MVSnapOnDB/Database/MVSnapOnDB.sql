-- Schema of Database/MVSnapOnDB.db, the meter verification results database.
-- Create the file with:  sqlite3 Database/MVSnapOnDB.db < MVSnapOnDB.sql
-- Column names are those read by MeterVerificationContext (011) and its callers (008, 009, 010)
-- and written by the migration tool (005). Dates are stored as text 'yyyy-MM-dd HH:mm:ss'.

CREATE TABLE MVReport (
    ID                 TEXT PRIMARY KEY NOT NULL,
    Result             BIT,
    DateTime           DATETIME,
    CPHartUniqueID     TEXT,
    SensorSerialNumber TEXT,
    RunNumber          INTEGER,
    SourceType         INTEGER,
    IsOffline          BIT,
    AMSTag             TEXT,
    TaskGroupName      TEXT
);

CREATE TABLE MVData (
    ID       INTEGER PRIMARY KEY AUTOINCREMENT,
    ReportID TEXT,
    Name     TEXT,
    Value    TEXT
);

CREATE TABLE MVTestInfo (
    ID              INTEGER PRIMARY KEY AUTOINCREMENT,
    ReportID        TEXT,
    InstrumentOwner TEXT,
    Company         TEXT,
    TestedBy        TEXT,
    Telephone       TEXT,
    TestName        TEXT,
    Note            TEXT,
    MVDeviceOutput  INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE MVDeviceInfo (
    ID                      INTEGER PRIMARY KEY AUTOINCREMENT,
    ReportID                TEXT,
    TransmitterRevision     INTEGER,
    Tag                     TEXT,
    LongTag                 TEXT,
    TransmitterModel        TEXT,
    TransmitterSerialNumber TEXT,
    SensorModel             TEXT,
    Manufacturer            TEXT,
    Protocol                TEXT
);

CREATE TABLE MVSchedulerHistory (
    ID             INTEGER PRIMARY KEY AUTOINCREMENT,
    AMSTag         TEXT,
    TaskRunTime    DATETIME,
    TaskID         TEXT,
    TaskStatusCode INTEGER NOT NULL DEFAULT 0,
    TaskGroupName  TEXT
);
