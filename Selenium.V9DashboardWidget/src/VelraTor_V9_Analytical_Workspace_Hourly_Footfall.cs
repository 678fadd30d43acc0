/*
 * After login, measures how long the analytical workspace dashboard with id 20656 takes to become
 * AJAX-idle. Each run writes one page-test log entry and sends five health-check records, one per
 * browser metric, through Utility.CallApi. The NUnit setup opens the browser and teardown closes
 * it. CorrectLoginCredential logs in and, once the login form is gone, hands off to DashBoardReady
 * on the same driverUtil session. DashBoardReady decides the test result with Assert.Pass or
 * Assert.Fail only after the logging and the API calls have finished.
 */
using OpenQA.Selenium;
using NUnit.Framework;
using Selenium.Controller;
using Selenium.Helper;
using OpenQA.Selenium.Support.UI;
using System;
using Selenium.Databases.PageTest;

namespace Selenium.V9DashboardWidget
{
    public class VelraTor_V9_Analytical_Workspace_Hourly_Footfall
    {
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// Browser helper used by every method here. It supplies the driver for both URLs and the
        /// performance metrics read at the end.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();

        public VelraTor_V9_Analytical_Workspace_Hourly_Footfall()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        [Test]
        public void CorrectLoginCredential()
        {
            var urlTest = "https://v9.example";
            _webDriver = driverUtil.getDriverAndSetUrl(urlTest);
            _webDriver.Navigate().GoToUrl(urlTest);
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("dashboard.monitor@v9.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // The wait succeeds only when document.readyState is complete and no kc-login element
            // remains, for up to 60 s. A timeout throws out of the test, so DashBoardReady is
            // never reached.
            bool pageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (pageReady)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Logging and health checks run in finally, so they happen after success or a timeout.
        /// Only TestResult carries the result.
        /// </summary>
        public void DashBoardReady()
        {
            string dashboardurl = "https://v9.example/v9/AnalyticWorkspace/DashboardViewer?dashboardId=20656";
            Console.WriteLine(dashboardurl);
            // Navigates within the session the login just authenticated, so this must follow the
            // login steps above.
            _webDriver = driverUtil.getDriverAndSetUrl(dashboardurl);
            _webDriver.Navigate().GoToUrl(dashboardurl);
            // Measured after GoToUrl returns, so Duration leaves out the navigation and counts
            // only the waits below.
            var startTime = DateTime.Now;
            bool isDashboardReady = false;

            try
            {
                var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                // Each poll runs jQuery.active == 0 in the page and passes once no jQuery request
                // is in flight. After 60 s a timeout is handled by the outer catch.
                bool isJqueryReady = wait.Until(driver =>
                {
                    string javascript = "return jQuery.active == 0";
                    bool jQueryActive = (bool)((IJavaScriptExecutor)driver).ExecuteScript(javascript);
                    try
                    {
                        return jQueryActive;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                if (isJqueryReady)
                {
                    try
                    {
                        var wait1 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        // Second idle check, with a 30 s limit. Reaching the next lines is what
                        // marks the dashboard ready. A timeout here is caught just below, and
                        // isDashboardReady stays false.
                        bool isdashboardReady = wait1.Until(driver =>
                        {
                            string javascript = "return jQuery.active == 0";
                            bool isReady = (bool)((IJavaScriptExecutor)driver).ExecuteScript(javascript);
                            try
                            {
                                return isReady;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        isDashboardReady = true;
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
                // Only timeouts are caught. Other exceptions still run finally and then propagate,
                // skipping the asserts.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                var endTime = DateTime.Now;
                var loadtimeCalculate = endTime - startTime;
                string loadtime = String.Format("{0:0.00}", loadtimeCalculate.TotalSeconds);

                // A single metrics read that both the log entry and all five health-check records
                // draw on.
                var elapsedTime = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = elapsedTime;

                // Example: a wait of 3.004 s gives Duration 3.0. CompanyId is fixed, and
                // MethodName holds the dashboard URL.
                var testlogentry = new
                {
                    DateTime = DateTime.Now,
                    Url = dashboardurl,
                    WebsiteName = "[VelraTor] V9 Analytical Workspace Hourly Footfall",
                    MethodName = dashboardurl,
                    TestResult = isDashboardReady,
                    Duration = Math.Round(loadtimeCalculate.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = elapsedTime["LoadTime"],
                    TotalTransferredKB = elapsedTime["TotalTransferredKB"],
                    TotalResourcesKB = elapsedTime["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 Analytical Workspace Hourly Footfall"
                };

                pageTestResultLog.CreateLog(testlogentry);


                // Five records, all with the same Id, which differs from the one the demo test
                // sends. Each names a metric key in HealthCheckType and carries its value as text
                // in CurrentValue, with TotalValue empty.
                ServiceHealthCheckLog[] healthcheckList = new ServiceHealthCheckLog[] {
                   new ServiceHealthCheckLog
                {
                    Id = Guid.Parse("08dcff0f-407d-45c3-81f3-b897558dd289"),
                    CreatedUtcDateTime = DateTime.UtcNow,
                    HealthCheckType = "LoadTime",
                    CurrentValue = elapsedTime["LoadTime"].ToString(),
                    TotalValue =  ""
                },
                new ServiceHealthCheckLog
                {
                    Id = Guid.Parse("08dcff0f-407d-45c3-81f3-b897558dd289"),
                    CreatedUtcDateTime = DateTime.UtcNow,
                    HealthCheckType = "TotalTransferredKB",
                    CurrentValue = elapsedTime["TotalTransferredKB"].ToString(),
                    TotalValue =  ""
                },
                new ServiceHealthCheckLog
                {
                    Id = Guid.Parse("08dcff0f-407d-45c3-81f3-b897558dd289"),
                    CreatedUtcDateTime = DateTime.UtcNow,
                    HealthCheckType = "TotalResourcesKB",
                    CurrentValue = elapsedTime["TotalResourcesKB"].ToString(),
                    TotalValue =  ""
                },
                new ServiceHealthCheckLog
                {
                    Id = Guid.Parse("08dcff0f-407d-45c3-81f3-b897558dd289"),
                    CreatedUtcDateTime = DateTime.UtcNow,
                    HealthCheckType = "DOMContentLoadedTime",
                    CurrentValue = elapsedTime["DOMContentLoadedTime"].ToString(),
                    TotalValue =  ""
                },
                new ServiceHealthCheckLog
                {
                    Id = Guid.Parse("08dcff0f-407d-45c3-81f3-b897558dd289"),
                    CreatedUtcDateTime = DateTime.UtcNow,
                    HealthCheckType = "TotalRequests",
                    CurrentValue = elapsedTime["TotalRequests"].ToString(),
                    TotalValue =  ""
                },
                 };

                // Sends the records in order, blocking on each. If one call fails, Wait throws an
                // AggregateException, the remaining records are not sent and the asserts are not
                // reached.
                foreach (var healthCheckLog in healthcheckList)
                {
                    Utility.CallApi(healthCheckLog).Wait();
                }
            }

            // Both asserts throw to end the test. By this point the log entry and health checks
            // have already been sent.
            if (isDashboardReady)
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
            driverUtil.Close();
        }
    }
}
