/*
 * Entity for one stored page check. By EF Core convention the int Id is the key, and SQLite
 * generates it on insert; every other property becomes a column.
 */
using System;
namespace Selenium.Databases.PageTest{
    /// <summary>
    /// One row of the results database, filled by PageTestResultLog.CreateLog.
    /// </summary>
    public class PageTestResult{
        public int Id { get; set; }
        public DateTime DateTime { get; set; }
        public string Url { get; set; }
        public string WebsiteName { get; set; }
        public string MethodName { get; set; }
        public string WidgetName { get; set; }
        public bool TestResult { get; set; }
        public double Duration { get; set; }
        public double LoadTime { get; set; }
        /// <summary>
        /// Unset doubles and ints are stored as 0, and unset strings as null, as the test's asserts
        /// on WebsiteName, Duration and TotalResourcesKB show.
        /// </summary>
        public double TotalTransferredKB { get; set; }
        public double TotalResourcesKB { get; set; }
        public int CompanyId { get; set; }
    }
}
