/*
 * Signs in to the V9 portal, then opens the weekly Regional Footfall Report and times how long it
 * takes until jQuery reports no active AJAX requests. CorrectLoginCredential handles the login and
 * calls DashBoardReady after the browser reaches the dashboard viewer URL. Both methods work
 * through the shared driverUtil helper and the _webDriver field, with NUnit's start_Browser setup
 * and close_Browser teardown around the test. DashBoardReady's finally block runs after the waits,
 * pass or time out. It reads performance metrics, writes one local record and posts five
 * health-check entries. The test is then passed or failed on the readiness flag.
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
    public class VelraTor_V9_App_Footfall_Reporting_RegionalFootfallReportWeekly
    {
        /// <summary>
        /// Constructed with the fixture; written to only from DashBoardReady's finally block.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Reassigned from getDriverAndSetUrl twice per run: at login and for the weekly report.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// A single readonly helper serves setup, both test steps and teardown of this fixture
        /// instance.
        /// </summary>
        readonly SeleniumBase driverUtil = new SeleniumBase();
        public VelraTor_V9_App_Footfall_Reporting_RegionalFootfallReportWeekly()
        {
            this.pageTestResultLog = new PageTestResultLog();
        }
        /// <summary>
        /// Executed by NUnit before each test, so a browser is initialised before driverUtil hands
        /// out a driver.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// Only test here. The weekly report is opened only if the title check, the login elements
        /// and the 60 s dashboard wait all succeed.
        /// </summary>
        [Test]
        public void CorrectLoginCredential()
        {
            string v9 = "https://v9.portal.example";
            this._webDriver = driverUtil.getDriverAndSetUrl(v9);
            _webDriver.Navigate().GoToUrl(v9);
            // Without "V9" in the title, this assertion throws and the login steps never run.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("PASSWORD_PLACEHOLDER");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // The URL is polled until it contains the dashboard viewer path. After 60 s without
            // it, WebDriverTimeoutException is thrown and DashBoardReady is skipped.
            var dashboardready = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                            .Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            if (dashboardready)
            {

                DashBoardReady();
            }
        }

        /// <summary>
        /// Opens the weekly report, waits for jQuery to report no active requests, then records
        /// timings and metrics in the log and through the API; the assertion at the end determines
        /// the test result.
        /// </summary>
        public void DashBoardReady()
        {

            // This URL is logged twice, as fields Url and MethodName.
            string appsSummary = "https://v9.portal.example/v9/Apps/FootfallReporting/RegionalFootfallReport_Weekly?ReportId=10234t";
            Console.WriteLine(appsSummary);
            this._webDriver = driverUtil.getDriverAndSetUrl(appsSummary);
            _webDriver.Navigate().GoToUrl(appsSummary);

            // The start time is taken once navigation has returned, so Duration reflects only the
            // waiting that follows.
            DateTime timeStart = System.DateTime.Now;
            // Becomes true only after the second wait succeeds; any other path keeps it false and
            // ends in Assert.Fail.
            bool isPageReady = false;
            // Timeouts are the only exception caught here. An error from the script call goes past
            // this catch, but the finally block still logs and posts before it leaves the method.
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
                        // Checks jQuery.active once more, for up to 30 s. If it times out, the
                        // inner catch keeps isPageReady false and execution still reaches the
                        // finally block.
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
                        // Set only once both waits have returned normally.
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
                // Example: waits totalling 4.505 s give diff1.TotalSeconds of 4.505, which rounds
                // to a logged Duration of 4.5 (Math.Round uses banker's rounding for an exact
                // midpoint).
                DateTime timeEnd = System.DateTime.Now;
                System.TimeSpan diff1 = timeEnd - timeStart;
                string loadMilliseconds = string.Format("{0:0.00}", diff1.TotalSeconds);

                #region Performance Metrics
                // Collected after the waits, whether they succeeded or not. The five keys read
                // below must all exist, since a missing key makes the indexer throw
                // KeyNotFoundException.
                Dictionary<string, object> pageMatrix = driverUtil.GetPerformanceMetrics();
                // The same dictionary is assigned to the helper's PerformanceMetrics property.
                driverUtil.PerformanceMetrics = pageMatrix;
                #endregion

                #region Local file LOG
                // Built and logged ahead of the API posts, so a post that throws cannot prevent
                // the local record from being written.
                var pageTestResult = new
                {
                    DateTime = DateTime.Now,
                    Url = appsSummary,
                    WebsiteName = "[VelraTor] V9 App Footfall Reporting Regional Footfall Report Weekly",
                    MethodName = appsSummary,
                    TestResult = isPageReady,
                    Duration = Math.Round(diff1.TotalSeconds,2),
                    CompanyId = 17048,
                    LoadTime = pageMatrix["LoadTime"],
                    TotalTransferredKB = pageMatrix["TotalTransferredKB"],
                    TotalResourcesKB = pageMatrix["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 App Footfall Reporting Regional Footfall Report Weekly"
                };
                // CreateLog receives the record with properties DateTime to WidgetName in this
                // shape.
                pageTestResultLog.CreateLog(pageTestResult);
                #endregion

                #region OLA Performance API

                // Holds five entries, one per metric, each with this report's fixed Id and an
                // empty TotalValue. Only HealthCheckType and CurrentValue vary, and each entry
                // reads DateTime.UtcNow on its own.
                var serviceHealths = new ServiceHealthCheckLog[]
                    {
                        new ServiceHealthCheckLog
                        {
                            Id = Guid.Parse("08ddda21-f1a4-4152-8740-43c02e77a0a4"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "LoadTime",
                            CurrentValue = pageMatrix["LoadTime"].ToString(),
                            TotalValue = ""
                        },
                        new ServiceHealthCheckLog
                        {
                            Id = Guid.Parse("08ddda21-f1a4-4152-8740-43c02e77a0a4"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "TotalTransferredKB",
                            CurrentValue = pageMatrix["TotalTransferredKB"].ToString(),
                            TotalValue = ""
                        },
                        new ServiceHealthCheckLog
                        {
                            Id = Guid.Parse("08ddda21-f1a4-4152-8740-43c02e77a0a4"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "TotalResourcesKB",
                            CurrentValue = pageMatrix["TotalResourcesKB"].ToString(),
                            TotalValue = ""
                        },
                        new ServiceHealthCheckLog
                        {
                            Id = Guid.Parse("08ddda21-f1a4-4152-8740-43c02e77a0a4"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "DOMContentLoadedTime",
                            CurrentValue = pageMatrix["DOMContentLoadedTime"].ToString(),
                            TotalValue = ""
                        },
                        new ServiceHealthCheckLog
                        {
                            Id = Guid.Parse("08ddda21-f1a4-4152-8740-43c02e77a0a4"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "TotalRequests",
                            CurrentValue = pageMatrix["TotalRequests"].ToString(),
                            TotalValue = ""
                        }
                    };
                foreach (var healthData in serviceHealths)
                {
                    // Waiting on every call keeps the posts sequential in array order; if one
                    // throws, the later entries are not sent.
                    Utility.CallApi(healthData).Wait();
                }
                #endregion


            }

            #region TestCase Result
            // Runs after logging and posting are complete. Both Assert.Pass and Assert.Fail end
            // the test by throwing.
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
        /// NUnit runs this after each test, passed or failed, and closes the browser through
        /// driverUtil.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }

    }

}
