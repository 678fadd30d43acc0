/*
 * Runs an NUnit browser test that signs in through a login form, opens one fixed page, waits until
 * jQuery reports no active requests, and records how long that took. start_Browser starts the
 * browser before the test, CorrectLoginCredential signs in and then hands over to DashBoardReady,
 * and close_Browser shuts the browser afterwards. Whatever the wait outcome, DashBoardReady reads
 * page performance metrics from driverUtil, writes one result row through pageTestResultLog, and
 * sends five metric values through Utility.CallApi, one call at a time. Only after all of that
 * does it pass or fail the test from the isSuccess flag.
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
    /// Each fixture instance holds one helper, one driver reference and one result logger; NUnit
    /// calls start_Browser before and close_Browser after the single test, so the browser lives
    /// exactly as long as that test.
    /// </summary>
    public class brinoriauser1_V9_Building_Utilisation_Review_Dashboard
    {
        #region "Local Variables:"
        /// <summary>
        /// Created once in the constructor and used only in the finally block of DashBoardReady, so
        /// a result row is written even when the waits time out.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Never created here; both methods take it from driverUtil, and close_Browser shuts the
        /// browser through driverUtil rather than through this field.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// A field initializer creates it, so it exists before start_Browser runs; it supplies the
        /// browser, the driver, the metrics and the close step.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        #endregion

        #region "Constructor:"
        public brinoriauser1_V9_Building_Utilisation_Review_Dashboard()
        {
            pageTestResultLog = new PageTestResultLog();
        }
        #endregion

        #region "Test Setup:"
        [SetUp]
        public void start_Browser()
        {
            // Must run before any getDriverAndSetUrl call; NUnit runs it before each test in the
            // fixture.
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
            // The title is checked before the form is touched, so a page whose title lacks "V9"
            // fails the test with no sign-in attempted and no result logged.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("testuser1@mail.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Wait for page to load
            bool isPageLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            // The wait above returns only when the document is complete and FindElements finds no
            // kc-login element, which means the form has gone; FindElements gives an empty list
            // rather than throwing. Otherwise it throws WebDriverTimeoutException after 60 s and
            // ends the test here, so DashBoardReady runs only after a sign-in went through.
            if (isPageLoaded)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Not marked [Test], so the runner reaches it only through CorrectLoginCredential, after
        /// sign-in; its outcome is carried by isSuccess and turned into a pass or fail at the very
        /// end.
        /// </summary>
        public void DashBoardReady()
        {
            String url = "https://v9.portal.example/v9/dashboard/Viewer?dashboardId=221i";

            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // Start overall timing
            DateTime startTime = DateTime.Now;
            // startTime was taken after GoToUrl returned, so Duration covers the jQuery waits and
            // the logging lines, not the navigation itself.
            bool isSuccess = false;

            try
            {
                // Polls the condition for up to 30 s; Until returns only once it is true, and a
                // timeout throws WebDriverTimeoutException, which the outer catch handles.
                bool isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30))
                    .Until(driver =>
                    {
                        string script = "return jQuery.active == 0";
                        // The cast unboxes the script's boolean. A script error raises a WebDriver
                        // exception other than a timeout, which no catch here handles; it leaves
                        // the method after the finally block has logged, and the asserts are
                        // skipped.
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
                        // Repeats the same check with its own 30 s limit. For example, if jQuery
                        // goes idle at 4 s, the first wait ends then and this one succeeds on its
                        // first poll, so Duration is about 4 s; at worst the two waits add up to
                        // roughly 60 s.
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
                        // Reached only after both waits returned, and this is the only place the
                        // flag turns true.
                        isSuccess = true;

                    }
                    catch (WebDriverTimeoutException)
                    {
                        // A timeout in the second wait is handled here instead of by the outer
                        // catch, so isSuccess stays false and the finally block still logs.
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
                // A timeout here leaves isSuccess false, so the logged TestResult reflects the
                // failure.
                Console.WriteLine("Element not found or a timeout occurred");

            }
            finally
            {

                // Calculate total execution time
                TimeSpan totalTime = DateTime.Now - startTime;
                string executionTime = string.Format("{0:0.00}", totalTime.TotalSeconds);

                // Retrieve performance metrics
                Dictionary<string, object> metrics = driverUtil.GetPerformanceMetrics();
                // Metrics are read after the waits, whether they succeeded or not. The dictionary
                // must hold all five keys used below, because a missing key makes the indexer
                // throw KeyNotFoundException inside finally; that skips the remaining logging and
                // replaces any exception already leaving the try.
                driverUtil.PerformanceMetrics = metrics;

                // Log the test result
                var items = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "[Sample Tenant] V9 Building Utilisation Review Dashboard",
                    MethodName = url,
                    TestResult = isSuccess,
                    Duration = Math.Round(totalTime.TotalSeconds, 2),
                    CompanyId = 19011,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    WidgetName = "[Sample Tenant] V9 Building Utilisation Review Dashboard",
                };


                // Duration is rounded to two places, so 12.3456 s becomes 12.35. MethodName
                // carries the same url as Url, and the three metric values go in as the raw
                // objects from the dictionary.
                pageTestResultLog.CreateLog(items);

                // Log individual metrics
                var serviceHealthChecks = new[]
                {
                    new ServiceHealthCheckLog
                    {
                        // All five entries share this one Id and differ only by HealthCheckType,
                        // which matches the metrics key each one reads; ToString on a null metric
                        // value would throw NullReferenceException.
                        Id = Guid.Parse("08dcfa3c-deef-41f3-8421-3068769afb95"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue = metrics["LoadTime"].ToString(),
                        TotalValue = ""
                    },
                     new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcfa3c-deef-41f3-8421-3068769afb95"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = metrics["TotalTransferredKB"].ToString(),
                        TotalValue = ""
                    },
                      new ServiceHealthCheckLog
                      {
                        Id = Guid.Parse("08dcfa3c-deef-41f3-8421-3068769afb95"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = metrics["TotalResourcesKB"].ToString(),
                        TotalValue = ""
                     },
                     new ServiceHealthCheckLog
                      {
                        Id = Guid.Parse("08dcfa3c-deef-41f3-8421-3068769afb95"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = metrics["DOMContentLoadedTime"].ToString(),
                        TotalValue = ""
                     },
                    new ServiceHealthCheckLog
                     {
                        Id = Guid.Parse("08dcfa3c-deef-41f3-8421-3068769afb95"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = metrics["TotalRequests"].ToString(),
                        TotalValue = ""
                     }
               };


                // Send each metric through the API
                foreach (var healthCheck in serviceHealthChecks)
                {
                    // Wait blocks, so entries go out one at a time in array order. A failed call
                    // surfaces as AggregateException, which stops the remaining sends and, being
                    // inside finally, replaces any exception in flight.
                    Utility.CallApi(healthCheck).Wait();
                }
             }

            // Reached only when no exception escaped the try/finally. Assert.Pass and Assert.Fail
            // both end the test by throwing NUnit's result exceptions, after the result has
            // already been logged.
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
            // NUnit runs this after the test whether it passed, failed or threw, provided
            // start_Browser succeeded.
            driverUtil.Close();
        }
        #endregion

    }
}
