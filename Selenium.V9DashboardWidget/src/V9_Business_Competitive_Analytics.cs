/*
 * Runs one NUnit browser test that signs in, then opens a competitive analytics report page and
 * measures how long jQuery takes to show no pending requests. SetUp, the test and TearDown all go
 * through one SeleniumBase field that starts the browser, hands out the driver and metrics, and
 * closes it. The timing method logs a result record and posts ten per-metric health-check entries
 * in a finally block, so both happen on success and on timeout. The test is passed or failed only
 * after that.
 */
using System;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using NUnit.Framework;
using System.Security.Cryptography.X509Certificates;
using Selenium.Databases.PageTest;
using Selenium.Helper;
using Selenium.Controller;

namespace Selenium.V9DashboardWidget
{
    /// <summary>
    /// NUnit uses one instance of this fixture by default, so these fields keep their state between
    /// SetUp, the test and TearDown.
    /// </summary>
    public class V9_Business_Competitive_Analytics
    {
        /* Declare Var in this area*/
        private PageTestResultLog pageTestResultLog;

        /// <summary>
        /// Holds the login driver first and the report driver after DashBoardReady reassigns it;
        /// every wait and lookup reads the latest one.
        /// </summary>
        IWebDriver _webDriver;

        /// <summary>
        /// Shared browser helper: Init_Browser has to run before any getDriverAndSetUrl call, and
        /// Close comes after the test.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public V9_Business_Competitive_Analytics() {
            this.pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// Called by NUnit before each test, so the browser is up before a driver is requested.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// The title assertion, the form lookups and the login wait all throw on failure, ending
        /// the test before DashBoardReady, so nothing is logged for that run.
        /// </summary>
        [Test]
        public void CorrectLoginCredential() {
            string url = "https://v9.dashboard.example";
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            //Check title correct or not
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("tester@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // This wait returns true as soon as the URL contains the viewer path, or throws
            // WebDriverTimeoutException after 60 seconds, which propagates and errors the test.
            bool loggedIn = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                .Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            if (loggedIn)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Example: if the second, 30-second wait times out, the inner catch prints its message and
        /// pageReady stays false. Finally logs TestResult false and posts all ten entries, and
        /// Assert.Fail then ends the test.
        /// </summary>
        public void DashBoardReady()
        {
            // Define the page URL
            string pageUrl = "https://v9.dashboard.example/v9/Report/BusinessCompetitiveAnalyticsReport";
            System.Console.WriteLine(pageUrl);
            _webDriver = driverUtil.getDriverAndSetUrl(pageUrl);

            // Navigate to the report page
            _webDriver.Navigate().GoToUrl(pageUrl);

            // Start measuring time before page load
            var startTime = DateTime.Now;
            // This stays false unless the second wait succeeds, and that value is the one stored
            // in the record's TestResult field.
            bool pageReady = false;

            // Only WebDriverTimeoutException is caught here; other exceptions from the waits, a
            // script error for instance, still run finally and its logging, then propagate and
            // skip both assertions.
            try
            {
                // Wait for the page to be fully loaded
                bool pageLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                    .Until(driver => (bool)((IJavaScriptExecutor)driver).ExecuteScript("return jQuery.active == 0"));

                if (pageLoaded)
                {
                    try
                    {
                        // Wait again to ensure page is truly ready
                        WebDriverWait waitPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        // Checks jQuery again for up to 30 seconds, returning on the first poll
                        // unless new requests began after the first wait. The bool cast depends on
                        // the script returning a JavaScript boolean.
                        waitPageReady.Until(driver => (bool)((IJavaScriptExecutor)driver).ExecuteScript("return jQuery.active == 0"));

                        System.Console.WriteLine("Page Ready");
                        pageReady = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        System.Console.WriteLine("Element not found");
                    }
                }
                else
                {
                    Console.WriteLine("Page Not Ready");
                }
            }
            catch (WebDriverTimeoutException)
            {
                // Catches a timeout of the 60-second first wait, which means the second wait never
                // ran.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Measure time after page load
                var totalTimeTaken = DateTime.Now - startTime;

                // Gather performance metrics
                var performanceMetrics = driverUtil.GetPerformanceMetrics();
                // Metrics are read after the waits regardless of outcome, so after a timeout they
                // capture the page mid-load; the same object is also kept on driverUtil.
                driverUtil.PerformanceMetrics = performanceMetrics;

                // The timer starts after GoToUrl returns, so Duration covers only the waits,
                // rounded to two places, for example 7.005 seconds becomes 7.0 under banker's
                // rounding.
                var record = new
                {
                    DateTime = DateTime.Now,
                    Url = pageUrl,
                    WebsiteName = "V9 Business Competitive Analytics",
                    MethodName = pageUrl,
                    TestResult = pageReady,
                    Duration = Math.Round(totalTimeTaken.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    DOMContentLoadedTime = performanceMetrics["DOMContentLoadedTime"],
                    TotalRequests = performanceMetrics["TotalRequests"],
                    FirstContentfulPaint = performanceMetrics["FirstContentfulPaint"],
                    LargestContentfulPaint = performanceMetrics["LargestContentfulPaint"],
                    TimeToInteractive = performanceMetrics["TimeToInteractive"],
                    JavaScriptExecutionTime = performanceMetrics["JavaScriptExecutionTime"],
                    HTTPRequestTime = performanceMetrics["HTTPRequestTime"],
                    WidgetName = "V9 Business Competitive Analytics"
                };

                // Url and MethodName both carry pageUrl; the record is saved before any API call,
                // so it is kept if a call below fails.
                this.pageTestResultLog.CreateLog(record);

                // Log performance metrics through the API
                ServiceHealthCheckLog[] serviceHealthCheckLogs = {
                                                new ServiceHealthCheckLog { Id = new Guid("08dd6053-df78-4cb5-8f21-0b54046bdaad"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "LoadTime", CurrentValue = performanceMetrics["LoadTime"].ToString(), TotalValue = "" },
                                                new ServiceHealthCheckLog { Id = new Guid("08dd6053-df78-4cb5-8f21-0b54046bdaad"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "TotalTransferredKB", CurrentValue = performanceMetrics["TotalTransferredKB"].ToString(), TotalValue = "" },
                                                new ServiceHealthCheckLog { Id = new Guid("08dd6053-df78-4cb5-8f21-0b54046bdaad"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "TotalResourcesKB", CurrentValue = performanceMetrics["TotalResourcesKB"].ToString(), TotalValue = "" },
                                                new ServiceHealthCheckLog { Id = new Guid("08dd6053-df78-4cb5-8f21-0b54046bdaad"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "DOMContentLoadedTime", CurrentValue = performanceMetrics["DOMContentLoadedTime"].ToString(), TotalValue = "" },
                                                new ServiceHealthCheckLog { Id = new Guid("08dd6053-df78-4cb5-8f21-0b54046bdaad"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "TotalRequests", CurrentValue = performanceMetrics["TotalRequests"].ToString(), TotalValue = "" },
                                                new ServiceHealthCheckLog { Id = new Guid("08dd6053-df78-4cb5-8f21-0b54046bdaad"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "FirstContentfulPaint", CurrentValue = performanceMetrics["FirstContentfulPaint"].ToString(), TotalValue = "" },
                                                new ServiceHealthCheckLog { Id = new Guid("08dd6053-df78-4cb5-8f21-0b54046bdaad"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "LargestContentfulPaint", CurrentValue = performanceMetrics["LargestContentfulPaint"].ToString(), TotalValue = "" },
                                                new ServiceHealthCheckLog { Id = new Guid("08dd6053-df78-4cb5-8f21-0b54046bdaad"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "TimeToInteractive", CurrentValue = performanceMetrics["TimeToInteractive"].ToString(), TotalValue = "" },
                                                new ServiceHealthCheckLog { Id = new Guid("08dd6053-df78-4cb5-8f21-0b54046bdaad"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "JavaScriptExecutionTime", CurrentValue = performanceMetrics["JavaScriptExecutionTime"].ToString(), TotalValue = "" },
                                                new ServiceHealthCheckLog { Id = new Guid("08dd6053-df78-4cb5-8f21-0b54046bdaad"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "HTTPRequestTime", CurrentValue = performanceMetrics["HTTPRequestTime"].ToString(), TotalValue = "" }
                                            };
                
                // Ten entries, one per metric key also used in the record, all with this file's
                // fixed Id, the value's ToString() as CurrentValue and an empty TotalValue; a new
                // metric needs adding in both places.
                foreach (var log in serviceHealthCheckLogs)
                {
                    // Each call is waited on in sequence; a faulted call throws AggregateException
                    // out of finally, so the remaining entries are dropped and no assertion runs.
                    Utility.CallApi(log).Wait();
                }
            }

            // Both assertions end the test by throwing, so when they are reached the outcome
            // matches the logged TestResult.
            if (pageReady)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }

        }

        /// <summary>
        /// Called after every test, even a failed or errored one, so the browser is closed however
        /// the test ended.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
