/*
 * Runs one NUnit test that signs in through the login form, then opens a single analytics
 * dashboard page and waits for its jQuery requests to settle. start_Browser runs before the test
 * and close_Browser after it, and the shared driverUtil helper supplies the driver, the
 * performance metrics and the browser shutdown. CorrectLoginCredential must run first, because
 * DashBoardReady relies on the session it creates and on the _webDriver field it sets. Whatever
 * the wait outcome, DashBoardReady writes a result log and posts five health-check entries before
 * turning testResult into an NUnit pass or fail.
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
    /// The setup, test and teardown methods all work on this instance's fields, so they share one
    /// driverUtil and one browser.
    /// </summary>
    public class VelraTor_V9_Analytical_Workspace_Turn_In_Rate
    {
        /// <summary>
        /// Built once in the constructor and later given the anonymous result object from
        /// DashBoardReady.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// Initialized with the instance, so start_Browser can use it before any test code runs.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();

        public VelraTor_V9_Analytical_Workspace_Turn_In_Rate()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// NUnit runs this before each test, so a browser exists before the login steps start.
        /// </summary>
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
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("qa.tester@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Until keeps polling until the document reports complete and the login button is
            // gone, which shows the form has left the page. On timeout it throws
            // WebDriverTimeoutException, which is not caught here, so DashBoardReady is not
            // reached.
            bool pageLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (pageLoaded)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Called at the end of CorrectLoginCredential and works on the signed-in session that
        /// login left in the shared driver.
        /// </summary>
        public void DashBoardReady()
        {
            string urlTest = "https://v9.fensatix.com/v9/AnalyticWorkspace/DashboardViewer?dashboardId=20479";
            System.Console.WriteLine(urlTest);
            _webDriver = driverUtil.getDriverAndSetUrl(urlTest);
            _webDriver.Navigate().GoToUrl(urlTest);
            // The timer starts only after GoToUrl returns, so Duration measures the jQuery
            // wait and the metric collection, not the first navigation.
            DateTime startScript = DateTime.Now;
            // Stays false unless the second jQuery wait completes, and it alone decides the final
            // pass or fail.
            bool testResult = false;
            // Only WebDriverTimeoutException is caught. Any other exception from the script calls
            // still runs the finally block, then leaves the method before the asserts.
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
                        // This checks the same condition again, so it returns on its first poll if
                        // no new jQuery request began after the first wait ended.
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
                // The finally block runs after a timeout too, so a failed run still sends metrics.
                // Example: a 12.3456-second run is logged as Duration 12.35.
                TimeSpan loadTime = DateTime.Now - startScript;
                var length = $"{loadTime.TotalSeconds:0.00}";
                // loadTime is taken just above, before this fetch, so neither the metric fetch nor
                // the API posts count toward Duration. The dictionary must hold all five keys read
                // below. A missing key makes the indexer throw KeyNotFoundException, which
                // replaces any earlier outcome and skips the asserts.
                Dictionary<string, object> perfMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = perfMetrics;
                // Url and MethodName both carry the dashboard address, and WebsiteName and
                // WidgetName carry the same label. Duration is the rounded wait time, while
                // LoadTime and the two KB figures come straight from the browser metrics.
                object log = new
                {
                    DateTime = DateTime.Now,
                    Url = urlTest,
                    WebsiteName = "[VelraTor] V9 Analytical Workspace Turn In Rate",
                    MethodName = urlTest,
                    TestResult = testResult,
                    Duration = Math.Round(loadTime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = perfMetrics["LoadTime"],
                    TotalTransferredKB = perfMetrics["TotalTransferredKB"],
                    TotalResourcesKB = perfMetrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 Analytical Workspace Turn In Rate"
                };

                //HEALTH CHECK API
                pageTestResultLog.CreateLog(log);
                // One entry per metric, all with the same Id. CreatedUtcDateTime is read
                // separately for each entry, so the timestamps can differ slightly. CurrentValue
                // is the metric's ToString form, and TotalValue is left empty.
                ServiceHealthCheckLog[] logs = new ServiceHealthCheckLog[]
                {
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcff0f-de66-4a5a-8f10-399451dbbe94"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue = perfMetrics["LoadTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcff0f-de66-4a5a-8f10-399451dbbe94"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = perfMetrics["TotalTransferredKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcff0f-de66-4a5a-8f10-399451dbbe94"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = perfMetrics["TotalResourcesKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcff0f-de66-4a5a-8f10-399451dbbe94"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = perfMetrics["DOMContentLoadedTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcff0f-de66-4a5a-8f10-399451dbbe94"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = perfMetrics["TotalRequests"].ToString(),
                        TotalValue = ""
                    }
                };

                foreach (ServiceHealthCheckLog serviceHealthCheckLog in logs)
                {
                    // Each call is blocked on with Wait before the next starts, so entries go out
                    // in array order. A faulted call throws AggregateException here, which stops
                    // the remaining posts and skips the asserts.
                    Utility.CallApi(serviceHealthCheckLog).Wait();
                }

                //HEALTH CHECK API
            }

            // Use NUnit's Assert to determine the result
            if (testResult)
            {
                // Assert.Pass and Assert.Fail both end the test by throwing, so nothing after them
                // runs.
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        /// <summary>
        /// NUnit calls this after the test even when it failed, so the browser is closed on both
        /// outcomes.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
