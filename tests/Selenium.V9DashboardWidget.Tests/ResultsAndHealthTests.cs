/*
 * Two NUnit tests with real side effects, both steered by environment variables of the test
 * process. One test writes a log row into a fresh SQLite file and reads it back through
 * PageTestDbContext. The other posts health entries to V9_HEALTHCHECK_URL and reads them back with
 * a GET on that URL. It then checks that a rejected entry and a closed port both fault the call.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using NUnit.Framework;
using Selenium.Controller;
using Selenium.Databases.PageTest;
using Selenium.DBManager.DbContexts;
using Selenium.Helper;

namespace Selenium.V9DashboardWidget.Tests
{
    /// <summary>
    /// The results log and the health posting; CallApi needs the stand-in's health endpoint.
    /// </summary>
    public class ResultsAndHealthTests
    {
        [Test]
        public void CreateLog_SavesOneRowWithTheMatchingNames()
        {
            // A GUID file name gives each run an empty database, so Single() below sees only this
            // row.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            Environment.SetEnvironmentVariable("V9_RESULTS_DB", "Data Source=" + file);
            // This is taken before the call, so the last assert shows the stored time comes from
            // the clock and not from the 2001 value passed in.
            var before = DateTime.Now;

            // The object passes url in lower case, a number as the string "3.25" and a PageName
            // with no column, and it omits four fields. The asserts pin the mapping: url fills
            // Url, "3.25" becomes 3.25, and omitted fields keep their defaults.
            new PageTestResultLog().CreateLog(new
            {
                DateTime = new DateTime(2001, 1, 1),
                url = "https://v9.portal.example/v9/page",
                WidgetName = "Summary",
                TestResult = true,
                LoadTime = 12.5,
                TotalTransferredKB = "3.25",
                PageName = "not a column",
                CompanyId = 17048
            });

            // The new context reads V9_RESULTS_DB again, so it opens the same temporary file.
            using (var context = new PageTestDbContext())
            {
                var row = context.PageTestResults.Single();
                Assert.That(row.Url, Is.EqualTo("https://v9.portal.example/v9/page"));
                Assert.That(row.WidgetName, Is.EqualTo("Summary"));
                Assert.That(row.TestResult, Is.True);
                Assert.That(row.LoadTime, Is.EqualTo(12.5));
                Assert.That(row.TotalTransferredKB, Is.EqualTo(3.25));
                Assert.That(row.CompanyId, Is.EqualTo(17048));
                Assert.That(row.WebsiteName, Is.Null);
                Assert.That(row.MethodName, Is.Null);
                Assert.That(row.Duration, Is.EqualTo(0));
                Assert.That(row.TotalResourcesKB, Is.EqualTo(0));
                Assert.That(row.DateTime, Is.InRange(before, DateTime.Now));
            }
        }

        [Test]
        public void CallApi_PostsTheEntryAndSurfacesFailures()
        {
            var entry = new ServiceHealthCheckLog { Id = Guid.NewGuid(), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "LoadTime", CurrentValue = "1", TotalValue = "" };
            // Wait() blocks on the task, and any failure comes out wrapped in AggregateException,
            // which is why the asserts below expect that type.
            Utility.CallApi(entry).Wait();
            var kept = HealthEntries();
            Assert.That(kept.Any(e => e.Id == entry.Id && e.HealthCheckType == "LoadTime"), Is.True);

            // The endpoint refuses an entry without HealthCheckType.
            Assert.Throws<AggregateException>(() => Utility.CallApi(new ServiceHealthCheckLog { Id = Guid.NewGuid() }).Wait());

            string url = Environment.GetEnvironmentVariable("V9_HEALTHCHECK_URL");
            // Port 0 lets the system pick a free port. After Stop() nothing listens on it, so the
            // POST is refused.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int closedPort = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            try
            {
                Environment.SetEnvironmentVariable("V9_HEALTHCHECK_URL", "http://localhost:" + closedPort + "/api/ServiceHealthCheckLog");
                Assert.Throws<AggregateException>(() => Utility.CallApi(entry).Wait());
            }
            finally
            {
                // The URL is restored even after a failed assert, so that HealthEntries and later
                // tests reach the endpoint again.
                Environment.SetEnvironmentVariable("V9_HEALTHCHECK_URL", url);
            }
        }

        /// <summary>
        /// Reads all stored entries back with a GET on the same URL the POST uses. Result blocks,
        /// so an error surfaces as AggregateException.
        /// </summary>
        internal static ServiceHealthCheckLog[] HealthEntries()
        {
            using (var client = new HttpClient())
            {
                return client.GetFromJsonAsync<ServiceHealthCheckLog[]>(Environment.GetEnvironmentVariable("V9_HEALTHCHECK_URL")).Result;
            }
        }
    }
}
