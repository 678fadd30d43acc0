/*
 * NUnit fixture that authenticates against the V9 dashboard, loads the pivot table page and checks
 * how long it takes for jQuery AJAX requests to drain. The single driverUtil instance starts and
 * closes the browser around each test and provides the driver and performance metrics.
 * CorrectLoginCredential logs in and calls DashBoardReady. DashBoardReady runs two 30 s idle waits
 * and logs one result in a finally block, then reads TestResult back from that result and passes
 * or fails the test.
 */
using System;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Helper;
using NUnit.Framework;

namespace Selenium.V9DashboardWidget
{
    public class RetailDemo_Analytics_Widget_PivotTableAnalytics
    {
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// Initialised once per fixture instance. Init_Browser and Close run on it around every
        /// test, and it also hands out the driver and the metrics dictionary.
        /// </summary>
        private readonly SeleniumBase driverUtil = new SeleniumBase();
        public RetailDemo_Analytics_Widget_PivotTableAnalytics()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            //initalize the Browser
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// Ignored by NUnit while the Ignore attribute is present; it is the only caller of
        /// DashBoardReady here.
        /// </summary>
        [Test()]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            var url = "https://v9.dashboard.example";
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("retail.demo@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
            // Holds once the page has finished loading and no kc-login button remains, that is,
            // the login page has been left. Until gives up after 60 s with
            // WebDriverTimeoutException, which fails the test.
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
        /// Must run within a test because it ends with an NUnit assertion. It takes a driver for
        /// the pivot grid URL from driverUtil and navigates there itself.
        /// </summary>
        public void DashBoardReady()
        {
            //paste your wiget url
            var url = "https://v9.dashboard.example/v9/dashboard/pivotgrid";
            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            DateTime start = DateTime.Now;
            var isElementReady = false;

            try
            {
                // Wait for the table to load
                WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                // The script returns true when jQuery.active, the count of open jQuery AJAX
                // requests, is 0. Until retries it until true, or throws WebDriverTimeoutException
                // after 30 s into the outer catch.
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
                        // A second 30 s idle check. The inner catch handles its timeout, so
                        // isElementReady stays false, yet the finally block still records the run.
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
                        // Only true when both waits succeed. It is logged as TestResult.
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
                // Covers the first wait's timeout. Other exceptions skip this catch, run the
                // finally block and leave before the assertions.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Runs on every exit from the try block, so even a timed-out run leaves a log
                // entry. Example: waits taking 0.9 s and 1.6 s log a Duration of about 2.5.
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
                    WebsiteName = "V9 Analytics Widget > Pivot Table Analytics",
                    MethodName = url,
                    TestResult = isElementReady,
                    Duration = Math.Round(totalTime.TotalSeconds, 2),
                    CompanyId = 19425,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "V9 Analytics Widget > Pivot Table Analytics",
                };
                
                // Create the result log
                   pageTestResultLog.CreateLog(pageResult);
                
                // Taken from the logged TestResult, so the assertion below matches the log.
                isElementReady = pageResult.TestResult;
            }

            if (isElementReady)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }

        }

        /// <summary>
        /// NUnit runs this after every test, passed or failed, so the browser started in
        /// start_Browser is closed either way.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            // Close the browser
            driverUtil.Close();
        }

    }
}
