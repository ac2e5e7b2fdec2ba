// Stand-in for the Crystal Reports engine, which no registry serves and which is not rebuilt: only the
// members that CrystalReportHelper calls. A report file is plain text, one item a line:
// "table NAME" or "formula NAME=TEXT". ExportToStream writes what the document holds as UTF-8 text
// instead of PDF.
using CrystalDecisions.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CrystalDecisions.Shared
{
    public class ConnectionInfo
    {
        public string UserID { get; set; }
        public string Password { get; set; }
        public string ServerName { get; set; }
        public string DatabaseName { get; set; }
    }

    public class TableLogOnInfo
    {
        public string TableName { get; set; } = string.Empty;
        public ConnectionInfo ConnectionInfo { get; set; } = new ConnectionInfo();
    }

    /// <summary>
    /// This stub keeps only PortableDocFormat, while the real ExportFormatType also lists other
    /// targets such as Excel and Word formats.
    /// </summary>
    public enum ExportFormatType
    {
        PortableDocFormat,
    }
}

namespace CrystalDecisions.CrystalReports.Engine
{
    public class Table
    {
        internal ConnectionInfo AppliedConnection;

        public TableLogOnInfo LogOnInfo { get; set; } = new TableLogOnInfo();
        public string Location { get; set; }

        public void ApplyLogOnInfo(TableLogOnInfo logOnInfo)
        {
            AppliedConnection = logOnInfo.ConnectionInfo;
        }
    }

    public class FormulaFieldDefinition
    {
        public string Name { get; set; }
        public string Text { get; set; }
    }

    public class Database
    {
        public List<Table> Tables { get; } = new List<Table>();
    }

    public class DataDefinition
    {
        public List<FormulaFieldDefinition> FormulaFields { get; } = new List<FormulaFieldDefinition>();
    }

    public class ReportDocument : IDisposable
    {
        private ConnectionInfo databaseLogon = new ConnectionInfo();

        public Database Database { get; } = new Database();
        public DataDefinition DataDefinition { get; } = new DataDefinition();
        public string RecordSelectionFormula { get; set; }

        public void Load(string path)
        {
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.StartsWith("table "))
                {
                    string name = line.Substring(6).Trim();
                    Database.Tables.Add(new Table { Location = name, LogOnInfo = new TableLogOnInfo { TableName = name } });
                }
                else if (line.StartsWith("formula ") && line.Contains('='))
                {
                    int equal = line.IndexOf('=');
                    DataDefinition.FormulaFields.Add(new FormulaFieldDefinition
                    {
                        Name = line.Substring(8, equal - 8).Trim(),
                        Text = line.Substring(equal + 1)
                    });
                }
            }
        }

        public void SetDatabaseLogon(string user, string password, string server, string database)
        {
            databaseLogon = new ConnectionInfo { UserID = user, Password = password, ServerName = server, DatabaseName = database };
        }

        public Stream ExportToStream(ExportFormatType formatType)
        {
            var text = new StringBuilder();
            foreach (Table table in Database.Tables)
            {
                ConnectionInfo logon = table.AppliedConnection ?? databaseLogon;
                text.AppendLine($"table {table.Location} server={logon.ServerName} database={logon.DatabaseName} user={logon.UserID}");
            }
            foreach (FormulaFieldDefinition formula in DataDefinition.FormulaFields)
            {
                text.AppendLine($"formula {formula.Name}={formula.Text}");
            }
            text.AppendLine("selection " + RecordSelectionFormula);
            return new MemoryStream(Encoding.UTF8.GetBytes(text.ToString()));
        }

        public void Close()
        {
            Database.Tables.Clear();
            DataDefinition.FormulaFields.Clear();
        }

        public void Dispose()
        {
            Close();
        }
    }
}
