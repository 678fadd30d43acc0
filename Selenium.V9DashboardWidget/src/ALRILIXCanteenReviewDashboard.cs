/*
 * Opens a dashboard viewer page after logging in, times how long it takes for the page's jQuery
 * requests to finish, logs metrics for each request, and then passes or fails the test. NUnit runs
 * start_Browser before each test and close_Browser after it. The only test,
 * CorrectLoginCredential, is marked Ignore. It fills in the login form and waits until the form is
 * gone, then calls DashBoardReady. That method relies on the browser session that is already
 * logged in.
 */
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using System;
using Selenium.Helper;
using Selenium.Controller;
using System.Collections.Generic;

namespace Selenium.V9DashboardWidget
{
    public class ALRILIXCanteenReviewDashboard
    {
        /// <summary>
        /// Helper that owns the browser: SetUp opens it, TearDown closes it, and both steps get
        /// their driver and the AJAX metrics from it.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        public ALRILIXCanteenReviewDashboard()
        {
            // One log writer per fixture instance, shared by every entry DashBoardReady writes.
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            String Url_2 = "https://v9.dashboard.example";
            // The driver comes from the helper and is then pointed at the login URL.
            _webDriver = driverUtil.getDriverAndSetUrl(Url_2);
            _webDriver.Navigate().GoToUrl(Url_2);

            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Polls for up to 60 seconds until the document has loaded and the login button no
            // longer exists, which is taken as a successful login. On timeout, Until throws
            // WebDriverTimeoutException rather than returning false.
            bool pageIsReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                              .Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (pageIsReady == true)
            {
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            String Url_3 = "https://v9.dashboard.example/v9/dashboard/Viewer?dashboardId=19932"; ;
            Console.WriteLine(Url_3);
            _webDriver = driverUtil.getDriverAndSetUrl(Url_3);
            _webDriver.Navigate().GoToUrl(Url_3);

            // Timing starts after navigation, so Duration covers only the jQuery waits below.
            var startTime = DateTime.Now;
            // jQuery.active counts jQuery requests still in flight, and the wait ends once it
            // reads zero.
            bool ajaxIsComplete = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                                    .Until(driver =>
                                    {
                                        var script = "return jQuery.active == 0";
                                        bool flag = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                                        try
                                        {
                                            return flag;
                                        }
                                        catch (NoSuchElementException exception)
                                        {
                                            return false;
                                        }
                                    });
            bool isReady = false;

            if (ajaxIsComplete == true)
            {
                try
                {
                    // Polls the same jQuery condition again. A timeout here is caught and marks
                    // the run as not ready instead of ending the test.
                    WebDriverWait Wait = new WebDriverWait(_webDriver, System.TimeSpan.FromSeconds(60));
                    Wait.Until(driver =>
                    {
                        var script = "return jQuery.active == 0";
                        bool flag = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                        try
                        {
                            return flag;
                        }
                        catch (NoSuchElementException exception)
                        {
                            return false;
                        }
                    });
                    Console.WriteLine("Page Ready");
                    isReady = true;
                }
                catch (WebDriverTimeoutException exception)
                {
                    //Fail
                    Console.WriteLine("Element not found");
                    isReady = false;
                }
            }
            else
            {
                Console.WriteLine("Page Not Ready");
                isReady = false;
            }
            var endTime = DateTime.Now;
            var elapsed = endTime - startTime;
            // Two decimals, so 3.456 seconds becomes "3.46" here and 3.46 in Duration.
            string Time_taken = string.Format("{0:0.00}", elapsed.TotalSeconds);
            // Writes one entry per metrics item. Each entry carries the page-wide isReady and
            // Duration plus that item's URL, load time, sizes and widget. If the list is empty,
            // nothing is logged but the assertion still runs.
            List<Dictionary<string, object>> ajaxPerformances = driverUtil.GetAjaxPerformanceMetrics();
            foreach (Dictionary<string, object> item in ajaxPerformances)
            {
                var pageTestResult = new
                {
                    DateTime = DateTime.Now,
                    Url = Url_3,
                    WebsiteName = "Canteen Operation Review Dashboard",
                    MethodName = item["Url"],
                    TestResult = isReady,
                    Duration = Math.Round(elapsed.TotalSeconds, 2),
                    CompanyId = 18430,
                    LoadTime = item["LoadTime"],
                    TotalTransferredKB = item["TotalTransferredKB"],
                    TotalResourcesKB = item["TotalResourcesKB"],
                    WidgetName = item["WidgetName"]
                };
                pageTestResultLog.CreateLog(pageTestResult);
            }
            // Assert.Pass and Assert.Fail both end the test by throwing an exception.
            if (isReady == true)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        /// <summary>
        /// Runs after each test, even a failed one, so the browser is always closed.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
