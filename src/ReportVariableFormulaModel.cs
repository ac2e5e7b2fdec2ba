/*
 * Names a report formula variable by its code, name and key.
 */
namespace CrystalHelper.Model;
public class ReportVariableFormulaModel
{
    public int ReportVariableFormulaCode { get; set; }
    public string FormulaName { get; set; }
    public string FormulaKey { get; set; }
}
