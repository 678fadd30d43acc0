/*
 * Drives a browser with Selenium to log into the V9 portal, open one report viewer page and decide
 * whether it loaded by waiting until jQuery has no active AJAX requests. NUnit runs start_Browser
 * before and close_Browser after the test. The test, CorrectLoginCredential, logs in and, once the
 * dashboard URL appears, calls DashBoardReady. DashBoardReady times its waits, and in a finally
 * block, whether they succeed or time out, reads performance metrics from the shared SeleniumBase
 * helper, writes a test-result log and sends five health-check records. The Status flag finally
 * becomes Assert.Pass or Assert.Fail.
 */
using System;
using OpenQA.Selenium;
using NUnit.Framework;
using OpenQA.Selenium.Support.UI;
using Selenium.Helper;
using Selenium.Databases.PageTest;
using Selenium.Controller;

namespace Selenium.V9DashboardWidget
{
    /// <summary>
    /// NUnit fixture; setup, test and teardown all work through the fields below.
    /// </summary>
    public class VelraTor_V9_Regional_Monthly_Reports
    {
        /// <summary>
        /// Made once in the constructor; receives the anonymous result record from DashBoardReady.
        /// </summary>
        PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Null until the test takes a driver from the helper; DashBoardReady replaces it before
        /// opening the report.
        /// </summary>
        private IWebDriver? _webDriver;
        /// <summary>
        /// Shared browser helper: Init_Browser must precede getDriverAndSetUrl, and the metrics
        /// read in DashBoardReady come from it.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();
        public VelraTor_V9_Regional_Monthly_Reports()
        {
            this.pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            // Runs before each test so the helper has a browser ready for the login step.
            this.driverUtil.Init_Browser();
        }

        [Test]
        public void CorrectLoginCredential()
        {
            string operatorUrl = "https://v9.fensatix.com";
            this._webDriver = driverUtil.getDriverAndSetUrl(operatorUrl);
            _webDriver.Navigate().GoToUrl(operatorUrl);
            // Fails the test before login if the page title lacks "V9".
            Assert.True(_webDriver.Title.Contains("V9"));
            // Fields are looked up by id; FindElement throws NoSuchElementException if one is
            // absent, ending the test.
            _webDriver.FindElement(By.Id("username")).SendKeys("report.viewer@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("YOUR_PASSWORD");
            // Submits the login form via the kc-login element.
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Polls for up to 60 seconds until the URL holds the viewer dashboard path; Until only
            // returns on success and throws WebDriverTimeoutException on timeout, which fails the
            // test.
            bool isDashBoard = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
            .Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            if (isDashBoard == true)
            {
                // Runs within the same test, so the report check's assertions decide the outcome.
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            // Serves as the navigation target and as both Url and MethodName in the log record.
            string url = "https://v9.fensatix.com/v9/report/viewer?reportid=10146t";
            Console.WriteLine(url);
            this._webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // Captured after GoToUrl returns, so Duration excludes the navigation and covers the
            // two waits.
            var sw = DateTime.Now;
            // Set to true only after both waits finish; used by the log and the final assertion.
            bool Status = false;
            try
            {
                // Waits up to 60 seconds for jQuery.active to be zero; a timeout goes to the outer
                // catch with Status false.
                bool Url = new WebDriverWait(this._webDriver, TimeSpan.FromSeconds(60))
                                    .Until(driver =>
                                    {
                                        var readyState = (bool)((IJavaScriptExecutor)driver).ExecuteScript("return jQuery.active == 0");
                                        try
                                        {
                                            return readyState;
                                        }
                                        catch (NoSuchElementException)
                                        {
                                            return false;
                                        }
                                    });
                if (Url == true)
                {
                    try
                    {
                        // A further wait of up to 30 seconds for the request count to stay at
                        // zero; Status turns true only after it completes.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            var readyState = (bool)((IJavaScriptExecutor)driver).ExecuteScript("return jQuery.active == 0");
                            try
                            {
                                return readyState;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        Status = true;
                    }
                    catch (WebDriverTimeoutException ex)
                    {
                        // This inner catch keeps a second-wait timeout from reaching the outer
                        // catch; the finally block still logs Status false.
                        Console.WriteLine("Element not found");
                    }
                }
                else
                {
                    Console.WriteLine("Page Not Ready");
                }
            }
            catch (WebDriverTimeoutException ex)
            {
                // Catches only a first-wait timeout; any other exception runs the finally block
                // and then propagates, skipping the assertions.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Elapsed wait time; Duration rounds it to two decimals, so 7.005 seconds shows as
                // 7.0 or 7.01 depending on the binary value of the double.
                var sw_done = DateTime.Now - sw;
                string time = string.Format("{0:0.00}", sw_done.TotalSeconds);
                // Metrics are collected even after a timeout and saved on the helper; the five
                // keys used below must all be present.
                var performanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = performanceMetrics;
                // WebsiteName and WidgetName hold the same label; TestResult reflects Status.
                var LogType3 = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "[VelraTor] V9 Regional Monthly Reports",
                    MethodName = url,
                    TestResult = Status,
                    Duration = Math.Round(sw_done.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 Regional Monthly Reports",

                };
                this.pageTestResultLog.CreateLog(LogType3);
                // One record for each of the five metrics, all with this report's Id; values are
                // stringified and TotalValue is empty.
                ServiceHealthCheckLog[] healthList = new ServiceHealthCheckLog[]
                {
                    new ServiceHealthCheckLog
                            {
                                Id = Guid.Parse("08dce686-dbe0-4ff4-8059-86164e47e592"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = "LoadTime",
                                CurrentValue = performanceMetrics["LoadTime"].ToString(),
                                TotalValue = ""
                            },
                    new ServiceHealthCheckLog
                            {
                                Id = Guid.Parse("08dce686-dbe0-4ff4-8059-86164e47e592"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = "TotalTransferredKB",
                                CurrentValue = performanceMetrics["TotalTransferredKB"].ToString(),
                                TotalValue = ""
                            },
                    new ServiceHealthCheckLog
                            {
                                Id = Guid.Parse("08dce686-dbe0-4ff4-8059-86164e47e592"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = "TotalResourcesKB",
                                CurrentValue = performanceMetrics["TotalResourcesKB"].ToString(),
                                TotalValue = ""
                            },
                    new ServiceHealthCheckLog
                            {
                                Id = Guid.Parse("08dce686-dbe0-4ff4-8059-86164e47e592"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = "DOMContentLoadedTime",
                                CurrentValue = performanceMetrics["DOMContentLoadedTime"].ToString(),
                                TotalValue = ""
                            },
                    new ServiceHealthCheckLog
                            {
                                Id = Guid.Parse("08dce686-dbe0-4ff4-8059-86164e47e592"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = "TotalRequests",
                                CurrentValue = performanceMetrics["TotalRequests"].ToString(),
                                TotalValue = ""
                            }
                };
                // Sent in array order, waiting on each call before the next; a failed call raises
                // AggregateException and the rest are not sent.
                foreach (var item in healthList)
                {
                    Utility.CallApi(item).Wait();
                }
               
            }

            // Evaluated only after the finally block; both assertions end the test by throwing.
            if (Status == true)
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
            // Called after each test, passed or failed, to close the browser.
            this.driverUtil.Close();
        }
    }
}
