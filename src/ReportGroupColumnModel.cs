/*
 * Describes a grouping column by its code, optional English and Arabic names, and its column and
 * table names.
 */
namespace CrystalHelper.Model;

public class ReportGroupColumnModel
{
    public int ReportGroupColumnCode { get; set; }
    public string? Name { get; set; }
    public string? Arabic_Name { get; set; }
    public string ColumnName { get; set; }
    public string TableName { get; set; }
}
