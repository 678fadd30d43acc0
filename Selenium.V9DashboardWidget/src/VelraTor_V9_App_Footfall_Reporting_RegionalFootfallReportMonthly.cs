/*
 * Logs in to the V9 portal, loads the monthly Regional Footfall Report and measures the time until
 * jQuery reports no active AJAX requests. The NUnit test CorrectLoginCredential performs the login
 * and calls DashBoardReady once the dashboard viewer URL is reached. Both share the driverUtil
 * helper and the _webDriver field. NUnit opens the browser in start_Browser and closes it in
 * close_Browser around the test. In DashBoardReady, a finally block gathers performance metrics,
 * writes a local log record and posts five health-check entries, whether the waits succeeded or
 * timed out. The test passes or fails only after that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Selenium.Databases.PageTest;
using Selenium.Helper;
using Selenium.Controller;

namespace Selenium.V9DashboardWidget
{
    public class VelraTor_V9_App_Footfall_Reporting_RegionalFootfallReportMonthly
    {
        /// <summary>
        /// Set in the constructor and used only by the finally block of DashBoardReady.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Overwritten by getDriverAndSetUrl at login and again before the report page is opened.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// Readonly helper shared by setup, the test, DashBoardReady and teardown for the life of
        /// this fixture instance.
        /// </summary>
        readonly SeleniumBase driverUtil = new SeleniumBase();
        public VelraTor_V9_App_Footfall_Reporting_RegionalFootfallReportMonthly()
        {
            this.pageTestResultLog = new PageTestResultLog();
        }
        /// <summary>
        /// NUnit calls this before each test so that a browser exists before driverUtil is asked
        /// for a driver.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// Any failed step here, whether the title assertion, a missing login element or the 60 s
        /// dashboard wait, ends the test before the monthly report is loaded.
        /// </summary>
        [Test]
        public void CorrectLoginCredential()
        {
            string v9 = "https://v9.portal.example";
            this._webDriver = driverUtil.getDriverAndSetUrl(v9);
            _webDriver.Navigate().GoToUrl(v9);
            // The login form is filled only if the landing page title contains "V9"; otherwise the
            // assertion throws here.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("PASSWORD_PLACEHOLDER");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Until polls until the URL contains the dashboard viewer path. If 60 s pass without
            // that, it throws WebDriverTimeoutException instead of yielding false, and the test
            // stops here.
            var dashboardready = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                            .Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            if (dashboardready)
            {

                DashBoardReady();
            }
        }

        /// <summary>
        /// Opens the monthly report, waits twice for AJAX idle, then logs timing and metrics
        /// locally and through the API; the final assertion gives the test its result.
        /// </summary>
        public void DashBoardReady()
        {

            // This URL is reused as both the Url and MethodName log fields.
            string appsSummary = "https://v9.portal.example/v9/Apps/FootfallReporting/RegionalFootfallReport_Monthly?ReportId=10233t";
            Console.WriteLine(appsSummary);
            this._webDriver = driverUtil.getDriverAndSetUrl(appsSummary);
            _webDriver.Navigate().GoToUrl(appsSummary);

            // Started after GoToUrl has returned, so the page navigation is not part of the logged
            // Duration.
            DateTime timeStart = System.DateTime.Now;
            // Only the success path after both waits sets this to true; anything else leaves it
            // false, and the method ends in Assert.Fail.
            bool isPageReady = false;
            // Only timeouts are caught. Another exception, for example from the script execution,
            // skips the catch, runs the finally block and then propagates without reaching the
            // assertion.
            try
            {
                // Wait for the page to load
               bool isPageLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
           .Until(driver =>
           {
               // Create a JavaScript string to check for jQuery.active
			   string script = @"return jQuery.active == 0";
               // Evaluate the script using ExecuteScript
               bool isReady = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

               try
               {
                   // Check if the page is loaded based on the conditions
                   return isReady ? isReady : false;
               }
               catch (NoSuchElementException)
               {
                   return false;
               }
           });

                if (isPageLoaded)
                {
                    try
                    {
                        // A second check of jQuery.active, allowed 30 s. A timeout here lands in
                        // the inner catch, leaves isPageReady false and continues to the finally
                        // block.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string scriptjquery = @"return jQuery.active == 0";
                            bool isReadyjquery = (bool)((IJavaScriptExecutor)driver).ExecuteScript(scriptjquery);
                            try
                            {
                                // Check if the page is loaded based on the conditions
                                return isReadyjquery;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");
                        // Reached only when the second wait has returned normally.
                        isPageReady = true;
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
                // Example: if the waits take 1.234 s, diff1.TotalSeconds is 1.234 and the logged
                // Duration is 1.23.
                DateTime timeEnd = System.DateTime.Now;
                System.TimeSpan diff1 = timeEnd - timeStart;
                string loadMilliseconds = string.Format("{0:0.00}", diff1.TotalSeconds);

                #region Performance Metrics
                // Fetched whether or not the waits succeeded. LoadTime, TotalTransferredKB,
                // TotalResourcesKB, DOMContentLoadedTime and TotalRequests must all be keys, or
                // the indexer throws KeyNotFoundException.
                Dictionary<string, object> pageMatrix = driverUtil.GetPerformanceMetrics();
                // The helper's PerformanceMetrics property receives the same dictionary instance.
                driverUtil.PerformanceMetrics = pageMatrix;
                #endregion

                #region Local file LOG
                // The local record is built and written before the API posts below, so a post that
                // throws cannot prevent it.
                var pageTestResult = new
                {
                    DateTime = DateTime.Now,
                    Url = appsSummary,
                    WebsiteName = "[VelraTor] V9 App Footfall Reporting Regional Footfall Report Monthly",
                    MethodName = appsSummary,
                    TestResult = isPageReady,
                    Duration = Math.Round(diff1.TotalSeconds,2),
                    CompanyId = 17048,
                    LoadTime = pageMatrix["LoadTime"],
                    TotalTransferredKB = pageMatrix["TotalTransferredKB"],
                    TotalResourcesKB = pageMatrix["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 App Footfall Reporting Regional Footfall Report Monthly"
                };
                // Property names DateTime to WidgetName form the record that CreateLog writes.
                pageTestResultLog.CreateLog(pageTestResult);
                #endregion

                #region OLA Performance API

                // Five entries, one per metric key, all using this report's fixed Id and an empty
                // TotalValue. They differ only in HealthCheckType and CurrentValue, and each gets
                // its own UTC timestamp.
                var serviceHealths = new ServiceHealthCheckLog[]
                    {
                        new ServiceHealthCheckLog
                        {
                            Id = Guid.Parse("08ddda21-bf4b-4328-8d68-945aa9dbe1e1"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "LoadTime",
                            CurrentValue = pageMatrix["LoadTime"].ToString(),
                            TotalValue = ""
                        },
                        new ServiceHealthCheckLog
                        {
                            Id = Guid.Parse("08ddda21-bf4b-4328-8d68-945aa9dbe1e1"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "TotalTransferredKB",
                            CurrentValue = pageMatrix["TotalTransferredKB"].ToString(),
                            TotalValue = ""
                        },
                        new ServiceHealthCheckLog
                        {
                            Id = Guid.Parse("08ddda21-bf4b-4328-8d68-945aa9dbe1e1"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "TotalResourcesKB",
                            CurrentValue = pageMatrix["TotalResourcesKB"].ToString(),
                            TotalValue = ""
                        },
                        new ServiceHealthCheckLog
                        {
                            Id = Guid.Parse("08ddda21-bf4b-4328-8d68-945aa9dbe1e1"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "DOMContentLoadedTime",
                            CurrentValue = pageMatrix["DOMContentLoadedTime"].ToString(),
                            TotalValue = ""
                        },
                        new ServiceHealthCheckLog
                        {
                            Id = Guid.Parse("08ddda21-bf4b-4328-8d68-945aa9dbe1e1"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "TotalRequests",
                            CurrentValue = pageMatrix["TotalRequests"].ToString(),
                            TotalValue = ""
                        }
                    };
                foreach (var healthData in serviceHealths)
                {
                    // Blocking on each call sends the entries strictly one after another; an
                    // exception from one call skips the rest.
                    Utility.CallApi(healthData).Wait();
                }
                #endregion


            }

            #region TestCase Result
            // Reached after the finally block completes, so logging and posting happen before the
            // verdict. Assert.Pass and Assert.Fail both end the test by throwing.
            if (isPageReady)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
            #endregion
        }

        /// <summary>
        /// Runs after each test, whatever its outcome, and shuts the browser down through
        /// driverUtil.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }

    }

}
