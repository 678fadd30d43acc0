/*
 * Holds an NUnit check that logs into the V9 dashboard with a second account and measures how fast
 * the all-reports page becomes ready. The single test is marked Ignore, so NUnit skips it. If it
 * runs, start_Browser opens the browser through driverUtil, CorrectLoginCredential logs in and
 * calls DashBoardReady, and close_Browser shuts the browser afterwards. DashBoardReady waits twice
 * for jQuery to go idle, writes one result log in its finally block and passes or fails on
 * PageReady.
 */
using System;
using System.Linq;
using NUnit.Framework;
using NUnit.Framework.Interfaces;
using OpenQA.Selenium;
using OpenQA.Selenium.Interactions;
using OpenQA.Selenium.Support.UI;
using static System.Net.Mime.MediaTypeNames;
using Selenium.Helper;
using Selenium.Controller;
using Selenium.Databases.PageTest;

namespace Selenium.V9DashboardWidget
{
    public class Velrator_AllV9Reports
    {
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Setup, test and teardown all share this helper, which owns the browser.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();
        public Velrator_AllV9Reports()
        {
            pageTestResultLog = new PageTestResultLog();
        }
        /// <summary>
        /// Holds the driver from the most recent navigation; null before the test logs in.
        /// </summary>
        private IWebDriver _webDriver;
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// NUnit reports this test as ignored and does not run it or its setup while the Ignore
        /// attribute is present.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.dashboard.example";
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            // A title without "V9" fails the test before login.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("qa.telecom@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<TELECOM_PASSWORD>");

            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Login is done once the document is complete and the kc-login element is gone; after
            // 60 seconds Until throws a timeout.
            bool pageIsReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                .Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (pageIsReady)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Runs inside the logged-in session that CorrectLoginCredential creates; without a [Test]
        /// attribute it is never run alone.
        /// </summary>
        public void DashBoardReady()
        {
            // Duration is measured from here, before GoToUrl, so it covers navigation as well as
            // both waits.
            DateTime pagestart = DateTime.Now;
            string selectedServerURL = "https://v9.dashboard.example";
            string url = selectedServerURL + "/v9/dashboard/v9Report";
            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            DateTime start = DateTime.Now;

            bool PageReady = false;

            try
            {

                // Polls for up to 30 seconds until jQuery.active is 0. The page must define jQuery
                // for the result to cast to bool.
                bool isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string javascript = "return jQuery.active == 0";
                    var javaScriptResult = (bool)((IJavaScriptExecutor)driver).ExecuteScript(javascript);
                    try
                    {
                        return javaScriptResult;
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
                        // Confirms within another 30 seconds that jQuery is still idle before the
                        // page counts as ready.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string javascript = "return jQuery.active == 0";
                            var javaScriptResult = (bool)((IJavaScriptExecutor)driver).ExecuteScript(javascript);
                            try
                            {
                                return javaScriptResult;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");
                        PageReady = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        // A second-wait timeout leaves PageReady false; the log is still written.
                        Console.WriteLine("Element not found");

                    }
                }
                else
                {
                    Console.WriteLine("Page Not Ready");
                }
            }
            catch (WebDriverTimeoutException e1)
            {
                // A first-wait timeout comes here, then the finally block logs a failed result.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {


                // Example: a 41.567-second run since pagestart is logged as Duration 41.57.
                TimeSpan elapsed = DateTime.Now - pagestart;
                string duration = string.Format("{0:0.00}", elapsed.TotalSeconds);

                // Metrics are taken whether or not the waits succeeded.
                var metrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = metrics;

                // This result row is the only report the method writes; its label appears in both
                // WebsiteName and WidgetName.
                pageTestResultLog.CreateLog(new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "V9 All Reports",
                    MethodName = url,
                    TestResult = PageReady,
                    Duration = Math.Round(elapsed.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    WidgetName = "V9 All Reports"
                });

            }

            // Both asserts end the test by throwing. Non-timeout exceptions from the waits skip
            // them after finally.
            if (PageReady)
                Assert.Pass();
            else
                Assert.Fail();
        }

        /// <summary>
        /// Runs after each executed test to close the browser.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
