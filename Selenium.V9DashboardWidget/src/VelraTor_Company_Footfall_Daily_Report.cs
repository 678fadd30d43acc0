/*
 * Signs in to the portal with a username and password, waits for the redirect to the dashboard
 * viewer, then opens the company daily report page and polls until jQuery reports no AJAX requests
 * in flight. Whatever the waits end in, the finally block reads page-level metrics through the
 * shared SeleniumBase, writes one result row through PageTestResultLog and posts five
 * ServiceHealthCheckLog entries through Utility.CallApi. NUnit calls start_Browser before the test
 * and close_Browser after it, so each test runs in its own browser session held by driverUtil. The
 * test's outcome follows pageLoaded, which is set only when both idle checks succeed.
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
    /// Daily report fixture: it logs page-level metrics and sends five health-check values to the
    /// monitoring API.
    /// </summary>
    public class VelraTor_Company_Footfall_Daily_Report
    {
        /// <summary>
        /// Set once in the constructor; DashBoardReady's finally block is the only place that
        /// writes through it.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Assigned from driverUtil before each navigation instead of being kept from the first
        /// call.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// driverUtil owns the browser: Init_Browser starts it, getDriverAndSetUrl hands out its
        /// driver, GetPerformanceMetrics reads from it and Close ends it.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();


        public VelraTor_Company_Footfall_Daily_Report()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            // Must run before the test body, since every later call works on the browser this
            // starts.
            driverUtil.Init_Browser();
        }

        /*Test Task 001*/
        [Test]
        public void CorrectLoginCredential()
        {
            /*Log in into website*/
            var targetURL = "https://v9.portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(targetURL);
            _webDriver.Navigate().GoToUrl(targetURL);


            // Fails the test at once if the login page title lacks V9, before any credentials are
            // typed.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username"))
                .SendKeys("report.viewer@portal.example");
            _webDriver.FindElement(By.Id("password"))
                .SendKeys("<password>");
            // Submit on an element inside a form submits that whole form, here the username and
            // password together.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Login counts as done once the browser is redirected to the dashboard viewer. The
            // match is case-sensitive on "Viewer".
            bool pageLoad = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => d.Url.Contains("/v9/dashboard/Viewer"));


            // Until returns only true or throws, so pageLoad is true whenever this line runs; a
            // missed redirect ends the test with WebDriverTimeoutException instead.
            if (pageLoad)
            {
                // DashBoardReady ends in Assert.Pass or Assert.Fail, both of which throw, so the
                // test's result is decided inside it.
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {


            var targetURL = "https://v9.portal.example/v9/report/CompanyDailyReport";
            System.Console.WriteLine(targetURL);

            _webDriver = driverUtil.getDriverAndSetUrl(targetURL);
            _webDriver.Navigate().GoToUrl(targetURL);
            // The timer starts after GoToUrl returns, so only the wait for AJAX to go idle is
            // measured.
            DateTime loadStartTime = DateTime.Now;


            // Every timeout path leaves this false, which makes the final assert fail.
            bool pageLoaded = false;

            // The outer catch handles a timeout of the 60 second wait, so the finally block still
            // logs metrics on a slow page.
            try
            {
                // The lambda returns the script result cast to bool; Until keeps polling while it
                // is false and throws WebDriverTimeoutException when 60 seconds run out.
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
                    try
                    {
                        // A shorter 30 second recheck; its timeout is handled locally and leaves
                        // pageLoaded false.
                        var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string elementToBeDisplayed = "return jQuery.active == 0";
                            bool isPageReady = (bool)((IJavaScriptExecutor)driver).ExecuteScript(elementToBeDisplayed);
                            try { return isPageReady; } catch (NoSuchElementException) { return false; }
                        });

                        // Console output lands in the NUnit test output and has no effect on the
                        // result.
                        Console.WriteLine("Page Ready");
                        pageLoaded = true;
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
                // Reached when the first 60 second wait expires; pageLoaded is still false at this
                // point.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Example: the wait starts at 0 s and finally runs at 7.456 s, so TotalSeconds is
                // 7.456 and Duration is logged as 7.46.
                var loadTime = DateTime.Now - loadStartTime;
                string timereport = System.String.Format("{0:0.00}", loadTime.TotalSeconds);


                // The metrics are stored back on driverUtil so later code on the same SeleniumBase
                // can read them.
                var PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = PerformanceMetrics;
                // MethodName and WidgetName carry the page URL and report name because this report
                // logs a single page-level row rather than one row per AJAX request.
                var log = new
                {
                    DateTime = DateTime.Now,
                    Url = targetURL,
                    WebsiteName = "[VelraTor] Company Footfall Daily Report",
                    MethodName = targetURL,
                    TestResult = pageLoaded,
                    Duration = Math.Round(loadTime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = PerformanceMetrics["LoadTime"],
                    TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] Company Footfall Daily Report",
                };
                // Written before any health-check call, so the result row is stored even if an API
                // post later throws.
                pageTestResultLog.CreateLog(log);


                // All five entries share one Guid, so the monitoring side groups them as one check
                // and tells them apart by HealthCheckType.
                ServiceHealthCheckLog[] serviceHealthCheckLog = new[]
                {
                            new ServiceHealthCheckLog
                            {
                                // CreatedUtcDateTime is read separately for each entry, so the
                                // five timestamps can differ by a few ticks.
                                Id = Guid.Parse("08ddd8a6-d704-4624-8441-8ebc52f221cf"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = "LoadTime",
                                CurrentValue = PerformanceMetrics["LoadTime"].ToString(),
                                TotalValue = ""
                            },
                            new ServiceHealthCheckLog
                            {
                                Id = Guid.Parse("08ddd8a6-d704-4624-8441-8ebc52f221cf"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = "TotalTransferredKB",
                                CurrentValue = PerformanceMetrics["TotalTransferredKB"].ToString(),
                                TotalValue = ""
                            },
                            new ServiceHealthCheckLog
                            {
                                Id = Guid.Parse("08ddd8a6-d704-4624-8441-8ebc52f221cf"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = "TotalResourcesKB",
                                CurrentValue = PerformanceMetrics["TotalResourcesKB"].ToString(),
                                TotalValue = ""
                            },
                            new ServiceHealthCheckLog
                            {
                                Id = Guid.Parse("08ddd8a6-d704-4624-8441-8ebc52f221cf"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = "DOMContentLoadedTime",
                                CurrentValue = PerformanceMetrics["DOMContentLoadedTime"].ToString(),
                                TotalValue = ""
                            },
                            new ServiceHealthCheckLog
                            {
                                Id = Guid.Parse("08ddd8a6-d704-4624-8441-8ebc52f221cf"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = "TotalRequests",
                                CurrentValue = PerformanceMetrics["TotalRequests"].ToString(),
                                TotalValue = ""
                            }
                };
                // Entries go out in array order: LoadTime, TotalTransferredKB, TotalResourcesKB,
                // DOMContentLoadedTime, TotalRequests. Task.Wait wraps a failed call's exception
                // in AggregateException.
                foreach (ServiceHealthCheckLog log1 in serviceHealthCheckLog)
                {
                    // Each call is awaited in turn, so a failing API call throws out of finally
                    // and hides the test outcome.
                    Utility.CallApi(log1).Wait();
                }
            }


            // Reached only when the finally block finishes without throwing.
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
            // NUnit runs TearDown after each test even when an assert or a timeout ended it, so
            // the browser is closed every time.
            driverUtil.Close();
        }
    }
}
