using CrystalHelper.Model;
using System;
using System.IO;
using System.Text.Json;
using System.Web;

namespace CrystalHelper.Example
{
    /// <summary>
    /// Does the calling web page's part: the user's branch from a JSON file, the request from a query
    /// string, and the exported report to standard output.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var model = JsonSerializer.Deserialize<CrystalReportModel>(File.ReadAllText(args[0]));
            var request = HttpUtility.ParseQueryString(args[1]);

            var queryString = new ReportQueryString();
            foreach (string key in request)
            {
                typeof(ReportQueryString).GetProperty(key)?.SetValue(queryString, request[key]);
            }

            using (Stream stream = CrystalReportHelper.ExportReportToStream(queryString, model))
            {
                stream.CopyTo(Console.OpenStandardOutput());
            }
        }
    }
}
