/*
 * Links a report code to a ReportVariableFormulaCode, under its own ReportFormulaCode.
 */
namespace CrystalHelper.Model;

public class ReportsFormulaModel
{
    public int ReportFormulaCode { get; set; }
    public int ReportCode { get; set; }
    public int ReportVariableFormulaCode { get; set; }
}
