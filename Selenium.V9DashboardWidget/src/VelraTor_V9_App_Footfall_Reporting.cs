/*
 * Checks that the footfall overview dashboard of the V9 portal loads after sign-in, then logs its
 * timing and browser metrics. The steps match the other page checks here: NUnit runs
 * start_Browser, then CorrectLoginCredential, which signs in and hands the same browser to
 * DashBoardReady, then close_Browser. DashBoardReady times two jQuery idle waits and records the
 * result through PageTestResultLog and Utility.CallApi. The test's pass or fail is decided only
 * after both kinds of logging have been attempted.
 */
using NUnit.Framework;
using Selenium.Controller;
using Selenium.Databases.PageTest;
using Selenium.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.Extensions;
using OpenQA.Selenium.Support.UI;
using OpenQA.Selenium.Interactions;
using System.Data.Common;

namespace Selenium.V9DashboardWidget
{
    public class VelraTor_V9_App_Footfall_Reporting
    {
        /// <summary>
        /// Reassigned by getDriverAndSetUrl in both methods. Every later wait, script and lookup
        /// uses whichever driver was assigned last.
        /// </summary>
        private OpenQA.Selenium.IWebDriver _webDriver;
        private SeleniumBase driverUtil = new SeleniumBase();
        /// <summary>
        /// Takes one summary record per run through CreateLog, apart from the health check entries.
        /// </summary>
        private PageTestResultLog pageTestResultLog;

        public VelraTor_V9_App_Footfall_Reporting()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            // NUnit runs this before each test method, here only CorrectLoginCredential.
            driverUtil.Init_Browser();
        }

        [Test]
        public void CorrectLoginCredential()
        {
            string websiteLogin = "https://v9.portal.example";

            // Use the helper function to get or create a WebDriver instance
            _webDriver = driverUtil.getDriverAndSetUrl(websiteLogin);

            _webDriver.Navigate().GoToUrl(websiteLogin);

            Assert.True(_webDriver.Title.Contains("V9"));
            // The form is found by the element ids username, password and kc-login, so renaming
            // those on the page breaks sign-in here.
            _webDriver.FindElement(By.Id("username")).SendKeys("monitor.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("YOUR_PASSWORD");

            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Until returns only once the condition is true. Otherwise it throws
            // WebDriverTimeoutException after 60 seconds, which leaves this method uncaught, and
            // DashBoardReady is never reached.
            bool elementHasLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                .Until(d => d.Url.Contains("/v9/dashboard/Viewer"));
            if (elementHasLoaded)
            {
                // DashBoardReady has no [Test] attribute, so NUnit does not run it on its own.
                // Here it runs inside the session that just signed in.
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            // The dashboardId query value is part of the logged Url and MethodName, so
            // changing it splits the result history.
            string websiteTrend = "https://v9.portal.example/v9/Apps/FootfallReporting/FootfallOverview?dashboardId=10180t";

            Console.WriteLine(websiteTrend);
            // Use the helper function to get or create a WebDriver instance
            _webDriver = driverUtil.getDriverAndSetUrl(websiteTrend);
            _webDriver.Navigate().GoToUrl(websiteTrend);
            DateTime start_time = DateTime.Now;

            bool IsPageReady = false;
            try
            {
                // Re-runs the script until jQuery has no AJAX requests in flight, for at most 60
                // seconds. A timeout goes to the outer catch with IsPageReady still false.
                bool ready = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                    .Until(driver =>
                    {
                        string script = "return jQuery.active == 0";
                        bool returnValue = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                        try
                        {
                            return returnValue;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }
                    });

                if (ready)
                {
                    try
                    {
                        // A second idle check of up to 30 seconds. Its timeout is caught just
                        // below and leaves IsPageReady false.
                        var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            bool returnValue = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return returnValue;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");
                        IsPageReady = true;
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
                // The finally block still runs after this, so timed-out runs are logged with
                // TestResult false.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Example: waits ending 12.345 s after start_time give Duration =
                // Math.Round(12.345, 2), which is 12.35 or 12.34, because the double is stored
                // inexactly.
                TimeSpan duration = DateTime.Now - start_time;
                string formattedElapsedTime = $"{duration.TotalSeconds:0.00}";

                // Read after the waits and also stored on driverUtil.PerformanceMetrics. Each key
                // read below must exist, or KeyNotFoundException aborts the rest of this block.
                Dictionary<string, object> performanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = performanceMetrics;

                // TestResult reflects the waits, because it is read before IsPageReady is
                // reassigned further down.
                var newTestResultLog = new
                {
                    DateTime = DateTime.Now,
                    Url = websiteTrend,
                    WebsiteName = "[VelraTor] V9 App Footfall Reporting",
                    MethodName = websiteTrend,
                    TestResult = IsPageReady,
                    Duration = Math.Round(duration.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 App Footfall Reporting"
                };

                // Called before any health check entry is sent, so a failure while sending them
                // cannot prevent this call.
                pageTestResultLog.CreateLog(newTestResultLog);

                #region log to database
                // Five entries share this page's Guid, which differs from the other page checks,
                // and each carries one metric under its HealthCheckType name.
                ServiceHealthCheckLog[] allLog = new ServiceHealthCheckLog[]
                {
                    new ServiceHealthCheckLog{Id=Guid.Parse("08dd048d-399b-418d-80db-da184a7191bf"),CreatedUtcDateTime=DateTime.UtcNow,HealthCheckType="LoadTime",CurrentValue=performanceMetrics["LoadTime"].ToString(),TotalValue=""},
                    new ServiceHealthCheckLog{Id=Guid.Parse("08dd048d-399b-418d-80db-da184a7191bf"),CreatedUtcDateTime=DateTime.UtcNow,HealthCheckType="TotalTransferredKB",CurrentValue=performanceMetrics["TotalTransferredKB"].ToString(),TotalValue=""},
                    new ServiceHealthCheckLog{Id=Guid.Parse("08dd048d-399b-418d-80db-da184a7191bf"),CreatedUtcDateTime=DateTime.UtcNow,HealthCheckType="TotalResourcesKB",CurrentValue=performanceMetrics["TotalResourcesKB"].ToString(),TotalValue=""},
                    new ServiceHealthCheckLog{Id=Guid.Parse("08dd048d-399b-418d-80db-da184a7191bf"),CreatedUtcDateTime=DateTime.UtcNow,HealthCheckType="DOMContentLoadedTime",CurrentValue=performanceMetrics["DOMContentLoadedTime"].ToString(),TotalValue=""},
                    new ServiceHealthCheckLog{Id=Guid.Parse("08dd048d-399b-418d-80db-da184a7191bf"),CreatedUtcDateTime=DateTime.UtcNow,HealthCheckType="TotalRequests",CurrentValue=performanceMetrics["TotalRequests"].ToString(),TotalValue=""},
                };

                foreach (var log in allLog)
                {
                    // Wait blocks until each call finishes, and any failure surfaces as an
                    // AggregateException that skips the asserts.
                    Utility.CallApi(log).Wait();
                }

                #endregion

                IsPageReady = newTestResultLog.TestResult;
            }

            // Assert outside of try-catch-finally block
            if (IsPageReady)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        /// <summary>
        /// NUnit runs this after the test even if it failed or threw, so the browser from
        /// start_Browser is released.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
