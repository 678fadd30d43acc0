/*
 * Signs in and then measures whether the timeseriescomparison dashboard page settles, meaning
 * jQuery reports no active requests within two 30-second waits. start_Browser and close_Browser
 * bracket the test through NUnit's SetUp and TearDown. CorrectLoginCredential hands over to
 * DashBoardReady only after the login form has gone. DashBoardReady times the waits, writes one
 * entry with the outcome and browser performance metrics to PageTestResultLog, and passes or fails
 * the test from that same outcome. NUnit skips the test while the Ignore attribute is present.
 */
using System;
using System.Linq;
using Selenium.Controller;
using Selenium.Helper;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using SeleniumExtras.WaitHelpers;
using System.Security.Principal;

namespace Selenium.V9DashboardWidget
{
    public class brinoriauser1_Analytics_Widget_TimeSeriesComparison
    {
        PageTestResultLog pageTestResultLog;
        private OpenQA.Selenium.IWebDriver _webDriver;
        /// <summary>
        /// Starts and closes the browser, supplies the driver to both methods, and provides the
        /// performance metrics read in DashBoardReady.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();
        public brinoriauser1_Analytics_Widget_TimeSeriesComparison()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// This is the only NUnit entry point in the class; DashBoardReady is reached only through
        /// it.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            String loginLink = "https://v9.portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(loginLink);
            _webDriver.Navigate().GoToUrl(loginLink);
            // The title check runs before any typing, so a wrong landing page fails here instead
            // of at FindElement.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(OpenQA.Selenium.By.Id("username")).SendKeys("qauser1@mail.example");
            _webDriver.FindElement(OpenQA.Selenium.By.Id("password")).SendKeys("<password>");
            // The wait below allows 60 seconds for readyState to be complete and for every
            // kc-login element to be gone. If neither happens in time, it throws and the test
            // errors before the dashboard step.
            _webDriver.FindElement(OpenQA.Selenium.By.Id("kc-login")).Submit();

            // Wait until the DOM is fully loaded , "document.readyState" is JavaScript ,
            bool IsPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (IsPageReady == true)
            {
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            string pageUrl = "https://v9.portal.example/v9/dashboard/timeseriescomparison";

            Console.WriteLine(pageUrl);

            _webDriver = driverUtil.getDriverAndSetUrl(pageUrl);
            _webDriver.Navigate().GoToUrl(pageUrl);
            // Timing begins after navigation returns, so Duration covers only the jQuery polling.
            DateTime startPage = DateTime.Now;
            bool isSuccessfulLoad = false;

            try
            {
                // Each poll runs a script that checks that jQuery.active equals 0. After 30
                // seconds without success, Until throws WebDriverTimeoutException, which the outer
                // catch handles. Other exceptions from the script are not caught and propagate
                // after logging.
                bool IsPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string scriptInner = "return jQuery.active == 0";
                    var result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(scriptInner);
                    try
                    {
                        return result;
                    }
                    catch (OpenQA.Selenium.NoSuchElementException)
                    {
                        return false;
                    }
                });
                if (IsPageReady)
                {
                    try
                    {
                        // A second, independent 30-second poll of the same condition; the load
                        // counts as successful only after both polls return.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            var result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return result;
                            }
                            catch (OpenQA.Selenium.NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        isSuccessfulLoad = true;
                    }
                    catch (OpenQA.Selenium.WebDriverTimeoutException)
                    {
                        Console.WriteLine("Element not found");
                    }
                }
                else
                {
                    Console.WriteLine("Page Not Ready");
                }
            }
            catch (OpenQA.Selenium.WebDriverTimeoutException)
            {
                // Reached on a first-wait timeout; isSuccessfulLoad stays false, so the log and
                // the assertion both report failure.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Calculate the elapsed time
                TimeSpan elapsedPageTime = DateTime.Now - startPage;
                var totalLoadTimeInMilliseconds = string.Format("{0:0.00}", elapsedPageTime.TotalSeconds);

                // Get the performance metrics: 
                var performanceMetrics = driverUtil.GetPerformanceMetrics();
                // The metrics are fetched once here and stored on driverUtil; LoadTime,
                // TotalTransferredKB and TotalResourcesKB are then read from this result by key.
                driverUtil.PerformanceMetrics = performanceMetrics;
                // Duration is elapsed seconds rounded to two places, for example 12.006 becomes
                // 12.01. Both page-name fields carry the same label, and MethodName repeats the
                // URL.
                var pageInfo = new
                {
                    DateTime = DateTime.Now, // Current Date
                    Url = pageUrl, // Get the current URL
                    WebsiteName = "V9 Analytics Widget > Time Series Comparison", // Get the page title
                    MethodName = pageUrl, // Get the file/directory path
                    TestResult = isSuccessfulLoad, // Whether the function has loaded successfully
                    Duration = Math.Round(elapsedPageTime.TotalSeconds, 2), // Load Time(seconds)
                    CompanyId = 19011, // KB
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"], // Total transferred resources (KB)
                    WidgetName = "V9 Analytics Widget > Time Series Comparison"
                };

                // Because this runs in finally, every completed or timed-out attempt leaves a log
                // entry.
                pageTestResultLog.CreateLog(pageInfo);
            }

            // Assert.Pass and Assert.Fail both throw in NUnit, so the test result matches
            // TestResult in the log.
            if (isSuccessfulLoad)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }

        }

        /// <summary>
        /// NUnit calls this after the test, passed or failed, as long as start_Browser finished
        /// without error.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }

    }
}
