/*
 * Identifies a grouping table by its code, with an optional name.
 */
namespace CrystalHelper.Model;

public class ReportGroupTableModel
{
    public int ReportGroupTableCode { get; set; }
    public string? Name { get; set; }
}
