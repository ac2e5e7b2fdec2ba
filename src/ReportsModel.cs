/*
 * Describes one report definition: its code and names, its publishing and visibility flags, fixed
 * and selection formulas, grouping and sorting options, switches for showing periods and a
 * calculation number, and its number and file name.
 */
namespace CrystalHelper.Model;

public class ReportsModel
{
    /// <summary>
    /// ReportCode is nullable here, unlike the int ReportCode in ReportsFormulaModel, so a
    /// definition may carry no code.
    /// </summary>
    public int? ReportCode { get; set; }
    public string Name { get; set; }
    public string Arabic_Name { get; set; }
    public string ReportName { get; set; }
    public string ReportNameEn { get; set; }
    public bool AllClient { get; set; }
    public bool NeedPublish { get; set; }
    public bool AvailableToCustomer { get; set; }
    public string FixedFormula { get; set; }
    public string Description { get; set; }
    public bool PassFixedFormulaToSupReport { get; set; }
    public bool ShowGroup { get; set; }
    public bool ShowSeparatedPage { get; set; }
    /// <summary>
    /// Both grouping defaults are nullable, so a report may have no default group prefix or group
    /// code.
    /// </summary>
    public int? DefaultTableGroupPrefix { get; set; }
    public int? DefaultGroupCode { get; set; }
    public bool Sortable { get; set; }
    public bool ShowMonthAndYear { get; set; }
    public bool CanReadPayRoll { get; set; }
    public string DescriptionEn { get; set; }
    public string SelectionFormula { get; set; }
    public string ReportNo { get; set; }
    public string FileName { get; set; }
    public bool ShowMonthAndYear2 { get; set; }
    public bool DependOnFinancialPrivilege { get; set; }
    public bool ShowCalcNo { get; set; }
    public string FixedFormulaKey { get; set; }
}
