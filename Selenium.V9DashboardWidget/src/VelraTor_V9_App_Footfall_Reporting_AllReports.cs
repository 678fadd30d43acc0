/*
 * Logs in to the V9 portal, opens the Footfall Reporting all-reports page and waits until jQuery
 * reports no active AJAX requests, then records how long that took. NUnit calls start_Browser
 * before the single test and close_Browser after it. The test, CorrectLoginCredential, reaches
 * DashBoardReady only after the browser lands on the dashboard viewer URL. Both methods use the
 * driverUtil helper and the _webDriver field. DashBoardReady's finally block runs whether or not
 * the waits time out: it reads the browser's performance metrics, writes one local log record and
 * posts five health-check entries. Only then does the test pass or fail on the readiness flag.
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
    public class VelraTor_V9_App_Footfall_Reporting_AllReports
    {
        /// <summary>
        /// Writer for the local result record; created in the constructor and used only in
        /// DashBoardReady's finally block.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Assigned from getDriverAndSetUrl in both the login step and DashBoardReady, so it holds
        /// whatever the later of those two calls returned.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// Readonly, so the same helper serves every setup, test step and teardown of this fixture
        /// instance.
        /// </summary>
        readonly SeleniumBase driverUtil = new SeleniumBase();
        public VelraTor_V9_App_Footfall_Reporting_AllReports()
        {
            this.pageTestResultLog = new PageTestResultLog();
        }
        /// <summary>
        /// NUnit runs this before each test, so the browser is initialised before
        /// CorrectLoginCredential asks driverUtil for a driver.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// The test ends early, before the report page is opened, if the title check fails, a login
        /// element is missing or the 60 s dashboard wait runs out.
        /// </summary>
        [Test]
        public void CorrectLoginCredential()
        {
            string v9 = "https://v9.portal.example";
            this._webDriver = driverUtil.getDriverAndSetUrl(v9);
            _webDriver.Navigate().GoToUrl(v9);
            // If the landing page title lacks "V9", the assertion throws here and no login fields
            // are filled.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("PASSWORD_PLACEHOLDER");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Until re-evaluates the URL check until it is true; after 60 s it throws
            // WebDriverTimeoutException rather than returning false, which ends the test here.
            var dashboardready = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                            .Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            if (dashboardready)
            {

                DashBoardReady();
            }
        }

        /// <summary>
        /// Opens the all-reports page, waits for AJAX to go idle, then measures, logs and posts the
        /// result; the Assert.Pass or Assert.Fail at the end decides the test outcome.
        /// </summary>
        public void DashBoardReady()
        {

            // Target page; this string is logged as both Url and MethodName.
            string appsSummary = "https://v9.portal.example/v9/Apps/FootfallReporting/AllReports";
            Console.WriteLine(appsSummary);
            this._webDriver = driverUtil.getDriverAndSetUrl(appsSummary);
            _webDriver.Navigate().GoToUrl(appsSummary);

            // The clock starts after GoToUrl returns, so the logged Duration covers only the
            // jQuery waits below, not the navigation itself.
            DateTime timeStart = System.DateTime.Now;
            // Becomes true only when both waits succeed; every other path leaves it false, and the
            // method then ends in Assert.Fail.
            bool isPageReady = false;
            // Only WebDriverTimeoutException is caught here. Any other error from the script calls
            // passes through, for example when the script itself throws. The finally block still
            // logs and posts metrics before that error leaves the method.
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
                        // Polls the same jQuery.active check again, for up to 30 s. Its timeout is
                        // caught just below, so isPageReady stays false, but the method still goes
                        // on to the finally block.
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
                        // Reached only when the second wait returns without throwing.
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
                // Example: a start at 10:00:00.000 and an end at 10:00:03.456 give
                // diff1.TotalSeconds of 3.456, which is logged as Duration 3.46.
                DateTime timeEnd = System.DateTime.Now;
                System.TimeSpan diff1 = timeEnd - timeStart;
                string loadMilliseconds = string.Format("{0:0.00}", diff1.TotalSeconds);

                #region Performance Metrics
                // Read after the waits, whether they passed or timed out. The dictionary must hold
                // LoadTime, TotalTransferredKB, TotalResourcesKB, DOMContentLoadedTime and
                // TotalRequests, because the indexer below throws KeyNotFoundException for any
                // missing key.
                Dictionary<string, object> pageMatrix = driverUtil.GetPerformanceMetrics();
                // Stores the same dictionary on the helper as its PerformanceMetrics property.
                driverUtil.PerformanceMetrics = pageMatrix;
                #endregion

                #region Local file LOG
                // The property names DateTime to WidgetName and their order are the shape
                // CreateLog receives; renaming or reordering them changes the logged record.
                var pageTestResult = new
                {
                    DateTime = DateTime.Now,
                    Url = appsSummary,
                    WebsiteName = "[VelraTor] V9 App Footfall Reporting All Reports",
                    MethodName = appsSummary,
                    TestResult = isPageReady,
                    Duration = Math.Round(diff1.TotalSeconds,2),
                    CompanyId = 17048,
                    LoadTime = pageMatrix["LoadTime"],
                    TotalTransferredKB = pageMatrix["TotalTransferredKB"],
                    TotalResourcesKB = pageMatrix["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 App Footfall Reporting All Reports"
                };
                // Written before the API posts, so a failing post cannot stop the local record
                // from being saved.
                pageTestResultLog.CreateLog(pageTestResult);
                #endregion

                #region OLA Performance API

                // Five entries, one per metric. All carry the same fixed Id for this page and an
                // empty TotalValue; only HealthCheckType and CurrentValue differ.
                // CreatedUtcDateTime is read separately for each entry, so the timestamps can
                // differ slightly.
                var serviceHealths = new ServiceHealthCheckLog[]
                    {
                        new ServiceHealthCheckLog
                        {
                            Id = Guid.Parse("08ddda22-6cb2-44ee-82e2-5e2a967669eb"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "LoadTime",
                            CurrentValue = pageMatrix["LoadTime"].ToString(),
                            TotalValue = ""
                        },
                        new ServiceHealthCheckLog
                        {
                            Id = Guid.Parse("08ddda22-6cb2-44ee-82e2-5e2a967669eb"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "TotalTransferredKB",
                            CurrentValue = pageMatrix["TotalTransferredKB"].ToString(),
                            TotalValue = ""
                        },
                        new ServiceHealthCheckLog
                        {
                            Id = Guid.Parse("08ddda22-6cb2-44ee-82e2-5e2a967669eb"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "TotalResourcesKB",
                            CurrentValue = pageMatrix["TotalResourcesKB"].ToString(),
                            TotalValue = ""
                        },
                        new ServiceHealthCheckLog
                        {
                            Id = Guid.Parse("08ddda22-6cb2-44ee-82e2-5e2a967669eb"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "DOMContentLoadedTime",
                            CurrentValue = pageMatrix["DOMContentLoadedTime"].ToString(),
                            TotalValue = ""
                        },
                        new ServiceHealthCheckLog
                        {
                            Id = Guid.Parse("08ddda22-6cb2-44ee-82e2-5e2a967669eb"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "TotalRequests",
                            CurrentValue = pageMatrix["TotalRequests"].ToString(),
                            TotalValue = ""
                        }
                    };
                foreach (var healthData in serviceHealths)
                {
                    // Wait blocks on each call, so the five posts go out one at a time in array
                    // order; an exception from one call stops the rest.
                    Utility.CallApi(healthData).Wait();
                }
                #endregion


            }

            #region TestCase Result
            // Runs after the finally block, so the result is logged and posted before NUnit ends
            // the test; Assert.Pass and Assert.Fail both end it by throwing.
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
        /// NUnit runs this after each test, including one that failed or ended through Assert.Pass,
        /// and releases the browser through driverUtil.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }

    }

}
