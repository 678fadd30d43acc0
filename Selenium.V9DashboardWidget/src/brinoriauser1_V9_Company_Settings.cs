/*
 * Runs an NUnit browser test that signs in through a login form, opens one fixed configuration
 * page, waits for jQuery to finish its requests, and records the outcome and timing. start_Browser
 * starts the browser through driverUtil, and CorrectLoginCredential signs in before it calls
 * DashBoardReady. In its finally block, DashBoardReady reads performance metrics, writes one
 * result row and sends five metric values through Utility.CallApi. The test then passes or fails
 * according to isSuccess, and close_Browser shuts the browser.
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
    /// One helper, one driver reference and one logger per fixture instance; the browser is opened
    /// in start_Browser and closed in close_Browser around the single test.
    /// </summary>
    public class brinoriauser1_V9_Company_Settings
    {
        #region "Local Variables:"
        /// <summary>
        /// Built in the constructor and used only from the finally block of DashBoardReady.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// Exists before start_Browser because it is created by a field initializer.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        #endregion

        #region "Constructor:"
        public brinoriauser1_V9_Company_Settings()
        {
            pageTestResultLog = new PageTestResultLog();
        }
        #endregion

        #region "Test Setup:"
        [SetUp]
        public void start_Browser()
        {
            // Has to run before either method asks driverUtil for a driver.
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
            // A title without "V9" fails the test at this point, before credentials are typed and
            // before anything is logged.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("testuser1@mail.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            // Submitting through the button element submits the form that contains it.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Wait for page to load
            bool isPageLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            // The 60 s wait above either returns true, once the document is complete and no
            // kc-login element remains, or throws WebDriverTimeoutException, so DashBoardReady is
            // reached only after the login form has disappeared.
            if (isPageLoaded)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Called only from CorrectLoginCredential once sign-in has completed; not a test on its
        /// own, so NUnit never runs it directly.
        /// </summary>
        public void DashBoardReady()
        {
            String url = "https://v9.portal.example/v9/Configuration/CompanySettings";

            Console.WriteLine(url);
            // The driver is fetched from driverUtil again for this page before navigating.
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // Start overall timing
            DateTime startTime = DateTime.Now;
            // Stays false on every path except full success of both waits; the finally block logs
            // this value either way.
            bool isSuccess = false;

            try
            {
                // Waits up to 30 s for jQuery.active to reach zero; a timeout is thrown rather
                // than returned, and the outer catch takes it.
                bool isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30))
                .Until(driver =>
                {
                    string script = "return jQuery.active == 0";
                    // The script's boolean result is unboxed here. Any exception other than
                    // WebDriverTimeoutException, such as a script error, is not caught in this
                    // method: the finally block still logs, and the asserts are not reached.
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
                        // Same condition again with a fresh 30 s limit. If the page is idle at 6
                        // s, the first wait returns then and this one returns on its first poll,
                        // giving a Duration near 6 s.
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
                        // Set only after both Until calls have returned.
                        isSuccess = true;

                    }
                    catch (WebDriverTimeoutException)
                    {
                        // Catches a timeout from the second wait only; isSuccess remains false,
                        // and metrics and results are still logged in finally.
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
                // After a timeout isSuccess stays false, so TestResult is logged as false.
                Console.WriteLine("Element not found or a timeout occurred");

            }
            finally
            {

                // Calculate total execution time
                TimeSpan totalTime = DateTime.Now - startTime;
                string executionTime = string.Format("{0:0.00}", totalTime.TotalSeconds);

                // Retrieve performance metrics
                Dictionary<string, object> metrics = driverUtil.GetPerformanceMetrics();
                // Metrics are taken after the waits whatever their outcome. All five keys read
                // below must be present, or the indexer throws KeyNotFoundException inside
                // finally, skipping the remaining logging and hiding any earlier exception.
                driverUtil.PerformanceMetrics = metrics;

                // Log the test result
                var items = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "[Sample Tenant] V9 Company Settings",
                    MethodName = url,
                    TestResult = isSuccess,
                    Duration = Math.Round(totalTime.TotalSeconds, 2),
                    CompanyId = 19011,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    WidgetName = "[Sample Tenant] V9 Company Settings",
                };


                // The row records TestResult from isSuccess and Duration rounded to two decimals,
                // so 7.006 s becomes 7.01; Url and MethodName both hold url.
                pageTestResultLog.CreateLog(items);

                // Log individual metrics
                var serviceHealthChecks = new[]
                {
                    new ServiceHealthCheckLog
                    {
                        // Every entry in this array uses the same Id; HealthCheckType names the
                        // metrics key each CurrentValue is read from, and a null value would make
                        // ToString throw NullReferenceException.
                        Id = Guid.Parse("08dcfa3e-ceb2-45f0-8020-08ad2e8158f3"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue = metrics["LoadTime"].ToString(),
                        TotalValue = ""
                    },
                     new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcfa3e-ceb2-45f0-8020-08ad2e8158f3"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = metrics["TotalTransferredKB"].ToString(),
                        TotalValue = ""
                    },
                      new ServiceHealthCheckLog
                      {
                        Id = Guid.Parse("08dcfa3e-ceb2-45f0-8020-08ad2e8158f3"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = metrics["TotalResourcesKB"].ToString(),
                        TotalValue = ""
                     },
                     new ServiceHealthCheckLog
                      {
                        Id = Guid.Parse("08dcfa3e-ceb2-45f0-8020-08ad2e8158f3"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = metrics["DOMContentLoadedTime"].ToString(),
                        TotalValue = ""
                     },
                    new ServiceHealthCheckLog
                     {
                        Id = Guid.Parse("08dcfa3e-ceb2-45f0-8020-08ad2e8158f3"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = metrics["TotalRequests"].ToString(),
                        TotalValue = ""
                     }
               };


                // Send each metric through the API
                foreach (var healthCheck in serviceHealthChecks)
                {
                    // Each call is awaited synchronously, in array order. A failing call throws
                    // AggregateException from Wait, which stops the remaining sends and, coming
                    // from finally, replaces any exception in flight.
                    Utility.CallApi(healthCheck).Wait();
                }
            }

            // Runs only if nothing escaped the block above; Assert.Pass and Assert.Fail both throw
            // to end the test after logging is done.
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
            // NUnit calls this after the test finishes, whatever its outcome.
            driverUtil.Close();
        }
        #endregion

    }
}
