/*
 * Signs in to the portal through a browser and checks that an integration definitions page
 * finishes its jQuery requests. It then logs the timing, page metrics and pass flag, and posts the
 * metrics as service health checks. NUnit calls start_Browser first. CorrectLoginCredential logs
 * in, waits for the dashboard viewer URL and calls DashBoardReady, which navigates, waits, writes
 * one page test row, sends five health check records in turn and asserts. close_Browser runs last.
 * Logging and health checks sit in finally, so they run whether the waits succeed or time out.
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
    public class LorlaDor_Retail_Queue_Management_Integration_Definition
    {
        /// <summary>
        /// Created in the constructor. Each DashBoardReady run adds one row through it.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// Each fixture instance gets its own SeleniumBase. It holds the browser from SetUp through
        /// TearDown and keeps the last performance metrics read.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();
        public LorlaDor_Retail_Queue_Management_Integration_Definition()
        {
            this.pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// NUnit calls this before each test, so the login step always finds an open browser.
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
            // Fails the test before any credentials are typed if the start page title lacks V9.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("demo.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Login counts as done once the URL contains /v9/dashboard/Viewer within 60 s.
            // Otherwise Until throws WebDriverTimeoutException and the test errors without
            // reaching DashBoardReady.
            var Waiting = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => d.Url.Contains("/v9/dashboard/Viewer"));
            if (Waiting == true)
            {
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            string URLExpected = "https://v9.portal.example/v9/Apps/RetailQueueManagement/IntegrationDefinitions";

            Console.WriteLine(URLExpected);

            _webDriver = driverUtil.getDriverAndSetUrl(URLExpected);
            _webDriver.Navigate().GoToUrl(URLExpected);

            // The clock starts after GoToUrl returns, so Duration covers only the idle waits, not
            // the initial navigation.
            var startTime = DateTime.Now;
            bool IsLoaded = false;
            try
            {
                // Waits up to 60 s for jQuery.active to reach 0, meaning no jQuery AJAX calls are
                // in flight. A timeout lands in the outer catch with IsLoaded still false.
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
                        // Repeats the idle check with a 30 s limit. A timeout here is caught by
                        // the inner handler, so the page counts as not loaded.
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
                        // Set only after both waits have passed. A timeout leaves it false for the
                        // logged TestResult.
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

                // Read in finally, after the waits end either way. The same metric set feeds both
                // the page test row and the health check records.
                var Rs_MetricData = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = Rs_MetricData;
                //Save to Page Test Results

                var Rs_PageTests = new
                {
                    DateTime = DateTime.Now,
                    Url = URLExpected,
                    WebsiteName = "[LorlaDor] Retail Queue Management Integration Definition",
                    MethodName = URLExpected,
                    TestResult = IsLoaded,
                    Duration = Math.Round(respondTime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = Rs_MetricData["LoadTime"],
                    TotalTransferredKB = Rs_MetricData["TotalTransferredKB"],
                    TotalResourcesKB = Rs_MetricData["TotalResourcesKB"],
                    WidgetName = "[LorlaDor] Retail Queue Management Integration Definition"
                };

                // TestResult is captured here, as the waits left the flag.
                pageTestResultLog.CreateLog(Rs_PageTests);

                //to V9 Service Health Check
                List<ServiceHealthCheckLog> serviceHealthCheckLogs = new List<ServiceHealthCheckLog>
                { new ServiceHealthCheckLog { Id = Guid.Parse("08ddda4f-94cd-48c9-89f3-f358d9445844"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "LoadTime", CurrentValue = Rs_MetricData["LoadTime"].ToString(), TotalValue = "" },
                  new ServiceHealthCheckLog { Id = Guid.Parse("08ddda4f-94cd-48c9-89f3-f358d9445844"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "TotalTransferredKB", CurrentValue = Rs_MetricData["TotalTransferredKB"].ToString(), TotalValue = "" },
                 new ServiceHealthCheckLog { Id = Guid.Parse("08ddda4f-94cd-48c9-89f3-f358d9445844"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "TotalResourcesKB", CurrentValue = Rs_MetricData["TotalResourcesKB"].ToString(), TotalValue = "" },
                 new ServiceHealthCheckLog { Id = Guid.Parse("08ddda4f-94cd-48c9-89f3-f358d9445844"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "DOMContentLoadedTime", CurrentValue = Rs_MetricData["DOMContentLoadedTime"].ToString(), TotalValue = "" },
                 new ServiceHealthCheckLog { Id = Guid.Parse("08ddda4f-94cd-48c9-89f3-f358d9445844"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "TotalRequests", CurrentValue = Rs_MetricData["TotalRequests"].ToString(), TotalValue = "" },
                 };
                // Call the API
                foreach (var serviceHealthCheckLog in serviceHealthCheckLogs)
                {
                    // The five records share one Id and differ only by HealthCheckType, each
                    // carrying its metric as a string with an empty TotalValue. Wait blocks until
                    // each call completes, so they go out in list order. A failed call throws from
                    // Wait, which leaves finally and skips the assertion below.
                    Utility.CallApi(serviceHealthCheckLog).Wait();
                }

            }

            // Asserted only after logging and the health check calls have finished, so both run
            // even when the load failed.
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
        /// NUnit runs this after every test, failed ones included, so the browser is always closed.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
