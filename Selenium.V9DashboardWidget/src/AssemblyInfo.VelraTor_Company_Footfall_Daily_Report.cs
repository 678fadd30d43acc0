/*
 * Signs in to the V9 portal in an NUnit browser test, then opens the company daily report and
 * waits until jQuery shows no Ajax requests in flight. A SeleniumBase helper supplies the browser,
 * opened before and closed after each test. DashBoardReady times the waits and reads one snapshot
 * of performance metrics. The result-log row takes only three of those metrics, while five are
 * posted as separate health-check records. The test outcome is asserted last.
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
    /// NUnit's default shares one instance across this fixture's tests, so these fields persist
    /// between them.
    /// </summary>
    public class VelraTor_Company_Footfall_Daily_Report
    {
        /// <summary>
        /// Created in the constructor; receives one row per DashBoardReady call.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Owns the browser: started in start_Browser, used for the driver and the metrics, closed
        /// in close_Browser.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();
        private IWebDriver _webDriver;

        public VelraTor_Company_Footfall_Daily_Report()
        {
            this.pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// Runs before each test so the browser exists before any driver is requested.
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
            // The driver comes from the helper for this URL, and GoToUrl then loads the login page
            // before the title is checked.
            this._webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            // Throws at once if the title lacks "V9", so no credentials are typed.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@mail.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Waits up to 60 seconds for the viewer path to appear in the URL; a timeout throws
            // and the report check is skipped.
            var viewerResult = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d =>
            {
                return d.Url.Contains("/v9/dashboard/Viewer");
            });

            if (viewerResult)
                DashBoardReady();
        }

        /// <summary>
        /// Navigates to the report, waits for Ajax to settle, then logs from finally so timing and
        /// metrics are saved on success, timeout or another exception. It is called only after a
        /// successful login.
        /// </summary>
        public void DashBoardReady()
        {
            string url = "https://v9.portal.example/v9/report/CompanyDailyReport";
            Console.WriteLine(url);
            this._webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            // Taken after GoToUrl returns, so the elapsed time spans the jQuery waits only.
            var startTime = DateTime.Now;
            bool testResult = false;
            
            try
            {
                //Begin checking if Main Page Loaded
                var jQueryIsActive = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
                {
                    // Becomes true when jQuery's count of active Ajax requests reaches zero.
                    // Without jQuery on the page the script fails in the browser, and that
                    // exception is not caught here: finally logs, then the error ends the test.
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
                        // Re-checks the idle condition for up to 30 seconds; only its success sets
                        // testResult, and its timeout is handled locally.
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
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // For example, 2.5 seconds between startTime and this point is logged as
                // PageLoadtime 2.5.
                var loadTime = DateTime.Now - startTime;

                string pageLoadTime = string.Format("{0:0.00}", loadTime.TotalSeconds);

                // A single snapshot, read after the waits and kept on the helper, supplies both
                // the row and the records below.
                var performanceMetrics = this.driverUtil.GetPerformanceMetrics();
                this.driverUtil.PerformanceMetrics = performanceMetrics;

                //START THE PERFORMANCE BENCH TABLE INSERT
                var tableObject = new
                {
                    LogTimestamp = DateTime.Now,
                    UrlTag = $"{url}",
                    PageTitle = $"[VelraTor] Company Footfall Daily Report",
                    PageUrl = $"{url}",
                    IsPass = testResult,
                    PageLoadtime = Math.Round(loadTime.TotalSeconds, 2),
                    PingMs = 17048,

                    LoadTime_Native = performanceMetrics["LoadTime"],
                    TotalTransferredKB_Native = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB_Native = performanceMetrics["TotalResourcesKB"],
                    CreatedByUser = "[VelraTor] Company Footfall Daily Report"
                };
                // This row holds only LoadTime, TotalTransferredKB and TotalResourcesKB, next to
                // pass state and the rounded seconds.
                this.pageTestResultLog.CreateLog(tableObject);
                //END THE PERFORMANCE BENCH TABLE INSERT


                //START THE SYSTEM HEALTH CHECKER API INSERT
                ServiceHealthCheckLog[] items = new ServiceHealthCheckLog[]
                {
                    new ServiceHealthCheckLog
                    {
                        // Five records share this Id, each carrying one metric as a string under
                        // its HealthCheckType name, with an empty TotalValue.
                        Id = Guid.Parse("08ddd8a6-d704-4624-8441-8ebc52f221cf"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue = performanceMetrics["LoadTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08ddd8a6-d704-4624-8441-8ebc52f221cf"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = performanceMetrics["TotalTransferredKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08ddd8a6-d704-4624-8441-8ebc52f221cf"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = performanceMetrics["TotalResourcesKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08ddd8a6-d704-4624-8441-8ebc52f221cf"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = performanceMetrics["DOMContentLoadedTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08ddd8a6-d704-4624-8441-8ebc52f221cf"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = performanceMetrics["TotalRequests"].ToString(),
                        TotalValue = ""
                    }
                };

                foreach (var item in items)
                {
                    // Posts one record at a time in array order. A faulted call throws
                    // AggregateException out of finally, which skips the remaining posts and the
                    // assertions.
                    Utility.CallApi(item).Wait();
                }
                //END THE SYSTEM HEALTH CHECKER API INSERT
            }
            // Reached only when nothing was thrown above; Assert.Pass and Assert.Fail both end the
            // test by throwing.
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
        /// Runs after every test, even a failed one, so the browser is always closed.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            this.driverUtil.Close();
        }
    }
}
