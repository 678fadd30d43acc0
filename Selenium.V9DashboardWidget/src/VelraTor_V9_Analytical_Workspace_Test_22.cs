/*
 * Signs in to the portal through its login form, then opens the TrendAnalytics dashboard in the
 * same browser session and waits for jQuery AJAX activity to go idle. SetUp supplies a browser,
 * CorrectLoginCredential finishes the login and only then calls DashBoardReady. DashBoardReady
 * times the idle wait and reads performance metrics from the shared SeleniumBase helper. It then
 * writes one log entry, posts five health-check records and ends the test with Assert.Pass or
 * Assert.Fail, based on a readiness flag. TearDown closes the browser after each test.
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
    /// Same flow for the TrendAnalytics dashboard page, with its own health-check Id.
    /// </summary>
    public class VelraTor_V9_Analytical_Workspace_Test_22
    {
        /// <summary>
        /// Created in the constructor and used only in the finally block of DashBoardReady to write
        /// the log entry.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Reassigned by each getDriverAndSetUrl call, once for the login page and once for the
        /// dashboard.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// Owns the browser lifecycle: Init_Browser in SetUp, GetPerformanceMetrics during the test
        /// and Close in TearDown.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();

        public VelraTor_V9_Analytical_Workspace_Test_22()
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
            // Sign-in must come first, because the dashboard navigation relies on the session it
            // creates.
            var urlTest = "https://v9.example";
            _webDriver = driverUtil.getDriverAndSetUrl(urlTest);
            _webDriver.Navigate().GoToUrl(urlTest);
            // Assert.True throws on a title without V9, ending the test before the form is filled
            // or anything is logged.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("dashboard.monitor@v9.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            // The wait below treats the login button's disappearance, together with a complete
            // document, as a finished login.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // On a 60-second timeout this throws, and nothing is logged or sent for this run.
            bool pageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            // Until either returns true or throws, so a run that gets past the wait always reaches
            // DashBoardReady.
            if (pageReady)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// finally always logs and reports. TestResult and the test result record whether
        /// loading succeeded.
        /// </summary>
        public void DashBoardReady()
        {
            string dashboardurl = "https://v9.example/v9/dashboard/TrendAnalytics";
            Console.WriteLine(dashboardurl);
            _webDriver = driverUtil.getDriverAndSetUrl(dashboardurl);
            _webDriver.Navigate().GoToUrl(dashboardurl);
            // Measured from after GoToUrl returns, so page navigation time is not included.
            var startTime = DateTime.Now;
            // Stays false unless both idle waits finish, and it feeds both TestResult and the
            // final assertion.
            bool isDashboardReady = false;

            try
            {
                // Until calls the lambda repeatedly, every 500 milliseconds by default, until it
                // returns true or the 60 seconds run out.
                var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                // A page without jQuery makes the script throw, and this wait does not ignore that
                // exception.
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

                // Only true arrives here, because a timeout throws into the outer catch instead of
                // returning false.
                if (isJqueryReady)
                {
                    try
                    {
                        var wait1 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        // A second 30-second idle check whose result is not read.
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
                        // Set only after the second wait returns, so a timeout in either wait
                        // leaves it false.
                        isDashboardReady = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        // A timeout in the second wait is caught here, so the outer catch only
                        // sees timeouts from the first wait.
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
                var endTime = DateTime.Now;
                var loadtimeCalculate = endTime - startTime;
                // Example: an elapsed time of 7.006 seconds formats as 7.01.
                string loadtime = String.Format("{0:0.00}", loadtimeCalculate.TotalSeconds);

                // All five metric keys used below must be present, or the indexer throws inside
                // finally.
                var elapsedTime = driverUtil.GetPerformanceMetrics();
                // Keeps this run's metrics on the helper as well as in the local variable.
                driverUtil.PerformanceMetrics = elapsedTime;

                // The property names given here become the member names of the anonymous object
                // passed to CreateLog.
                var testlogentry = new
                {
                    DateTime = DateTime.Now,
                    Url = dashboardurl,
                    WebsiteName = "[VelraTor] V9 Analytical Workspace Test 22",
                    MethodName = dashboardurl,
                    TestResult = isDashboardReady,
                    Duration = Math.Round(loadtimeCalculate.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = elapsedTime["LoadTime"],
                    TotalTransferredKB = elapsedTime["TotalTransferredKB"],
                    TotalResourcesKB = elapsedTime["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 Analytical Workspace Test 22"
                };

                // Runs before the health checks, so a failing API call below cannot stop this
                // entry from being written.
                pageTestResultLog.CreateLog(testlogentry);


                // Five entries with one shared Id. HealthCheckType distinguishes them, and
                // TotalValue is empty.
                ServiceHealthCheckLog[] healthcheckList = new ServiceHealthCheckLog[] {
                   new ServiceHealthCheckLog
                {
                    // Guid.Parse throws FormatException on a malformed string. All five entries
                    // repeat this literal, and it must stay the same in each.
                    Id = Guid.Parse("08dcff10-0a84-4ca5-84e2-6777ccc750a7"),
                    CreatedUtcDateTime = DateTime.UtcNow,
                    HealthCheckType = "LoadTime",
                    CurrentValue = elapsedTime["LoadTime"].ToString(),
                    TotalValue =  ""
                },
                new ServiceHealthCheckLog
                {
                    Id = Guid.Parse("08dcff10-0a84-4ca5-84e2-6777ccc750a7"),
                    CreatedUtcDateTime = DateTime.UtcNow,
                    HealthCheckType = "TotalTransferredKB",
                    CurrentValue = elapsedTime["TotalTransferredKB"].ToString(),
                    TotalValue =  ""
                },
                new ServiceHealthCheckLog
                {
                    Id = Guid.Parse("08dcff10-0a84-4ca5-84e2-6777ccc750a7"),
                    CreatedUtcDateTime = DateTime.UtcNow,
                    HealthCheckType = "TotalResourcesKB",
                    CurrentValue = elapsedTime["TotalResourcesKB"].ToString(),
                    TotalValue =  ""
                },
                new ServiceHealthCheckLog
                {
                    Id = Guid.Parse("08dcff10-0a84-4ca5-84e2-6777ccc750a7"),
                    CreatedUtcDateTime = DateTime.UtcNow,
                    HealthCheckType = "DOMContentLoadedTime",
                    CurrentValue = elapsedTime["DOMContentLoadedTime"].ToString(),
                    TotalValue =  ""
                },
                new ServiceHealthCheckLog
                {
                    Id = Guid.Parse("08dcff10-0a84-4ca5-84e2-6777ccc750a7"),
                    CreatedUtcDateTime = DateTime.UtcNow,
                    HealthCheckType = "TotalRequests",
                    CurrentValue = elapsedTime["TotalRequests"].ToString(),
                    TotalValue =  ""
                },
                 };

                // Reached only if CreateLog and every metric lookup above succeeded.
                foreach (var healthCheckLog in healthcheckList)
                {
                    // Sent one by one and blocking. The first failure stops the rest and
                    // propagates as AggregateException.
                    Utility.CallApi(healthCheckLog).Wait();
                }
            }

            // Reached only when finally completes without throwing. An exception from finally
            // skips both assertions.
            if (isDashboardReady)
            {
                Assert.Pass();
            }
            else
            {
                // Assert.Fail throws and marks the test failed, even though the log entry and the
                // health checks were already sent.
                Assert.Fail();
            }
        }

        [TearDown]
        public void close_Browser()
        {
            // Runs even when an assertion throws, closing the browser opened in SetUp.
            driverUtil.Close();
        }
    }
}
