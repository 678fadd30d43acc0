/*
 * Tests that drive the shared browser helper and whole page fixtures against the portal. One test
 * signs in itself, opens a report viewer, waits for jQuery to go idle, then checks the metric
 * keys, the request count and the widget names from the Ajax metrics. The fixture tests go through
 * RunFixture, which points the results database at a new temp file, runs setup, the test and
 * teardown in that order, and then counts the result rows and the recent health entries. The stall
 * test turns the portal's stall switch on around its fixture run and off again afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using NUnit.Framework;
using NUnit.Framework.Internal;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Selenium.DBManager.DbContexts;
using Selenium.Helper;

namespace Selenium.V9DashboardWidget.Tests
{
    /// <summary>
    /// The browser helper and whole fixtures, against the stand-in portal.
    /// </summary>
    public class PortalTests
    {
        [Test]
        public void SeleniumBase_MeasuresTheSignedInPage()
        {
            var driverUtil = new SeleniumBase();
            // Init_Browser must come before getDriverAndSetUrl, and the finally block closes the
            // browser even when an assertion fails.
            driverUtil.Init_Browser();
            try
            {
                IWebDriver driver = driverUtil.getDriverAndSetUrl("https://v9.portal.example");
                driver.FindElement(By.Id("username")).SendKeys("tester@portal.example");
                driver.FindElement(By.Id("password")).SendKeys("secret");
                driver.FindElement(By.Id("kc-login")).Submit();
                // Waiting for the dashboard viewer URL confirms sign-in before the report page
                // opens under that session.
                new WebDriverWait(driver, TimeSpan.FromSeconds(30)).Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

                driver = driverUtil.getDriverAndSetUrl("https://v9.portal.example/v9/report/viewer?reportid=1");
                new WebDriverWait(driver, TimeSpan.FromSeconds(30))
                    .Until(d => (bool)((IJavaScriptExecutor)d).ExecuteScript("return jQuery.active == 0"));

                var metrics = driverUtil.GetPerformanceMetrics();
                Assert.That(metrics.Keys, Is.EquivalentTo(new[] { "LoadTime", "DOMContentLoadedTime", "TimeToInteractive",
                    "HTTPRequestTime", "FirstContentfulPaint", "LargestContentfulPaint", "JavaScriptExecutionTime",
                    "TotalRequests", "TotalTransferredKB", "TotalResourcesKB" }));
                Assert.That(Convert.ToDouble(metrics["LoadTime"]), Is.GreaterThan(0));
                // the document, jQuery and the page's two widget calls
                Assert.That(Convert.ToInt32(metrics["TotalRequests"]), Is.EqualTo(4));

                // Only Ajax entries whose Url contains DashboardItemGetAction are kept, and their
                // names are compared in any order.
                var widgets = driverUtil.GetAjaxPerformanceMetrics()
                    .Where(m => m["Url"].ToString().Contains("DashboardItemGetAction"))
                    .Select(m => m["WidgetName"].ToString());
                Assert.That(widgets, Is.EquivalentTo(new[] { "Summary", "Trend" }));
            }
            finally
            {
                driverUtil.Close();
            }
        }

        [Test]
        public void Fixture_PassesAndLeavesItsRowAndHealthEntries()
        {
            // A passing fixture throws SuccessException from Assert.Pass and is expected to leave
            // 10 entries under this Id.
            RunFixture(new V9_Analytics_Centre(), f => f.start_Browser(), f => f.CorrectLoginCredential(), f => f.close_Browser(),
                new Guid("08dd6053-ad65-4f9a-8025-db9aa2851c53"), 10);
        }

        [Test]
        public void Fixture_FailsWhenThePageNeverSettles()
        {
            Stall(true);
            try
            {
                // The fixture's Assert.Fail should surface as AssertionException, yet the same 10
                // health entries are still expected.
                RunFixture(new V9_Analytics_Centre(), f => f.start_Browser(), f => f.CorrectLoginCredential(), f => f.close_Browser(),
                    new Guid("08dd6053-ad65-4f9a-8025-db9aa2851c53"), 10, typeof(AssertionException));
            }
            finally
            {
                Stall(false);
            }
        }

        [Test]
        public void PartnerFixture_SignsInOnThePartnerPortal()
        {
            RunFixture(new PartnerPortal_Project_Company(), f => f.start_Browser(), f => f.CorrectLoginCredential(), f => f.close_Browser(),
                Guid.Parse("08dce77b-02ab-4640-8175-b9cc34ed026a"), 5);
        }

        private static void RunFixture<T>(T fixture, Action<T> setUp, Action<T> test, Action<T> tearDown, Guid healthId, int healthEntries,
            Type outcome = null)
        {
            // Each call uses a new file name in the temp folder, set before the fixture writes
            // anything.
            Environment.SetEnvironmentVariable("V9_RESULTS_DB", "Data Source=" + Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db"));
            // This UTC start time, taken before setup, is compared with CreatedUtcDateTime below,
            // so entries from earlier runs are not counted.
            var start = DateTime.UtcNow;
            setUp(fixture);
            try
            {
                // The fixture's own Assert.Fail would fail this test too, so it runs isolated.
                Exception thrown = null;
                using (new TestExecutionContext.IsolatedContext())
                {
                    try { test(fixture); } catch (Exception e) { thrown = e; }
                }
                // A null outcome means the fixture is expected to pass.
                Assert.That(thrown, Is.TypeOf(outcome ?? typeof(SuccessException)));
            }
            finally
            {
                // Teardown runs even if the check above fails, but the database checks are then
                // skipped.
                tearDown(fixture);
            }
            using (var context = new PageTestDbContext())
            {
                Assert.That(context.PageTestResults.Count(), Is.EqualTo(1));
                // The fixture's record fills the row's columns, not only the metrics.
                var row = context.PageTestResults.First();
                Assert.That(row.Url, Is.Not.Null.And.Not.Empty);
                Assert.That(row.WebsiteName, Is.Not.Null.And.Not.Empty);
                // TestResult must be true only when no failure outcome was given.
                Assert.That(row.TestResult, Is.EqualTo(outcome == null));
                Assert.That(row.Duration, Is.GreaterThan(0));
            }
            var entries = ResultsAndHealthTests.HealthEntries().Where(e => e.Id == healthId && e.CreatedUtcDateTime >= start);
            Assert.That(entries.Count(), Is.EqualTo(healthEntries));
        }

        private static void Stall(bool on)
        {
            using (var client = new HttpClient())
            {
                // bool.ToString gives "True" or "False", so the path is /api/stall/True or
                // /api/stall/False, and the leading slash replaces any path in the base URL.
                var url = new Uri(new Uri(Environment.GetEnvironmentVariable("V9_HEALTHCHECK_URL")), "/api/stall/" + on);
                // This blocks on the request, and EnsureSuccessStatusCode throws on a non-success
                // status, which stops the test.
                client.PutAsync(url, null).Result.EnsureSuccessStatusCode();
            }
        }
    }
}
