/*
 * Runs an NUnit browser check that logs in to the dashboard and opens the data preparation rules
 * list, waiting until jQuery reports no AJAX requests in flight. SetUp and TearDown start and
 * close the browser through one SeleniumBase helper. CorrectLoginCredential performs the login and
 * then calls DashBoardReady. DashBoardReady measures the time from navigation to readiness and
 * logs that time with the helper's performance metrics. Only after that does it pass or fail the
 * test. NUnit skips the test because of its Ignore attribute.
 */
using System;
using System.Collections.Generic;
using Selenium.Controller;
using System.Linq;
using NUnit.Framework; 
using OpenQA.Selenium;
using OpenQA.Selenium.Firefox;
using Selenium.Helper;
using OpenQA.Selenium.Support.UI;

namespace Selenium.V9DashboardWidget
{
    public class Velrator_System_DataPreparation
    {
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Reassigned from the helper by both methods; all waits and lookups use it.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// Single helper per class instance: browser start, driver, metrics and shutdown all go
        /// through it.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public Velrator_System_DataPreparation()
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
            // A wrong landing page fails the test here, before the credentials are typed.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Up to 60 seconds for the document to be complete and the login button to be gone; a
            // timeout throws and ends the test.
            var isLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (isLoaded)
            {
                DashBoardReady();
            }
            
        }
        /// <summary>
        /// Has no Test attribute; CorrectLoginCredential calls it once login has finished. The page
        /// counts as ready only after two successive waits both see jQuery.active at zero.
        /// </summary>
        public void DashBoardReady()
        {
            // Start time for the logged duration, taken before navigation so page loading is
            // included.
            var testSDate = DateTime.Now;

            string URI = "https://v9.dashboard.example/v9/Rules/DataPreparation";

            Console.WriteLine(URI);
            _webDriver = driverUtil.getDriverAndSetUrl(URI);
            _webDriver.Navigate().GoToUrl(URI);
            var testEDate = DateTime.Now;
            bool testStatus = false;
            try
            {
                try
                {
                    // Until returns only when the script yields true; after 30 seconds it throws
                    // WebDriverTimeoutException, caught by the outer catch. If jQuery is
                    // undefined, the script error is not caught here, so the run is logged but no
                    // assertion runs.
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
                            // A separate 30-second wait that checks idleness again, so requests
                            // begun after the first idle reading are also awaited.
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
                            // Set only after both waits succeed; every other path leaves it false.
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
                // Measured from testSDate to the moment the finally block runs.
                var testETime = DateTime.Now - testSDate;
                string testTime = string.Format("{0:0.00}", testETime.TotalSeconds);
                // The metrics are saved on the helper too, and the record copies its LoadTime,
                // TotalTransferredKB and TotalResourcesKB entries.
                var Dict = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = Dict;
                // Duration is rounded to two decimals, e.g. 5.678 seconds becomes 5.68.
                var testResult = new
                {
                    DateTime = DateTime.Now,
                    Url = URI,
                    WebsiteName = "V9 Data Preparation List",
                    MethodName = URI,
                    TestResult = testStatus,
                    Duration = Math.Round(testETime.TotalSeconds, 2),
                    CompanyId = 17048, 
                    LoadTime = Dict["LoadTime"],
                    TotalTransferredKB = Dict["TotalTransferredKB"],
                    TotalResourcesKB = Dict["TotalResourcesKB"],
                    WidgetName = "V9 Data Preparation List"

                };
                // The finally block writes the record whether readiness was reached or a wait
                // timed out, with TestResult false in the timeout case.
                pageTestResultLog.CreateLog(testResult);
            }
            // Asserted only after the log is written; both Assert.Pass and Assert.Fail end the
            // method by throwing.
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
        /// NUnit calls this after each test that got through SetUp, whatever its outcome, so the
        /// helper's browser is always closed.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }

    }

}
