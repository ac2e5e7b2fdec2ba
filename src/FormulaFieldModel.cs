/*
 * Carries one value per report formula field, and every field is a string except
 * SecurityUserLogin. The property names match the nineteen names in StaticFields, where UserName
 * pairs with "User Name".
 */
namespace CrystalHelper.Model;

public class FormulaFieldModel
{
    public string GroupBy { get; set; }
    public string MyGroup { get; set; }
    public string MyGroupName { get; set; }
    public string MyName { get; set; }
    public string SeparatePage { get; set; }
    public string MySort { get; set; }
    public string Notes { get; set; }
    public string UserName { get; set; }
    public string Cond { get; set; }
    public string Company { get; set; }
    /// <summary>
    /// This is the only int field. Neither it nor ConMonth has a matching name in StaticFields.
    /// </summary>
    public int SecurityUserLogin { get; set; }
    public string BirthMonth { get; set; }

    /// <summary>
    /// Dates, months and years are kept as strings, so they are not checked or parsed here.
    /// </summary>
    public string StartDate { get; set; }
    public string EndDate { get; set; }
    public string MyMonth { get; set; }
    public string MyYear { get; set; }
    public string Month2 { get; set; }
    public string Year2 { get; set; }
    public string ConMonth { get; set; }
    public string EmailDate { get; set; }
    public string EmailTo { get; set; }
}
