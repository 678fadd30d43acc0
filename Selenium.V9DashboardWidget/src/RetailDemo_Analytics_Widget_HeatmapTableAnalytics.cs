/*
 * NUnit fixture that signs in to the V9 dashboard, opens the heatmap table page and records
 * whether and how fast its jQuery AJAX requests finish. The shared driverUtil opens the browser
 * before each test, closes it afterwards, and supplies the driver and performance metrics used in
 * between. DashBoardReady, called by CorrectLoginCredential after login, waits for AJAX to go idle
 * twice. It then writes one log entry through pageTestResultLog in a finally block and asserts on
 * isElementReady.
 */
using System;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Helper;
using NUnit.Framework;

namespace Selenium.V9DashboardWidget
{
    public class RetailDemo_Analytics_Widget_HeatmapTableAnalytics
    {
        /// <summary>
        /// Created in the constructor and kept for the fixture's lifetime; CreateLog on it receives
        /// each result object DashBoardReady builds.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        private readonly SeleniumBase driverUtil = new SeleniumBase();
        public RetailDemo_Analytics_Widget_HeatmapTableAnalytics()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// NUnit calls this before every test, so Init_Browser has run before the test asks
        /// driverUtil for a driver.
        /// </summary>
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
            var url = "https://v9.dashboard.example";
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // Ends the test early if the page title lacks "V9", before any login field is touched.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("retail.demo@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
            // True once the document is fully loaded and the kc-login button is gone, which means
            // the login form was left. Otherwise Until throws WebDriverTimeoutException after 60
            // s, and nothing here catches it.
            var javaScriptFinished = wait.Until(d =>
                ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState")
                .Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            // You can verify the sidebar Widgets from here
            if (javaScriptFinished)
            {
                DashBoardReady();
            }

        }

        public void DashBoardReady()
        {
            //paste your wiget url
            var url = "https://v9.dashboard.example/v9/dashboard/heatmaptable";
            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            DateTime start = DateTime.Now;
            var isElementReady = false;

            try
            {
                // Wait for the table to load
                WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                // jQuery.active is the number of jQuery AJAX requests in flight, so 0 means the
                // page has none pending. Until repeats the script until it returns true, or throws
                // WebDriverTimeoutException after 30 s into the outer catch.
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
                        // Second 30 s idle check. Its timeout goes to the inner catch, leaving
                        // isElementReady false while the finally block still logs the attempt.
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
                        // True only if both waits passed. It is recorded as TestResult.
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
                // Only timeouts are caught. Any other exception runs the finally block and then
                // propagates, so the assertions below are skipped.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Runs on every exit from the try block. A first wait of 3.1 s and a second of 0.4
                // s give a Duration of about 3.5, and two 30 s limits keep it near 60 s at most.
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
                    WebsiteName = "V9 Analytics Widget > Heatmap Table Analytics",
                    MethodName = url,
                    TestResult = isElementReady,
                    Duration = Math.Round(totalTime.TotalSeconds, 2),
                    CompanyId = 19425,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "V9 Analytics Widget > Heatmap Table Analytics",
                };
                
                // Create the result log
                   pageTestResultLog.CreateLog(pageResult);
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
        /// NUnit runs this after each test, including failed ones, so the browser from
        /// start_Browser is closed every time.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            // Close the browser
            driverUtil.Close();
        }

    }
}
