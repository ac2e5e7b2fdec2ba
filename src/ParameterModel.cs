/*
 * Describes a report parameter by its code, Arabic and English descriptions and name. It also
 * holds an optional lookup table id, a string flag and an optional data type.
 */
namespace CrystalHelper.Model;

public class ParameterModel
{
    public int ParameterCode { get; set; }
    public string DescriptionAr { get; set; }
    public string DescriptionEn { get; set; }
    public string ParameterName { get; set; }
    public int? LookupTableId { get; set; }
    public bool IsString { get; set; }
    public int? DataType { get; set; }
}
