/*
 * Describes a sort option by its code, with optional English and Arabic names, a table name and
 * separate English and Arabic column names.
 */
namespace CrystalHelper.Model;

public class ReportSortTableModel
{
    public int ReportSortTableCode { get; set; }
    public string? Name { get; set; }
    public string? Arabic_Name { get; set; }
    public string? TableName { get; set; }
    public string? ColumnNameEn { get; set; }
    public string? ColumnNameAr { get; set; }
}
