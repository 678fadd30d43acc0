/*
 * Checks that the WiFi company configuration page finishes its jQuery requests after a login, and
 * reports timing and browser metrics either way. The NUnit order is start_Browser,
 * CorrectLoginCredential, close_Browser. The login step calls DashBoardReady only once the URL
 * shows the dashboard viewer. DashBoardReady ends by posting a result log and five health-check
 * entries, then turns testResult into a pass or fail.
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
    /// The setup, test and teardown methods work through the same fields, so browser start, use and
    /// close all go through one driverUtil.
    /// </summary>
    public class VelraTor_V9_Apps_WifiData_CompanyConfigurations
    {
        /// <summary>
        /// Built in the constructor and used once in DashBoardReady to store the result record.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// Created with the instance. It provides the browser start and close, the driver, and the
        /// performance metrics.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();

        public VelraTor_V9_Apps_WifiData_CompanyConfigurations()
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
            // Fails the test immediately if the landing page title lacks "V9", before the
            // credentials are entered.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("qa.tester@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Polls the current URL until the viewer path appears after submit. A timeout throws
            // WebDriverTimeoutException, which this method does not catch, so the page check below
            // never runs.
            bool pageLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => d.Url.Contains("/v9/dashboard/Viewer"));
            if (pageLoaded)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Depends on the signed-in browser session left by CorrectLoginCredential.
        /// </summary>
        public void DashBoardReady()
        {
            string urlTest = "https://v9.fensatix.com/v9/Apps/WiFiData/CompanyConfigurations";
            System.Console.WriteLine(urlTest);
            _webDriver = driverUtil.getDriverAndSetUrl(urlTest);
            _webDriver.Navigate().GoToUrl(urlTest);
            // Timing starts after GoToUrl returns, so the navigation itself is not included in
            // Duration.
            DateTime startScript = DateTime.Now;
            // Decides the final outcome, and only the branch where both waits finish sets it to
            // true.
            bool testResult = false;
            // Only WebDriverTimeoutException is caught. Any other failure runs the finally block
            // and then propagates, skipping the asserts.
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
                        // Polls the same condition again, so it returns at once if jQuery is still
                        // idle, or allows up to 30 seconds for requests that began after the first
                        // wait.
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
                // The finally block runs on timeout as well, so metrics are always posted.
                // Example: 30.456 seconds is logged as Duration 30.46.
                TimeSpan loadTime = DateTime.Now - startScript;
                var length = $"{loadTime.TotalSeconds:0.00}";
                // Duration was fixed just above, so this fetch and the API posts are not timed.
                // The five keys used below must exist, or the indexer throws KeyNotFoundException
                // and the asserts are never reached.
                Dictionary<string, object> perfMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = perfMetrics;
                // The address goes into both Url and MethodName, the label into both WebsiteName
                // and WidgetName, and LoadTime plus the two KB totals come from the metrics
                // dictionary.
                object log = new
                {
                    DateTime = DateTime.Now,
                    Url = urlTest,
                    WebsiteName = "[VelraTor] Apps Wifi Data App Company Configuration",
                    MethodName = urlTest,
                    TestResult = testResult,
                    Duration = Math.Round(loadTime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = perfMetrics["LoadTime"],
                    TotalTransferredKB = perfMetrics["TotalTransferredKB"],
                    TotalResourcesKB = perfMetrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] Apps Wifi Data App Company Configuration"
                };

                //HEALTH CHECK API
                pageTestResultLog.CreateLog(log);
                // One entry per metric under a single shared Id, with the value stored as text and
                // TotalValue left empty. Each timestamp is taken as its entry is built.
                ServiceHealthCheckLog[] logs = new ServiceHealthCheckLog[]
                {
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08ddda25-737d-4cfb-8fff-6f14bdb9884e"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue = perfMetrics["LoadTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08ddda25-737d-4cfb-8fff-6f14bdb9884e"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = perfMetrics["TotalTransferredKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08ddda25-737d-4cfb-8fff-6f14bdb9884e"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = perfMetrics["TotalResourcesKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08ddda25-737d-4cfb-8fff-6f14bdb9884e"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = perfMetrics["DOMContentLoadedTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08ddda25-737d-4cfb-8fff-6f14bdb9884e"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = perfMetrics["TotalRequests"].ToString(),
                        TotalValue = ""
                    }
                };

                foreach (ServiceHealthCheckLog serviceHealthCheckLog in logs)
                {
                    // Posts run one at a time because Wait blocks on each. A faulted call throws
                    // AggregateException, which stops later posts and skips the asserts.
                    Utility.CallApi(serviceHealthCheckLog).Wait();
                }
                //HEALTH CHECK API
            }

            // Use NUnit's Assert to determine the result
            if (testResult)
            {
                // Assert.Pass and Assert.Fail both throw to end the test, so the method stops
                // here.
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        /// <summary>
        /// NUnit runs this after the test, whether it passed or failed, so the browser is always
        /// closed.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
