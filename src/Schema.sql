-- The tables and columns that the library reads from the branch database.
CREATE TABLE Reports (
    ReportCode INTEGER PRIMARY KEY,
    Name TEXT,
    Arabic_Name TEXT,
    ReportName TEXT,
    ReportNameEn TEXT,
    AllClient BIT NOT NULL DEFAULT 0,
    NeedPublish BIT NOT NULL DEFAULT 0,
    AvailableToCustomer BIT NOT NULL DEFAULT 0,
    FixedFormula TEXT,
    Description TEXT,
    PassFixedFormulaToSupReport BIT NOT NULL DEFAULT 0,
    ShowGroup BIT NOT NULL DEFAULT 0,
    ShowSeparatedPage BIT NOT NULL DEFAULT 0,
    DefaultTableGroupPrefix INTEGER,
    DefaultGroupCode INTEGER,
    Sortable BIT NOT NULL DEFAULT 0,
    ShowMonthAndYear BIT NOT NULL DEFAULT 0,
    CanReadPayRoll BIT NOT NULL DEFAULT 0,
    DescriptionEn TEXT,
    SelectionFormula TEXT,
    ReportNo TEXT,
    FileName TEXT,
    ShowMonthAndYear2 BIT NOT NULL DEFAULT 0,
    DependOnFinancialPrivilege BIT NOT NULL DEFAULT 0,
    ShowCalcNo BIT NOT NULL DEFAULT 0,
    FixedFormulaKey TEXT
);

CREATE TABLE ReportGroupTable (
    ReportGroupTableCode INTEGER PRIMARY KEY,
    Name TEXT
);

CREATE TABLE ReportGroupColumn (
    ReportGroupColumnCode INTEGER PRIMARY KEY,
    Name TEXT,
    Arabic_Name TEXT,
    ColumnName TEXT,
    TableName TEXT
);

CREATE TABLE ReportSortTable (
    ReportSortTableCode INTEGER PRIMARY KEY,
    Name TEXT,
    Arabic_Name TEXT,
    TableName TEXT,
    ColumnNameEn TEXT,
    ColumnNameAr TEXT
);

CREATE TABLE ReportsFormula (
    ReportFormulaCode INTEGER PRIMARY KEY,
    ReportCode INTEGER NOT NULL,
    ReportVariableFormulaCode INTEGER NOT NULL
);

CREATE TABLE ReportVariableFormula (
    ReportVariableFormulaCode INTEGER PRIMARY KEY,
    FormulaName TEXT,
    FormulaKey TEXT
);

CREATE TABLE Parameters (
    ParameterCode INTEGER PRIMARY KEY,
    DescriptionAr TEXT,
    DescriptionEn TEXT,
    ParameterName TEXT,
    LookupTableId INTEGER,
    IsString BIT NOT NULL DEFAULT 0,
    DataType INTEGER
);

CREATE TABLE ConfigParameter (
    ConfigKey TEXT PRIMARY KEY,
    ConfigValue TEXT
);

CREATE TABLE Location (LocationCode INTEGER PRIMARY KEY, Name TEXT, Arabic_Name TEXT);
CREATE TABLE Employees (EmployeeCode INTEGER PRIMARY KEY, Name TEXT, Arabic_Name TEXT);
CREATE TABLE Divisions (DivisionCode TEXT PRIMARY KEY, Name TEXT, Arabic_Name TEXT);
CREATE TABLE Departments (DepartmentCode TEXT PRIMARY KEY, Name TEXT, Arabic_Name TEXT);
CREATE TABLE Sections (SectionCode TEXT PRIMARY KEY, Name TEXT, Arabic_Name TEXT);
CREATE TABLE Positions (PositionCode TEXT PRIMARY KEY, Name TEXT, Arabic_Name TEXT);
CREATE TABLE GeneralTypes (GeneralTypeCode INTEGER PRIMARY KEY, Name TEXT, Arabic_Name TEXT);
CREATE TABLE Levels (LevelCode INTEGER PRIMARY KEY, Name TEXT, Arabic_Name TEXT);
