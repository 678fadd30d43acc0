/*
 * Signs in to the V9 portal in an NUnit browser test, then opens the Business Competitive
 * Analytics report and waits until jQuery reports no pending Ajax requests. Each test runs between
 * setup and teardown, which start and close a browser through the SeleniumBase helper. After login
 * succeeds, DashBoardReady times the waits and takes one snapshot of performance metrics from the
 * helper. It writes that snapshot as a single result-log row and then posts it as one health-check
 * record per metric. The pass or fail assertion comes last, after all logging is done.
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
    /// Under NUnit's default, one instance serves every test in this fixture, so its fields persist
    /// between tests; _webDriver is reassigned at each navigation.
    /// </summary>
    public class V9_Business_Competitive_Analytics
    {
        /// <summary>
        /// Writer for the page-test result log, created in the constructor and given one row per
        /// DashBoardReady call.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Helper that owns the browser for the whole fixture: initialised in start_Browser, asked
        /// for the driver and for metrics during the test, closed in close_Browser.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();
        /// <summary>
        /// Most recent driver handed back by the helper; each method sets it before use.
        /// </summary>
        private IWebDriver _webDriver;

        public V9_Business_Competitive_Analytics()
        {
            this.pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// Runs before every test so that Init_Browser precedes any request for a driver.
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
            // The helper supplies the driver for this URL, and the explicit GoToUrl then loads the
            // login page before its title is checked.
            this._webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            // Throws out of the test at once if the page title does not contain "V9", so no
            // credentials are typed on a wrong page.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@mail.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            // Submitting through the login button sends its form; the wait that follows covers the
            // redirect.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Polls the current URL until it contains the dashboard viewer path. A 60-second
            // timeout makes Until throw WebDriverTimeoutException, so the report check never runs
            // without a finished login.
            var viewerResult = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d =>
            {
                return d.Url.Contains("/v9/dashboard/Viewer");
            });

            if (viewerResult)
                DashBoardReady();
        }

        /// <summary>
        /// Checks one report page: navigate, wait for Ajax to go idle, then log from finally so
        /// elapsed time and metrics are recorded on success, timeout or any other exception. Its
        /// only caller is CorrectLoginCredential, after the viewer URL has been seen.
        /// </summary>
        public void DashBoardReady()
        {
            string url = "https://v9.portal.example/v9/Report/BusinessCompetitiveAnalyticsReport";
            Console.WriteLine(url);
            this._webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            // Taken after GoToUrl has returned, so the recorded time measures the jQuery waits
            // rather than the initial navigation.
            var startTime = DateTime.Now;
            // Set to true only after the second wait finishes, so any other route logs IsPass as
            // false and ends in Assert.Fail.
            bool testResult = false;
            
            try
            {
                //Begin checking if Main Page Loaded
                var jQueryIsActive = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
                {
                    // Evaluates to true once jQuery's count of active Ajax requests is zero. A
                    // page without jQuery makes the script fail in the browser; that exception is
                    // not caught by this method, so finally logs and the test then ends with the
                    // error.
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
                        // Checks the same idle condition again, allowing up to 30 seconds. Only
                        // when it returns does testResult become true, and its timeout is caught
                        // locally instead of by the outer handler.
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
                // Handles a timeout of the first 60-second wait; testResult remains false.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Wall-clock time from startTime until finally begins. For example, 12.004 seconds
                // is logged as PageLoadtime 12.0 once rounded to two decimals.
                var loadTime = DateTime.Now - startTime;

                // Reads the metrics once, after both waits, and also keeps the snapshot on the
                // helper; both the row and the records below are built from this one snapshot.
                var performanceMetrics = this.driverUtil.GetPerformanceMetrics();
                this.driverUtil.PerformanceMetrics = performanceMetrics;

                //START THE PERFORMANCE BENCH TABLE INSERT
                var tableObject = new
                {
                    LogTimestamp = DateTime.Now,
                    UrlTag = $"{url}",
                    PageTitle = $"V9 Business Competitive Analytics",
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

                    CreatedByUser = "V9 Business Competitive Analytics"
                };
                // Stores the run as a single anonymous row holding pass state, the rounded elapsed
                // seconds and each raw metric.
                this.pageTestResultLog.CreateLog(tableObject);
                //END THE PERFORMANCE BENCH TABLE INSERT


                //START THE SYSTEM HEALTH CHECKER API INSERT
                ServiceHealthCheckLog[] items = new ServiceHealthCheckLog[]
                {
                    new ServiceHealthCheckLog
                    {
                        // One record per metric, ten in total, all with this same Id. Each carries
                        // the metric value converted to a string under its HealthCheckType name,
                        // with an empty TotalValue and its own UTC timestamp, unlike the
                        // local-time LogTimestamp above.
                        Id = Guid.Parse("08dd6053-df78-4cb5-8f21-0b54046bdaad"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue = performanceMetrics["LoadTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dd6053-df78-4cb5-8f21-0b54046bdaad"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = performanceMetrics["TotalTransferredKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dd6053-df78-4cb5-8f21-0b54046bdaad"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = performanceMetrics["TotalResourcesKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dd6053-df78-4cb5-8f21-0b54046bdaad"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = performanceMetrics["DOMContentLoadedTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dd6053-df78-4cb5-8f21-0b54046bdaad"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = performanceMetrics["TotalRequests"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dd6053-df78-4cb5-8f21-0b54046bdaad"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "FirstContentfulPaint",
                        CurrentValue = performanceMetrics["FirstContentfulPaint"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dd6053-df78-4cb5-8f21-0b54046bdaad"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LargestContentfulPaint",
                        CurrentValue = performanceMetrics["LargestContentfulPaint"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dd6053-df78-4cb5-8f21-0b54046bdaad"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TimeToInteractive",
                        CurrentValue = performanceMetrics["TimeToInteractive"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dd6053-df78-4cb5-8f21-0b54046bdaad"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "JavaScriptExecutionTime",
                        CurrentValue = performanceMetrics["JavaScriptExecutionTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dd6053-df78-4cb5-8f21-0b54046bdaad"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "HTTPRequestTime",
                        CurrentValue = performanceMetrics["HTTPRequestTime"].ToString(),
                        TotalValue = ""
                    }
                };

                foreach (var item in items)
                {
                    // Each call is awaited synchronously before the next, so records go out in
                    // array order. A failed call surfaces as AggregateException from finally,
                    // which stops the remaining posts and skips the assertions.
                    Utility.CallApi(item).Wait();
                }
                //END THE SYSTEM HEALTH CHECKER API INSERT
            }
            // Runs only if neither the try nor the finally block threw. Assert.Pass and
            // Assert.Fail both end the test by throwing an NUnit exception.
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
        /// Called by NUnit after each test whatever its outcome, so the helper closes the browser
        /// that start_Browser opened.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            this.driverUtil.Close();
        }
    }
}
