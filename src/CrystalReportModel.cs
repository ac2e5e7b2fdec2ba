/*
 * Holds the context for one report run: the branch's Arabic name, a user name, the payroll and
 * branch server and database names, a branch connection string, a physical path, an optional
 * employee code and two lists of employee codes.
 */
using System.Collections.Generic;

namespace CrystalHelper.Model;

public class CrystalReportModel
{
    public string BranchNameAr { get; set; }
    public string UserName { get; set; }
    public string PayrollServerName { get; set; }
    public string PayrollDataBaseName { get; set; }
    public string BranchServerName { get; set; }
    public string BranchDatabaseName { get; set; }
    public string BranchConnectionString { get; set; }
    public string ErpPhysicalPath { get; set; }
    /// <summary>
    /// This is nullable, so a model can carry no employee code at all.
    /// </summary>
    public int? EmployeeCode { get; set; }
    public List<int> UserEmployeesFullOption { get; set; }
    public List<int> UserEmployees { get; set; }
}
