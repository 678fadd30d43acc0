/*
 * Logs in, then loads the WiFi data tuning page and passes only if its jQuery request count
 * reaches zero within both wait limits. NUnit calls start_Browser, then CorrectLoginCredential,
 * then close_Browser, and all three share driverUtil. The test moves on to DashBoardReady once the
 * URL reaches the dashboard viewer path after submit. DashBoardReady always sends a timed result
 * log and five metric health-check posts, then ends with the NUnit pass or fail.
 */
using NUnit.Framework;
using OpenQA.Selenium;
using System;
using System.Collections.Generic;
using System.Linq;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Support.UI;
using Selenium.Helper;
using Selenium.Controller;
using Selenium.Databases.PageTest;
using OpenQA.Selenium.DevTools;
using OpenQA.Selenium.Support.Extensions;

namespace Selenium.V9DashboardWidget
{
    /// <summary>
    /// All hooks read and write this instance's fields, so one driverUtil serves the whole browser
    /// lifetime.
    /// </summary>
    public class VelraTor_V9_Apps_WifiData_DataTuning
    {
        /// <summary>
        /// Set in the constructor and given the result record near the end of DashBoardReady.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// Created with the instance, so it is ready when start_Browser runs. It also provides the
        /// driver, the metrics and the browser close.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();

        public VelraTor_V9_Apps_WifiData_DataTuning()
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
            string urlTest = "https://v9.fensatix.com";
            _webDriver = driverUtil.getDriverAndSetUrl(urlTest);
            _webDriver.Navigate().GoToUrl(urlTest);
            // The test stops here if the title lacks "V9", so the form is never filled.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("qa.tester@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Waits up to 60 seconds for the URL to contain the viewer path. If it never does,
            // WebDriverTimeoutException propagates out of the test and DashBoardReady is skipped.
            bool pageLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => d.Url.Contains("/v9/dashboard/Viewer"));
            if (pageLoaded)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Runs inside the session that CorrectLoginCredential signed in.
        /// </summary>
        public void DashBoardReady()
        {
            string urlTest = "https://v9.fensatix.com/v9/Apps/WiFiData/DataTuning";
            System.Console.WriteLine(urlTest);
            _webDriver = driverUtil.getDriverAndSetUrl(urlTest);
            _webDriver.Navigate().GoToUrl(urlTest);
            // The timer starts after GoToUrl returns, so Duration leaves out the initial
            // navigation.
            DateTime startScript = DateTime.Now;
            // Only the path where both waits finish sets this to true. Every timeout or exception
            // leaves it false.
            bool testResult = false;
            // Only timeouts are caught. Any other error still sends metrics through finally, then
            // propagates without reaching the asserts.
            try
            {
                // Wait for a maximum of 60 seconds until the JQuery is equal to 0
                bool waitResult = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                    .Until(driver => (bool)((IJavaScriptExecutor)driver).ExecuteScript("return jQuery.active == 0"));
                // If the wait returns true, the page has finished loading
                if (waitResult)
                {
                    try
                    {
                        // Wait for a further 30 seconds until the JQuery is equal to 0 
                        var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        // Same check a second time: it returns at the first poll if jQuery is
                        // still idle, or waits up to 30 seconds for newly started requests.
                        wait.Until(driver => (bool)((IJavaScriptExecutor)driver).ExecuteScript("return jQuery.active == 0"));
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
                // The finally block runs on timeouts too, so metrics are sent in every case.
                // Example: 61.239 seconds is logged as Duration 61.24.
                TimeSpan loadTime = DateTime.Now - startScript;
                var length = $"{loadTime.TotalSeconds:0.00}";
                // This fetch happens after loadTime was taken, so it is not part of Duration. If
                // any of the five keys read below is missing, the indexer throws
                // KeyNotFoundException and the asserts are skipped.
                Dictionary<string, object> perfMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = perfMetrics;
                // Fills Url and MethodName with the same address and WebsiteName and WidgetName
                // with the same label, and copies three metrics alongside the rounded Duration.
                object log = new
                {
                    DateTime = DateTime.Now,
                    Url = urlTest,
                    WebsiteName = "[VelraTor] Apps Wifi Data Data Tuning",
                    MethodName = urlTest,
                    TestResult = testResult,
                    Duration = Math.Round(loadTime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = perfMetrics["LoadTime"],
                    TotalTransferredKB = perfMetrics["TotalTransferredKB"],
                    TotalResourcesKB = perfMetrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] Apps Wifi Data Data Tuning"
                };

                //HEALTH CHECK API
                pageTestResultLog.CreateLog(log);
                // Five entries that share one Id. Each holds one metric's ToString text with an
                // empty TotalValue and its own UTC timestamp.
                ServiceHealthCheckLog[] logs = new ServiceHealthCheckLog[]
                {
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcf7cf-8e11-4d72-84d9-d97e826d5025"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue = perfMetrics["LoadTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcf7cf-8e11-4d72-84d9-d97e826d5025"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = perfMetrics["TotalTransferredKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcf7cf-8e11-4d72-84d9-d97e826d5025"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = perfMetrics["TotalResourcesKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcf7cf-8e11-4d72-84d9-d97e826d5025"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = perfMetrics["DOMContentLoadedTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcf7cf-8e11-4d72-84d9-d97e826d5025"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = perfMetrics["TotalRequests"].ToString(),
                        TotalValue = ""
                    }
                };

                foreach (ServiceHealthCheckLog serviceHealthCheckLog in logs)
                {
                    // Blocking on each call keeps the posts in order. A faulted call throws
                    // AggregateException here, which leaves later entries unsent and the asserts
                    // unreached.
                    Utility.CallApi(serviceHealthCheckLog).Wait();
                }
                //HEALTH CHECK API
            }

            // Use NUnit's Assert to determine the result
            if (testResult)
            {
                // Both asserts throw to end the test, so this is the final step.
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        /// <summary>
        /// Runs after the test on pass or fail, closing the browser that start_Browser opened.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
