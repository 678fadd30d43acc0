/*
 * Runs one NUnit browser test that signs in to the V9 portal, opens the festive-season footfall
 * and sales page, and times how long its background jQuery requests take to settle. SetUp starts
 * the browser through the shared SeleniumBase helper, the test method logs in and then hands over
 * to DashBoardReady, and TearDown closes the browser afterwards. DashBoardReady writes a result
 * log and posts five health-check values in its finally block before it passes or fails the test,
 * so timing data is recorded even when the page never settles.
 */
using System;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Databases.PageTest;
using Selenium.Helper;

namespace Selenium.V9DashboardWidget
{
    /// <summary>
    /// NUnit by default builds one instance of this fixture and runs SetUp, the test and TearDown
    /// on it, so the fields below carry state across those three calls.
    /// </summary>
    public class Ixmezo_Retail_Marketing_ROI_FestiveSeason
    {
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// Created with the instance and used by SetUp, both test methods and TearDown;
        /// DashBoardReady also stores the metrics dictionary on it.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();

        public Ixmezo_Retail_Marketing_ROI_FestiveSeason()
        {
            // One log writer per fixture instance, reused for every result this class writes.
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            // NUnit calls this before each test method, so Init_Browser always runs before the
            // driver calls in CorrectLoginCredential.
            driverUtil.Init_Browser();
        }

        [Test]
        public void CorrectLoginCredential()
        {
            string StartUpUrl = "https://v9.portal.example";

            // The driver returned here is kept in _webDriver, which DashBoardReady overwrites
            // later with the driver it asks for.
            _webDriver = driverUtil.getDriverAndSetUrl(StartUpUrl);

            _webDriver.Navigate().GoToUrl(StartUpUrl);

            // If the loaded page's title does not contain "V9", the test fails here with an
            // assertion error before any credentials are typed.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("monitor.user3@mail.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            // Submit on an element inside a form sends that form, and the wait below then detects
            // when the browser has moved past the login page.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Login counts as done once the current URL contains the dashboard viewer path. Until
            // returns true at that point or throws WebDriverTimeoutException after 60 seconds,
            // which is not caught here, so a failed login ends the test without any log being
            // written.
            bool isPageLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
              .Until(d => d.Url.Contains("/v9/dashboard/Viewer"));
            if (isPageLoaded)
            {
                // DashBoardReady ends the test itself through Assert.Pass or Assert.Fail.
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            string pagePerformance_Url = "https://v9.portal.example/v9/Apps/RetailMarketingROI/FestiveSeasonFootfallandSales";

            Console.WriteLine(pagePerformance_Url);

            // The helper is asked again for a driver, this time with the target page's URL, and
            // GoToUrl then loads that page in it.
            _webDriver = driverUtil.getDriverAndSetUrl(pagePerformance_Url);

            _webDriver.Navigate().GoToUrl(pagePerformance_Url);

            // The clock starts after GoToUrl returns, so Duration covers only the jQuery waits
            // below and not the initial document load.
            var performanceTimeStart = DateTime.Now;

            var isSuccess = false;

            try
            {
                // jQuery.active counts jQuery requests still in flight, so the condition holds
                // once it is zero. The wait polls for up to 60 seconds, and a timeout jumps to the
                // outer catch with isSuccess still false.
                bool isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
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
                        // A second wait checks the same condition again with its own 30-second
                        // budget, so requests started after the first wait succeeded must also
                        // finish; together the two waits can run for about 90 seconds.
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

                        // Reached only when both waits returned, and this is the only place that
                        // sets the flag used by the log and by the final assertion.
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

                // The span is rounded below to two decimals, so waits that end 4.567 seconds after
                // the clock started are logged as a Duration of 4.57.
                var loadTime = DateTime.Now - performanceTimeStart;

                // The metrics are read after the waits, whatever their outcome. Three of the
                // entries go into the result log and five feed the health checks.
                var performanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = performanceMetrics;


                // Written whether or not the waits succeeded, with TestResult recording the result.
                var log = new
                {
                    DateTime = DateTime.Now,
                    Url = pagePerformance_Url,
                    WebsiteName = "[Ixmezo] V9 Retail Marketing ROI Festive Season Footfall and Sales",
                    MethodName = pagePerformance_Url,
                    TestResult = isSuccess,
                    Duration = Math.Round(loadTime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "[Ixmezo] V9 Retail Marketing ROI Festive Season Footfall and Sales"
                };

                // The result log is written before the health-check calls, so a failing API call
                // cannot stop it from being written.
                pageTestResultLog.CreateLog(log);

                // One entry per metric. All entries share the same Id and differ only in
                // HealthCheckType and CurrentValue; each value is converted with ToString, and
                // TotalValue stays empty.
                var healthCheckLogs = new ServiceHealthCheckLog[]
                {
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08ddda4c-c258-4f75-8be6-9f992889789b"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue = performanceMetrics["LoadTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08ddda4c-c258-4f75-8be6-9f992889789b"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = performanceMetrics["TotalTransferredKB"].ToString(),
                        TotalValue = ""
                    },
                        new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08ddda4c-c258-4f75-8be6-9f992889789b"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = performanceMetrics["TotalResourcesKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08ddda4c-c258-4f75-8be6-9f992889789b"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = performanceMetrics["DOMContentLoadedTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08ddda4c-c258-4f75-8be6-9f992889789b"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = performanceMetrics["TotalRequests"].ToString(),
                        TotalValue = ""
                    }
                };

                foreach (var healthCheckLog in healthCheckLogs)
                {
                    // Wait blocks on each call in turn, so the posts go out one after another and
                    // all finish before the method reaches its assertion. A failed call is
                    // rethrown here wrapped in an AggregateException.
                    Utility.CallApi(healthCheckLog).Wait();
                }

            }

            // The outcome is decided only after logging, so whenever the finally block completes,
            // the recorded TestResult and the NUnit result agree.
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
            // even when a timeout or an assertion ended the test.
            driverUtil.Close();
        }
    }
}
