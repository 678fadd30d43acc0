/*
 * NUnit fixture that logs in to the V9 dashboard, opens the all-reports page and measures how long
 * jQuery AJAX activity takes to settle there. One driverUtil instance starts the browser before
 * each test and closes it after, and in between it supplies the IWebDriver kept in _webDriver and
 * the performance metrics. CorrectLoginCredential signs in and hands over to DashBoardReady.
 * DashBoardReady waits, logs one result through pageTestResultLog in a finally block, then passes
 * or fails the test from isElementReady.
 */
using System;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Helper;
using NUnit.Framework;

namespace Selenium.V9DashboardWidget
{
    public class RetailDemo_AllV9Reports
    {
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        private readonly SeleniumBase driverUtil = new SeleniumBase();
        public RetailDemo_AllV9Reports()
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
        /// NUnit skips this test while the Ignore attribute is present, and DashBoardReady has no
        /// test attribute, so the readiness check runs only through this method.
        /// </summary>
        [Test()]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            var url = "https://v9.dashboard.example/";
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("retail.demo@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
            // Until keeps polling until both parts hold: the document has finished loading and the
            // kc-login button is no longer present, which shows the login page was left. After 60
            // s without that, WebDriverTimeoutException escapes and fails the test.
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
            var url = "https://v9.dashboard.example/v9/dashboard/v9Report";
            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            DateTime start = DateTime.Now;
            var isElementReady = false;

            try
            {
                // Wait for the table to load
                WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                // jQuery.active counts jQuery AJAX requests still open, so the script returns true
                // once none are pending. Until polls until that happens; otherwise it throws
                // WebDriverTimeoutException after 30 s, which the outer catch handles.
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
                        // A second idle check with its own 30 s limit. A timeout here goes to the
                        // inner catch, which leaves isElementReady false, and the finally block
                        // still logs the result.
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
                        // The flag is set only when both waits succeed. It feeds the TestResult
                        // field below.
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
                // Reached by a timeout of the first wait. Any other exception skips both handlers,
                // still runs the finally block, and then leaves the method before the assertions.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Runs on every exit from the try block, so a log entry is written even after a
                // timeout. A first wait just under 30 s plus a second wait that times out gives
                // close to 60 s, roughly the longest this span gets.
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
                    WebsiteName = "V9 All Reports",
                    MethodName = url,
                    TestResult = isElementReady,
                    Duration = Math.Round(totalTime.TotalSeconds, 2),
                    CompanyId = 19425,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "V9 All Reports",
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
        /// NUnit runs this after each test even when the test failed or threw, so the browser
        /// started in start_Browser is closed either way.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            // Close the browser
            driverUtil.Close();
        }

    }
}
