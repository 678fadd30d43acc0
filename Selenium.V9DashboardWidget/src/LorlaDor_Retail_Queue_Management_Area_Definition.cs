/*
 * Signs in to the web app in a browser, opens one queue-management page, and treats the page as
 * ready once jQuery has no active AJAX requests, checked twice in a row. NUnit SetUp starts the
 * browser via SeleniumBase, the single test performs the login and hands off to DashBoardReady
 * once the viewer URL is reached, and TearDown closes the browser. DashBoardReady flips a local
 * status flag to true only after both waits succeed. Its finally block writes a result log and
 * posts five health-check records, one per performance metric, before the flag becomes an NUnit
 * pass or fail.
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
    public class LorlaDor_Retail_Queue_Management_Area_Definition
    {

        /// <summary>
        /// Shared helper that creates the driver, provides the performance metrics and closes the
        /// browser for this fixture.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        /// <summary>
        /// Built in the constructor; DashBoardReady's finally block uses it to store the result
        /// record for the run.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Holds the driver from getDriverAndSetUrl. DashBoardReady fetches it again, replacing the
        /// value left by the login test.
        /// </summary>
        private IWebDriver _webDriver;


        public LorlaDor_Retail_Queue_Management_Area_Definition()
        {
            this.pageTestResultLog = new PageTestResultLog();
        }
        [SetUp]
        public void start_Browser()
        {
            // NUnit calls this before each test, so the browser is ready before the test requests
            // a driver.
            driverUtil.Init_Browser();
        }

        [Test]
        public void CorrectLoginCredential()
        {

            string dm = "https://v9.fensatix.com";
            _webDriver = driverUtil.getDriverAndSetUrl(dm);
            _webDriver.Navigate().GoToUrl(dm);
            // Ends the test before the credentials are entered if the page title does not include
            // V9.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("demo.lorlador@fensatix.com");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Waits up to 60 seconds for the URL to show the dashboard viewer path. On timeout,
            // Until throws WebDriverTimeoutException and the page check is never run.
            bool loaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(drv => drv.Url.Contains("/v9/dashboard/Viewer"));
            if (loaded)
            {
                // The page check ends with its own Assert.Pass or Assert.Fail, which sets the
                // result of this test.
                DashBoardReady();
            }
        }


        /// <summary>
        /// Loads the page under test, waits for jQuery requests to finish, then logs the result and
        /// metrics and asserts. Status stays false on every path except the one where both waits
        /// complete.
        /// </summary>
        public void DashBoardReady()
        {
            string dm = "https://v9.fensatix.com/v9/Apps/RetailQueueManagement/AreaDefinitions";
            Console.WriteLine(dm);
            _webDriver = driverUtil.getDriverAndSetUrl(dm);
            _webDriver.Navigate().GoToUrl(dm);
            // The clock starts only after GoToUrl has returned, so Duration covers the jQuery
            // waits, not the page navigation.
            DateTime pageStart = DateTime.Now;

            // Checked by the final assert and written to the result log as TestResult.
            bool status = false;

            try
            {
                // Polls for up to 60 seconds until jQuery.active, jQuery's count of outstanding
                // AJAX requests, equals zero. The page must define jQuery for this script to work.
                bool pageFullyLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d =>
                      {
                          var script = "return jQuery.active == 0";
                          // The boolean from the script is the poll result. False makes
                          // WebDriverWait retry after its polling interval.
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
                        // A second run of the same check with 30 seconds allowed; its timeout is
                        // caught below and keeps status false.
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
                        // Only reached when the second wait has returned, so true means jQuery was
                        // idle both times.
                        status = true;

                    }
                    catch (WebDriverTimeoutException)
                    {

                        // Timeout of the second wait: status is still false and finally runs next.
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
                // Timeout of the first wait: finally still logs and reports, and status remains
                // false.
                Console.WriteLine("Element not found or a timeout occurred");
            }

            finally
            {
                // Computed before the metrics are requested, so collecting them does not add to
                // Duration.
                TimeSpan pageLoadDuration = DateTime.Now - pageStart;
                String loadDurationInSeconds = string.Format("{0:0.00}", pageLoadDuration.TotalSeconds);
                // The metrics are accessed by key. Three of them feed the result log, and those
                // three plus DOMContentLoadedTime and TotalRequests are sent as health-check
                // records.
                var myPerfManager = driverUtil.GetPerformanceMetrics();
                // Also saves the metrics on the helper instance.
                driverUtil.PerformanceMetrics = myPerfManager;


                // Duration keeps two decimals. For example, 3.004 s becomes 3.
                var databaseLog = new
                {
                    DateTime = DateTime.Now,
                    Url = dm,
                    WebsiteName = "[LorlaDor] Retail Queue Management Area Definition",
                    MethodName = dm,
                    TestResult = status,
                    Duration = Math.Round(pageLoadDuration.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = myPerfManager["LoadTime"],
                    TotalTransferredKB = myPerfManager["TotalTransferredKB"],
                    TotalResourcesKB = myPerfManager["TotalResourcesKB"],
                    WidgetName = "[LorlaDor] Retail Queue Management Area Definition",
                };


                // Stores the run: the page address appears in both Url and MethodName, the same
                // label fills WebsiteName and WidgetName, and TestResult holds status.
                pageTestResultLog.CreateLog(databaseLog);

                // Five health-check records, one per metric, each with its value as a string and
                // an empty TotalValue.
                var myList = new List<ServiceHealthCheckLog> { new ServiceHealthCheckLog()
                {
                    // The same fixed Id is used for all five records; HealthCheckType
                    // distinguishes them.
                    Id = Guid.Parse("08ddda4f-6cd4-44be-82d2-6367df100b3c"),
                    CreatedUtcDateTime = DateTime.UtcNow,
                    HealthCheckType = "LoadTime",
                    CurrentValue = myPerfManager["LoadTime"].ToString(),
                    TotalValue = "",
                },
                    new ServiceHealthCheckLog()
                    {
                        Id = Guid.Parse("08ddda4f-6cd4-44be-82d2-6367df100b3c"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = myPerfManager["TotalTransferredKB"].ToString(),
                        TotalValue = "",
                    },
                    new ServiceHealthCheckLog()
                    {
                        Id = Guid.Parse("08ddda4f-6cd4-44be-82d2-6367df100b3c"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = myPerfManager["TotalResourcesKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog()
                    {
                        Id = Guid.Parse("08ddda4f-6cd4-44be-82d2-6367df100b3c"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = myPerfManager["DOMContentLoadedTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog()
                    {
                        Id = Guid.Parse("08ddda4f-6cd4-44be-82d2-6367df100b3c"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = myPerfManager["TotalRequests"].ToString(),
                        TotalValue = ""
                    }
                };

                foreach (ServiceHealthCheckLog serviceHealthCheckLog in myList)
                {
                    // Calls the API once per record, in list order, waiting for each call to
                    // complete. A thrown error comes out of Wait as an AggregateException, the
                    // rest are not sent and the asserts are skipped.
                    Utility.CallApi(serviceHealthCheckLog).Wait();

                }

            }

            // Checked only after finally, so results are recorded on both outcomes.
            if (status == true)
            {
                // Assert.Pass throws NUnit's success exception, so this method and the calling
                // login test end as passed.
                Assert.Pass();


            }

            else
            {


                // Taken when either jQuery wait timed out.
                Assert.Fail();
            }


        }


        [TearDown]
        public void close_Browser()
        {

            // Called by NUnit after each test, including failed ones, so the browser is always
            // released.
            driverUtil.Close();


        }


    }
}
