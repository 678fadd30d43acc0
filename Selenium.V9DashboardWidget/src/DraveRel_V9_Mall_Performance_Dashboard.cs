/*
 * Measures how long one dashboard page takes to settle after login and records the result. NUnit
 * calls start_Browser before the test and close_Browser after it, and both act on the fixture's
 * one SeleniumBase. The test logs in, waits for the login form to disappear, then hands control to
 * DashBoardReady. DashBoardReady opens the dashboard and polls jQuery's pending-request count.
 * Whether those waits succeed or time out, it writes one entry through PageTestResultLog and then
 * passes or fails the test. The Ignore attribute makes NUnit skip the test.
 */
using System;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.Extensions;
using System.Linq;
using NUnit.Framework;
using System.Web;

using OpenQA.Selenium.Support.UI;


using System.Security.Cryptography;
using System.Net.Http.Headers;
using System.Net.Http;
using Selenium.Helper;
using Selenium.Controller;


namespace Selenium.V9DashboardWidget
{
    public class DraveRel_V9_Mall_Performance_Dashboard
    {
        
        /// <summary>
        /// Created with the fixture instance, which NUnit reuses, so start_Browser, the test and
        /// close_Browser all work on this same helper.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Null until the test runs; both methods overwrite it with whatever
        /// driverUtil.getDriverAndSetUrl returns for their URL.
        /// </summary>
        private IWebDriver _webDriver;

        public DraveRel_V9_Mall_Performance_Dashboard()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            // Runs before each test, so the browser exists before CorrectLoginCredential asks
            // driverUtil for a driver.
            driverUtil.Init_Browser();
        }

        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.portal.example/";

            _webDriver = driverUtil.getDriverAndSetUrl(url);

            _webDriver.Navigate().GoToUrl(url);
            // Fails the test at once, before any credentials are typed, if the page title lacks
            // "V9".
            Assert.True(_webDriver.Title.Contains("V9"));


            _webDriver.FindElement(By.Id("username")).SendKeys("qa.tester@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            // Submit sends the form that contains the login button, so the page leaves the login
            // form.
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            IJavaScriptExecutor js = (IJavaScriptExecutor)_webDriver;

            // Polls until the document has finished loading and no element with id kc-login
            // remains, meaning the login form is gone. After 60 s WebDriverWait throws
            // WebDriverTimeoutException, which ends the test before DashBoardReady runs.
            bool IsPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until((d) =>
            {
                return js.ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0;
            });
            if (IsPageReady == true)
            {
                DashBoardReady(); // Only calls the next test method if the first test succeeds

            }

        }

        /// <summary>
        /// Has no [Test] attribute, so NUnit reaches it only through CorrectLoginCredential, and
        /// its Assert.Pass or Assert.Fail decides that test's outcome.
        /// </summary>
        public void DashBoardReady()
        {
            string url = "https://v9.portal.example/v9/dashboard/Viewer?dashboardId=19854";
            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);

            _webDriver.Navigate().GoToUrl(url);
            // Start high-precision timing
            DateTime startTime = DateTime.Now;
            // Turns true only after both waits finish, and it alone drives TestResult and the
            // final assertion.
            bool isDashBoardReady = false;
            try
            {
                // Wait for AJAX calls to complete
                bool ajaxCompleted = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string script = "return jQuery.active == 0";
                    // jQuery.active counts jQuery's in-flight AJAX requests, so the script yields
                    // true once none remain. ExecuteScript returns object, hence the cast. Until
                    // keeps calling this lambda until it returns true or 30 s pass.
                    var result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                    try
                    {
                        return result;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                // Check if AJAX calls are completed
                if (ajaxCompleted)
                {
                    try
                    {
                        // Repeats the same 30 s poll; a timeout here is caught just below, so the
                        // outer catch only sees a timeout from the first wait.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            var result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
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
                        isDashBoardReady = true;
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
                // Reached when the first wait passes 30 s; isDashBoardReady stays false, and the
                // finally block still logs a failing entry.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {   // End high-precision timing
                // The clock starts after GoToUrl returns, so the span covers only the waits. For
                // example, if the first wait times out, loadTime is about 30 s and Duration logs
                // roughly 30.0.
                var loadTime = DateTime.Now - startTime;
                string roundLoadTime = String.Format("{0:0.00}", loadTime.TotalSeconds);
                // Retrieve performance metrics using GetPerformanceMetrics()
                var performanceMetrics = driverUtil.GetPerformanceMetrics();

                // Stores the metrics on the shared helper as well as putting them into the log
                // entry.
                driverUtil.PerformanceMetrics = performanceMetrics;

                // MethodName repeats the URL, and Duration is rounded to two places, so 12.3456 s
                // is logged as 12.35.
                var test_log = new {
                    DateTime = DateTime.Now,
                    Url = url ,
                    WebsiteName = "[DraveRel] V9 Mall Performance Dashboard",
                    MethodName = url,
                    TestResult = isDashBoardReady,
                    Duration = Math.Round(loadTime.TotalSeconds, 2),
                    CompanyId = 17603,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB =  performanceMetrics["TotalTransferredKB"],       // Transferred KB!
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "[DraveRel] V9 Mall Performance Dashboard"
                };

                pageTestResultLog.CreateLog(test_log);

            }

            if (isDashBoardReady)
            {
                // Sits after the finally block, so the log entry is written before NUnit records
                // the outcome; Pass and Fail both end the method by throwing.
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }



        [TearDown]
        public void close_Browser()
        {
            // Runs after each test, even a failed one, and closes the browser that start_Browser
            // opened.
            driverUtil.Close();
        }
    }
}
