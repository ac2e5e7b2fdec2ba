/*
 * Pairs a lookup entry's name with its Arabic name.
 */
namespace CrystalHelper.Model;
public class LookupModel
{
    public string Name { get; set; }
    public string Arabic_Name { get; set; }
}
