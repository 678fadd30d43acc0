/*
 * Runs one NUnit browser test that signs in to the V9 portal, opens the site group list page and
 * times how long its background jQuery requests take to settle. SetUp starts the browser through a
 * SeleniumBase helper, the test method logs in and then calls DashBoardReady, and TearDown closes
 * the browser. In its finally block DashBoardReady reads the page's performance metrics, writes a
 * result log and posts five health-check values, and only then passes or fails the test, so
 * measurements are kept even when the waits time out.
 */
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using NUnit.Framework;
using System;
using Selenium.Controller;
using Selenium;
using Selenium.Databases.PageTest;
using OpenQA.Selenium.Support.UI;
using Selenium.Helper;
using SeleniumExtras.WaitHelpers;
using static System.Net.Mime.MediaTypeNames;

namespace Selenium.V9DashboardWidget
{
    /// <summary>
    /// NUnit by default runs SetUp, the test and TearDown on one instance of this fixture, so the
    /// fields below are shared across those calls.
    /// </summary>
    public class brinoriauser1_V9_Site_Group
    {
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// Created with the instance and used for starting and closing the browser, getting drivers
        /// and reading performance metrics.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();

        public brinoriauser1_V9_Site_Group()
        {
            // The log writer is created once here and reused by DashBoardReady.
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            // NUnit calls this before each test method, so the helper's browser is started before
            // CorrectLoginCredential asks for a driver.
            driverUtil.Init_Browser();
        }

        [Test]
        public void CorrectLoginCredential()
        {
            string DashBoardUrl = "https://v9.portal.example/";

            // The driver returned for the portal root is stored in _webDriver until DashBoardReady
            // replaces it.
            _webDriver = driverUtil.getDriverAndSetUrl(DashBoardUrl);

            _webDriver.Navigate().GoToUrl(DashBoardUrl);

            // The test stops here with an assertion failure if the title lacks "V9", before
            // credentials are typed.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("monitor.user1@mail.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            // Submitting from the login button sends its enclosing form, and the wait below then
            // watches for the login page to go away.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Login is taken as complete once document.readyState is "complete" and no element
            // with the login button's id remains. FindElements returns an empty list instead of
            // throwing, so a count of zero means the form is gone. After 60 seconds Until throws
            // WebDriverTimeoutException, which is not caught here, so no log is written.
            bool isPageLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (isPageLoaded)
            {
                // DashBoardReady ends the test itself through Assert.Pass or Assert.Fail.
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            string DashBoardUrl = "https://v9.portal.example/v9/Configuration/SiteGroupList";

            Console.WriteLine(DashBoardUrl);

            // The helper is asked for a driver with the site group list URL, and GoToUrl then
            // loads that page.
            _webDriver = driverUtil.getDriverAndSetUrl(DashBoardUrl);

            _webDriver.Navigate().GoToUrl(DashBoardUrl);

            // The timer starts after GoToUrl returns, so Duration covers only the wait for
            // background requests, not the initial document load.
            var performanceTimeStart = DateTime.Now;

            var isSuccess = false;

            try
            {
                // jQuery.active is the number of jQuery requests still in flight; this polls until
                // it is zero or 30 seconds pass. A timeout jumps to the outer catch with isSuccess
                // still false.
                bool isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string script = "return jQuery.active == 0";
                    var isJQueryActive = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                    try
                    {
                        return isJQueryActive;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                if (isPageReady)
                {
                    try
                    {
                        // The same check runs again with its own 30-second limit, so requests
                        // started after the first wait passed must also finish; both waits
                        // together can take about 60 seconds.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            var isJQueryActive = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return isJQueryActive;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");

                        // Set only after both waits return; the log and the final assertion both
                        // read it.
                        isSuccess = true;

                    }
                    catch (WebDriverTimeoutException) // Handle timeout with TimeoutException type.
                    {
                        Console.WriteLine("Element not found"); // Handle exception.

                    }

                }
                else
                {
                    Console.WriteLine("Page Not Ready"); // Handle exception.

                }

            }
            catch (WebDriverTimeoutException) // Handle timeout with TimeoutException type.
            {
                Console.WriteLine("Element not found or a timeout occurred"); // Handle exception.

            }
            finally
            {

                // Example: waits that end 7.891 seconds after the clock started are logged as a
                // Duration of 7.89, because the span is rounded to two decimals.
                var loadTime = DateTime.Now - performanceTimeStart;

                // Read after the waits whatever their outcome and also stored on the helper. Three
                // entries go into the log and five feed the health checks.
                var performanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = performanceMetrics;

                // Written even when the waits timed out, with TestResult carrying the outcome of
                // the waits.
                var log = new
                {
                    DateTime = DateTime.Now,
                    Url = DashBoardUrl,
                    WebsiteName = "[BrinoRia] V9 Site Group",
                    MethodName = DashBoardUrl,
                    TestResult = isSuccess,
                    Duration = Math.Round(loadTime.TotalSeconds, 2),
                    CompanyId = 19011,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "[BrinoRia] V9 Site Group"
                };

                // Writing the result log before the health-check posts means an API failure cannot
                // keep it from being recorded.
                pageTestResultLog.CreateLog(log);

                // Builds one entry per metric. Every entry uses the same Id and differs only in
                // HealthCheckType and the ToString form of its value; TotalValue is left empty.
                var healthCheckLogs = new ServiceHealthCheckLog[]
                {
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcfa3f-76d6-46e3-8d60-08cfdb358dba"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue = performanceMetrics["LoadTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcfa3f-76d6-46e3-8d60-08cfdb358dba"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = performanceMetrics["TotalTransferredKB"].ToString(),
                        TotalValue = ""
                    },
                        new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcfa3f-76d6-46e3-8d60-08cfdb358dba"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = performanceMetrics["TotalResourcesKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcfa3f-76d6-46e3-8d60-08cfdb358dba"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = performanceMetrics["DOMContentLoadedTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcfa3f-76d6-46e3-8d60-08cfdb358dba"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = performanceMetrics["TotalRequests"].ToString(),
                        TotalValue = ""
                    }
                };

                foreach (var healthCheckLog in healthCheckLogs)
                {
                    // Wait blocks until each post completes, so they go out one at a time and all
                    // finish before the assertion. A failure is rethrown here wrapped in an
                    // AggregateException and replaces the test's outcome.
                    Utility.CallApi(healthCheckLog).Wait();
                }
            }

            // The outcome is asserted only after logging, so the NUnit result matches the logged
            // TestResult whenever the finally block completes.
            if (isSuccess)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }


        [TearDown]
        public void close_Browser()
        {
            // NUnit runs this after each test, including failed ones, so the browser is closed
            // after timeouts as well.
            driverUtil.Close();
        }

    }
}
