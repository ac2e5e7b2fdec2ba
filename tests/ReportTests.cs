/*
 * xUnit builds a new instance of this class for each test and disposes it afterwards, so every
 * test runs against its own Branch. A test seeds branch tables with Sql, writes a report file for
 * the stub engine to load, exports through CrystalReportHelper and compares the stub's text lines.
 * The expected strings therefore pin down table renames, logons, formula texts and the selection
 * formula down to their spacing. Formula lines come back in the order the report file lists them,
 * followed by one selection line.
 */
using CrystalHelper.Model;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace CrystalHelper.Tests
{
    public sealed class ReportTests : IDisposable
    {
        private readonly Branch branch = new Branch();

        public void Dispose()
        {
            branch.Dispose();
        }

        [Fact]
        public void ExportReturnsTheConfiguredReportFromItsStart()
        {
            // No Reports row is needed here: ReportName gives the file directly, and that file is
            // found under Reports/Rpt of the ERP folder.
            branch.Report("Reports/Rpt/Salaries.rpt", "table Results", "table Location", "formula Company=''",
                "formula Notes=''", "formula Total=sum ({Results.Net})");

            Stream stream = CrystalReportHelper.ExportReportToStream(new ReportQueryString
            {
                ReportName = "Salaries.rpt", SrchYear = "2024", SrchMonth = "5", Notes = "May"
            }, branch.Model);

            // The returned stream has to be rewound to 0, or a caller that copies it would get
            // nothing.
            Assert.Equal(0, stream.Position);
            // Results becomes dbo.Results202405, the year 2024 followed by month 5 padded to 05,
            // and the user is a fixed name rather than the model's UserName. Company takes
            // BranchNameAr in quotes and Notes takes the request's text. Total, which the request
            // does not name, keeps its text, and the final empty item adds the newline that closes
            // the last line.
            Assert.Equal(string.Join(Environment.NewLine,
                "table dbo.Results202405 server=branch-server database=BranchDb user=YOUR_DB_USER",
                "table Location server=branch-server database=BranchDb user=YOUR_DB_USER",
                "formula Company='Branch'", "formula Notes='May'", "formula Total=sum ({Results.Net})", "selection ", ""),
                new StreamReader(stream).ReadToEnd());
        }

        [Theory]
        [InlineData(null, "Salaries")]
        [InlineData("1", "Rawatib")]
        public void ReportByCodeTakesItsNameByLanguageAndSetsTheRequestFormulas(string langId, string name)
        {
            // The Arabic file name goes in ReportName and the English one in ReportNameEn; only
            // the file for the expected name is written, so the export shows which name was taken.
            branch.Sql("INSERT INTO Reports (ReportCode, ReportName, ReportNameEn) VALUES (5, @ar, @en)",
                new { ar = "Rawatib.rpt", en = "Salaries.rpt" });
            branch.Report($"Reports/Rpt/{name}.rpt", "formula Company=''", "formula User Name=''",
                "formula Notes=''", "formula EmailDate=''", "formula EmailTo=''");

            string[] exported = branch.Export(new ReportQueryString
            {
                ReportCode = "5", LangId = langId, Notes = "May", EmailDate = "2024-05-31", EmailTo = "hr@branch"
            });

            // Only the end of User Name is checked; RPT= shows the file name without .rpt, a null
            // LangId picks ReportNameEn and "1" picks ReportName.
            Assert.EndsWith($" System. Print by (admin) RPT=({name})'", exported[1]);
            // The other four formulas and the empty selection must match exactly and in the file's
            // order.
            Assert.Equal(new[]
            {
                "formula Company='Branch'", "formula Notes='May'", "formula EmailDate='2024-05-31'", "formula EmailTo='hr@branch'", "selection "
            }, exported.Where((line, i) => i != 1));
        }

        /// <summary>
        /// LangId "2" gives English text and "1" Arabic. An equality becomes "Equal" with the
        /// location's name, "in 1 to 2" becomes "From Cairo to Giza" and a list becomes "Contain
        /// [Cairo,Giza]", with the spacing compared exactly. Code 9, which Location lacks, and a
        /// field without braces both leave 'All', the text already in the file.
        /// </summary>
        [Theory]
        [InlineData("{Employees.LocationCode} = 1", "2", "'Location   Equal Cairo'")]
        [InlineData("{Employees.LocationCode} = 1 and {Employees.EmployeeCode} = 7", "1", "'الموقع   يساوى القاهرة و  الموظف   يساوى سامي'")]
        [InlineData("{Employees.LocationCode} in 1 to 2", "2", "'Location  From Cairo to Giza'")]
        [InlineData("({Employees.LocationCode} in [1,2])", "2", "' Location  Contain  [Cairo,Giza] '")]
        [InlineData("{Employees.LocationCode} = 9", "2", "'All'")]
        [InlineData("Employees.LocationCode = 1", "2", "'All'")]
        public void CondReadsTheSelectionFormula(string selectionFormula, string langId, string cond)
        {
            // Parameters supplies each field's English or Arabic description, and Location and
            // Employees supply the names that replace the codes.
            branch.Sql("INSERT INTO Parameters (ParameterName, DescriptionEn, DescriptionAr) VALUES (@name, @en, @ar)",
                new[] { new { name = "LocationCode", en = "Location", ar = "الموقع" }, new { name = "EmployeeCode", en = "Employee", ar = "الموظف" } });
            branch.Sql("INSERT INTO Location VALUES (@code, @name, @arabic)",
                new[] { new { code = 1, name = "Cairo", arabic = "القاهرة" }, new { code = 2, name = "Giza", arabic = "الجيزة" } });
            branch.Sql("INSERT INTO Employees VALUES (7, @name, @arabic)", new { name = "Sami", arabic = "سامي" });
            branch.Report("Reports/Rpt/Staff.rpt", "formula Cond='All'");

            Assert.Contains("formula Cond=" + cond, branch.Export(new ReportQueryString
            {
                ReportName = "Staff.rpt", LangId = langId, SelectionFormula = selectionFormula
            }));
        }

        /// <summary>
        /// MyGroup joins the group table with the column, giving {Employees.DepartmentCode} in both
        /// languages, while MyGroupName takes Departments.Name in English and
        /// Departments.Arabic_Name in Arabic. With SortableByCode 6, MySort is the sort row's
        /// English column {Employees.Name}; with none it falls back to {Employees.EmployeeCode}.
        /// </summary>
        [Theory]
        [InlineData("2", "6", "'Group By Department'", "{Departments.Name}", "'Department'", "{Employees.Name}")]
        [InlineData("1", null, "'يقسم بالقسم'", "{Departments.Arabic_Name}", "'القسم'", "{Employees.EmployeeCode}")]
        public void GroupAndSortComeFromTheirTables(string langId, string sortableByCode, string groupBy, string myGroupName, string myName, string mySort)
        {
            // ShowGroup is on, and DefaultTableGroupPrefix 3 picks ReportGroupTable row 3,
            // Employees; the request's DefaultGroupCode 4 picks the column DepartmentCode, whose
            // names live in Departments.
            branch.Sql("INSERT INTO Reports (ReportCode, ReportName, ReportNameEn, ShowGroup, DefaultTableGroupPrefix, Sortable) VALUES (5, @name, @name, 1, 3, 1)",
                new { name = "Staff.rpt" });
            branch.Sql("INSERT INTO ReportGroupTable VALUES (3, @name)", new { name = "Employees" });
            branch.Sql("INSERT INTO ReportGroupColumn VALUES (4, @name, @arabic, @column, @table)",
                new { name = "Department", arabic = "القسم", column = "DepartmentCode", table = "Departments" });
            branch.Sql("INSERT INTO ReportSortTable (ReportSortTableCode, TableName, ColumnNameEn, ColumnNameAr) VALUES (6, @table, @en, @ar)",
                new { table = "Employees", en = "Name", ar = "Arabic_Name" });
            branch.Report("Reports/Rpt/Staff.rpt", "formula GroupBy=", "formula MyGroup=", "formula MyGroupName=",
                "formula MyName=", "formula SeparatePage=", "formula MySort=");

            Assert.Equal(new[]
            {
                "formula GroupBy=" + groupBy, "formula MyGroup={Employees.DepartmentCode}", "formula MyGroupName=" + myGroupName,
                "formula MyName=" + myName, "formula SeparatePage=true", "formula MySort=" + mySort, "selection "
            }, branch.Export(new ReportQueryString
            {
                ReportCode = "5", LangId = langId, DefaultGroupCode = "4", SeparatePage = "true", SortableByCode = sortableByCode
            }));
        }

        /// <summary>
        /// With start day 1, the period for May 2024 runs from May 1 to May 31; with 25 it runs
        /// from April 25 to May 24, ending in the month searched. A request selection formula is
        /// put in parentheses and joined with " and " ahead of the fixed formula.
        /// </summary>
        [Theory]
        [InlineData("1", null, "cdate (2024,5,1)", "cdate (2024,5,31)", "")]
        [InlineData("25", "{Employees.LocationCode} = 1 or {Employees.LocationCode} = 2", "cdate (2024,4,25)", "cdate (2024,5,24)",
            "({Employees.LocationCode} = 1 or {Employees.LocationCode} = 2) and ")]
        public void PeriodFormulasFollowTheStartOfThePeriod(string startDay, string selectionFormula, string startDate, string endDate, string before)
        {
            branch.Sql("UPDATE ConfigParameter SET ConfigValue = @startDay", new { startDay });
            // In FixedFormula, FixMonth, FixYear, FixStartDate, FixEndDate and FixCalcNo are
            // replaced with 5, 2024, the two period dates and CalcNo 2, and the result becomes the
            // selection.
            branch.Sql("INSERT INTO Reports (ReportCode, ReportName, ReportNameEn, ShowMonthAndYear, ShowMonthAndYear2, FixedFormula) VALUES (5, @name, @name, 1, 1, @fixedFormula)",
                new { name = "Attendance.rpt", fixedFormula = "{Results.Month} = FixMonth and {Results.Year} = FixYear and {Results.Day} in FixStartDate to FixEndDate and {Results.CalcNo} = FixCalcNo" });
            var keys = new[] { "BirthMonth", "StartDate", "EndDate", "MyMonth", "MyYear", "Month2", "Year2" };
            branch.Sql("INSERT INTO ReportVariableFormula (ReportVariableFormulaCode, FormulaKey) VALUES (@code, @key)",
                keys.Select((key, i) => new { code = i + 1, key }));
            // Codes 1 to 7 link the seven keys to report 5, except code 6, Month2, which goes to
            // report 9. So Month2 keeps its empty text although SrchMonth2 is 4, while Year2 still
            // takes '2023'.
            branch.Sql("INSERT INTO ReportsFormula (ReportCode, ReportVariableFormulaCode) VALUES (@report, @code)",
                Enumerable.Range(1, 7).Select(code => new { report = code == 6 ? 9 : 5, code }));
            branch.Report("Reports/Rpt/Attendance.rpt", keys.Select(key => $"formula {key}=").ToArray());

            Assert.Equal(new[]
            {
                "formula BirthMonth='5'", "formula StartDate=" + startDate, "formula EndDate=" + endDate, "formula MyMonth='5'",
                "formula MyYear='2024'", "formula Month2=", "formula Year2='2023'",
                $"selection {before}{{Results.Month}} = 5 and {{Results.Year}} = 2024 and {{Results.Day}} in {startDate} to {endDate} and {{Results.CalcNo}} = 2"
            }, branch.Export(new ReportQueryString
            {
                ReportCode = "5", SrchYear = "2024", SrchMonth = "5", SrchYear2 = "2023", SrchMonth2 = "4", CalcNo = "2", SelectionFormula = selectionFormula
            }));
        }

        /// <summary>
        /// An area puts the report under Areas/&lt;area&gt;/Reports/Rpt, otherwise Reports/Rpt. A
        /// consolidated report adds Arabic for LangId 1 and English for 2, and "false" adds
        /// neither. Inside that folder, Custom/BranchDb, named for BranchDatabaseName, is tried
        /// first; where only the main file exists, the main file is taken.
        /// </summary>
        [Theory]
        [InlineData("Payroll", null, null, "Areas/Payroll/Reports/Rpt/Custom/BranchDb/X.rpt", "Areas/Payroll/Reports/Rpt/X.rpt")]
        [InlineData("Payroll", null, null, "Areas/Payroll/Reports/Rpt/X.rpt", null)]
        [InlineData(null, "true", "1", "Reports/Rpt/Custom/BranchDb/Arabic/X.rpt", "Reports/Rpt/Arabic/X.rpt")]
        [InlineData(null, "true", "2", "Reports/Rpt/English/X.rpt", null)]
        [InlineData(null, "false", null, "Reports/Rpt/Custom/BranchDb/X.rpt", "Reports/Rpt/X.rpt")]
        [InlineData(null, null, null, "Reports/Rpt/X.rpt", null)]
        public void ReportFileIsTakenFromTheCustomFolderFirst(string area, string consolidated, string langId, string path, string mainPath)
        {
            // When mainPath is given, that file is written as well, so the custom copy wins only
            // by being looked up first.
            foreach (string file in new[] { mainPath, path }.Where(file => file != null))
            {
                branch.Report(file, "formula File=" + file);
            }

            Assert.Contains("formula File=" + path, branch.Export(new ReportQueryString
            {
                ReportName = "X.rpt", ReportArea = area, IsConsolidatedReport = consolidated, LangId = langId
            }));
        }

        /// <summary>
        /// From the ERP folder, "../../X.rpt" under Reports/Rpt and the area "../Reports" each
        /// resolve to one of the two files written below. The refusal must therefore come from the
        /// path check, not from a missing file.
        /// </summary>
        [Theory]
        [InlineData("../../X.rpt", null)]
        [InlineData("X.rpt", "../Reports")]
        public void ReportNameLeadingOutsideTheReportsFolderIsRefused(string name, string area)
        {
            branch.Report("X.rpt", "formula File=outside");
            branch.Report("Reports/Reports/Rpt/X.rpt", "formula File=outside");

            Assert.Throws<ArgumentException>(() => branch.Export(new ReportQueryString { ReportName = name, ReportArea = area }));
        }

        /// <summary>
        /// In these cases, tables log on to the payroll server just when ReadPayRoll and the
        /// ReadTimeAttandancePayRoll setting are both "true", and to the branch otherwise. Results,
        /// TimeAttendance and TimeAttend gain the year and month 202405, ResultNet gains only the
        /// year, and Location keeps its name.
        /// </summary>
        [Theory]
        [InlineData("true", "true", "server=payroll-server database=PayrollDb")]
        [InlineData("true", "false", "server=branch-server database=BranchDb")]
        [InlineData(null, "true", "server=branch-server database=BranchDb")]
        public void TablesLogOnAndMoveToTheMonthsTables(string readPayRoll, string config, string logon)
        {
            branch.Sql("INSERT INTO ConfigParameter VALUES ('ReadTimeAttandancePayRoll', @config)", new { config });
            branch.Report("Reports/Rpt/X.rpt", "table Results", "table ResultNet", "table TimeAttendance", "table TimeAttend", "table Location");

            Assert.Equal(new[]
            {
                $"table dbo.Results202405 {logon} user=YOUR_DB_USER", $"table dbo.ResultNet2024 {logon} user=YOUR_DB_USER",
                $"table dbo.TimeAttendance202405 {logon} user=YOUR_DB_USER", $"table dbo.TimeAttend202405 {logon} user=YOUR_DB_USER",
                $"table Location {logon} user=YOUR_DB_USER", "selection "
            }, branch.Export(new ReportQueryString { ReportName = "X.rpt", SrchYear = "2024", SrchMonth = "5", ReadPayRoll = readPayRoll }));
        }

        /// <summary>
        /// A report holding Employees or EmployeesAndExtend has its selection limited to employee
        /// codes. These are UserEmployees 1,2 normally, or UserEmployeesFullOption 1,2,3 when
        /// DependOnFinancialPrivilege is set, each with the user's own EmployeeCode 7 added at the
        /// end.
        /// </summary>
        [Theory]
        [InlineData("Employees", false, null, "selection  (  {Employees.EmployeeCode} in [1,2,7]  )")]
        [InlineData("EmployeesAndExtend", true, "{Employees.LocationCode} = 1 or {Employees.LocationCode} = 2",
            "selection ({Employees.LocationCode} = 1 or {Employees.LocationCode} = 2) and  (  {Employees.EmployeeCode} in [1,2,3,7]  )")]
        public void EmployeesAreLimitedToTheUsers(string table, bool financial, string selectionFormula, string selection)
        {
            branch.Sql("INSERT INTO Reports (ReportCode, ReportName, ReportNameEn, DependOnFinancialPrivilege) VALUES (5, @name, @name, @financial)",
                new { name = "X.rpt", financial });
            branch.Report("Reports/Rpt/X.rpt", "table " + table);

            Assert.Equal(selection, branch.Export(new ReportQueryString { ReportCode = "5", SelectionFormula = selectionFormula }).Last());
        }

        [Fact]
        public void EmployeeListIsSplitIntoListsOfAThousand()
        {
            // 1000 codes plus the user's own 7 make 1001, which fill one list of 1000 and a second
            // list holding just 7, joined with or; so 7 appears in both lists.
            branch.Model.UserEmployees = Enumerable.Range(1, 1000).ToList();
            branch.Report("Reports/Rpt/X.rpt", "table Employees");

            Assert.Equal("selection  (  {Employees.EmployeeCode} in [" + string.Join(",", Enumerable.Range(1, 1000))
                + "] or  {Employees.EmployeeCode} in [7]  )", branch.Export(new ReportQueryString { ReportName = "X.rpt" }).Last());
        }

        [Fact]
        public void FormulasTheRequestDoesNotSetKeepTheirText()
        {
            // With nothing set in the request, the first nine formulas must keep the file's text,
            // as Take(9) checks.
            var formulas = new[] { "GroupBy='none'", "MyGroup={Employees.EmployeeCode}", "MyGroupName=''", "MyName=''", "SeparatePage=false",
                "MySort={Employees.Name}", "Cond='All'", "StartDate=currentdate", "EmailTo=''", "User Name='user'" };
            branch.Report("Reports/Rpt/X.rpt", formulas.Select(formula => "formula " + formula).ToArray());

            string[] exported = branch.Export(new ReportQueryString { ReportName = "X.rpt" });

            Assert.Equal(formulas.SkipLast(1).Select(formula => "formula " + formula), exported.Take(9));
            // User Name is rewritten even so, with the model's UserName and the report name
            // without .rpt.
            Assert.EndsWith(" System. Print by (admin) RPT=(X)'", exported[9]);
        }
    }
}
