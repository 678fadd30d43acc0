/*
 * Runs an NUnit browser check that signs into the V9 portal, opens one report viewer page, waits
 * until its jQuery AJAX activity has drained, and records timing and page-weight metrics. NUnit
 * calls start_Browser before the test and close_Browser after it, so the shared SeleniumBase
 * helper is started before CorrectLoginCredential asks it for a driver. After login the test calls
 * DashBoardReady, which times the load, writes a log entry from its finally block whichever way
 * the waits end, and then ends the test with Assert.Pass or Assert.Fail.
 */
using Selenium.Controller;
using Selenium.Helper;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selenium.V9DashboardWidget
{
    public class ELVABEX_V9_Mall_Level_Report_Daily
    {
        /// <summary>
        /// Created in the constructor, so each fixture instance has its own logger, which receives
        /// the record built in DashBoardReady.
        /// </summary>
        PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Assigned by getDriverAndSetUrl in both methods; DashBoardReady reassigns it from
        /// driverUtil right after login, so the dashboard navigation runs on whatever driver that
        /// helper hands back.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// Helper that opens the browser in SetUp, supplies the driver, gathers performance metrics
        /// and closes the browser in TearDown.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();
        public ELVABEX_V9_Mall_Level_Report_Daily()
        {
            this.pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// NUnit runs this before each test, so Init_Browser has run before any getDriverAndSetUrl
        /// call.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// NUnit skips this test and reports it as ignored with this reason; DashBoardReady has no
        /// Test attribute and is reached from here.
        /// </summary>
        [Ignore("This test is currently being ignored.")]
        [Test]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            // Assert.True throws when the title lacks "V9", which ends the test before any
            // credentials are typed.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("mall.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");

            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Polls for up to 60 seconds until the document has finished loading and no element
            // with id kc-login is left, meaning the browser has moved off the login form; Until
            // returns true once that holds and throws WebDriverTimeoutException otherwise.
            bool isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                .Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (isPageReady)
            {
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            // The same string is logged as both Url and MethodName.
            string dashBoardUrl = "https://v9.portal.example/v9/report/viewer?reportid=19994";
            System.Console.WriteLine(dashBoardUrl);
            _webDriver = driverUtil.getDriverAndSetUrl(dashBoardUrl);

            // Navigate to URL
            _webDriver.Navigate().GoToUrl(dashBoardUrl);

            // The clock starts after GoToUrl returns, so Duration covers only the background
            // loading after navigation.
            DateTime StartDt = DateTime.Now;
            // Stays false unless both waits succeed; it sets the logged TestResult and picks the
            // final assertion.
            bool isDashBoardReady = false;
            try
            {
                // jQuery.active counts the page's open jQuery AJAX requests, so 0 means none are
                // in flight; this first wait allows up to 60 seconds and, on timeout, throws to
                // the outer catch.
                bool ajaxIsComplete = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
                {
                    string script = "return jQuery.active == 0";
                    bool jqueryFlag = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                    try
                    {
                        return jqueryFlag;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });
                if (ajaxIsComplete == true)
                {
                    try
                    {
                        // Checks the same condition again with its own 30-second limit, so in the
                        // worst case the two waits take about 90 seconds before the method gives
                        // up.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            bool jqueryFlag = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return jqueryFlag;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        isDashBoardReady = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        // A timeout in the second wait lands here and leaves isDashBoardReady
                        // false, so the entry is still logged and the test then fails.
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
                // Catches a timeout of the first wait; any other exception type is not caught and
                // leaves the method after the finally block has run.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {

                // This section will get executed regardless of the exit point
                TimeSpan ts = (DateTime.Now - StartDt);
                string msec = String.Format("{0:0.00}", ts.TotalSeconds);

                // Collected after the waits finish whatever their outcome, and also stored back on
                // driverUtil.PerformanceMetrics.
                Dictionary<string, object> performanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = performanceMetrics;




                // The Dictionary indexer throws KeyNotFoundException if LoadTime,
                // TotalTransferredKB or TotalResourcesKB is missing, replacing any pending
                // exception. Duration example: 12.3456 elapsed seconds gives Math.Round(12.3456,
                // 2) = 12.35. DateTime is read here, after the waits.
                var item = new
                {
                    DateTime = DateTime.Now,
                    Url = dashBoardUrl,
                    WebsiteName = "[ELVABEX] V9 Mall Level Report (Daily)",
                    MethodName = dashBoardUrl,
                    TestResult = isDashBoardReady ? true : false,
                    Duration = Math.Round(ts.TotalSeconds, 2),
                    CompanyId = 19110,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "[ELVABEX] V9 Mall Level Report (Daily)"
                };
                // Logging comes before the assertions, so a failed check still leaves a record.
                pageTestResultLog.CreateLog(item);
            }

            // Assert.Pass and Assert.Fail both end the test by throwing NUnit exceptions.
            if (isDashBoardReady)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        /// <summary>
        /// NUnit runs this after each test that ran, pass or fail, so the browser is closed even
        /// when an assertion threw.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }

}
