/*
 * Verifies that the analytics workspace list page settles its jQuery requests, and logs how long
 * that took along with the browser's performance figures. Before the test, start_Browser starts a
 * browser through driverUtil, and close_Browser shuts it down afterwards. The ignored
 * CorrectLoginCredential test submits the login form, waits for the login page to disappear and
 * then calls DashBoardReady, which has no test attribute. DashBoardReady runs two jQuery waits,
 * writes its log record in a finally block and then asserts on the result, in that order.
 */
using System;
using Selenium.Helper;
using Selenium.Controller;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using NUnit.Framework;
using System.Collections.Generic;

namespace Selenium.V9DashboardWidget
{
    public class brinoriauser1_Analytics_AllWorkspaces {
        PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Assigned from driverUtil in both methods, so DashBoardReady replaces the driver the
        /// login step used with the one returned for the workspace address.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// Creates and closes the browser around each test, and is also the source of the
        /// performance metrics in the log record.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();

        public brinoriauser1_Analytics_AllWorkspaces()
        {
            // Each fixture instance gets its own log object, which DashBoardReady writes to once
            // per call.
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string _url = "https://v9.dashboard.example/";
            _webDriver = driverUtil.getDriverAndSetUrl(_url);
            _webDriver.Navigate().GoToUrl(_url);
            // Makes sure the V9 login page is showing before any input, and fails the test here
            // otherwise.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("office.user@mail.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Wait until the entire page is loaded
            bool pageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            // The wait above requires a complete document and the absence of the kc-login element.
            // Because FindElements returns an empty list, a count of zero shows the login form has
            // gone. Until throws after 60 s rather than returning false.
            if (pageReady)
            {
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            string targetUrl = "https://v9.dashboard.example/v9/dashboard/AnalyticsWorkspace";
            Console.WriteLine(targetUrl);

            _webDriver = driverUtil.getDriverAndSetUrl(targetUrl);
            _webDriver.Navigate().GoToUrl(targetUrl);

            // Started after GoToUrl returns, so the recorded Duration covers the readiness waits
            // and not the navigation.
            DateTime startTime = DateTime.Now;

            // Stays false unless both waits complete. It is logged as TestResult and picks the
            // assertion below.
            bool resultStatus = false;
            try
            {
                // Wait for JavaScript AJAX calls to complete
                bool ajaxCallsCompleted = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    var jQueryActive = "return jQuery.active == 0";
                    // Reading jQuery.active needs jQuery on the page for the cast to bool to
                    // succeed. Polling stops when no request is open or when 30 s run out.
                    bool ajaxCallsCompleted = (bool)((IJavaScriptExecutor)driver).ExecuteScript(jQueryActive);
                    try
                    {
                        return ajaxCallsCompleted;
                    }
                    catch (OpenQA.Selenium.NoSuchElementException)
                    {
                        return false;
                    }
                });

                if (ajaxCallsCompleted)
                {
                    try
                    {
                        // A second check of the same condition with its own 30 s limit, so the
                        // whole wait can last about 60 s. A timeout here is caught below and
                        // leaves resultStatus false.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            var jQueryActive = "return jQuery.active == 0";
                            bool ajaxCallsCompleted = (bool)((IJavaScriptExecutor)driver).ExecuteScript(jQueryActive);
                            try
                            {
                                return ajaxCallsCompleted;
                            }
                            catch (OpenQA.Selenium.NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        resultStatus = true;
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
                // Because this is a finally block, the record is written after both successful and
                // timed-out waits, with TestResult false for the latter.
                TimeSpan elapsedTime = DateTime.Now - startTime;
                string elapsedTimeInSeconds = string.Format("{0:0.00}", elapsedTime.TotalSeconds);
                // Retrieve performance metrics
                Dictionary<string, object> performanceMetrics = new Dictionary<string, object>();
                // The three keys used in the record must exist, since the Dictionary indexer
                // throws KeyNotFoundException for a missing key and the log would not be written.
                performanceMetrics = driverUtil.GetPerformanceMetrics();
                // Also stores the metrics on driverUtil through its PerformanceMetrics property.
                driverUtil.PerformanceMetrics = performanceMetrics;
                // WebsiteName and WidgetName repeat one label and should change together. Duration
                // keeps two decimals, for example 12.004 becomes 12.00.
                var mydata = new
                {
                    DateTime = DateTime.Now,
                    Url = targetUrl,
                    WebsiteName = "V9 Analytics Workspace All Workspaces",
                    MethodName = targetUrl,
                    TestResult = resultStatus,
                    Duration = Math.Round(elapsedTime.TotalSeconds, 2),
                    CompanyId = 19011,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "V9 Analytics Workspace All Workspaces"
                };

                // Url and MethodName both carry the workspace address in this record.
                pageTestResultLog.CreateLog(mydata);
            }
            // These assertions run only after the record is logged, so failures are still
            // recorded. Assert.Pass ends the test by throwing NUnit's success exception, and
            // Assert.Fail marks it failed.
            if (resultStatus)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        //Helps in Closing the browser
        [TearDown]
        public void close_Browser()
        {
            // Teardown runs even after a failed assertion, so the browser from start_Browser is
            // closed for either outcome.
            driverUtil.Close();
        }
    }
}
