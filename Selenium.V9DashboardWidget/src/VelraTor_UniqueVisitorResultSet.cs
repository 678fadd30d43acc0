/*
 * Logs in to the portal, opens the unique visitor result set page, waits until its jQuery ajax
 * traffic is idle, and records how long that took together with browser performance metrics.
 * CorrectLoginCredential is the only NUnit test here, and it calls DashBoardReady only after the
 * login redirect reaches the dashboard viewer URL. DashBoardReady writes a page test log and five
 * service health check records in a finally block, so they are written whether the waits succeed
 * or time out. Only after that does it report pass or fail to NUnit. SetUp and TearDown call
 * Init_Browser and Close on the shared SeleniumBase instance around each test.
 */
using System;
using System.Collections.Generic;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Interactions;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Databases.PageTest;
using Selenium.Helper;
using SeleniumExtras.WaitHelpers;
using static Selenium.Helper.Utility;
namespace Selenium.V9DashboardWidget
{
    public class VelraTor_UniqueVisitorResultSet
    {
        PageTestResultLog pageTestResultLog; 
        private IWebDriver _webDriver;
        /// <summary>
        /// One instance serves SetUp, the test and TearDown; it also supplies the driver and the
        /// performance metrics.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public VelraTor_UniqueVisitorResultSet()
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
            string baseUrl = "https://v9.portal.example";
            // Create path
            _webDriver = driverUtil.getDriverAndSetUrl(baseUrl);
            _webDriver.Navigate().GoToUrl(baseUrl);
            // If the title lacks "V9", the test fails here, before any credentials are typed.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("tester@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Until polls the lambda until the URL contains the dashboard viewer path. After 60
            // seconds it throws WebDriverTimeoutException instead, which nothing here catches, so
            // the test errors and DashBoardReady never runs.
            bool pageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => d.Url.Contains("/v9/dashboard/Viewer"));
            if (pageReady)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// This method is not marked as a test, so NUnit reaches it only through
        /// CorrectLoginCredential after a successful login.
        /// </summary>
        public void DashBoardReady()
        {
            string baseUrl = "https://v9.portal.example/v9/Apps/FootFallData/UniqueVisitorResultSet";
            Console.WriteLine(baseUrl);
            // Create path
            _webDriver = driverUtil.getDriverAndSetUrl(baseUrl);
            _webDriver.Navigate().GoToUrl(baseUrl);
            // The clock starts after navigation returns, so Duration here measures only the ajax
            // waits. It does not include the page request, unlike the import and export checks.
            DateTime startTime = DateTime.Now;
            
            // Becomes true only when both ajax waits finish without a timeout; it feeds the logged
            // TestResult and the final assertion.
            bool isSuccess = false;
            try
            {
                // Wait for a specific ajax completeion.
                // WebDriverWait errors if the ajax call is not found or is stil in progress after 60s
                bool isHomepageLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
                {
                    // jQuery.active counts the page's jQuery ajax requests still in flight, so the
                    // script yields true once none are pending.
                    var dynamicContentLoading = "return jQuery.active == 0";
                    var dynamicReady = (bool)((IJavaScriptExecutor)driver).ExecuteScript(dynamicContentLoading);
                    try
                    {
                        return dynamicReady;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });
                if (isHomepageLoaded)
                {
            try
            {
                // A second idle check with a 30 second limit, which also waits out any jQuery
                // requests that began after the first wait. A timeout here is caught by the inner
                // catch and leaves isSuccess false.
                var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                wait.Until(driver =>
                {
                    var dynamicContentLoading = "return jQuery.active == 0";
                    var dynamicReady = (bool)((IJavaScriptExecutor)driver).ExecuteScript(dynamicContentLoading);
                    try
                    {
                        return dynamicReady;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });
                        Console.WriteLine("Page Ready");
                        isSuccess = true;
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
                // Catches only a timeout from the first wait. Other exceptions pass through the
                // finally block and end the test before the assertions below.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                TimeSpan duration = DateTime.Now - startTime;
                string formattedDuration = string.Format("{0:0.00}", duration.TotalSeconds);
                // Five keys are read below: LoadTime, TotalTransferredKB, TotalResourcesKB,
                // DOMContentLoadedTime and TotalRequests. Each must be present, since a missing
                // key makes the indexer throw KeyNotFoundException inside the finally block.
                Dictionary< string,dynamic> performanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = performanceMetrics;

                // Url and MethodName both hold the page address, and Duration is rounded to two
                // places, so 12.3456 seconds is logged as 12.35.
                var log = new
                {
                    DateTime = DateTime.Now,
                    Url = baseUrl,
                    WebsiteName = "[VelraTor] V9 Apps Unique Visitor Result Set",
                    MethodName = baseUrl,
                    TestResult = isSuccess,
                    Duration = Math.Round(duration.TotalSeconds,2),
                    CompanyId = 17048,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 Apps Unique Visitor Result Set"
            };
            pageTestResultLog.CreateLog(log);

                // One record per metric, all sharing the same Id and told apart by
                // HealthCheckType; CurrentValue is the metric's ToString text.
                List<ServiceHealthCheckLog> serviceHealthCheckLogs = new List<ServiceHealthCheckLog>
                {
                            new ServiceHealthCheckLog
                            {
                                Id = System.Guid.Parse("08ddda24-9bbc-4318-8cdf-a5059493b6ee"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = "LoadTime",
                                CurrentValue = performanceMetrics["LoadTime"].ToString(),
                                TotalValue = ""
                             },

                              new ServiceHealthCheckLog
                              {
                                  Id = System.Guid.Parse("08ddda24-9bbc-4318-8cdf-a5059493b6ee"),
                                  CreatedUtcDateTime = DateTime.UtcNow,
                                  HealthCheckType = "TotalTransferredKB",
                                  CurrentValue = performanceMetrics["TotalTransferredKB"].ToString(),
                                  TotalValue = ""
                              },

                              new ServiceHealthCheckLog
                              {
                                  Id = System.Guid.Parse("08ddda24-9bbc-4318-8cdf-a5059493b6ee"),
                                  CreatedUtcDateTime = DateTime.UtcNow,
                                  HealthCheckType = "TotalResourcesKB",
                                  CurrentValue = performanceMetrics["TotalResourcesKB"].ToString(),
                                  TotalValue = ""
                              },

                              new ServiceHealthCheckLog
                              {
                                  Id = System.Guid.Parse("08ddda24-9bbc-4318-8cdf-a5059493b6ee"),
                                  CreatedUtcDateTime = DateTime.UtcNow,
                                  HealthCheckType = "DOMContentLoadedTime",
                                  CurrentValue = performanceMetrics["DOMContentLoadedTime"].ToString(),
                                  TotalValue = ""
                              },

                              new ServiceHealthCheckLog
                              {
                                  Id = System.Guid.Parse("08ddda24-9bbc-4318-8cdf-a5059493b6ee"),
                                  CreatedUtcDateTime = DateTime.UtcNow,
                                  HealthCheckType = "TotalRequests",
                                  CurrentValue = performanceMetrics["TotalRequests"].ToString(),
                                  TotalValue = ""
                              }
                };
                // Each call is awaited with Wait before the next starts, so records go out one at
                // a time in list order. A failing call surfaces as an AggregateException, which
                // stops the remaining sends and skips the assertions.
                foreach (var serviceHealthCheckLog in serviceHealthCheckLogs)
                {
                    Utility.CallApi(serviceHealthCheckLog).Wait();
                }
            }

            // Assert.Pass and Assert.Fail both end the test by throwing, so they come after the
            // finally block to let the logs be written first.
            if (isSuccess)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        /// <summary>
        /// NUnit runs this after each test, including a failed one, so Close is still reached.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
