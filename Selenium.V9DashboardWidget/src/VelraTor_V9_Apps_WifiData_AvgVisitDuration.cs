/*
 * Signs in through the login form, then opens one page of the WiFi data app and checks that its
 * jQuery activity drops to zero within the wait limits. NUnit calls start_Browser, then
 * CorrectLoginCredential, then close_Browser. The login step hands off to DashBoardReady only
 * after the browser URL reaches the dashboard viewer path. DashBoardReady always records a
 * duration, a result log and five health-check posts, then converts testResult into the NUnit
 * outcome.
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
    /// All three NUnit hooks share this instance's fields, so the helper that starts the browser is
    /// the same one that closes it.
    /// </summary>
    public class VelraTor_V9_Apps_WifiData_AvgVisitDuration
    {
        /// <summary>
        /// Created in the constructor and used only once, for the result log in DashBoardReady.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// Shared by setup, test and teardown for starting the browser, fetching the driver and
        /// metrics, and closing the browser.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();

        public VelraTor_V9_Apps_WifiData_AvgVisitDuration()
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
            // A title without "V9" fails the test right here, before any credentials are typed.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("qa.tester@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Success is judged by the redirect target rather than by page state: Until polls the
            // URL until it contains the viewer path. A timeout throws WebDriverTimeoutException
            // out of the test, so the WiFi page is never opened.
            bool pageLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => d.Url.Contains("/v9/dashboard/Viewer"));
            if (pageLoaded)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Expects the signed-in session that CorrectLoginCredential left in the shared driver.
        /// </summary>
        public void DashBoardReady()
        {
            string urlTest = "https://v9.fensatix.com/v9/Apps/WiFiData/AvgVisitDuration";
            System.Console.WriteLine(urlTest);
            _webDriver = driverUtil.getDriverAndSetUrl(urlTest);
            _webDriver.Navigate().GoToUrl(urlTest);
            // The clock starts after GoToUrl returns, so the first page navigation is not part of
            // Duration.
            DateTime startScript = DateTime.Now;
            // Set to true only on the path where both jQuery waits finish; every other path leaves
            // it false.
            bool testResult = false;
            // Only timeout exceptions are handled here. Other driver or script errors still pass
            // through the finally block, then propagate without reaching the asserts.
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
                        // Repeats the first condition with a 30-second limit, so a page that
                        // starts new requests after the first wait has up to 30 more seconds to
                        // finish them.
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
                // The finally block also runs after a timeout, so metrics are sent either way.
                // Example: 8.004 seconds is logged as Duration 8.
                TimeSpan loadTime = DateTime.Now - startScript;
                var length = $"{loadTime.TotalSeconds:0.00}";
                // All five keys read below must be present, because the indexer throws
                // KeyNotFoundException on a missing one. That exception would replace the test
                // outcome and skip the asserts.
                Dictionary<string, object> perfMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = perfMetrics;
                // The result record sent to CreateLog: the page address fills both Url and
                // MethodName, one label fills both WebsiteName and WidgetName, and three of the
                // five metrics are copied in.
                object log = new
                {
                    DateTime = DateTime.Now,
                    Url = urlTest,
                    WebsiteName = "[VelraTor] Apps Wifi Data Avg Visit Duration",
                    MethodName = urlTest,
                    TestResult = testResult,
                    Duration = Math.Round(loadTime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = perfMetrics["LoadTime"],
                    TotalTransferredKB = perfMetrics["TotalTransferredKB"],
                    TotalResourcesKB = perfMetrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] Apps Wifi Data Avg Visit Duration"
                };

                //HEALTH CHECK API
                pageTestResultLog.CreateLog(log);
                // Five entries share one Id and differ only in HealthCheckType and CurrentValue,
                // which is each metric's ToString text. TotalValue is always empty.
                ServiceHealthCheckLog[] logs = new ServiceHealthCheckLog[]
                {
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcf7ce-f905-4d42-8e07-d087c29e1544"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue = perfMetrics["LoadTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcf7ce-f905-4d42-8e07-d087c29e1544"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = perfMetrics["TotalTransferredKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcf7ce-f905-4d42-8e07-d087c29e1544"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = perfMetrics["TotalResourcesKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcf7ce-f905-4d42-8e07-d087c29e1544"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = perfMetrics["DOMContentLoadedTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcf7ce-f905-4d42-8e07-d087c29e1544"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = perfMetrics["TotalRequests"].ToString(),
                        TotalValue = ""
                    }
                };

                foreach (ServiceHealthCheckLog serviceHealthCheckLog in logs)
                {
                    // Wait blocks on each call in turn, so the posts are sequential. If one
                    // faults, AggregateException is thrown here, the rest are not sent, and the
                    // asserts below are skipped.
                    Utility.CallApi(serviceHealthCheckLog).Wait();
                }
                //HEALTH CHECK API
            }

            // Use NUnit's Assert to determine the result
            if (testResult)
            {
                // Both asserts end the test by throwing, so this branch choice is the last step of
                // the method.
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        /// <summary>
        /// Runs after the test whatever its result, so the browser opened in start_Browser is
        /// closed.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
