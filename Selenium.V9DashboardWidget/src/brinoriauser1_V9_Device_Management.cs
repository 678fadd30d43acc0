/*
 * Runs an NUnit browser test that signs in through a login form, opens one fixed configuration
 * page, waits until jQuery has no requests in flight, and logs the outcome. start_Browser prepares
 * driverUtil, CorrectLoginCredential performs the sign-in and then calls DashBoardReady, and
 * close_Browser shuts the browser. DashBoardReady times its waits, reads performance metrics,
 * writes a result row, and sends five metric values through Utility.CallApi before it asserts from
 * isSuccess.
 */
using System;

using OpenQA.Selenium;
using NUnit.Framework;
using Selenium.Helper;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Databases.PageTest;
using System.Collections.Generic;
using SeleniumExtras.WaitHelpers;
using Selenium.Databases;

namespace Selenium.V9DashboardWidget
{
    /// <summary>
    /// One driver helper, driver reference and result logger per fixture instance, shared by the
    /// test and its setup and teardown.
    /// </summary>
    public class brinoriauser1_V9_Device_Management
    {
        #region "Local Variables:"
        /// <summary>
        /// Set in the constructor and used only inside the finally block of DashBoardReady.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// Created by its field initializer, so start_Browser can use it straight away.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        #endregion

        #region "Constructor:"
        public brinoriauser1_V9_Device_Management()
        {
            pageTestResultLog = new PageTestResultLog();
        }
        #endregion

        #region "Test Setup:"
        [SetUp]
        public void start_Browser()
        {
            // NUnit runs this before each test; the driver lookups in both methods depend on it.
            driverUtil.Init_Browser();
        }
        #endregion

        #region "Test Method/s:"
        [Test]
        public void CorrectLoginCredential()
        {
            String url = "https://v9.portal.example/";
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // The title check comes first, so a wrong page fails the test before any credentials
            // are entered and before anything is logged.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("testuser1@mail.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Wait for page to load
            bool isPageLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            // The 60 s wait above throws WebDriverTimeoutException instead of returning false, so
            // this call happens only after the document is complete and no kc-login element is
            // left.
            if (isPageLoaded)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Reached only through CorrectLoginCredential after sign-in; records the result whatever
        /// happens, then decides pass or fail.
        /// </summary>
        public void DashBoardReady()
        {
            String url = "https://v9.portal.example/v9/Configuration/DeviceList";

            Console.WriteLine(url);
            // A driver for the target page is obtained from driverUtil again before navigation.
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // Start overall timing
            DateTime startTime = DateTime.Now;
            // Turns true only after both waits succeed; any timeout leaves it false for the logged
            // TestResult and the final assert.
            bool isSuccess = false;

            try
            {
                // Up to 30 s of polling; success returns true, and expiry throws
                // WebDriverTimeoutException to the outer catch.
                bool isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30))
                .Until(driver =>
                {
                    string script = "return jQuery.active == 0";
                    // The cast unboxes the script's boolean. Other WebDriver exceptions, such as a
                    // failing script, are not caught in this method: they pass through the finally
                    // block's logging and skip the asserts.
                    bool jQueryActive = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                    try
                    {
                        return jQueryActive; // Check if jQuery processes are complete

                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                if (isPageReady)
                {
                    try
                    {
                        // Wait again until jQuery processes are complete
                        WebDriverWait PageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        // A second 30 s check of the same condition. For example, idle at 3 s
                        // means both waits finish at about 3 s, while the worst case with both
                        // waits running to their limits is about 60 s.
                        PageReady.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            bool jQueryActive = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

                            try
                            {
                                return jQueryActive; // Check if jQuery processes are complete

                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        // Reached only after the second wait has returned.
                        isSuccess = true;

                    }
                    catch (WebDriverTimeoutException)
                    {
                        // Only a timeout in the second wait lands here; logging in finally still
                        // runs with isSuccess false.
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
                // A timeout from the first wait ends up here, leaving isSuccess false, so the
                // logged TestResult is false.
                Console.WriteLine("Element not found or a timeout occurred");

            }
            finally
            {

                // Calculate total execution time
                TimeSpan totalTime = DateTime.Now - startTime;
                string executionTime = string.Format("{0:0.00}", totalTime.TotalSeconds);

                // Retrieve performance metrics
                Dictionary<string, object> metrics = driverUtil.GetPerformanceMetrics();
                // Metrics are read after the waits, pass or fail. Each of the five keys used below
                // must exist, because a missing one throws KeyNotFoundException inside finally,
                // skipping the rest of the logging and replacing any exception already being
                // thrown.
                driverUtil.PerformanceMetrics = metrics;

                // Log the test result
                var items = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "[Sample Tenant] V9 Device Management",
                    MethodName = url,
                    TestResult = isSuccess,
                    Duration = Math.Round(totalTime.TotalSeconds, 2),
                    CompanyId = 19011,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    WidgetName = "[Sample Tenant] V9 Device Management",
                };


                // Writes one row with Duration rounded to two decimals, so 15.678 s becomes 15.68;
                // MethodName repeats url, and the metric values are stored as the raw objects.
                pageTestResultLog.CreateLog(items);
                // Log individual metrics
                var serviceHealthChecks = new[]
                {
                    new ServiceHealthCheckLog
                    {
                        // All five entries reuse this Id and are told apart by HealthCheckType,
                        // which matches the metrics key each one reads; a null value would make
                        // ToString throw NullReferenceException.
                        Id = Guid.Parse("08dcfa3e-46ef-476e-895f-e1ab6c551c5f"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue = metrics["LoadTime"].ToString(),
                        TotalValue = ""
                    },
                     new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcfa3e-46ef-476e-895f-e1ab6c551c5f"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = metrics["TotalTransferredKB"].ToString(),
                        TotalValue = ""
                    },
                      new ServiceHealthCheckLog
                      {
                        Id = Guid.Parse("08dcfa3e-46ef-476e-895f-e1ab6c551c5f"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = metrics["TotalResourcesKB"].ToString(),
                        TotalValue = ""
                     },
                     new ServiceHealthCheckLog
                      {
                        Id = Guid.Parse("08dcfa3e-46ef-476e-895f-e1ab6c551c5f"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = metrics["DOMContentLoadedTime"].ToString(),
                        TotalValue = ""
                     },
                    new ServiceHealthCheckLog
                     {
                        Id = Guid.Parse("08dcfa3e-46ef-476e-895f-e1ab6c551c5f"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = metrics["TotalRequests"].ToString(),
                        TotalValue = ""
                     }
               };


                // Send each metric through the API
                foreach (var healthCheck in serviceHealthChecks)
                {
                    // Sent one by one in array order because each task is waited on. A failing
                    // call throws AggregateException, which stops the loop and, inside finally,
                    // replaces any exception that was propagating.
                    Utility.CallApi(healthCheck).Wait();
                }
            }

            // Runs only when nothing escaped above; both asserts throw to end the test after
            // logging.
            if (isSuccess)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }

        }
        #endregion

        #region "Test Cleanup:"
        [TearDown]
        public void close_Browser()
        {
            // Runs after the test regardless of its result, as long as start_Browser succeeded.
            driverUtil.Close();
        }
        #endregion

    }

}
