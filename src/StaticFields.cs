/*
 * Gives the nineteen formula field names as static getters, and each getter returns the same
 * string literal on every call. These are properties rather than const fields, so they are not
 * constant expressions: they cannot serve as switch case labels or attribute arguments.
 */
namespace CrystalHelper.Model;

public static class StaticFields
{
    public static string FormulaCompany { get => "Company"; }
    public static string FormulaCond { get => "Cond"; }
    public static string FormulaGroupBy { get => "GroupBy"; }
    public static string FormulaMyGroup { get => "MyGroup"; }
    public static string FormulaMyGroupName { get => "MyGroupName"; }
    public static string FormulaMyName { get => "MyName"; }
    public static string FormulaMySort { get => "MySort"; }
    public static string FormulaNotes { get => "Notes"; }
    public static string FormulaSeparatePage { get => "SeparatePage"; }
    /// <summary>
    /// This is the only name whose text contains a space. It differs from the FormulaFieldModel
    /// property UserName, so any match must use "User Name" exactly.
    /// </summary>
    public static string FormulaUserName { get => "User Name"; }
    public static string FormulaBirthMonth { get => "BirthMonth"; }
    public static string FormulaStartDate { get => "StartDate"; }
    public static string FormulaEndDate { get => "EndDate"; }
    public static string FormulaMyMonth { get => "MyMonth"; }
    /// <summary>
    /// Every getter returns its property name without the Formula prefix, except FormulaUserName.
    /// </summary>
    public static string FormulaMyYear { get => "MyYear"; }
    public static string FormulaMonth2 { get => "Month2"; }
    public static string FormulaYear2 { get => "Year2"; }
    public static string FormulaEmailDate { get => "EmailDate"; }
    public static string FormulaEmailTo { get => "EmailTo"; }
}
