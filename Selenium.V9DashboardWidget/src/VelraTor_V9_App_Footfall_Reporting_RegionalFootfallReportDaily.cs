/*
 * Signs in to the V9 portal and opens the daily Regional Footfall Report, with its ReportId query.
 * It times how long jQuery takes to report no pending AJAX requests. CorrectLoginCredential drives
 * the login and hands over to DashBoardReady only once the dashboard viewer URL appears. Both
 * methods share the driverUtil helper and the _webDriver field, between NUnit's start_Browser
 * setup and close_Browser teardown. Whatever the waits return, DashBoardReady's finally block
 * collects page metrics, writes a local record and sends five health-check entries. The pass or
 * fail assertion comes only after that.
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
    public class VelraTor_V9_App_Footfall_Reporting_RegionalFootfallReportDaily
    {
        /// <summary>
        /// Created once by the constructor; DashBoardReady's finally block is its only user.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Replaced by each getDriverAndSetUrl call, first at login and again for the report page.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// One readonly helper per fixture instance, shared by setup, both test steps and teardown.
        /// </summary>
        readonly SeleniumBase driverUtil = new SeleniumBase();
        public VelraTor_V9_App_Footfall_Reporting_RegionalFootfallReportDaily()
        {
            this.pageTestResultLog = new PageTestResultLog();
        }
        /// <summary>
        /// Runs before each test so that driverUtil has a browser ready when the login step
        /// requests a driver.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// Single test of this fixture; the report page is reached only if the title check, the
        /// login fields and the dashboard wait all succeed.
        /// </summary>
        [Test]
        public void CorrectLoginCredential()
        {
            string v9 = "https://v9.portal.example";
            this._webDriver = driverUtil.getDriverAndSetUrl(v9);
            _webDriver.Navigate().GoToUrl(v9);
            // A missing "V9" in the page title fails the test at this point, before any
            // credentials are typed.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("PASSWORD_PLACEHOLDER");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // WebDriverWait polls the URL; if "/v9/dashboard/Viewer" does not appear within 60 s
            // it throws WebDriverTimeoutException, so DashBoardReady is never called.
            var dashboardready = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                            .Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            if (dashboardready)
            {

                DashBoardReady();
            }
        }

        /// <summary>
        /// Loads the daily report, waits for AJAX idle, then records timing and metrics both
        /// locally and through the API; the closing assertion sets the test result.
        /// </summary>
        public void DashBoardReady()
        {

            // The report URL with its query string is also the value used for fields Url and
            // MethodName of the log.
            string appsSummary = "https://v9.portal.example/v9/Apps/FootfallReporting/RegionalFootfallReport_Daily?ReportId=10235t";
            Console.WriteLine(appsSummary);
            this._webDriver = driverUtil.getDriverAndSetUrl(appsSummary);
            _webDriver.Navigate().GoToUrl(appsSummary);

            // Taken after navigation has returned, so Duration measures the two waits only.
            DateTime timeStart = System.DateTime.Now;
            // Turns true only after the second wait finishes without a timeout; all other paths
            // keep it false and lead to Assert.Fail.
            bool isPageReady = false;
            // The catch handles only WebDriverTimeoutException. Other exceptions, such as one
            // raised by the script call, still run the finally block and then leave the method
            // before the assertion.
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
                        // Repeats the jQuery.active check with a shorter 30 s limit. A timeout
                        // here is caught by the inner catch, so the page counts as not ready while
                        // logging still happens.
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
                        // Set only on the path where both waits succeeded.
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
                // Example: waits lasting 2.718 s give diff1.TotalSeconds of 2.718, which
                // Math.Round turns into a logged Duration of 2.72.
                DateTime timeEnd = System.DateTime.Now;
                System.TimeSpan diff1 = timeEnd - timeStart;
                string loadMilliseconds = string.Format("{0:0.00}", diff1.TotalSeconds);

                #region Performance Metrics
                // Collected whether the waits passed or timed out. All five keys used below must
                // be present, since the dictionary indexer throws KeyNotFoundException for a
                // missing one.
                Dictionary<string, object> pageMatrix = driverUtil.GetPerformanceMetrics();
                // The same dictionary is also stored on the helper's PerformanceMetrics property.
                driverUtil.PerformanceMetrics = pageMatrix;
                #endregion

                #region Local file LOG
                // The property names and their order make up the record passed to CreateLog, so
                // changing either changes what is logged.
                var pageTestResult = new
                {
                    DateTime = DateTime.Now,
                    Url = appsSummary,
                    WebsiteName = "[VelraTor] V9 App Footfall Reporting Regional Footfall Report Daily",
                    MethodName = appsSummary,
                    TestResult = isPageReady,
                    Duration = Math.Round(diff1.TotalSeconds,2),
                    CompanyId = 17048,
                    LoadTime = pageMatrix["LoadTime"],
                    TotalTransferredKB = pageMatrix["TotalTransferredKB"],
                    TotalResourcesKB = pageMatrix["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 App Footfall Reporting Regional Footfall Report Daily"
                };
                // Logged before the API posts, so a failed post does not lose the local record.
                pageTestResultLog.CreateLog(pageTestResult);
                #endregion

                #region OLA Performance API

                // One entry per metric, five in all, sharing this page's fixed Id and an empty
                // TotalValue. HealthCheckType names the key whose value becomes CurrentValue, and
                // each entry reads the UTC clock on its own.
                var serviceHealths = new ServiceHealthCheckLog[]
                    {
                        new ServiceHealthCheckLog
                        {
                            Id = Guid.Parse("08ddda22-1683-4beb-8729-c39942a28a56"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "LoadTime",
                            CurrentValue = pageMatrix["LoadTime"].ToString(),
                            TotalValue = ""
                        },
                        new ServiceHealthCheckLog
                        {
                            Id = Guid.Parse("08ddda22-1683-4beb-8729-c39942a28a56"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "TotalTransferredKB",
                            CurrentValue = pageMatrix["TotalTransferredKB"].ToString(),
                            TotalValue = ""
                        },
                        new ServiceHealthCheckLog
                        {
                            Id = Guid.Parse("08ddda22-1683-4beb-8729-c39942a28a56"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "TotalResourcesKB",
                            CurrentValue = pageMatrix["TotalResourcesKB"].ToString(),
                            TotalValue = ""
                        },
                        new ServiceHealthCheckLog
                        {
                            Id = Guid.Parse("08ddda22-1683-4beb-8729-c39942a28a56"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "DOMContentLoadedTime",
                            CurrentValue = pageMatrix["DOMContentLoadedTime"].ToString(),
                            TotalValue = ""
                        },
                        new ServiceHealthCheckLog
                        {
                            Id = Guid.Parse("08ddda22-1683-4beb-8729-c39942a28a56"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "TotalRequests",
                            CurrentValue = pageMatrix["TotalRequests"].ToString(),
                            TotalValue = ""
                        }
                    };
                foreach (var healthData in serviceHealths)
                {
                    // Each call is waited on before the next starts, so posts run in array order;
                    // if one throws, the remaining entries are not sent.
                    Utility.CallApi(healthData).Wait();
                }
                #endregion


            }

            #region TestCase Result
            // Evaluated only after the finally block has logged and posted. Both assertions end
            // the test by throwing NUnit's result exceptions.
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
        /// NUnit calls this after each test, whatever its outcome, to close the browser through
        /// driverUtil.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }

    }

}
