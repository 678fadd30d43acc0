/*
 * Runs an NUnit browser check that logs in to the dashboard, opens the data integrity report
 * viewer and waits for its jQuery requests to settle. SetUp starts the browser through the shared
 * SeleniumBase helper before each test, and TearDown closes it afterwards. CorrectLoginCredential
 * submits the login form, waits for it to disappear and then calls DashBoardReady. DashBoardReady
 * times the page, logs a result object with the helper's performance metrics, and only then passes
 * or fails the test. The Ignore attribute makes NUnit skip the test.
 */
using System;
using Selenium.Controller;
using System.Linq;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Firefox;
using Selenium.Helper;
using OpenQA.Selenium.Support.UI;

namespace Selenium.V9DashboardWidget
{
    public class Velrator_System_DataIntegrity
    {
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Set by CorrectLoginCredential and again by DashBoardReady from the helper; every wait
        /// and element lookup in this class goes through it.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// One helper instance owns the browser: Init_Browser, the driver, the performance metrics
        /// and Close all go through it.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public Velrator_System_DataIntegrity()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        [Test, Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string URI = "https://v9.dashboard.example";
            _webDriver = driverUtil.getDriverAndSetUrl(URI);
            _webDriver.Navigate().GoToUrl(URI);
            // Checks the title before any credentials are typed, so a wrong landing page fails the
            // test here.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Polls for up to 60 seconds until the document has finished loading and the login
            // button is gone, marking the end of the login step; on timeout a
            // WebDriverTimeoutException ends the test at this line.
            var isLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (isLoaded)
            {
                DashBoardReady();
            }

        }
        /// <summary>
        /// Has no Test attribute, so NUnit does not run it alone; CorrectLoginCredential calls it
        /// after login. The page counts as ready when jQuery.active, the number of jQuery AJAX
        /// requests in flight, reads zero on two successive waits.
        /// </summary>
        public void DashBoardReady()
        {
            // Taken before navigation, so the logged duration covers navigation and both waits.
            var testSDate = DateTime.Now;

            string URI = "https://v9.dashboard.example/FensaTix/DataIntegrityReportViewer";

            Console.WriteLine(URI);
            _webDriver = driverUtil.getDriverAndSetUrl(URI);
            _webDriver.Navigate().GoToUrl(URI);
            var testEDate = DateTime.Now;
            bool testStatus = false;
            try
            {
                try
                {
                    // Until returns only once the script yields true; if 30 seconds pass first it
                    // throws WebDriverTimeoutException, which the outer catch handles. If jQuery
                    // is undefined on the page, the script throws an error that neither catch
                    // takes: the finally block still logs, but the assertions below never run.
                    var jqueryCompleted = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                    {
                        string executeScript = "return jQuery.active == 0";
                        var theResult = (bool)((IJavaScriptExecutor)driver).ExecuteScript(executeScript);
                        try
                        {
                            return theResult;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }
                    });
                    // Check if jQuery.active == 0
                    if (jqueryCompleted)
                    {
                        // jQuery has finished loading, now wait for it again
                        try
                        {
                            // A fresh 30-second wait; the page must read idle again, so requests
                            // started after the first idle moment are also awaited before
                            // testStatus is set.
                            var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                            wait.Until(driver =>
                            {
                                string executeScript = "return jQuery.active == 0";
                                var theResult = (bool)((IJavaScriptExecutor)driver).ExecuteScript(executeScript);
                                try
                                {
                                    return theResult;
                                }
                                catch (NoSuchElementException)
                                {
                                    return false;
                                }
                            });
                            Console.WriteLine("Page Ready");
                            testStatus = true;
                        }
                        catch (WebDriverTimeoutException)
                        {
                            Console.WriteLine("Element not found");
                        }
                    }
                    else
                    {
                        // jQuery hasn't finished loading yet
                        Console.WriteLine("Page Not Ready");
                    }
                }
                catch (WebDriverTimeoutException)
                {
                    // Handle timeout for jQuery
                    Console.WriteLine("Element not found or a timeout occurred");
                }
            }
            finally
            {
                // Elapsed time since testSDate; for example 4.567 seconds is logged as Duration
                // 4.57.
                var testETime = DateTime.Now - testSDate;
                string testTime = string.Format("{0:0.00}", testETime.TotalSeconds);
                // The metrics are stored back on the helper, and the result object reads its
                // LoadTime, TotalTransferredKB and TotalResourcesKB entries.
                var Dict = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = Dict;
                var testResult = new
                {
                    DateTime = DateTime.Now,
                    Url = URI,
                    WebsiteName = "V8 Data Integrity",
                    MethodName = URI,
                    TestResult = testStatus,
                    Duration = Math.Round(testETime.TotalSeconds, 2),
                    CompanyId = 17048, 
                    LoadTime = Dict["LoadTime"],
                    TotalTransferredKB = Dict["TotalTransferredKB"],
                    TotalResourcesKB = Dict["TotalResourcesKB"],
                    WidgetName = "V8 Data Integrity"

                };
                // Runs whether the waits succeeded or timed out, so each run that enters the try
                // block leaves a log entry.
                pageTestResultLog.CreateLog(testResult);
            }
            // Asserting after the finally block means the log is written before NUnit ends the
            // test; Assert.Pass and Assert.Fail both stop the method by throwing.
            if (testStatus)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }

        }

        /// <summary>
        /// NUnit runs this after each test that got through SetUp, including failed ones, so the
        /// browser is closed on every outcome.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }

    }

}
