/*
 * Nests the Languages enum, numbered Arabic 1, English 2 and French 3.
 */
namespace CrystalHelper.Model;

public class Enum
{
    public enum Languages
    {
        /// <summary>
        /// No member is 0, so default(Languages) names no language.
        /// </summary>
        Arabic = 1,
        English,
        French,
    }
}
