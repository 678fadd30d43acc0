/*
 * NUnit fixture that signs in to the V9 dashboard, opens the analytics workspace page and records
 * how quickly its jQuery AJAX traffic goes idle. start_Browser and close_Browser bracket each test
 * through the shared driverUtil, which also provides the driver and the page metrics. After login,
 * DashBoardReady runs two 30 s idle waits and logs one result object in a finally block. It then
 * copies the logged TestResult back into isElementReady and decides pass or fail from that value.
 */
using System;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Helper;
using NUnit.Framework;

namespace Selenium.V9DashboardWidget
{
    public class RetailDemo_Analytics_AllWorkspaces
    {
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Assigned in CorrectLoginCredential and again in DashBoardReady from getDriverAndSetUrl;
        /// every later call in the method uses the latest driver.
        /// </summary>
        private IWebDriver _webDriver;
        private readonly SeleniumBase driverUtil = new SeleniumBase();
        public RetailDemo_Analytics_AllWorkspaces()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            //initalize the Browser
            driverUtil.Init_Browser();
        }

        [Test()]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            var url = "https://v9.dashboard.example/";
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // Fails the test before the credentials are entered when the page title does not
            // contain "V9".
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("retail.demo@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
            // Polled until the document is complete and no kc-login element remains, meaning the
            // login page has been left. If that takes over 60 s, Until throws
            // WebDriverTimeoutException, which this method does not catch.
            var javaScriptFinished = wait.Until(d =>
                ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState")
                .Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            // You can verify the sidebar Widgets from here
            if (javaScriptFinished)
            {
                DashBoardReady();
            }

        }

        /// <summary>
        /// Has no test attribute and finishes with Assert.Pass or Assert.Fail, so it is meant to
        /// run inside a test; here CorrectLoginCredential calls it.
        /// </summary>
        public void DashBoardReady()
        {
            //paste your wiget url
            var url = "https://v9.dashboard.example/v9/dashboard/AnalyticsWorkspace";
            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            // Starts the clock after navigation returns, so Duration covers the readiness waits,
            // not the GoToUrl call.
            DateTime start = DateTime.Now;
            var isElementReady = false;

            try
            {
                // Wait for the table to load
                WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                // jQuery.active holds the number of jQuery AJAX requests in progress. Until reruns
                // the script until it returns true, or throws WebDriverTimeoutException after 30
                // s, which sends control to the outer catch.
                var downloadReady = wait.Until(driver =>
                {
                    string script = "return jQuery.active == 0";
                    var isComplete = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                    try
                    {
                        return isComplete;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                if (downloadReady)
                {
                    // Your code to run after the page is ready
                    try
                    {
                        WebDriverWait wait1 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait1.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            bool isComplete = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return isComplete;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");
                        // True only when both idle checks passed. The value is copied into
                        // TestResult.
                        isElementReady = true;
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
                // Catches a timeout from the first wait only; the inner catch already handles the
                // second. Other exceptions pass through, still trigger the finally block, then
                // skip the assertions.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Runs whether or not a wait timed out, so a log entry is written even after a
                // timeout. Example: waits of 1.2 s and 0.8 s give a Duration of about 2.0.
                TimeSpan totalTime = DateTime.Now - start;
                string totalSeconds = string.Format("{0:0.00}", totalTime.TotalSeconds);

                //Retrieve the performance metrics for the page
                var performanceMetrics = driverUtil.GetPerformanceMetrics();

                // Assign the dictionary to the property
                driverUtil.PerformanceMetrics = performanceMetrics;

                //Create the result log
               var pageResult = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "V9 Analytics Workspace All Workspaces",
                    MethodName = url,
                    TestResult = isElementReady,
                    Duration = Math.Round(totalTime.TotalSeconds, 2),
                    CompanyId = 19425,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "V9 Analytics Workspace All Workspaces",
                };
                
                // Create the result log
                   pageTestResultLog.CreateLog(pageResult);
                
                // This assignment happens after pageResult is created, so the logged TestResult is
                // unaffected.
                isElementReady = pageResult.TestResult;
            }


            // Evaluated after logging, so the result is recorded before Assert.Pass or Assert.Fail
            // throws and ends the test.
            if (isElementReady)
            {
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
            // Close the browser
            driverUtil.Close();
        }

    }
}
