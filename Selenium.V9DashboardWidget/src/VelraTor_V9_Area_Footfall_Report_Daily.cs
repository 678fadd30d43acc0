/*
 * Logs into the V9 portal, opens one report viewer page, and checks that its jQuery requests
 * finish in time, recording timing and browser metrics either way. NUnit's setup and teardown open
 * and close the browser through the same SeleniumBase helper that the test uses. After submitting
 * the login form, the test waits until the URL contains the dashboard path and then calls
 * DashBoardReady. DashBoardReady waits twice for jQuery to go idle and marks success only when
 * both waits pass. Its finally block writes a page-test log row and five health-check entries
 * before the final assertion.
 */
using System;
using System.Collections.Generic;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Selenium.Helper;
using SeleniumExtras.WaitHelpers;
using Selenium.Databases.PageTest;
using Selenium.Controller;
using System.Linq;

namespace Selenium.V9DashboardWidget
{
    public class VelraTor_V9_Area_Footfall_Report_Daily
    {
        /// <summary>
        /// Result logger, built in the constructor and used once per run in DashBoardReady.
        /// </summary>
        PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Shared browser helper used by setup, both test steps and teardown, so they all act on
        /// one browser.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();
        /// <summary>
        /// Replaced from driverUtil before each navigation.
        /// </summary>
        private IWebDriver _webDriver;
        public VelraTor_V9_Area_Footfall_Report_Daily()
        {
            pageTestResultLog = new PageTestResultLog();
        }
        /// <summary>
        /// NUnit calls this before each test so a browser exists for the login.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// The report check only happens at the end of this method, once login has redirected to
        /// the dashboard.
        /// </summary>
        [Test]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // Fails the test at once if the landing page title does not contain V9.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("demo.user2@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD_2>");
            // Submits the form around the login button, carrying the values typed above.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Wait for the dashboard to load 
            bool isFound = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => d.Url.Contains("/v9/dashboard"));
            // Reaching this line means the URL gained /v9/dashboard within 60 seconds. If it never
            // does, Until throws WebDriverTimeoutException instead of returning false, so
            // DashBoardReady is skipped.
            if (isFound)
            {
                DashBoardReady();
            }
        }
        /// <summary>
        /// Goes straight to a report URL, so it needs the session opened by CorrectLoginCredential.
        /// </summary>
        public void DashBoardReady()
        {


            string reportUrl = "https://v9.portal.example/v9/report/viewer?reportid=10225t";

            Console.WriteLine(reportUrl);
            // The report URL is handed to driverUtil before the explicit GoToUrl, as in the login
            // step.
            _webDriver = driverUtil.getDriverAndSetUrl(reportUrl);
            _webDriver.Navigate().GoToUrl(reportUrl);
            // Captured after navigation returns, so Duration measures only the waits that follow.
            DateTime beforeTime = DateTime.Now;
            // Becomes true only after both waits finish; both the finally logging and the closing
            // assertion depend on it.
            bool isSuccess = false;
            try
            {
                // Polls up to 60 seconds for zero active jQuery requests; on timeout the outer
                // catch runs and isSuccess remains false.
                bool isPageReadyElement = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
                {
                    var script = "return jQuery.active == 0";
                    // The script's value is cast directly to bool, which works when jQuery is
                    // defined and the comparison yields true or false.
                    bool isDataLoaded = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                    try
                    {
                        return isDataLoaded;

                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });


                if (isPageReadyElement)
                {
                    try
                    {
                        // Same jQuery condition again under a separate 30-second limit; a timeout
                        // is caught below without setting isSuccess.
                        var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            var script = "return jQuery.active == 0";
                            bool isPageReadyElement = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return isPageReadyElement;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        isSuccess = true;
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
                // Handles a timeout of the first wait; finally still executes, so the run is
                // logged as failed.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // As an example, 21.987 seconds of waiting would be logged as 21.99 after the
                // rounding below.
                var loadDuration = DateTime.Now - beforeTime;

                // Get Performance Metrics
                Dictionary<string, object> performanceMetrics = driverUtil.GetPerformanceMetrics();
                // Used for driverUtil, the log row and the health-check list; any missing key
                // makes the indexers throw KeyNotFoundException.
                driverUtil.PerformanceMetrics = performanceMetrics;

                // WebsiteName and WidgetName share one label, and MethodName is the report URL.
                var objLog = new
                {
                    DateTime = DateTime.Now,
                    Url = reportUrl,
                    WebsiteName = "[VelraTor] V9 Area Footfall Report (Daily)",
                    MethodName = reportUrl,
                    TestResult = isSuccess,
                    Duration = Math.Round(loadDuration.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 Area Footfall Report (Daily)",

                };

                // Executes on every run, successful or not, because it is inside finally.
                pageTestResultLog.CreateLog(objLog);

                //Performance Metrics to ServiceHealthCheckLog
                List<ServiceHealthCheckLog> serviceHealthCheckLogs = new List<ServiceHealthCheckLog> { new ServiceHealthCheckLog { Id = new Guid("08dce73e-22eb-4074-8916-c120ada4dc4b"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "LoadTime", CurrentValue = performanceMetrics["LoadTime"].ToString(), TotalValue = "" }
                    , new ServiceHealthCheckLog { Id = new Guid("08dce73e-22eb-4074-8916-c120ada4dc4b"),CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "TotalTransferredKB", CurrentValue = performanceMetrics["TotalTransferredKB"].ToString(), TotalValue = "" },
                    new ServiceHealthCheckLog { Id = new Guid("08dce73e-22eb-4074-8916-c120ada4dc4b"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "TotalResourcesKB", CurrentValue = performanceMetrics["TotalResourcesKB"].ToString(), TotalValue = "" },
                     new ServiceHealthCheckLog { Id = new Guid("08dce73e-22eb-4074-8916-c120ada4dc4b"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "DOMContentLoadedTime", CurrentValue = performanceMetrics["DOMContentLoadedTime"].ToString(), TotalValue = "" },
                     new ServiceHealthCheckLog { Id = new Guid("08dce73e-22eb-4074-8916-c120ada4dc4b"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "TotalRequests", CurrentValue = performanceMetrics["TotalRequests"].ToString(), TotalValue = "" }

                };

                // Every entry carries the same Id and a different HealthCheckType; values are the
                // metrics' ToString output with an empty TotalValue.
                foreach (var serviceHealth in serviceHealthCheckLogs)
                {
                    // Each call is awaited synchronously, so the five entries go out in list
                    // order; a failed call throws an AggregateException here.
                    Helper.Utility.CallApi(serviceHealth).Wait();
                }
            }

            // The verdict comes after all logging, and both Assert calls end the test by throwing
            // NUnit result exceptions.
            if (isSuccess)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }
        /// <summary>
        /// Runs after each test, failed ones too, closing the browser through driverUtil.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
