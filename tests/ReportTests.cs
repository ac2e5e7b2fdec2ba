using CrystalHelper.Model;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace CrystalHelper.Tests
{
    public sealed class ReportTests : IDisposable
    {
        private readonly Branch branch = new Branch();

        public void Dispose()
        {
            branch.Dispose();
        }

        [Fact]
        public void ExportReturnsTheConfiguredReportFromItsStart()
        {
            branch.Report("Reports/Rpt/Salaries.rpt", "table Results", "table Location", "formula Company=''",
                "formula Notes=''", "formula Total=sum ({Results.Net})");

            Stream stream = CrystalReportHelper.ExportReportToStream(new ReportQueryString
            {
                ReportName = "Salaries.rpt", SrchYear = "2024", SrchMonth = "5", Notes = "May"
            }, branch.Model);

            Assert.Equal(0, stream.Position);
            Assert.Equal(string.Join(Environment.NewLine,
                "table dbo.Results202405 server=branch-server database=BranchDb user=YOUR_DB_USER",
                "table Location server=branch-server database=BranchDb user=YOUR_DB_USER",
                "formula Company='Branch'", "formula Notes='May'", "formula Total=sum ({Results.Net})", "selection ", ""),
                new StreamReader(stream).ReadToEnd());
        }
    }
}
