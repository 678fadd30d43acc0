/*
 * Runs an NUnit browser test that signs in to the V9 portal, opens the Analytics report page and
 * waits for its jQuery Ajax activity to settle. Setup starts a browser through the SeleniumBase
 * helper, and teardown closes it around each test. The login test calls DashBoardReady only after
 * the viewer URL appears. That method times the waits, takes one snapshot of page performance
 * metrics from the helper, stores it as a result-log row and posts it metric by metric as
 * health-check records. Pass or fail is reported only at the very end, after all logging.
 */
using System;

using NUnit.Framework;

using Selenium.Controller;
using Selenium.Databases.PageTest;
using Selenium.Helper;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;

namespace Selenium.V9DashboardWidget
{
    /// <summary>
    /// NUnit by default reuses one instance for every test in the fixture, so these fields outlive
    /// a single test, while _webDriver is reassigned on each navigation.
    /// </summary>
    public class V9_Analytics_Centre
    {
        /// <summary>
        /// Result-log writer built in the constructor; each DashBoardReady run hands it exactly one
        /// anonymous row.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Browser helper shared by setup, both test methods and teardown: it is started in
        /// start_Browser, asked for the driver and the performance metrics, and closed in
        /// close_Browser.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();
        /// <summary>
        /// Driver last returned by the helper; both methods reassign it before reading it, so
        /// within a test it is never read while unset.
        /// </summary>
        private IWebDriver _webDriver;

        public V9_Analytics_Centre()
        {
            this.pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// NUnit calls this before each test, so Init_Browser has run before any method asks the
        /// helper for a driver.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {    //*Setting Up the things
            this.driverUtil.Init_Browser();
        }

        [Test]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.portal.example";
            // The driver is taken from the helper for this URL, then GoToUrl loads the login page
            // explicitly before the title check.
            this._webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            // Assert.True throws when the title lacks "V9", ending the test before any credentials
            // are typed.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@mail.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            // Submit on the login button submits its enclosing form; the wait below covers the
            // redirect that follows.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Polls until the browser URL contains the dashboard viewer path. After 60 seconds
            // Until throws WebDriverTimeoutException, which ends the test as an error, so
            // DashBoardReady runs only after a completed login.
            var viewerResult = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d =>
            {
                return d.Url.Contains("/v9/dashboard/Viewer");
            });

            if (viewerResult)
                DashBoardReady();
        }

        /// <summary>
        /// Checks one report page in three stages: navigate, wait for Ajax to finish, then log in
        /// finally so timing and metrics are recorded whether the waits succeed, time out or throw.
        /// It is called only from CorrectLoginCredential, so it runs in the browser session that
        /// has just signed in.
        /// </summary>
        public void DashBoardReady()
        {
            string url = "https://v9.portal.example/v9/Report/Analytics";
            Console.WriteLine(url);
            this._webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            // startTime is taken after GoToUrl returns, so the measured time covers the jQuery
            // waits rather than the initial navigation.
            var startTime = DateTime.Now;
            // Stays false unless the second wait completes, so every other path logs IsPass as
            // false and ends in Assert.Fail.
            bool testResult = false;
            
            try
            {
                //Begin checking if Main Page Loaded
                var jQueryIsActive = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
                {
                    // jQuery.active counts jQuery Ajax requests still in flight, so the script
                    // yields true once none are pending. If the page has no jQuery the script
                    // raises an error in the browser; that exception is not caught here, finally
                    // still logs, and the exception then ends the test.
                    string script = "return jQuery.active == 0";
                    var active = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                    try
                    {
                        return active;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                if (jQueryIsActive)
                {
                    try
                    {
                        // Re-polls the same Ajax condition for up to 30 seconds, and only its
                        // success sets testResult. Its timeout is caught just below, so a stall
                        // here logs a failure without reaching the outer catch.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            var active = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return active;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        testResult = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        Console.WriteLine("Element not found");
                    }
                }
                else
                {
                    Console.WriteLine("Page Not Ready");
                }
            }
            catch (WebDriverTimeoutException)
            {
                // Catches a timeout of the 60-second first wait; testResult stays false and
                // finally still runs.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Elapsed wall-clock time from startTime to entering finally. For example, 3.456
                // seconds is stored below as PageLoadtime 3.46 after rounding to two decimal
                // places.
                var loadTime = DateTime.Now - startTime;

                // One metrics snapshot is read after the waits and also stored back on the helper;
                // the table row and every health-check record below take their values from this
                // same snapshot.
                var performanceMetrics = this.driverUtil.GetPerformanceMetrics();
                this.driverUtil.PerformanceMetrics = performanceMetrics;

                //START THE PERFORMANCE BENCH TABLE INSERT
                var tableObject = new
                {
                    LogTimestamp = DateTime.Now,
                    UrlTag = $"{url}",
                    PageTitle = $"V9 Analytics Centre",
                    PageUrl = $"{url}",
                    IsPass = testResult,
                    PageLoadtime = Math.Round(loadTime.TotalSeconds, 2),
                    PingMs = 17048,

                    LoadTime_Native = performanceMetrics["LoadTime"],
                    TotalTransferredKB_Native = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB_Native = performanceMetrics["TotalResourcesKB"],
                    DOMContentLoadedTime_Native = performanceMetrics["DOMContentLoadedTime"],
                    TotalRequests_Native = performanceMetrics["TotalRequests"],
                    FirstContentfulPaint_Native = performanceMetrics["FirstContentfulPaint"],
                    LargestContentfulPaint_Native = performanceMetrics["LargestContentfulPaint"],
                    TimeToInteractive_Native = performanceMetrics["TimeToInteractive"],
                    JavaScriptExecutionTime_Native = performanceMetrics["JavaScriptExecutionTime"],
                    HTTPRequestTime_Native = performanceMetrics["HTTPRequestTime"],

                    CreatedByUser = "V9 Analytics Centre"
                };
                // Writes the row as one anonymous object that combines pass state, the rounded
                // elapsed seconds and the raw metric values.
                this.pageTestResultLog.CreateLog(tableObject);
                //END THE PERFORMANCE BENCH TABLE INSERT


                //START THE SYSTEM HEALTH CHECKER API INSERT
                ServiceHealthCheckLog[] items = new ServiceHealthCheckLog[]
                {
                    new ServiceHealthCheckLog
                    {
                        // Ten records, one per metric, all share this same Id and carry the metric
                        // as a string under its HealthCheckType name, with TotalValue left empty.
                        // CreatedUtcDateTime is read in UTC for each record, unlike the local-time
                        // LogTimestamp of the table row.
                        Id = Guid.Parse("08dd6053-ad65-4f9a-8025-db9aa2851c53"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue = performanceMetrics["LoadTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dd6053-ad65-4f9a-8025-db9aa2851c53"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = performanceMetrics["TotalTransferredKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dd6053-ad65-4f9a-8025-db9aa2851c53"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = performanceMetrics["TotalResourcesKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dd6053-ad65-4f9a-8025-db9aa2851c53"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = performanceMetrics["DOMContentLoadedTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dd6053-ad65-4f9a-8025-db9aa2851c53"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = performanceMetrics["TotalRequests"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dd6053-ad65-4f9a-8025-db9aa2851c53"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "FirstContentfulPaint",
                        CurrentValue = performanceMetrics["FirstContentfulPaint"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dd6053-ad65-4f9a-8025-db9aa2851c53"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LargestContentfulPaint",
                        CurrentValue = performanceMetrics["LargestContentfulPaint"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dd6053-ad65-4f9a-8025-db9aa2851c53"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TimeToInteractive",
                        CurrentValue = performanceMetrics["TimeToInteractive"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dd6053-ad65-4f9a-8025-db9aa2851c53"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "JavaScriptExecutionTime",
                        CurrentValue = performanceMetrics["JavaScriptExecutionTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dd6053-ad65-4f9a-8025-db9aa2851c53"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "HTTPRequestTime",
                        CurrentValue = performanceMetrics["HTTPRequestTime"].ToString(),
                        TotalValue = ""
                    }
                };

                foreach (var item in items)
                {
                    // Wait blocks on each call in turn, so records are posted in array order. A
                    // faulted call throws AggregateException out of finally, which skips the
                    // remaining posts and the assertions below.
                    Utility.CallApi(item).Wait();
                }
                //END THE SYSTEM HEALTH CHECKER API INSERT
            }
            // Reached only when nothing escaped the try and finally blocks. Assert.Pass and
            // Assert.Fail both end the test by throwing, so nothing after them runs.
            if (testResult == true)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        /// <summary>
        /// NUnit calls this after each test, including ones that fail or throw, so the browser
        /// opened in start_Browser is always handed back to the helper to close.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            this.driverUtil.Close();
        }
    }
}
