/*
 * Checks that the time-series comparison dashboard finishes its AJAX activity after login, then
 * logs how long that took along with browser performance metrics. NUnit runs start_Browser before
 * each test and close_Browser after it. CorrectLoginCredential signs in through the form and waits
 * until the form is gone, then calls DashBoardReady. DashBoardReady navigates, polls
 * jQuery.active, writes one log entry in its finally block and ends the test with Assert.Pass or
 * Assert.Fail. The only test carries Ignore, so NUnit reports it as ignored and skips its body.
 */
using OpenQA.Selenium;
using NUnit.Framework;
using Selenium.Controller;
using Selenium.Helper;
using OpenQA.Selenium.Support.UI;
using Selenium.Databases.PageTest;
using System;

namespace Selenium.V9DashboardWidget
{
    public class VelraTor_V9TimeComparisonV2
    {
        /// <summary>
        /// Created once in the constructor and shared by every DashBoardReady run, which writes its
        /// entry through this instance.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// Holds the browser session: Init_Browser opens it in setup, Close ends it in teardown,
        /// and in between it supplies the driver and the performance metrics.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();

        public VelraTor_V9TimeComparisonV2()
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
            var urlTest = "https://v9.example";
            _webDriver = driverUtil.getDriverAndSetUrl(urlTest);
            _webDriver.Navigate().GoToUrl(urlTest);
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("dashboard.monitor@v9.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Until calls the lambda repeatedly until it returns true or 60 seconds pass. Login
            // counts as done only when the document is complete and no element with id kc-login is
            // left. On timeout, WebDriverTimeoutException leaves the test before DashBoardReady
            // runs.
            bool pageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (pageReady)
            {
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            string dashboardurl = "https://v9.example/v9/dashboard/timeseriescomparison_v2";
            Console.WriteLine(dashboardurl);
            _webDriver = driverUtil.getDriverAndSetUrl(dashboardurl);
            _webDriver.Navigate().GoToUrl(dashboardurl);
            // The clock starts after GoToUrl has returned, so Duration covers only the wait
            // for AJAX requests to go idle, not the initial navigation.
            var startTime = DateTime.Now;
            bool isDashboardReady = false;

            try
            {
                // Each poll evaluates jQuery.active == 0 in the page, so it succeeds only once no
                // jQuery AJAX request is pending. After 60 s a timeout reaches the outer catch,
                // and isDashboardReady stays false.
                var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
               
                var isJqueryReady = wait.Until(driver =>
                {
                    string javascript = "return jQuery.active == 0";
                    bool jQueryActive = (bool)((IJavaScriptExecutor)driver).ExecuteScript(javascript);
                    try
                    {
                        return jQueryActive;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                if (isJqueryReady)
                {
                    try
                    {
                        // A second wait of up to 30 s on the same condition. isDashboardReady
                        // becomes true only if this wait returns. Its timeout is caught by the
                        // inner catch, so control still reaches finally.
                        var wait1 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        bool isdashboardReady = wait1.Until(driver =>
                        {
                            string javascript = "return jQuery.active == 0";
                            bool isReady = (bool)((IJavaScriptExecutor)driver).ExecuteScript(javascript);
                            try
                            {
                                return isReady;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        isDashboardReady = true;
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
                // Example: a wait that took 12.345 s gives Duration 12.35.
                var endTime = DateTime.Now;
                var loadtimeCalculate = endTime - startTime;
                string loadtime = String.Format("{0:0.00}", loadtimeCalculate.TotalSeconds);

                // Metrics are read after the wait and stored on driverUtil. The log entry then
                // reads LoadTime, TotalTransferredKB and TotalResourcesKB from them by key.
                var elapsedTime = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = elapsedTime;
                // TestResult is the only field that depends on the outcome. Duration is the
                // rounded wait time, and MethodName repeats the dashboard URL.
                var testlogentry = new
                {
                    DateTime = DateTime.Now,
                    Url = dashboardurl,
                    WebsiteName = "V9 Time Comparison V2",
                    MethodName = dashboardurl,
                    TestResult = isDashboardReady,
                    Duration = Math.Round(loadtimeCalculate.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = elapsedTime["LoadTime"],
                    TotalTransferredKB = elapsedTime["TotalTransferredKB"],
                    TotalResourcesKB = elapsedTime["TotalResourcesKB"],
                    WidgetName = "V9 Time Comparison V2"
                };

                pageTestResultLog.CreateLog(testlogentry);
            }

            // This runs after finally, so the entry is already written when the test ends.
            // Assert.Pass and Assert.Fail both throw to end the test.
            if (isDashboardReady)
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
            driverUtil.Close();
        }
    }
}
