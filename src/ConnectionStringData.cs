/*
 * Supplies a fixed database user ID and password through static read-only properties.
 */
namespace CrystalHelper.Model;

public class ConnectionStringData
{
    public static string UserID { get { return "YOUR_DB_USER"; } }
    public static string Password { get { return "YOUR_DB_PASSWORD"; } }
}
