/*
 * Drives a browser login to the portal, then checks that a live queue monitoring page settles with
 * no jQuery requests pending. NUnit opens the browser in start_Browser. CorrectLoginCredential
 * submits the login form and waits for the dashboard viewer URL before calling DashBoardReady.
 * DashBoardReady times the idle waits, logs one page test row, posts five health check records and
 * then asserts the outcome. Everything after the waits runs in finally, so metrics are sent even
 * on a timeout, and close_Browser ends each test.
 */
using Newtonsoft.Json;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Databases.PageTest;
using Selenium.Helper;
using System;
using System.Collections.Generic;

namespace Selenium.V9DashboardWidget
{
    public class LorlaDor_Retail_Queue_Management_LiveQueueMonitoring
    {
        /// <summary>
        /// One logger per fixture instance, set in the constructor and used once per DashBoardReady
        /// run.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// Holds the browser and the latest performance metrics for this fixture. Init_Browser and
        /// Close bracket every test.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();
        public LorlaDor_Retail_Queue_Management_LiveQueueMonitoring()
        {
            this.pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// NUnit calls this before each test so the login step has a browser to drive.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            this.driverUtil.Init_Browser();
        }

        [Test]
        public void CorrectLoginCredential()
        {
            string StartPage = "https://v9.portal.example";

            _webDriver = driverUtil.getDriverAndSetUrl(StartPage);
            _webDriver.Navigate().GoToUrl(StartPage);
            // A start page whose title lacks V9 fails the test here, before the login form is
            // touched.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("demo.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Treats login as successful once the browser lands on a URL containing
            // /v9/dashboard/Viewer within 60 s. A timeout throws WebDriverTimeoutException out of
            // the test, so DashBoardReady never runs.
            var Waiting = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => d.Url.Contains("/v9/dashboard/Viewer"));
            if (Waiting == true)
            {
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            string URLExpected = "https://v9.portal.example/v9/Apps/RetailQueueManagement/LiveQueueMonitoring";

            Console.WriteLine(URLExpected);

            _webDriver = driverUtil.getDriverAndSetUrl(URLExpected);
            _webDriver.Navigate().GoToUrl(URLExpected);

            // Timing starts after GoToUrl returns, so navigation time is not part of Duration.
            var startTime = DateTime.Now;
            bool IsLoaded = false;
            try
            {
                // First idle check, up to 60 s. The script returns true once jQuery has no active
                // requests. A timeout skips straight to the outer catch, leaving IsLoaded false.
                var pageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
                {
                    var script = "return jQuery.active == 0";
                    bool IsDone = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                    try
                    {
                        return IsDone;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });
                if (pageReady)
                {
                    try
                    {
                        // Second idle check with a 30 s limit. Only if it also passes is IsLoaded
                        // set, and its timeout is handled by the inner catch.
                        var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        var pageReady1 = wait.Until(driver =>
                        {
                            var script = "return jQuery.active == 0";
                            bool IsDone1 = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return IsDone1;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });


                        Console.WriteLine("Page Ready");
                        // Becomes true only when both waits succeed. The logged TestResult reflects
                        // this.
                        IsLoaded = true;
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
                var respondTime = DateTime.Now - startTime;
                string loadTime = string.Format("{0:0.00}", respondTime.TotalSeconds);

                // Metrics are gathered whether or not the waits succeeded, kept on driverUtil, and
                // used for both the log row and the health checks.
                var Rs_MetricData = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = Rs_MetricData;
                //Save to Page Test Results

                var Rs_PageTests = new
                {
                    DateTime = DateTime.Now,
                    Url = URLExpected,
                    WebsiteName = "[LorlaDor] Retail Queue Management Live Queue Monitoring",
                    MethodName = URLExpected,
                    TestResult = IsLoaded,
                    Duration = Math.Round(respondTime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = Rs_MetricData["LoadTime"],
                    TotalTransferredKB = Rs_MetricData["TotalTransferredKB"],
                    TotalResourcesKB = Rs_MetricData["TotalResourcesKB"],
                    WidgetName = "[LorlaDor] Retail Queue Management Live Queue Monitoring"
                };

                // TestResult is read at this point, before the flag is reassigned below.
                pageTestResultLog.CreateLog(Rs_PageTests);

                //to V9 Service Health Check
                List<ServiceHealthCheckLog> serviceHealthCheckLogs = new List<ServiceHealthCheckLog>
                { new ServiceHealthCheckLog { Id = Guid.Parse("08ddda4e-711b-40bd-8b80-6617211dd496"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "LoadTime", CurrentValue = Rs_MetricData["LoadTime"].ToString(), TotalValue = "" },
                  new ServiceHealthCheckLog { Id = Guid.Parse("08ddda4e-711b-40bd-8b80-6617211dd496"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "TotalTransferredKB", CurrentValue = Rs_MetricData["TotalTransferredKB"].ToString(), TotalValue = "" },
                 new ServiceHealthCheckLog { Id = Guid.Parse("08ddda4e-711b-40bd-8b80-6617211dd496"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "TotalResourcesKB", CurrentValue = Rs_MetricData["TotalResourcesKB"].ToString(), TotalValue = "" },
                 new ServiceHealthCheckLog { Id = Guid.Parse("08ddda4e-711b-40bd-8b80-6617211dd496"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "DOMContentLoadedTime", CurrentValue = Rs_MetricData["DOMContentLoadedTime"].ToString(), TotalValue = "" },
                 new ServiceHealthCheckLog { Id = Guid.Parse("08ddda4e-711b-40bd-8b80-6617211dd496"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "TotalRequests", CurrentValue = Rs_MetricData["TotalRequests"].ToString(), TotalValue = "" },
                 };
                // Call the API
                foreach (var serviceHealthCheckLog in serviceHealthCheckLogs)
                {
                    // Each of the five records carries the same Id, one HealthCheckType and its
                    // metric as text, with TotalValue left empty. Wait makes the calls strictly
                    // one after another. An exception from a call escapes finally and the
                    // assertion below is not reached.
                    Utility.CallApi(serviceHealthCheckLog).Wait();
                }

                // Copies back the TestResult stored in the log row, which holds the flag the waits
                // produced.
                IsLoaded = Rs_PageTests.TestResult;

            }

            // Assert.Pass and Assert.Fail throw to end the test, so they come last, after all
            // logging.
            if (IsLoaded)
            {
                Assert.Pass();

            }
            else
            {
                Assert.Fail();
                
            }
        }


        /// <summary>
        /// NUnit runs this after each test, passed or failed, and closes the browser.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
