/*
 * Runs an NUnit browser check that logs in to the dashboard and opens a job details page fixed to
 * one IncidentGuid value. It waits there for jQuery to report no AJAX requests in flight. The
 * SeleniumBase helper opens the browser in SetUp and closes it in TearDown. CorrectLoginCredential
 * performs the login and calls DashBoardReady. DashBoardReady records duration, readiness and
 * performance metrics in a log entry before asserting the outcome. NUnit skips the test because of
 * its Ignore attribute.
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
    public class Velrator_System_DataPreparation_JobDetails2
    {
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Both methods assign it from the helper; all waits and element lookups use it.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// The single helper here owns browser start, the driver, the performance metrics and
        /// shutdown.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public Velrator_System_DataPreparation_JobDetails2()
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
            // A wrong landing page fails the test here, before credentials are entered.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Polls for up to 60 seconds until the document is complete and the login button is
            // gone; a timeout throws and ends the test.
            var isLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (isLoaded)
            {
                DashBoardReady();
            }

        }
        /// <summary>
        /// Has no Test attribute and runs when CorrectLoginCredential calls it after login.
        /// Readiness means jQuery.active read zero on two successive waits.
        /// </summary>
        public void DashBoardReady()
        {
            var testSDate = DateTime.Now;

            // Bound to a single incident by the IncidentGuid query value; the page under test is
            // that record's job details.
            string URI = "https://v9.dashboard.example/v9/rules/JobDetails?IncidentGuid=08dbfd30-e963-4409-8906-c5570d61626f"; 

            Console.WriteLine(URI);
            _webDriver = driverUtil.getDriverAndSetUrl(URI);
            _webDriver.Navigate().GoToUrl(URI);
            var testEDate = DateTime.Now;
            bool testStatus = false;
            try
            {
                try
                {
                    // Until returns only on a true result and throws WebDriverTimeoutException
                    // after 30 seconds, handled by the outer catch. Without jQuery on the page the
                    // script throws an error that is not caught here, so the log is written but
                    // neither assertion runs.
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
                            // A fresh 30-second wait checks idleness once more, so requests begun
                            // after the first zero reading are also waited for.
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
                            // Becomes true only when both waits succeed; any timeout leaves it
                            // false.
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
                // Time from before navigation to the finally block, including page load and both
                // waits.
                var testETime = DateTime.Now - testSDate;
                string testTime = string.Format("{0:0.00}", testETime.TotalSeconds);
                // The metrics are stored back on the helper, and the record takes its LoadTime,
                // TotalTransferredKB and TotalResourcesKB entries.
                var Dict = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = Dict;
                // Duration is rounded to two decimals, e.g. 20.004 seconds becomes 20.0.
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
                // Written in finally, so a run where a wait timed out is still logged, with
                // TestResult false.
                pageTestResultLog.CreateLog(testResult);
            }
            // Decided only after logging; Assert.Pass and Assert.Fail each end the method by
            // throwing.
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
        /// NUnit calls this after each test that passed SetUp, on success or failure, so the
        /// browser is closed every time.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }

    }

}
