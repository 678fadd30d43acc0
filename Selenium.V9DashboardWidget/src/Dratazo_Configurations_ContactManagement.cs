/*
 * Logs into the V9 portal in Chrome, opens the contact management configuration page, and times
 * how long it takes for jQuery to report no active requests. NUnit calls start_Browser before each
 * test and close_Browser after it. The single test is marked Ignore, so NUnit skips it and neither
 * hook runs for it. CorrectLoginCredential signs in and, once the login form has gone, hands over
 * to DashBoardReady. DashBoardReady waits for the page, records the outcome and browser metrics
 * through PageTestResultLog, and then ends the test with a pass or a fail.
 */
using System;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using OpenQA.Selenium.Interactions;
using Selenium.Controller;
using Selenium.Helper;
using System.Collections.Generic;

namespace Selenium.V9DashboardWidget
{
    public class Dratazo_Configurations_ContactManagement
    {
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// Shared browser helper for the fixture. Init_Browser in start_Browser runs before the
        /// test uses it, and Close in close_Browser runs after the test.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();

        public Dratazo_Configurations_ContactManagement()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            //Initialize the Chrome Driver
            driverUtil.Init_Browser();
        }

        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.portal.example";

            _webDriver = driverUtil.getDriverAndSetUrl(url);

            _webDriver.Navigate().GoToUrl(url);

            //Check for the title of the website to check that we are in the correct website
            Assert.True(_webDriver.Title.Contains("V9"));

            // Locate the email and password input boxes
            _webDriver.FindElement(By.Id("username")).SendKeys("qa.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");

            // Click the 'Log In' button
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Until polls this lambda and returns true once the document's readyState is complete
            // and no element with id kc-login is left. If that does not happen within 60 s, it
            // throws WebDriverTimeoutException, which nothing here catches, so the test fails
            // before DashBoardReady runs and no log is written.
            var waitForDashboard = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if(waitForDashboard){
                DashBoardReady();
            }
        }

        /// <summary>
        /// This method has no Test attribute, so NUnit only reaches it through
        /// CorrectLoginCredential after the login step.
        /// </summary>
        public void DashBoardReady()
        {
            // Read before navigation, so Duration here covers the page load as well as both jQuery
            // waits.
            DateTime startTime = DateTime.Now;

            string url = "https://v9.portal.example/v9/Configuration/ContactManagement";
            Console.WriteLine(url);

            _webDriver = driverUtil.getDriverAndSetUrl(url);
            
            _webDriver.Navigate().GoToUrl(url);

            bool performanceTestPass = false;

            try
            {
                // Wait for the page to load
                WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                // jQuery.active is jQuery's count of unfinished AJAX requests. The lambda is
                // polled until that count is 0 or 30 s pass. A timeout throws out of Until into
                // the outer catch, which leaves performanceTestPass false.
                bool isPageReady = wait.Until((driver) =>
                {
                    string jqueryActiveCount = "return jQuery.active == 0";
                    bool result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(jqueryActiveCount);
                    try
                    {
                        return result;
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
                        // wait again until no jQuery requests are active
                        WebDriverWait elementWait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        // Runs the same idle check again with its own 30 s limit. A timeout here
                        // is caught by the inner handler, so the outer catch is skipped and the
                        // run is still recorded as failed.
                        elementWait.Until((driver) =>
                        {
                            string jqueryActiveCount = "return jQuery.active == 0";
                            bool result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(jqueryActiveCount);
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
                        
                        performanceTestPass = true;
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
                // The finally block runs after success and after a caught timeout alike, so a log
                // record is written in both cases. endTime is read before the metrics are
                // collected, so that collection time is not counted in Duration.
                DateTime endTime = DateTime.Now;  // Get current time after the performance test
                TimeSpan timeTaken = endTime - startTime;  // Calculate time difference
                string velratorWeeklyReportTimeTaken = string.Format("{0:0.00}", timeTaken.TotalSeconds);  // Convert to string with two decimal places
                
                //get the loadtime and transferred in response from the performance metrics
                Dictionary<string, object> res = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = res;

                // Duration is rounded to two places, so 4.127 s becomes 4.13. The three metric
                // lookups need those keys in res; a missing key makes the indexer throw
                // KeyNotFoundException from inside finally.
                var pageTestCreateLog = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "V9 Configurations Contact Management",
                    MethodName = url,
                    TestResult = performanceTestPass,
                    Duration = Math.Round(timeTaken.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = res["LoadTime"],
                    TotalTransferredKB = res["TotalTransferredKB"],
                    TotalResourcesKB = res["TotalResourcesKB"],
                    WidgetName = "V9 Configurations Contact Management"
                };

                pageTestResultLog.CreateLog(pageTestCreateLog);
            }

            // Assert.Pass and Assert.Fail both end the test by throwing, so this is the last step,
            // and the log above has already been written by then.
            if (performanceTestPass == true)
            {
                // if the test passed to give it a pass result
                Assert.Pass();
            }
            else {
                Assert.Fail();
            }
        }

        [TearDown]
        public void close_Browser()
        {
            //Close the instance 
            driverUtil.Close();
        }
    }
}
