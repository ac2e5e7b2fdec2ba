/*
 * Holds the values of one report request, all as strings, including year, month, language id,
 * report code and flag-like fields. Any numeric or boolean use of them therefore needs parsing
 * first.
 */
namespace CrystalHelper.Model;

public sealed class ReportQueryString
{
    public string ReportName { get; set; }
    public string ReportArea { get; set; }
    public string SrchYear { get; set; }
    public string SrchMonth { get; set; }
    public string IsConsolidatedReport { get; set; }
    public string LangId { get; set; }
    public string ReportCode { get; set; }
    public string DefaultGroupCode { get; set; }
    public string SeparatePage { get; set; }
    public string ReadPayRoll { get; set; }
    public string SelectionFormula { get; set; }
    public string SortableByCode { get; set; }
    /// <summary>
    /// SrchYear2 and SrchMonth2 form a second year and month, separate from SrchYear and SrchMonth.
    /// </summary>
    public string SrchYear2 { get; set; }
    public string SrchMonth2 { get; set; }
    public string CalcNo { get; set; }
    public string Notes { get; set; }
    public string EmailDate { get; set; }
    public string EmailTo { get; set; }
}
