/*
 * Holds an NUnit browser test that signs in through a login form, opens one fixed page, waits for
 * jQuery to finish, and logs the outcome; the test is marked Ignore, so the runner skips it.
 * start_Browser and close_Browser bracket the test through driverUtil, and CorrectLoginCredential
 * calls DashBoardReady after sign-in. Unlike the other fixtures, DashBoardReady here writes only
 * the single result row and sends no separate metric values.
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
    /// One helper, driver reference and logger per fixture instance, used by the test and its setup
    /// and teardown.
    /// </summary>
    public class brinoriauser1_V9_dashboard_AllDashboards
    {
        #region "Local Variables:"
        /// <summary>
        /// Built in the constructor and written to only from the finally block of DashBoardReady.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        SeleniumBase driverUtil = new SeleniumBase();
        #endregion

        #region "Constructor:"
        public brinoriauser1_V9_dashboard_AllDashboards()
        {
            pageTestResultLog = new PageTestResultLog();
        }
        #endregion

        #region "Test Setup:"
        [SetUp]
        public void start_Browser()
        {
            // Would prepare the browser before the test, but NUnit does not run setup for an
            // ignored test.
            driverUtil.Init_Browser();
        }
        #endregion

        #region "Test Method/s:"
        /// <summary>
        /// Ignore makes NUnit skip this test, so neither sign-in nor DashBoardReady runs from the
        /// runner, and start_Browser and close_Browser are not called for it.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            String url = "https://v9.portal.example/";
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("testuser1@mail.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Wait for page to load
            bool isPageLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            // The 60 s wait above throws on timeout, so this call happens only once the document
            // is complete and no kc-login element remains.
            if (isPageLoaded)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Called only from CorrectLoginCredential after sign-in; it logs the result in finally and
        /// then passes or fails the test.
        /// </summary>
        public void DashBoardReady()
        {
            String url = "https://v9.portal.example/v9/dashboard/v9Dashboard";

            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // Start overall timing
            DateTime startTime = DateTime.Now;
            // Becomes true only after both waits return; a timeout in either wait keeps it false.
            bool isSuccess = false;

            try
            {
                // Polls for up to 30 s; a timeout throws WebDriverTimeoutException, which the
                // outer catch handles.
                bool isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30))
                .Until(driver =>
                {

                    string script = "return jQuery.active == 0";
                    // The script's boolean result is unboxed here. Other WebDriver errors from the
                    // script are not caught in this method and leave it after the finally block
                    // has logged.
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
                        // Repeats the check with a fresh 30 s limit. If the page is idle at 5 s,
                        // both waits end at about 5 s, while both running to their limits take
                        // about 60 s.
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
                        // Only reached after both waits have returned.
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
                // A first-wait timeout lands here with isSuccess still false, which is the
                // TestResult that gets logged.
                Console.WriteLine("Element not found or a timeout occurred");

            }
            finally
            {

                // Calculate total execution time
                TimeSpan totalTime = DateTime.Now - startTime;
                string executionTime = string.Format("{0:0.00}", totalTime.TotalSeconds);

                // Retrieve performance metrics
                Dictionary<string, object> metrics = driverUtil.GetPerformanceMetrics();
                // Metrics are read after the waits, pass or fail. Only LoadTime,
                // TotalTransferredKB and TotalResourcesKB are read below, and a missing one throws
                // KeyNotFoundException inside finally.
                driverUtil.PerformanceMetrics = metrics;

                // Log the test result
                var items = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "V9 All Dashboard",
                    MethodName = url,
                    TestResult = isSuccess,
                    Duration = Math.Round(totalTime.TotalSeconds, 2),
                    CompanyId = 19011,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    WidgetName = "V9 All Dashboard",
                };


                // The only output of this method: Duration is rounded to two places, so 9.994 s
                // becomes 9.99, and no metric is sent individually.
                pageTestResultLog.CreateLog(items);
            }

            // Reached only if nothing escaped the try/finally; Assert.Pass and Assert.Fail both
            // throw to end the test after the row is written.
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
            // NUnit calls this after a test that actually ran, whatever its result.
            driverUtil.Close();
        }

        #endregion

    }
}
