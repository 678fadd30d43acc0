/*
 * Runs an NUnit browser check that signs in to the web app, opens one analytics page, waits until
 * jQuery reports no pending requests, and records how that went. SetUp starts the browser through
 * the SeleniumBase helper, the single test logs in and only then calls DashBoardReady, and
 * TearDown closes the browser. DashBoardReady keeps a local status flag that starts false and
 * becomes true only after both jQuery waits finish. Whether or not the waits time out, its finally
 * block writes a page result log and then posts five health-check records, one per performance
 * metric. Only after that does the flag decide whether NUnit passes or fails the test.
 */
using System;
using NUnit.Framework;
using OpenQA.Selenium;
using System.Collections.Generic;
using Selenium.Controller;
using System.Linq;
using OpenQA.Selenium.Support.UI;
using Selenium.Helper;
using Selenium.Databases.PageTest;
using System.Web;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace Selenium.V9DashboardWidget
{
    public class LorlaDor_InStore_Analytics_Shopper_DemographicsAndEngagementAnalytics
    {
        /// <summary>
        /// Browser helper used by SetUp, the test and TearDown; the same instance hands out the
        /// driver, supplies the performance metrics and is closed after the test.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        /// <summary>
        /// Writes the page result record in DashBoardReady's finally block; it is created in the
        /// constructor, so it exists before NUnit runs any test method.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Assigned by getDriverAndSetUrl in both the login test and DashBoardReady; DashBoardReady
        /// reassigns it instead of relying on the value left by the login step.
        /// </summary>
        private IWebDriver _webDriver;
        
        public LorlaDor_InStore_Analytics_Shopper_DemographicsAndEngagementAnalytics()
        {
            this.pageTestResultLog = new PageTestResultLog();
        }
        [SetUp]
        public void start_Browser()
        {
            // NUnit runs this before each test, so the browser is initialised before the test asks
            // the helper for a driver.
            driverUtil.Init_Browser();
        }

        [Test]
        public void CorrectLoginCredential()
        {

            string dm = "https://v9.fensatix.com";
            _webDriver = driverUtil.getDriverAndSetUrl(dm);
            _webDriver.Navigate().GoToUrl(dm);
            // Ends the test before any credentials are typed if the loaded page's title lacks V9.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("demo.lorlador@fensatix.com");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Polls the current URL for up to 60 seconds until it contains the dashboard viewer
            // path; if that never happens, Until throws WebDriverTimeoutException and the page
            // check never runs.
            bool loaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(drv => drv.Url.Contains("/v9/dashboard/Viewer"));
            if (loaded)
            {
                 // The page check ends in Assert.Pass or Assert.Fail, and that decides the outcome
                 // of this test.
                 DashBoardReady();
            }
        }


        /// <summary>
        /// Opens the page under test, waits for its jQuery traffic to settle, then logs the result
        /// and the metrics before asserting. The result is held in status, and every path other
        /// than both waits completing leaves it false.
        /// </summary>
        public void DashBoardReady()
        {
            string dm = "https://v9.fensatix.com/v9/Apps/InStoreAnalytics/ShopperDemographicsAndEngagementAnalytics";
            Console.WriteLine(dm);
            _webDriver = driverUtil.getDriverAndSetUrl(dm);
            _webDriver.Navigate().GoToUrl(dm);
            // Timing starts only after GoToUrl has returned, so the logged Duration covers the
            // jQuery waits rather than the initial navigation.
            DateTime pageStart = DateTime.Now;
            
            // The final assert checks this flag, and it is also written to the result log as
            // TestResult.
            bool status = false;

            try
            {
                // Polls for up to 60 seconds until jQuery.active, the count of in-flight jQuery
                // AJAX requests, is zero. The page must define jQuery for the script to evaluate.
                bool pageFullyLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d =>
                      {
                          var script = "return jQuery.active == 0";
                          // The script returns the comparison as a boolean. False makes
                          // WebDriverWait poll again after its interval, and true ends the wait.
                          var result = (bool)((IJavaScriptExecutor)d).ExecuteScript(script);
                          try
                          {
                              return result;
                          }
                          catch (NoSuchElementException)
                          {
                              return false;
                          }

                      });

                if (pageFullyLoaded)
                {

                    try
                    {
                        // Runs the same jQuery.active check again with a 30-second budget. A
                        // timeout here is caught just below and leaves status false.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(d =>
                        {
                            var script = "return jQuery.active == 0";
                            var result = (bool)((IJavaScriptExecutor)d).ExecuteScript(script);
                            try
                            {
                                return result;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }

                        });
                        Console.WriteLine("Page Ready");
                        // Reached only when the second wait returned, so true means jQuery was
                        // idle on both checks.
                        status = true;

                    }
                    catch (WebDriverTimeoutException)
                    {

                        // Timeout of the second wait: status stays false and execution continues
                        // into finally.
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
                // A timeout of the first wait lands here; the finally block still logs and
                // reports, with status false.
                Console.WriteLine("Element not found or a timeout occurred");
            }

            finally
            {


                // Measured at the start of finally, before the metrics are fetched, so the time
                // spent gathering them is not counted.
                TimeSpan pageLoadDuration = DateTime.Now - pageStart;
                String loadDurationInSeconds = string.Format("{0:0.00}", pageLoadDuration.TotalSeconds);
                // Metrics are read by key below. LoadTime, TotalTransferredKB and TotalResourcesKB
                // go to the result log; those three plus DOMContentLoadedTime and TotalRequests
                // become health-check records.
                var myPerfManager = driverUtil.GetPerformanceMetrics();
                // Also keeps the fetched metrics on the helper instance.
                driverUtil.PerformanceMetrics = myPerfManager;

                // Duration keeps two decimals. For example, 4.567 s is stored as 4.57.
                var databaseLog = new
                {
                    DateTime = DateTime.Now,
                    Url = dm,
                    WebsiteName = "[LorlaDor] In-Store Analytics Shopper Demographics & Engagement Analytics",
                    MethodName = dm,
                    TestResult = status,
                    Duration = Math.Round(pageLoadDuration.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = myPerfManager["LoadTime"],
                    TotalTransferredKB = myPerfManager["TotalTransferredKB"],
                    TotalResourcesKB = myPerfManager["TotalResourcesKB"],
                    WidgetName = "[LorlaDor] In-Store Analytics Shopper Demographics & Engagement Analytics",
                };


                // In the record for this run, Url and MethodName both carry the page address,
                // WebsiteName and WidgetName carry the same label, and TestResult carries the
                // status flag.
                pageTestResultLog.CreateLog(databaseLog);

                // One health-check record per metric, five in all, each holding the metric value
                // as text with an empty TotalValue.
                var myList = new List<ServiceHealthCheckLog> { new ServiceHealthCheckLog()
            {
                // All five records carry this same fixed Id, and HealthCheckType tells them apart.
                Id = Guid.Parse("08ddda50-ce27-4e75-8e77-a97e05dfb002"),
                CreatedUtcDateTime = DateTime.UtcNow,
                HealthCheckType = "LoadTime",
                CurrentValue = myPerfManager["LoadTime"].ToString(),
                TotalValue = "",
            },
                new ServiceHealthCheckLog()
            {
                Id = Guid.Parse("08ddda50-ce27-4e75-8e77-a97e05dfb002"),
                CreatedUtcDateTime = DateTime.UtcNow,
                HealthCheckType = "TotalTransferredKB",
                CurrentValue = myPerfManager["TotalTransferredKB"].ToString(),
                TotalValue = "",
            },
                new ServiceHealthCheckLog()
            {
                Id = Guid.Parse("08ddda50-ce27-4e75-8e77-a97e05dfb002"),
                CreatedUtcDateTime = DateTime.UtcNow,
                HealthCheckType = "TotalResourcesKB",
                CurrentValue = myPerfManager["TotalResourcesKB"].ToString(),
                TotalValue = ""
            },
                new ServiceHealthCheckLog()
            {
                Id = Guid.Parse("08ddda50-ce27-4e75-8e77-a97e05dfb002"),
                CreatedUtcDateTime = DateTime.UtcNow,
                HealthCheckType = "DOMContentLoadedTime",
                CurrentValue = myPerfManager["DOMContentLoadedTime"].ToString(),
                TotalValue = ""
            },
                new ServiceHealthCheckLog()
            {
                Id = Guid.Parse("08ddda50-ce27-4e75-8e77-a97e05dfb002"),
                CreatedUtcDateTime = DateTime.UtcNow,
                HealthCheckType = "TotalRequests",
                CurrentValue = myPerfManager["TotalRequests"].ToString(),
                TotalValue = ""
            }
            };

                foreach (ServiceHealthCheckLog serviceHealthCheckLog in myList)
                {
                    // Posts the records one at a time in list order, blocking on each call. If one
                    // throws, Wait rethrows it as an AggregateException, the remaining records are
                    // not sent and the asserts below are skipped.
                    Utility.CallApi(serviceHealthCheckLog).Wait();

                }

            }

            // Runs after finally, so the logs and health checks are written whether the test then
            // passes or fails.
            if (status == true)
            {
                // Assert.Pass throws NUnit's success exception, which ends both this method and
                // the calling login test as passed.
                Assert.Pass();


            }

            else
            {


                // Marks the test failed when either jQuery wait timed out.
                Assert.Fail();
            }


        }

           


        [TearDown]
        public void close_Browser()
        {

            // NUnit calls this after each test, even when an assert or a timeout ended it, so the
            // browser is closed on every outcome.
            driverUtil.Close();


        }  
    }
}
