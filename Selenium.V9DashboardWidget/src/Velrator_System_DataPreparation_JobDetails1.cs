/*
 * Runs an NUnit browser check that logs in to the dashboard and opens the job details page for one
 * fixed IncidentGuid value. It then waits for jQuery AJAX activity to stop. A SeleniumBase helper
 * starts the browser before each test and closes it after. CorrectLoginCredential logs in and
 * hands over to DashBoardReady, which times the load. DashBoardReady writes a result record with
 * performance metrics and then asserts pass or fail from a readiness flag. The Ignore attribute
 * makes NUnit skip the test.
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
    public class Velrator_System_DataPreparation_JobDetails1
    {
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Assigned from the helper in both methods and used by every wait and lookup.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// Holds the browser session for this class: started in SetUp, read for metrics, closed in
        /// TearDown.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public Velrator_System_DataPreparation_JobDetails1()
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
            // Checks the title first, so a wrong landing page fails before any typing.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Waits for up to 60 seconds for a complete document with no login button left; a
            // timeout throws and ends the test.
            var isLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (isLoaded)
            {
                DashBoardReady();
            }
            
        }
        /// <summary>
        /// Called from CorrectLoginCredential after login rather than run by NUnit directly. The
        /// job details page counts as ready after two successive waits see jQuery.active, the
        /// number of pending jQuery AJAX requests, at zero.
        /// </summary>
        public void DashBoardReady()
        {
            var testSDate = DateTime.Now;

            // The page is tied to one incident through the IncidentGuid query value, so the check
            // depends on that record existing.
            string URI = "https://v9.dashboard.example/v9/rules/JobDetails?IncidentGuid=08dbfafc-1837-451c-8a8d-04dda408fd7f";

            Console.WriteLine(URI);
            _webDriver = driverUtil.getDriverAndSetUrl(URI);
            _webDriver.Navigate().GoToUrl(URI);
            var testEDate = DateTime.Now;
            bool testStatus = false;
            try
            {
                try
                {
                    // Returns only when the script yields true; after 30 seconds it throws
                    // WebDriverTimeoutException instead, which the outer catch takes. A missing
                    // jQuery makes the script fail with an error no catch handles, so the run is
                    // logged without reaching an assertion.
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
                            // A fresh 30-second wait re-reads jQuery.active, so work started after
                            // the first idle reading must also finish.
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
                            // The second wait timed out; testStatus stays false and the test fails
                            // after logging.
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
                // Elapsed time from before navigation until the finally block, covering load and
                // both waits.
                var testETime = DateTime.Now - testSDate;
                string testTime = string.Format("{0:0.00}", testETime.TotalSeconds);
                // The metrics are kept on the helper as well, and three of their entries are
                // copied into the record.
                var Dict = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = Dict;
                // Duration is rounded to two decimals, e.g. 3.14159 seconds becomes 3.14.
                var testResult = new
                {
                    DateTime = DateTime.Now,
                    Url = URI,
                    WebsiteName = "Job Details",
                    MethodName = URI,
                    TestResult = testStatus,
                    Duration = Math.Round(testETime.TotalSeconds, 2),
                    CompanyId = 17048, 
                    LoadTime = Dict["LoadTime"],
                    TotalTransferredKB = Dict["TotalTransferredKB"],
                    TotalResourcesKB = Dict["TotalResourcesKB"],
                    WidgetName = "Job Details"

                };
                // Logged in finally, so timed-out runs are recorded too, with TestResult false.
                pageTestResultLog.CreateLog(testResult);
            }
            // The test is decided only after the log is written; Assert.Pass and Assert.Fail both
            // throw to end the method.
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
        /// Runs after each test that completed SetUp, passed or failed, and closes the browser.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }

    }

}
