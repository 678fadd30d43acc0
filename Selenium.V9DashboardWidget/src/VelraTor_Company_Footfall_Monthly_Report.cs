/*
 * Signs in to the portal, waits until the URL shows the dashboard viewer, then opens the company
 * footfall monthly report and polls until jQuery shows no active AJAX requests. The finally block
 * always measures the elapsed time, reads page metrics from driverUtil, writes one result row and
 * posts five health-check entries that carry this report's Guid, so a slow page still leaves
 * records behind. NUnit's SetUp and TearDown open and close the browser held by driverUtil around
 * each test. pageLoaded, set only after the 30 second recheck succeeds, chooses between
 * Assert.Pass and Assert.Fail.
 */
using Newtonsoft.Json;
using NUnit.Framework;
using OpenQA.Selenium;
using Selenium.Databases;
using Selenium.Databases.PageTest;
using Selenium.Helper;
using Selenium.Controller;
using System;
using OpenQA.Selenium.Support.UI;
using OpenQA.Selenium.Support.Extensions;



namespace Selenium.V9DashboardWidget
{
    /// <summary>
    /// Monthly report fixture: it logs page-level metrics and sends five health-check values tagged
    /// with this report's Guid.
    /// </summary>
    public class VelraTor_Company_Footfall_Monthly_Report
    {
        /// <summary>
        /// Built in the constructor and used only in DashBoardReady's finally block for the single
        /// result row.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// Every browser step in this fixture goes through this one SeleniumBase, from Init_Browser
        /// in SetUp to Close in TearDown.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();


        public VelraTor_Company_Footfall_Monthly_Report()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            // Runs before each test, so the login step always starts in a browser opened just for
            // that test.
            driverUtil.Init_Browser();
        }

        /*Test Task 001*/
        [Test]
        public void CorrectLoginCredential()
        {
            /*Log in into website*/
            var targetURL = "https://v9.portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(targetURL);
            // The login page is loaded explicitly here, so the title check below reads the page at
            // targetURL.
            _webDriver.Navigate().GoToUrl(targetURL);


            // A title without V9 fails the test here, before any credentials are typed.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username"))
                .SendKeys("report.viewer@portal.example");
            _webDriver.FindElement(By.Id("password"))
                .SendKeys("<password>");
            // Submitting from the login button posts its whole form, username and password
            // together.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Login counts as done once the URL shows the dashboard viewer; if that never happens,
            // Until throws after 60 seconds.
            bool pageLoad = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => d.Url.Contains("/v9/dashboard/Viewer"));


            // A wait that times out throws rather than returning false, so this branch is always
            // taken when execution gets here.
            if (pageLoad)
            {
                // The pass or fail decision is made inside DashBoardReady, whose final Assert call
                // throws to end the test.
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {


            var targetURL = "https://v9.portal.example/v9/Report/CompanyFootfallMonthlyReport";
            System.Console.WriteLine(targetURL);

            _webDriver = driverUtil.getDriverAndSetUrl(targetURL);
            _webDriver.Navigate().GoToUrl(targetURL);
            // Timing starts after navigation returns, so Duration covers only the wait for AJAX to
            // go idle.
            DateTime loadStartTime = DateTime.Now;


            // Stays false on every timeout path, which leads to Assert.Fail at the end.
            bool pageLoaded = false;

            // Timeouts from the first wait land in the outer catch, so metrics and health checks
            // are still sent.
            try
            {
                // Each poll runs the script again; a false result keeps the wait going and 60
                // seconds of false results throw WebDriverTimeoutException.
                bool chartLoad = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver => {

                    string elementToBeDisplayed = "return jQuery.active == 0";
                    bool isPageReady = (bool)((IJavaScriptExecutor)driver).ExecuteScript(elementToBeDisplayed);

                    try
                    {
                        return isPageReady;
                    }
                    catch (NoSuchElementException) { return false; }
                });

                if (chartLoad)
                {
                    // This inner try keeps a recheck timeout apart from a first-wait timeout; both
                    // leave pageLoaded false, but only this one prints "Element not found".
                    try
                    {
                        // A 30 second recheck catches requests that start after the first idle
                        // moment.
                        var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string elementToBeDisplayed = "return jQuery.active == 0";
                            bool isPageReady = (bool)((IJavaScriptExecutor)driver).ExecuteScript(elementToBeDisplayed);
                            try { return isPageReady; } catch (NoSuchElementException) { return false; }
                        });

                        // Console text only shows in the test output; the outcome depends on
                        // pageLoaded alone.
                        Console.WriteLine("Page Ready");
                        pageLoaded = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        // Reached when activity keeps going past the 30 second recheck, so the
                        // page counts as not loaded.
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
                // The first wait ran out of time; execution moves on to the finally block with
                // pageLoaded still false.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Example: the idle wait takes 12.345 s from loadStartTime, so TotalSeconds is
                // 12.345 and the logged Duration is 12.35.
                var loadTime = DateTime.Now - loadStartTime;
                string timereport = System.String.Format("{0:0.00}", loadTime.TotalSeconds);


                // Page-level metrics are read once and reused for both the result log and the
                // health-check entries.
                var PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = PerformanceMetrics;
                // Unlike the per-request logging of the dashboard fixtures, this builds one row
                // for the whole report page, with the URL as MethodName.
                var log = new
                {
                    DateTime = DateTime.Now,
                    Url = targetURL,
                    WebsiteName = "[VelraTor] Company Footfall Monthly Report",
                    MethodName = targetURL,
                    TestResult = pageLoaded,
                    Duration = Math.Round(loadTime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = PerformanceMetrics["LoadTime"],
                    TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] Company Footfall Monthly Report",
                };
                // Stored before the health-check posts, so a failing API call cannot stop this row
                // from being written.
                pageTestResultLog.CreateLog(log);


                // Five entries are built, one per metric, each reading DateTime.UtcNow on its own,
                // so their timestamps may differ slightly.
                ServiceHealthCheckLog[] serviceHealthCheckLog = new[]
                {
                            new ServiceHealthCheckLog
                            {
                                // This Guid differs from the daily report's, and it keeps the two
                                // reports apart on the monitoring side.
                                Id = Guid.Parse("08ddd8a6-4c36-4991-87f7-44738dd60ab5"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = "LoadTime",
                                CurrentValue = PerformanceMetrics["LoadTime"].ToString(),
                                TotalValue = ""
                            },
                            new ServiceHealthCheckLog
                            {
                                Id = Guid.Parse("08ddd8a6-4c36-4991-87f7-44738dd60ab5"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = "TotalTransferredKB",
                                CurrentValue = PerformanceMetrics["TotalTransferredKB"].ToString(),
                                TotalValue = ""
                            },
                            new ServiceHealthCheckLog
                            {
                                Id = Guid.Parse("08ddd8a6-4c36-4991-87f7-44738dd60ab5"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = "TotalResourcesKB",
                                CurrentValue = PerformanceMetrics["TotalResourcesKB"].ToString(),
                                TotalValue = ""
                            },
                            new ServiceHealthCheckLog
                            {
                                Id = Guid.Parse("08ddd8a6-4c36-4991-87f7-44738dd60ab5"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = "DOMContentLoadedTime",
                                CurrentValue = PerformanceMetrics["DOMContentLoadedTime"].ToString(),
                                TotalValue = ""
                            },
                            new ServiceHealthCheckLog
                            {
                                Id = Guid.Parse("08ddd8a6-4c36-4991-87f7-44738dd60ab5"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = "TotalRequests",
                                CurrentValue = PerformanceMetrics["TotalRequests"].ToString(),
                                TotalValue = ""
                            }
                };
                // Posts go out one at a time in array order; Task.Wait rethrows any failure
                // wrapped in AggregateException.
                foreach (ServiceHealthCheckLog log1 in serviceHealthCheckLog)
                {
                    // Each health-check post is sent and awaited one after another; an exception
                    // stops the rest and skips the asserts.
                    Utility.CallApi(log1).Wait();
                }
            }


            // Only reached when the finally block completed without an exception.
            if (pageLoaded)
            {
                Assert.Pass();
            }
            else
            {
                // Every timeout path ends here, after the metrics and health checks have already
                // been sent.
                Assert.Fail();
            }
        }



        [TearDown]
        public void close_Browser()
        {
            // NUnit runs this after each test whatever its outcome, so the browser is closed even
            // when a wait or an assert threw.
            driverUtil.Close();
        }
    }
}
