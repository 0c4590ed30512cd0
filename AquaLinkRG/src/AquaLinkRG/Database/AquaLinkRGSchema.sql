-- AquaLink RG database, version 3: the tables of AquaLinkRG.Database.Table with the columns of
-- their ...Field enums (AquaLinkRG_DBUpdater.cs), in SQL that SQLite runs. A new database runs this
-- file before AquaLinkRGDB fills the lookup tables. SQLite has no IDENTITY on a column outside the
-- primary key, so MCEquationID is numbered by the DataSet. Coefficients, SSE and RSquared are
-- FLOAT (double), as the DataSet holds them; the Measurement key and Device's Removed flag
-- are the DataSet's.
CREATE TABLE MCEquation (
    MCEquationID INTEGER NOT NULL UNIQUE,
    Name NVARCHAR(100) NOT NULL,
    Type NVARCHAR(100) NOT NULL,
    CreatedDateTime DATETIME NOT NULL,
    Temperature REAL,
    Coef0 FLOAT,
    Coef1 FLOAT,
    Coef2 FLOAT,
    Coef3 FLOAT,
    SSE FLOAT,
    RSquared FLOAT,
    Removed BIT DEFAULT 0,
    Renamed BIT DEFAULT 0,
    PRIMARY KEY (Name, Type, CreatedDateTime)
);

CREATE TABLE Device (
    SerialNumber NVARCHAR(15) NOT NULL PRIMARY KEY,
    Removed BIT
);

CREATE TABLE DeviceMCEquation (
    SerialNumber NVARCHAR(15) NOT NULL,
    MCEquationID INT NOT NULL,
    PRIMARY KEY (SerialNumber, MCEquationID),
    FOREIGN KEY (SerialNumber) REFERENCES Device(SerialNumber) ON DELETE CASCADE ON UPDATE CASCADE,
    FOREIGN KEY (MCEquationID) REFERENCES MCEquation(MCEquationID) ON DELETE CASCADE ON UPDATE CASCADE
);

CREATE TABLE ReadingMode (
    ReadingModeID INTEGER NOT NULL PRIMARY KEY,
    DisplayName NVARCHAR(50) NOT NULL
);

CREATE TABLE RecordType (
    RecordTypeID INTEGER NOT NULL PRIMARY KEY,
    DisplayName NVARCHAR(50) NOT NULL
);

CREATE TABLE EventType (
    EventTypeID INTEGER NOT NULL PRIMARY KEY,
    DisplayName NVARCHAR(100) NOT NULL UNIQUE
);

CREATE TABLE SensorType (
    SensorTypeID INTEGER NOT NULL PRIMARY KEY,
    DisplayName NVARCHAR(100) NOT NULL UNIQUE
);

CREATE TABLE Measurement (
    DecaDateTime INTEGER NOT NULL,
    SerialNumber NVARCHAR(15) NOT NULL REFERENCES Device(SerialNumber) ON DELETE CASCADE,
    DeviceRID INTEGER NOT NULL,
    WaterActivity REAL,
    MoistureContent REAL,
    SampleTemp REAL,
    DewTempRH REAL,
    Duration REAL,
    DeviceUserName NVARCHAR(100),
    RecordType INTEGER NOT NULL REFERENCES RecordType(RecordTypeID),
    SensorType INTEGER NOT NULL REFERENCES SensorType(SensorTypeID),
    ReadingMode INTEGER NOT NULL REFERENCES ReadingMode(ReadingModeID),
    EventType INTEGER NOT NULL REFERENCES EventType(EventTypeID),
    Annotation NVARCHAR(40),
    Comment NVARCHAR(30),
    DateTime DATETIME NOT NULL,
    ReferenceMC REAL,
    MCModelName NVARCHAR(100),
    SoftwareUserName NVARCHAR(100),
    PRIMARY KEY (DecaDateTime, SerialNumber, DeviceRID)
);

CREATE TABLE SoftwareUser (
    SoftwareUserName NVARCHAR(100) NOT NULL PRIMARY KEY,
    Password NVARCHAR(100),
    IsAdministrator BIT NOT NULL,
    AllowUpdateModels BIT DEFAULT 0 NOT NULL,
    FullName NVARCHAR(100)
);

CREATE TABLE LoginSession (
    LoginSessionID INTEGER NOT NULL PRIMARY KEY,
    LoginDateTime DATETIME NOT NULL,
    LogoutDateTime DATETIME
);

CREATE TABLE ReportTemplate (
    Name NVARCHAR(100) NOT NULL PRIMARY KEY,
    FilterExpression NVARCHAR(1024) NOT NULL,
    VisibleColumns NVARCHAR(500),
    SortedColumn NVARCHAR(100),
    SortOrder INTEGER NOT NULL,
    CheckSum INTEGER NOT NULL,
    ReportName NVARCHAR(128)
);

CREATE TABLE DBVersion (
    VersionNumber INTEGER PRIMARY KEY NOT NULL
);
INSERT INTO DBVersion (VersionNumber) VALUES (3);
