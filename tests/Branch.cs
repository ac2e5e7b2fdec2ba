/*
 * Builds one throwaway branch for a test: a temporary folder that holds both the SQLite file named
 * by the model's connection string and the report files, because ErpPhysicalPath points at the
 * same folder. The constructor creates the schema and seeds the period start day. Tests then add
 * rows with Sql, write report files with Report and read the export back line by line with Export.
 * Dispose removes the whole folder, so each Branch serves a single test.
 */
using CrystalHelper.Model;
using Dapper;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.IO;

namespace CrystalHelper.Tests
{
    /// <summary>
    /// A branch database made from Schema.sql and an ERP folder, both temporary.
    /// </summary>
    public sealed class Branch : IDisposable
    {
        /// <summary>
        /// The field initializer runs before the constructor body, so the folder exists before
        /// Model and the database file are built on it.
        /// </summary>
        public readonly string Folder = Directory.CreateTempSubdirectory().FullName;
        public readonly CrystalReportModel Model;

        public Branch()
        {
            Model = new CrystalReportModel
            {
                BranchNameAr = "Branch",
                UserName = "admin",
                BranchServerName = "branch-server",
                BranchDatabaseName = "BranchDb",
                PayrollServerName = "payroll-server",
                PayrollDataBaseName = "PayrollDb",
                BranchConnectionString = "Data Source=" + Path.Combine(Folder, "branch.db"),
                ErpPhysicalPath = Folder,
                EmployeeCode = 7,
                UserEmployees = new List<int> { 1, 2 },
                UserEmployeesFullOption = new List<int> { 1, 2, 3 }
            };
            // The relative path is resolved against the current working directory, so Schema.sql
            // has to sit there when the tests run.
            Sql(File.ReadAllText("Schema.sql"));
            // Seeds the period start day as "1", so by default a period is the calendar month;
            // PeriodFormulasFollowTheStartOfThePeriod overwrites it with UPDATE.
            Sql("INSERT INTO ConfigParameter VALUES ('WFStartPeriodTransaction', @day)", new { day = "1" });
        }

        /// <summary>
        /// Opens a fresh connection for each call; when values is a collection, Dapper runs the
        /// statement once per item, which is how the tests insert several rows at once.
        /// </summary>
        public void Sql(string sql, object values = null)
        {
            using (var connection = new SqliteConnection(Model.BranchConnectionString))
            {
                connection.Execute(sql, values);
            }
        }

        /// <summary>
        /// path is relative to Folder, the ERP root, so "Reports/Rpt/X.rpt" lands where a report
        /// named X.rpt is looked up; missing folders are created first.
        /// </summary>
        public void Report(string path, params string[] lines)
        {
            string fullPath = Path.Combine(Folder, path);
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            File.WriteAllLines(fullPath, lines);
        }

        public string[] Export(ReportQueryString queryString)
        {
            using (var reader = new StreamReader(CrystalReportHelper.ExportReportToStream(queryString, Model)))
            {
                // RemoveEmptyEntries drops the empty piece after the final AppendLine but keeps
                // "selection " as its own item, so every export still ends with that line.
                return reader.ReadToEnd().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        public void Dispose()
        {
            // Pooled SQLite connections can keep branch.db open, and the recursive delete would
            // then fail on the open file.
            SqliteConnection.ClearAllPools();
            Directory.Delete(Folder, true);
        }
    }
}
