/*
 * Logs in to the portal in a browser and checks that a rule definitions page finishes its jQuery
 * requests. The timing, metrics and result are recorded both as a page test row and as service
 * health checks. start_Browser runs first under NUnit. CorrectLoginCredential logs in and, once
 * the dashboard viewer URL appears, calls DashBoardReady. DashBoardReady waits for jQuery to go
 * idle twice, then in finally logs one row and sends five health check records before asserting.
 * close_Browser runs after every test.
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
    public class LorlaDor_Retail_Queue_Management_Rule_Definition
    {
        /// <summary>
        /// Set in the constructor. DashBoardReady writes exactly one row through it per run.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// Per-instance SeleniumBase that keeps the browser open from SetUp to TearDown and stores
        /// the last metrics read.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();
        public LorlaDor_Retail_Queue_Management_Rule_Definition()
        {
            this.pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// NUnit runs this before each test, so the browser exists before CorrectLoginCredential
        /// starts.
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
            // Stops the test early if the start page title does not contain V9.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("demo.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Up to 60 s for the URL to contain /v9/dashboard/Viewer after submitting. If it never
            // does, Until throws and the test errors before DashBoardReady.
            var Waiting = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => d.Url.Contains("/v9/dashboard/Viewer"));
            if (Waiting == true)
            {
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            string URLExpected = "https://v9.portal.example/v9/Apps/RetailQueueManagement/RuleDefinitions";

            Console.WriteLine(URLExpected);

            _webDriver = driverUtil.getDriverAndSetUrl(URLExpected);
            _webDriver.Navigate().GoToUrl(URLExpected);

            // Taken after GoToUrl returns, so Duration measures only the idle waits.
            var startTime = DateTime.Now;
            bool IsLoaded = false;
            try
            {
                // Polls up to 60 s until jQuery has no active AJAX requests. A timeout is caught
                // by the outer handler with IsLoaded still false.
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
                        // A further idle check of up to 30 s. Both checks must pass for IsLoaded
                        // to become true, and this one's timeout is caught below.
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
                        // True only when both waits succeed. A timeout leaves it false for the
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

                // Taken in finally after the waits, whatever their outcome. These values go into
                // the log row and the health check records alike.
                var Rs_MetricData = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = Rs_MetricData;
                //Save to Page Test Results

                var Rs_PageTests = new
                {
                    DateTime = DateTime.Now,
                    Url = URLExpected,
                    WebsiteName = "[LorlaDor] Retail Queue Management Rule Definition",
                    MethodName = URLExpected,
                    TestResult = IsLoaded,
                    Duration = Math.Round(respondTime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = Rs_MetricData["LoadTime"],
                    TotalTransferredKB = Rs_MetricData["TotalTransferredKB"],
                    TotalResourcesKB = Rs_MetricData["TotalResourcesKB"],
                    WidgetName = "[LorlaDor] Retail Queue Management Rule Definition"
                };

                // The log row takes TestResult from the waits.
                pageTestResultLog.CreateLog(Rs_PageTests);

                //to V9 Service Health Check
                List<ServiceHealthCheckLog> serviceHealthCheckLogs = new List<ServiceHealthCheckLog>
                { new ServiceHealthCheckLog { Id = Guid.Parse("08ddda4e-fa6f-4f50-837b-bb32659721de"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "LoadTime", CurrentValue = Rs_MetricData["LoadTime"].ToString(), TotalValue = "" },
                  new ServiceHealthCheckLog { Id = Guid.Parse("08ddda4e-fa6f-4f50-837b-bb32659721de"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "TotalTransferredKB", CurrentValue = Rs_MetricData["TotalTransferredKB"].ToString(), TotalValue = "" },
                 new ServiceHealthCheckLog { Id = Guid.Parse("08ddda4e-fa6f-4f50-837b-bb32659721de"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "TotalResourcesKB", CurrentValue = Rs_MetricData["TotalResourcesKB"].ToString(), TotalValue = "" },
                 new ServiceHealthCheckLog { Id = Guid.Parse("08ddda4e-fa6f-4f50-837b-bb32659721de"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "DOMContentLoadedTime", CurrentValue = Rs_MetricData["DOMContentLoadedTime"].ToString(), TotalValue = "" },
                 new ServiceHealthCheckLog { Id = Guid.Parse("08ddda4e-fa6f-4f50-837b-bb32659721de"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "TotalRequests", CurrentValue = Rs_MetricData["TotalRequests"].ToString(), TotalValue = "" },
                 };
                // Call the API
                foreach (var serviceHealthCheckLog in serviceHealthCheckLogs)
                {
                    // The five records use one shared Id, one HealthCheckType each and the
                    // matching metric as a string, with TotalValue empty. Wait sends them one at a
                    // time in list order. A failure throws out of finally and skips the assertion.
                    Utility.CallApi(serviceHealthCheckLog).Wait();
                }

            }

            // Decided after all logging, so every run leaves a record. Assert.Pass and Assert.Fail
            // end the test by throwing.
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
        /// NUnit runs this after each test, including failures, so the browser opened in SetUp is
        /// closed.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
