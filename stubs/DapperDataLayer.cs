// Replacement for the data-access library that CrystalReportHelper imports, which can't be had: its one
// called member, running the query with Dapper on SQLite, which stands in for the branch's SQL Server.
using Dapper;
using Microsoft.Data.Sqlite;
using System.Collections.Generic;

namespace DALTATO.Dapper
{
    public static class DapperDataLayer
    {
        public static IEnumerable<T> Query<T>(string connectionString, string sql, Dictionary<string, object> parameters = null)
        {
            using (var connection = new SqliteConnection(connectionString))
            {
                return connection.Query<T>(sql, parameters == null ? null : new DynamicParameters(parameters));
            }
        }
    }
}
