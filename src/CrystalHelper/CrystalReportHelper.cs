/*
 * Builds a Crystal Reports document from a web query string and exports it as PDF.
 * GetReportDocument reads report settings from the branch database through DapperDataLayer and
 * fills a FormulaFieldModel with Crystal formula literals. It also turns the selection formula
 * into readable condition text, appends a fixed period formula, and resolves the .rpt file,
 * checking a per-branch custom folder before the shared one. ConfigureCrystalReport then loads the
 * file, points each table at the branch or payroll database and renames period tables by year and
 * month. It also overrides matching formula fields and, when the report reads employee tables,
 * limits rows to the employees the user may see. ExportReportToStream runs the whole chain and
 * releases the document.
 */
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using CrystalHelper.Model;
using DALTATO.Dapper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Languages = CrystalHelper.Model.Enum.Languages;

namespace CrystalHelper
{
    /// <summary>
    /// Holds no fields; all state travels through the ReportQueryString, CrystalReportModel and
    /// FormulaFieldModel arguments.
    /// </summary>
    public static class CrystalReportHelper
    {
        #region DALTATO

        /// <summary>
        /// Runs GetReportDocument and exports the result as PDF. The stream is rewound to position
        /// 0 so the caller can read it from the start, and the caller owns and must dispose it. An
        /// exception while building the document propagates before the try, so only a document that
        /// was actually built is closed here.
        /// </summary>
        public static Stream ExportReportToStream(ReportQueryString queryString, CrystalReportModel model)
        {
            var rDoc = GetReportDocument(queryString, model);
            try
            {
                var stream = rDoc.ExportToStream(ExportFormatType.PortableDocFormat);
                stream.Seek(0, SeekOrigin.Begin);
                return stream;
            }
            finally
            {
                // Close and Dispose run even when the export throws, so a failed export does not
                // leave the report document open.
                rDoc.Close();
                rDoc.Dispose();
            }
        }

        /// <summary>
        /// Get Report Document base on Report Path and Query string
        /// </summary>
        /// <param name="queryString">Query String to get data</param>
        /// <param name="model">CrystalReportModel for connection and  report path</param>
        /// <returns>Report Document</returns>
        public static ReportDocument GetReportDocument(ReportQueryString queryString, CrystalReportModel model)
        {
            // Collects the values for named formula fields. Any property left empty is ignored by
            // GetFormulaField, and the report keeps its designed formula text.
            FormulaFieldModel formulaField = new FormulaFieldModel();
            // Taken from the Reports row; it later decides whether the employee restriction uses
            // UserEmployeesFullOption instead of UserEmployees.
            bool isFinancialPrivilege = false;

            //Email
            if (!string.IsNullOrEmpty(queryString.EmailDate))
            {
                // Wrapped in single quotes because formula field text is Crystal formula syntax,
                // where a quoted value is a string literal. The same quoting is applied to the
                // text values below.
                formulaField.EmailDate = "'" + queryString.EmailDate + "'";
            }

            if (!string.IsNullOrEmpty(queryString.EmailTo))
            {
                formulaField.EmailTo = "'" + queryString.EmailTo + "'";
            }

            // English is the default language; a LangId that is not a whole number makes
            // Convert.ToInt32 throw.
            int langId = (int)Languages.English;
            if (!string.IsNullOrEmpty(queryString.LangId))
            {
                langId = Convert.ToInt32(queryString.LangId);
            }

            if (!string.IsNullOrEmpty(queryString.SelectionFormula))
            {
                // Computed from the caller's selection formula before FixedFormula is appended
                // further down, so the readable condition shows only the caller's filters. An
                // empty result means the conversion failed, and the report then keeps its own Cond
                // text.
                formulaField.Cond = 
                    GetDisplayCondition(queryString.SelectionFormula, langId, model.BranchConnectionString);
            }

            if (!string.IsNullOrEmpty(queryString.ReportCode))
            {
                // Without a ReportCode, none of the report-driven grouping, sorting or period
                // formulas are applied, and ReportName must come from the query string.
                // FirstOrDefault returns null for an unknown code, and the member accesses below
                // then throw.
                ReportsModel report = DapperDataLayer.Query<ReportsModel>(model.BranchConnectionString,
                    "SELECT *  FROM Reports WHERE ReportCode=@ReportCode",
                    new Dictionary<string, object> { { "ReportCode", queryString.ReportCode } }).FirstOrDefault();

                isFinancialPrivilege = report.DependOnFinancialPrivilege;

                if (string.IsNullOrEmpty(queryString.ReportName))
                {
                    // Fills the report file name from the Reports row only when the caller gave
                    // none. GetReportPath and the print footer further down both depend on this
                    // value.
                    queryString.ReportName = langId == (int)Languages.English ? report.ReportNameEn : report.ReportName;
                }

                // Grouping needs both the report flag and a chosen group column. ReportGroupTable
                // names the table used in the group field, and ReportGroupColumn supplies the
                // column, its display names and the table that holds the group names.
                if (report.ShowGroup && !string.IsNullOrEmpty(queryString.DefaultGroupCode))
                {
                    var defaultGroupTableCode = report.DefaultTableGroupPrefix;
                    // A null DefaultTableGroupPrefix becomes 0 through GetValueOrDefault.
                    var groupTable = DapperDataLayer.Query<ReportGroupTableModel>(model.BranchConnectionString, $"SELECT *  FROM ReportGroupTable WHERE ReportGroupTableCode={defaultGroupTableCode.GetValueOrDefault()}").FirstOrDefault();

                    // A DefaultGroupCode that is not a whole number throws here.
                    var defaultGroupColumnCode = Convert.ToInt32(queryString.DefaultGroupCode);
                    var groupColumn = DapperDataLayer.Query<ReportGroupColumnModel>(model.BranchConnectionString,
                        $"SELECT *  FROM ReportGroupColumn WHERE ReportGroupColumnCode={defaultGroupColumnCode}")
                        .FirstOrDefault();

                    formulaField.GroupBy = langId == (int)Languages.English ? "'Group By " + groupColumn.Name + "'" :
                        "'يقسم ب" + groupColumn.Arabic_Name + "'";

                    // Produces a braced field reference such as {TableName.ColumnName}, so the
                    // report's group formula evaluates to that database field.
                    formulaField.MyGroup = "{" + groupTable.Name + "."
                        + groupColumn.ColumnName + "}";

                    // Points the group caption at the Name or the Arabic_Name column of the
                    // column's own lookup table, depending on the language.
                    formulaField.MyGroupName = langId == (int)Languages.English ? "{" + groupColumn.TableName + ".Name}" :
                        "{" + groupColumn.TableName + ".Arabic_Name}";


                    formulaField.MyName = langId == (int)Languages.English ? "'" + groupColumn.Name + "'" :
                        "'" + groupColumn.Arabic_Name + "'";

                    // Passed through unquoted, so the query value must already be valid formula
                    // text.
                    formulaField.SeparatePage = queryString.SeparatePage;
                }

                // Sorting defaults to employee code. A sortable report with a chosen sort row
                // replaces this with that row's English or Arabic column.
                formulaField.MySort = "{Employees.EmployeeCode}";

                if (report.Sortable && !string.IsNullOrEmpty(queryString.SortableByCode))
                {
                    var sortableBy = DapperDataLayer.Query<ReportSortTableModel>(model.BranchConnectionString,
                        $"SELECT *  FROM ReportSortTable WHERE ReportSortTableCode={Convert.ToInt32(queryString.SortableByCode)}")
                        .FirstOrDefault();

                    formulaField.MySort = "{" + (langId == (int)Languages.English ? sortableBy.TableName + "." + sortableBy.ColumnNameEn :
                        sortableBy.TableName + "." + sortableBy.ColumnNameAr) + "}";
                }

                // Reads the day of the month on which a pay period starts. A missing row gives
                // null, which Convert.ToInt32 turns into 0. A 0, or a day the month lacks, makes
                // the DateTime constructors below throw.
                int startPeriodTrans = Convert.ToInt32(DapperDataLayer.Query<string>(model.BranchConnectionString,
                    "SELECT ConfigValue  FROM ConfigParameter WHERE ConfigKey='WFStartPeriodTransaction'").FirstOrDefault());

                var reportFormula = DapperDataLayer.Query<ReportsFormulaModel>(model.BranchConnectionString, "SELECT *  FROM ReportsFormula WHERE ReportCode=@ReportCode",
                    new Dictionary<string, object> { { "ReportCode", queryString.ReportCode } }).ToList();
                // Period formulas are filled only for reports that show month and year.
                // ReportsFormula lists the formula keys this report uses.
                if (reportFormula != null && reportFormula.Count > 0
                    && report.ShowMonthAndYear)
                {

                    var formulaCodes = reportFormula.Select(x => x.ReportVariableFormulaCode).ToList();

                    // Loads every ReportVariableFormula row and keeps in memory only the codes
                    // linked to this report.
                    var reportVariableFormula = DapperDataLayer.Query<ReportVariableFormulaModel>(model.BranchConnectionString, "SELECT *  FROM ReportVariableFormula").ToList()
                        .Where(x => formulaCodes.Contains(x.ReportVariableFormulaCode)).ToList();

                    foreach (var item in reportVariableFormula)
                    {
                        if (item.FormulaKey == StaticFields.FormulaBirthMonth)
                        {
                            formulaField.BirthMonth = "'" + queryString.SrchMonth + "'";
                        }
                        else if (item.FormulaKey == StaticFields.FormulaStartDate || item.FormulaKey == StaticFields.FormulaEndDate)
                        {
                            // With a start day of 1 the period is the calendar month: month 3 runs
                            // from day 1 to the last day of month 3. Any other start day moves the
                            // start back one month: start day 26 with month 3 gives month 2 day 26
                            // to month 3 day 25. For month 1, the start rolls back into month 12
                            // of the previous year.
                            var startPeriodDate = new DateTime(Convert.ToInt32(queryString.SrchYear), Convert.ToInt32(queryString.SrchMonth), startPeriodTrans);

                            if (startPeriodTrans != 1)
                            {
                                startPeriodDate = new DateTime(Convert.ToInt32(queryString.SrchYear), Convert.ToInt32(queryString.SrchMonth), startPeriodTrans)
                                  .AddMonths(-1);

                            }

                            // The end is the day before the same day one month later, so each
                            // period spans exactly one month.
                            var endPeriodDate = startPeriodDate.AddMonths(1).AddDays(-1);

                            // Written as Crystal cdate(year,month,day) calls so the formula field
                            // evaluates to a date rather than text.
                            formulaField.StartDate = string.Format("cdate ({0},{1},{2})", startPeriodDate.Year, startPeriodDate.Month, startPeriodDate.Day);
                            formulaField.EndDate = string.Format("cdate ({0},{1},{2})", endPeriodDate.Year, endPeriodDate.Month, endPeriodDate.Day);
                        }
                        else if (item.FormulaKey == StaticFields.FormulaMyMonth)
                        {
                            formulaField.MyMonth = "'" + queryString.SrchMonth + "'";
                        }
                        else if (item.FormulaKey == StaticFields.FormulaMyYear)
                        {
                            formulaField.MyYear = "'" + queryString.SrchYear + "'";
                        }
                        else if (report.ShowMonthAndYear2 && item.FormulaKey == StaticFields.FormulaMonth2)
                        {
                            formulaField.Month2 = "'" + queryString.SrchMonth2 + "'";
                        }
                        else if (report.ShowMonthAndYear2 && item.FormulaKey == StaticFields.FormulaYear2)
                        {
                            formulaField.Year2 = "'" + queryString.SrchYear2 + "'";
                        }

                    }
                }

                // FixedFormula is a stored selection formula containing placeholder words. The
                // period dates are computed exactly as for StartDate and EndDate above, then each
                // placeholder is replaced by text. For example, with month 3 and a start day of 1,
                // FixStartDate becomes cdate (year,3,1).
                if (!string.IsNullOrEmpty(report.FixedFormula) && report.ShowMonthAndYear)
                {
                    var startPeriodDate = new DateTime(Convert.ToInt32(queryString.SrchYear),
                        Convert.ToInt32(queryString.SrchMonth), startPeriodTrans);

                    if (startPeriodTrans != 1)
                        startPeriodDate = new DateTime(Convert.ToInt32(queryString.SrchYear), Convert.ToInt32(queryString.SrchMonth), startPeriodTrans)
                            .AddMonths(-1);

                    var endPeriodDate = startPeriodDate.AddMonths(1).AddDays(-1);

                    string fixStartDate = string.Format("cdate ({0},{1},{2})", startPeriodDate.Year, startPeriodDate.Month, startPeriodDate.Day);
                    string fixEndDate = string.Format("cdate ({0},{1},{2})", endPeriodDate.Year, endPeriodDate.Month, endPeriodDate.Day);

                    // Each Replace works on the whole string in turn. FixMonth, FixYear and
                    // FixCalcNo receive the raw query values, and a null CalcNo simply removes the
                    // FixCalcNo word.
                    string fixFormula = report.FixedFormula.Replace("FixStartDate",
                        fixStartDate).Replace("FixEndDate",
                        fixEndDate).Replace("FixMonth",
                        queryString.SrchMonth).Replace("FixYear",
                        queryString.SrchYear).Replace("FixCalcNo", queryString.CalcNo);

                    if (string.IsNullOrEmpty(queryString.SelectionFormula))
                    {
                        // When the caller gave no selection formula, the fixed formula becomes the
                        // whole selection.
                        queryString.SelectionFormula = queryString.SelectionFormula + fixFormula;
                    }
                    else
                    {
                        // Parentheses keep the caller's own and/or precedence intact once the
                        // fixed formula is joined with "and".
                        queryString.SelectionFormula = "(" + queryString.SelectionFormula + ") and " + fixFormula;
                    }
                }
            }

            // Month stays 0 when not given and reaches ConfigureCrystalReport as "00", which is
            // not empty. The year alone then decides whether period tables are renamed.
            int month = 0;
            if (!string.IsNullOrEmpty(queryString.SrchMonth))
            {
                month = Convert.ToInt32(queryString.SrchMonth);
            }

            bool readPayRoll = false;
            if (!string.IsNullOrEmpty(queryString.ReadPayRoll))
            {
                var readTimeAttendancePayRoll = Convert.ToBoolean(DapperDataLayer.Query<string>(model.BranchConnectionString,
                    "SELECT ConfigValue  FROM ConfigParameter WHERE ConfigKey='ReadTimeAttandancePayRoll'").FirstOrDefault());

                // The payroll database is used only when the caller asks for it and
                // ReadTimeAttandancePayRoll is true. A missing config row converts to false.
                readPayRoll = Convert.ToBoolean(queryString.ReadPayRoll) && readTimeAttendancePayRoll;
            }


            // Must run after ReportName may have been filled from the Reports row above.
            var newReportPath = GetReportPath(queryString.ReportName, queryString.ReportArea,
                queryString.IsConsolidatedReport, queryString.LangId, model);

            formulaField.Company = "'" + model.BranchNameAr + "'";


            // Remove(Length - 4) drops the last four characters, which strips a four-character
            // extension: Salary.rpt becomes Salary. A name shorter than four characters throws.
            formulaField.UserName = "'DALTATO System. Print by (" + model.UserName +
                ") RPT=(" + queryString.ReportName.Remove(queryString.ReportName.Length - 4) + ")'";

            formulaField.Notes = "'" + queryString.Notes + "'";

            // The month is formatted to two digits so table names have a fixed width; month 3
            // becomes "03".
            return ConfigureCrystalReport(newReportPath, queryString.SelectionFormula, formulaField,
                model, queryString.SrchYear, month.ToString("00"), readPayRoll, isFinancialPrivilege);
        }

        /// <summary>
        /// Converts a Crystal record selection formula into readable text for the Cond formula
        /// field. The formula is split on the text "and". In each part, the first braced field
        /// reference gives a parameter name, which is looked up in [Parameters] for a description,
        /// and GetCondFormula replaces codes with names. The result is returned as a quoted Crystal
        /// string. Any exception, for example a part without braces or a code with no lookup row,
        /// returns an empty string.
        /// </summary>
        static string GetDisplayCondition(string selectionFormula, int languageId, string branchConnectionString)
        {
            try
            {
                bool isEn = languageId == (int)Languages.English;
                var parameters = DapperDataLayer.Query<ParameterModel>(branchConnectionString, "SELECT * from [Parameters]").ToList();

                string fieldPattern = @"\{([^}]*)\}";
                var splitFormula = selectionFormula.Split(new string[] { "and" }, StringSplitOptions.None);

                // Connectors are replaced in the full string first. Each part from the split
                // contains no "and", so it survives verbatim and the later Replace of item with
                // newFormula still finds it.
                selectionFormula = selectionFormula.Replace("and", " و ");

                foreach (var item in splitFormula)
                {
                    // Example: "{Employees.LocationCode} = 5" yields "Employees.LocationCode" here
                    // and "LocationCode" as parameterName. If there is no match or no dot, this
                    // throws and ends in the empty result.
                    string withOutCurlyBraces = Regex.Matches(item, fieldPattern)[0].Groups[1].Value;
                    var parameterName = withOutCurlyBraces.Split('.')[1];

                    var selectedParameter = parameters.Where(x => x.ParameterName == parameterName).FirstOrDefault();

                    // Without a matching parameter, the field reference stays as written; with
                    // one, it is replaced by the description in the chosen language.
                    var newFormula = selectedParameter == null ? item : item.Replace("{" + withOutCurlyBraces + "}", isEn ? selectedParameter.DescriptionEn : selectedParameter.DescriptionAr);

                    //Between
                    if (newFormula.Contains("in") && newFormula.Contains("to"))
                    {
                        // A range such as "{T.Code} in 3 to 7" is split after "in" and at "to",
                        // giving the value codes " 3 " and " 7 ", each of which is then replaced
                        // by its name. This case is tested before "=" and plain "in" because a
                        // range also contains "in".
                        var valueCodes = item.Split(new string[] { "in" }, StringSplitOptions.None)[1].Split(new string[] { "to" }, StringSplitOptions.None);

                        newFormula = newFormula.Replace("in", isEn ? " From " : " من ").Replace("to", isEn ? " to " : " الى ");

                        foreach (var valueCode in valueCodes)
                        {
                            newFormula = GetCondFormula(isEn, parameterName, newFormula, valueCode, branchConnectionString);
                        }

                    }//Equal
                    else if (newFormula.Contains("="))
                    {
                        // The text after "=" is the value code, kept with its spaces so
                        // ReplaceCode can find it exactly as it appears in the formula.
                        var valueCode = item.Split(new string[] { "=" }, StringSplitOptions.None)[1];

                        newFormula = GetCondFormula(isEn, parameterName, newFormula, valueCode, branchConnectionString);
                    }//Contain
                    else if (newFormula.Contains("in"))
                    {
                        // A list such as "{T.Code} in [1, 2])" has its brackets and the closing
                        // "])" stripped before it is split on commas. Each code is trimmed before
                        // lookup.
                        var valueCodes = item.Split(new string[] { "in" }, StringSplitOptions.None)[1].Replace("[", "").Replace("])", "").Split(',');

                        newFormula = newFormula.Replace("in", isEn ? " Contain " : " يحتوى على ").Replace("(", " ").Replace(")", " ");
                        foreach (var valueCode in valueCodes)
                        {
                            newFormula = GetCondFormula(isEn, parameterName, newFormula, valueCode.Trim(), branchConnectionString);
                        }
                    }

                    // Swaps this part's original text for its readable version within the full
                    // string.
                    selectionFormula = selectionFormula.Replace(item, newFormula);
                }

                // The two-character operators are replaced before "=". Otherwise "<=" would become
                // "<" followed by the Equal wording.
                selectionFormula = selectionFormula.Replace("<=", isEn ? " Less Than Or Equal " : " أقل من او يساوى ");

                selectionFormula = selectionFormula.Replace(">=", isEn ? " More Than Or Equal " : " أكبر من او يساوى ");

                selectionFormula = selectionFormula.Replace("=", isEn ? "  Equal " : "  يساوى ");

                // The quotes make the text a Crystal string literal for the Cond formula field.
                return "'" + selectionFormula + "'";
            }
            catch (Exception)
            {
            }

            // Reached only after an exception. GetFormulaField treats the empty string as no
            // override.
            return string.Empty;
        }

        /// <summary>
        /// Replaces valueCode with name only where the code is not in the middle of a word. The
        /// lookaround fails at any position between two word characters, so code 5 matches in "= 5"
        /// but not inside 15 or 51. The MatchEvaluator inserts name literally, so a $ in a name is
        /// not read as a substitution.
        /// </summary>
        private static string ReplaceCode(string formula, string valueCode, string name)
        {
            string notInsideAWord = @"(?!(?<=\w)\w)";
            return Regex.Replace(formula, notInsideAWord + Regex.Escape(valueCode) + notInsideAWord, match => name);
        }

        /// <summary>
        /// Maps one value code to its display name for the known code parameters, reading Name or
        /// Arabic_Name from each parameter's own table. Numeric codes go through Convert.ToInt32 or
        /// Convert.ToByte, so a non-numeric or out-of-range code throws. Text codes are trimmed and
        /// have single quotes removed before they enter the query. A missing row leaves lookup
        /// null, and the name access throws. Afterwards, boolean and date literals are reworded
        /// whatever the parameter.
        /// </summary>
        private static string GetCondFormula(bool isEn, string parameterName, string newFormula, string valueCode, string branchConnectionString)
        {
            //Location
            if (parameterName == "LocationCode")
            {
                var lookup = DapperDataLayer
                    .Query<LookupModel>(branchConnectionString,
                    $"SELECT Name,Arabic_Name  FROM Location WHERE LocationCode={Convert.ToInt32(valueCode)}").FirstOrDefault();

                // ReplaceCode receives the untrimmed valueCode, so the code must appear in
                // newFormula exactly as it was cut from the original part.
                newFormula = ReplaceCode(newFormula, valueCode, isEn ? lookup.Name : lookup.Arabic_Name);
            }//EmployeeCode
            else if (parameterName == "EmployeeCode")
            {
                var lookup = DapperDataLayer
                    .Query<LookupModel>(branchConnectionString,
                    $"SELECT Name,Arabic_Name  FROM Employees WHERE EmployeeCode={Convert.ToInt32(valueCode)}").FirstOrDefault();

                newFormula = ReplaceCode(newFormula, valueCode, isEn ? lookup.Name : lookup.Arabic_Name);
            }//DivisionCode
            else if (parameterName == "DivisionCode")
            {
                var lookup = DapperDataLayer
                    .Query<LookupModel>(branchConnectionString,
                    $"SELECT Name,Arabic_Name  FROM Divisions WHERE DivisionCode='{valueCode.Trim().Replace("'", "")}'").FirstOrDefault();

                // Division, department, section and position codes are compared as quoted text,
                // unlike the numeric location and employee codes above.
                newFormula = ReplaceCode(newFormula, valueCode, isEn ? lookup.Name : lookup.Arabic_Name);
            }//DepartmentCode
            else if (parameterName == "DepartmentCode")
            {
                var lookup = DapperDataLayer
                    .Query<LookupModel>(branchConnectionString,
                   $"SELECT Name,Arabic_Name  FROM departments WHERE departmentCode='{valueCode.Trim().Replace("'", "")}'").FirstOrDefault();

                newFormula = ReplaceCode(newFormula, valueCode, isEn ? lookup.Name : lookup.Arabic_Name);
            }//SectionCode
            else if (parameterName == "SectionCode")
            {
                var lookup = DapperDataLayer
                    .Query<LookupModel>(branchConnectionString,
                   $"SELECT Name,Arabic_Name  FROM sections WHERE sectionCode='{valueCode.Trim().Replace("'", "")}'").FirstOrDefault();

                newFormula = ReplaceCode(newFormula, valueCode, isEn ? lookup.Name : lookup.Arabic_Name);
            }//PositionCode
            else if (parameterName == "PositionCode")
            {
                var lookup = DapperDataLayer
                    .Query<LookupModel>(branchConnectionString,
                   $"SELECT Name,Arabic_Name  FROM positions WHERE positionCode='{valueCode.Trim().Replace("'", "")}'").FirstOrDefault();

                newFormula = ReplaceCode(newFormula, valueCode, isEn ? lookup.Name : lookup.Arabic_Name);
            }//GeneralTypeCode
            else if (parameterName == "GeneralTypeCode")
            {
                var lookup = DapperDataLayer
                    .Query<LookupModel>(branchConnectionString,
                   $"SELECT Name,Arabic_Name  FROM generalTypes WHERE generalTypeCode='{Convert.ToByte(valueCode)}'").FirstOrDefault();

                newFormula = ReplaceCode(newFormula, valueCode, isEn ? lookup.Name : lookup.Arabic_Name);
            }//LevelCode
            else if (parameterName == "LevelCode")
            {
                var lookup = DapperDataLayer
                    .Query<LookupModel>(branchConnectionString,
                   $"SELECT Name,Arabic_Name  FROM levels WHERE levelCode='{Convert.ToByte(valueCode)}'").FirstOrDefault();

                newFormula = ReplaceCode(newFormula, valueCode, isEn ? lookup.Name : lookup.Arabic_Name);
            }

            //True
            if (newFormula.Contains("true"))
            {
                // Applies to every part, including ones whose parameter is not a known code, so a
                // condition such as "{T.Active} = true" reads as a yes in the chosen language.
                newFormula = newFormula.Replace("true", isEn ? " Yes " : "نعم ");
            }//False
            if (newFormula.Contains("false"))
            {
                newFormula = newFormula.Replace("false", isEn ? " No " : "لا ");
            }//Date
            if (newFormula.Contains("Date"))
            {
                // Rewrites a Crystal Date(y,m,d) literal as y-m-d by dropping the word, turning
                // commas into dashes and removing parentheses anywhere in the part.
                newFormula = newFormula.Replace("Date", "").Replace(",", "-").Replace(")", "").Replace("(", "");
            }

            return newFormula;
        }

        /// <summary>
        /// Resolves the physical .rpt path under ErpPhysicalPath using one of three layouts: an
        /// area folder when ReportArea is set, a language folder for consolidated reports, or
        /// otherwise the shared Reports/Rpt folder. In each layout, a copy under Custom/&lt;branch
        /// database name&gt; wins when it exists. The fallback path is returned without an
        /// existence check, so a missing file fails later at Load. The final path must lie inside
        /// the chosen reports folder, or an ArgumentException is thrown.
        /// </summary>
        static string GetReportPath(string reportName, string reportArea, string isConsolidatedReport, string langId, CrystalReportModel model)
        {
            string newReportPath = string.Empty;
            string relativeReportPath = string.Empty;
            // This default root is used by the final containment check when no area is given.
            string reportsFolder = Path.Combine(model.ErpPhysicalPath, @"Reports/Rpt");

            //Area Report
            if (!string.IsNullOrEmpty(reportArea))
            {
                reportsFolder = Path.Combine(model.ErpPhysicalPath, @"Areas" + "/" + reportArea + "/" + @"Reports/Rpt");
                // Rejects an area name that resolves outside the Areas folder before any file is
                // probed.
                EnsurePathInsideFolder(Path.Combine(model.ErpPhysicalPath, @"Areas"), reportsFolder);
                //Check Custom First
                relativeReportPath = @"Areas" + "/" + reportArea + "/" + @"Reports/Rpt/Custom" + "/" + model.BranchDatabaseName + "/" + reportName;
                newReportPath = Path.Combine(model.ErpPhysicalPath, relativeReportPath);

                //If Custom not exists get from main folder
                if (!File.Exists(newReportPath))
                {
                    relativeReportPath = @"Areas" + "/" + reportArea + "/" + @"Reports/Rpt/" + reportName;
                    newReportPath = Path.Combine(model.ErpPhysicalPath, relativeReportPath);
                }

            }
            //Consolidated Report
            else if (!string.IsNullOrEmpty(isConsolidatedReport) && Convert.ToBoolean(isConsolidatedReport))
            {
                // Consolidated reports default to the Arabic folder when no LangId is given. Only
                // the English language id selects the English folder.
                int lang = (int)Languages.Arabic;
                string lngPath = "Arabic";
                if (!string.IsNullOrEmpty(langId))
                {
                    lang = Convert.ToInt32(langId);
                }

                if (lang == (int)Languages.English)
                    lngPath = "English";

                //Check Custom First
                relativeReportPath = @"Reports/Rpt/Custom/" + model.BranchDatabaseName + "/" + lngPath + "/" + reportName;
                newReportPath = Path.Combine(model.ErpPhysicalPath, relativeReportPath);

                //If Custom not exists get from main folder
                if (!File.Exists(newReportPath))
                {
                    relativeReportPath = @"Reports/Rpt/" + lngPath + "/" + reportName;
                    newReportPath = Path.Combine(model.ErpPhysicalPath, relativeReportPath);

                }

            }//Custom
            else
            {
                //Check Custom First
                relativeReportPath = @"Reports/Rpt/Custom/" + model.BranchDatabaseName + "/" + reportName;
                newReportPath = Path.Combine(model.ErpPhysicalPath, relativeReportPath);

                //If Custom not exists get from main folder
                if (!File.Exists(newReportPath))
                {
                    relativeReportPath = @"Reports/Rpt/" + reportName;
                    newReportPath = Path.Combine(model.ErpPhysicalPath, relativeReportPath);
                }

            }

            // Checks the resolved file rather than just the folder, so a report name containing
            // ".." that leaves the Rpt folder is rejected. Both the custom and main candidates sit
            // under reportsFolder, so either one passes when the name stays inside it.
            EnsurePathInsideFolder(reportsFolder, newReportPath);

            return newReportPath;
        }

        /// <summary>
        /// Resolves both paths to absolute form and requires the path to start with the folder plus
        /// a trailing separator, compared without regard to case. The trailing separator stops a
        /// sibling such as Rpt2 from passing as inside Rpt. An empty argument stands for the
        /// current directory.
        /// </summary>
        private static void EnsurePathInsideFolder(string folder, string path)
        {
            string folderPath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path);

            if (!fullPath.StartsWith(folderPath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("The report path is outside the reports folder.");
            }
        }
        #endregion


        /// <summary>
        /// Configure Connection, Load Report and Record Selection Formula
        /// </summary>
        /// <param name="reportPath">Report Physical Path</param>
        /// <param name="SelectionFormula">Record Selection Formula To use in Record Selection Formula</param>
        /// <param name="formulaField">Formula field values to apply</param>
        /// <param name="model">Branch and user data to connect with</param>
        /// <param name="year">Year From Url</param>
        /// <param name="month">Month From Url</param>
        /// <returns>Report Document</returns>
        public static ReportDocument ConfigureCrystalReport(string reportPath, string SelectionFormula, FormulaFieldModel formulaField,
             CrystalReportModel model, string year = "", string month = "", bool readFromPayRoll = false, bool isFinancialPrivilege = false)
        {
            // UserID and Password come from ConnectionStringData for both targets; only the server
            // and database differ between payroll and branch mode.
            ConnectionInfo crystalConn = new ConnectionInfo();
            crystalConn.UserID = ConnectionStringData.UserID;

            if (readFromPayRoll)
            {
                crystalConn.ServerName = model.PayrollServerName;
                crystalConn.DatabaseName = model.PayrollDataBaseName;
                crystalConn.Password = ConnectionStringData.Password;
            }
            else
            {
                crystalConn.ServerName = model.BranchServerName;
                crystalConn.DatabaseName = model.BranchDatabaseName;
                crystalConn.Password = ConnectionStringData.Password;
            }

            ReportDocument doc = new ReportDocument();
            doc.Load(reportPath);
            // Sets credentials for the whole document. Each table below is also pointed at the
            // chosen server and database through ApplyLogOnInfo.
            doc.SetDatabaseLogon(crystalConn.UserID, crystalConn.Password, crystalConn.ServerName, crystalConn.DatabaseName);

            // Set when a table's location is exactly Employees or EmployeesAndExtend. It triggers
            // the employee restriction added to the selection formula.
            bool changeSelectionFormula = false;

            TableLogOnInfo tableLogOnInfo = new TableLogOnInfo();
            foreach (Table table in doc.Database.Tables)
            {
                try
                {
                    if (tableLogOnInfo.TableName.StartsWith("ResultNet") &&
                        !string.IsNullOrEmpty(year))
                    {
                        tableLogOnInfo.TableName = "ResultNet" + year;
                    }

                    if (tableLogOnInfo.TableName.StartsWith("Results") &&
                        !string.IsNullOrEmpty(year) && !string.IsNullOrEmpty(month))
                    {
                        tableLogOnInfo.TableName = "Results" + year + month;
                    }

                    if ((tableLogOnInfo.TableName.StartsWith("TimeAttendance")) &&
                        !string.IsNullOrEmpty(year) && !string.IsNullOrEmpty(month))
                    {

                        tableLogOnInfo.TableName = "TimeAttendance" + year + month;
                    }
                    else if ((tableLogOnInfo.TableName.StartsWith("TimeAttend")) &&
                        !string.IsNullOrEmpty(year) && !string.IsNullOrEmpty(month))
                    {

                        tableLogOnInfo.TableName = "TimeAttend" + year + month;
                    }

                    // Takes this table's own log-on info and gives it the chosen connection, so
                    // ApplyLogOnInfo points the table at the branch or payroll database.
                    tableLogOnInfo = table.LogOnInfo;
                    tableLogOnInfo.ConnectionInfo = crystalConn;
                    table.LogOnInfo.ConnectionInfo = crystalConn;

                    table.ApplyLogOnInfo(tableLogOnInfo);



                    // Period tables are redirected to the physical table for the requested period.
                    // A ResultNet table becomes dbo.ResultNet plus the year, and with month "03" a
                    // Results table becomes dbo.Results plus the year and 03.
                    if (table.Location.StartsWith("ResultNet") &&
                        !string.IsNullOrEmpty(year))
                    {
                        table.Location = "dbo.ResultNet" + year;
                    }

                    if (table.Location.StartsWith("Results") &&
                        !string.IsNullOrEmpty(year) && !string.IsNullOrEmpty(month))
                    {
                        table.Location = "dbo.Results" + year + month;
                    }

                    // TimeAttendance is tested first because it also starts with TimeAttend. If
                    // the order were reversed, such a table would be pointed at a TimeAttend
                    // period table.
                    if ((table.Location.StartsWith("TimeAttendance")) &&
                        !string.IsNullOrEmpty(year) && !string.IsNullOrEmpty(month))
                    {

                        table.Location = "dbo.TimeAttendance" + year + month;
                    }
                    else if ((table.Location.StartsWith("TimeAttend")) &&
                        !string.IsNullOrEmpty(year) && !string.IsNullOrEmpty(month))
                    {
                        table.Location = "dbo.TimeAttend" + year + month;
                    }

                    // Compared after any renaming, against the exact location text.
                    if (table.Location == "Employees" || table.Location == "EmployeesAndExtend")
                    {
                        changeSelectionFormula = true;
                    }

                }
                catch (Exception ex)
                {
                    // Wraps any failure with the table's location so the failing table can be
                    // identified.
                    throw new InvalidOperationException("The logon or location of table " + table.Location + " could not be set.", ex);
                }

            }

            // Each formula field defined in the report is offered to GetFormulaField. Only fields
            // with a matching non-empty value in formulaField receive new text.
            foreach (FormulaFieldDefinition item in doc.DataDefinition.FormulaFields)
            {
                bool isValueOverride;
                string formulaFieldValue = GetFormulaField(formulaField, item.Name, item.Text, out isValueOverride);

                if (isValueOverride)
                {
                    item.Text = formulaFieldValue;
                }
            }

            if (changeSelectionFormula)
            {
                // The employee list is split into chunks of 1000 codes, one "in" list per chunk,
                // and the count includes the user's own code added below. For example, 2500
                // employees give (2500 + 1) / 1000 = 2.501, so i runs 0, 1 and 2, and the chunks
                // hold 1000, 1000 and 501 codes. With no employees the result is 0.001, giving one
                // chunk containing only the user's code.
                double inListCount = Math.Round((((double)model.UserEmployees.Count) + 1) / 1000, 3);

                List<int> inList = model.UserEmployees;

                // Financial-privilege reports use the full-option employee list instead.
                if (isFinancialPrivilege)
                {
                    inListCount = Math.Round((((double)model.UserEmployeesFullOption.Count) + 1) / 1000, 3);
                    inList = model.UserEmployeesFullOption;
                }


                // The user's own employee code is included in the list; a null EmployeeCode adds
                // 0.
                inList.Add(model.EmployeeCode.GetValueOrDefault());

                string employeeFormula = " ( ";

                // Chunks are joined with "or" inside one pair of parentheses, for example (
                // {Employees.EmployeeCode} in [1,2] or {Employees.EmployeeCode} in [3] ).
                for (int i = 0; i < inListCount; i++)
                {
                    if (i != 0)
                    {
                        employeeFormula = employeeFormula + " or ";
                    }
                    var employeeCodes = inList.Skip(i * 1000).Take(1000).ToList();

                    string emps = String.Join(",", employeeCodes);

                    string employeeCodesFormula = " {Employees.EmployeeCode} in [" + emps + "]";


                    employeeFormula = employeeFormula + employeeCodesFormula;
                }
                employeeFormula = employeeFormula + "  )";
                if (string.IsNullOrEmpty(SelectionFormula))
                {
                    SelectionFormula = SelectionFormula + employeeFormula;
                }
                else
                {
                    // Parenthesizes the existing formula so its or terms cannot escape the
                    // employee restriction.
                    SelectionFormula = "(" + SelectionFormula + ") and " + employeeFormula;
                }

            }
            // Overwrites the report's designed record selection formula with the combined value.
            doc.RecordSelectionFormula = SelectionFormula;
            return doc;
        }

        /// <summary>
        /// Returns the override for formulaName by testing each StaticFields name in turn; the
        /// first name match with a non-empty value wins. When nothing matches, or the matching
        /// value is empty, isValueOverride is false and oldValue comes back unchanged, so
        /// ConfigureCrystalReport leaves that field alone.
        /// </summary>
        private static string GetFormulaField(FormulaFieldModel formulaField, string formulaName, string oldValue, out bool isValueOverride)
        {

            // Assumed true, and cleared only on the fall-through path at the end.
            isValueOverride = true;

            if (formulaName == StaticFields.FormulaCompany && !string.IsNullOrEmpty(formulaField.Company))
            {
                return formulaField.Company;
            }
            if (formulaName == StaticFields.FormulaGroupBy && !string.IsNullOrEmpty(formulaField.GroupBy))
            {
                return formulaField.GroupBy;
            }
            if (formulaName == StaticFields.FormulaMyGroup && !string.IsNullOrEmpty(formulaField.MyGroup))
            {
                return formulaField.MyGroup;
            }
            if (formulaName == StaticFields.FormulaMyGroupName && !string.IsNullOrEmpty(formulaField.MyGroupName))
            {
                return formulaField.MyGroupName;
            }
            if (formulaName == StaticFields.FormulaMyName && !string.IsNullOrEmpty(formulaField.MyName))
            {
                return formulaField.MyName;
            }
            if (formulaName == StaticFields.FormulaCond && !string.IsNullOrEmpty(formulaField.Cond))
            {
                return formulaField.Cond;
            }
            if (formulaName == StaticFields.FormulaMySort && !string.IsNullOrEmpty(formulaField.MySort))
            {
                return formulaField.MySort;
            }
            if (formulaName == StaticFields.FormulaNotes && !string.IsNullOrEmpty(formulaField.Notes))
            {
                return formulaField.Notes;
            }
            if (formulaName == StaticFields.FormulaSeparatePage && !string.IsNullOrEmpty(formulaField.SeparatePage))
            {
                return formulaField.SeparatePage;
            }
            if (formulaName == StaticFields.FormulaUserName && !string.IsNullOrEmpty(formulaField.UserName))
            {
                return formulaField.UserName;
            }
            if (formulaName == StaticFields.FormulaBirthMonth && !string.IsNullOrEmpty(formulaField.BirthMonth))
            {
                return formulaField.BirthMonth;
            }
            if (formulaName == StaticFields.FormulaStartDate && !string.IsNullOrEmpty(formulaField.StartDate))
            {
                return formulaField.StartDate;
            }
            if (formulaName == StaticFields.FormulaEndDate && !string.IsNullOrEmpty(formulaField.EndDate))
            {
                return formulaField.EndDate;
            }
            if (formulaName == StaticFields.FormulaMyMonth && !string.IsNullOrEmpty(formulaField.MyMonth))
            {
                return formulaField.MyMonth;
            }
            if (formulaName == StaticFields.FormulaMyYear && !string.IsNullOrEmpty(formulaField.MyYear))
            {
                return formulaField.MyYear;
            }
            if (formulaName == StaticFields.FormulaMonth2 && !string.IsNullOrEmpty(formulaField.Month2))
            {
                return formulaField.Month2;
            }
            if (formulaName == StaticFields.FormulaYear2 && !string.IsNullOrEmpty(formulaField.Year2))
            {
                return formulaField.Year2;
            }

            //Email

            if (formulaName == StaticFields.FormulaEmailDate && !string.IsNullOrEmpty(formulaField.EmailDate))
            {
                // Email values exist only when the query string carried an email date or
                // recipient.
                return formulaField.EmailDate;
            }

            if (formulaName == StaticFields.FormulaEmailTo && !string.IsNullOrEmpty(formulaField.EmailTo))
            {
                return formulaField.EmailTo;
            }

            // Reached when no rule matched.
            isValueOverride = false;
            return oldValue;
        }

    }
}
