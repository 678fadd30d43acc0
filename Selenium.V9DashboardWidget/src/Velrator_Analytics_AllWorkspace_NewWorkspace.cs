/*
 * Holds an NUnit check that logs into the V9 dashboard with a second account and times how long an
 * analytics workspace dashboard viewer takes to become ready. The only test carries Ignore, so
 * NUnit skips it. When it does run, setup opens the browser through driverUtil, the test logs in
 * and calls DashBoardReady, and teardown closes the browser. DashBoardReady waits twice for jQuery
 * to go idle, logs one result row in finally and asserts on PageReady.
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
    public class Velrator_Analytics_AllWorkspace_NewWorkspace
    {
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// All three NUnit stages go through this one helper and its browser.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();
        public Velrator_Analytics_AllWorkspace_NewWorkspace()
        {
            pageTestResultLog = new PageTestResultLog();
        }
        /// <summary>
        /// Set from driverUtil on every navigation; null until login.
        /// </summary>
        private IWebDriver _webDriver;
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// NUnit reports this test as ignored and runs neither it nor its setup while the Ignore
        /// attribute is present.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.dashboard.example";
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            // Stops before login if the title lacks "V9".
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("qa.telecom@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<TELECOM_PASSWORD>");

            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Waits up to 60 seconds for a loaded document without the kc-login element; a timeout
            // throws and ends the test.
            bool pageIsReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                .Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (pageIsReady)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Expects the session already logged in by CorrectLoginCredential, which is its only
        /// caller here.
        /// </summary>
        public void DashBoardReady()
        {
            // The logged Duration is counted from here, so it includes navigation time.
            DateTime pagestart = DateTime.Now;
            string selectedServerURL = "https://v9.dashboard.example";

            // The dashboardId value is part of the measured URL and is logged unchanged.
            string url = selectedServerURL + "/v9/AnalyticWorkspace/DashboardViewer?dashboardId=19792";

            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            DateTime start = DateTime.Now;

            bool PageReady = false;

            try
            {

                // Waits up to 30 seconds for jQuery.active to reach 0. The cast to bool depends on
                // jQuery being present.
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
                        // A second idle check with its own 30-second limit, so late requests are
                        // also covered.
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
                        // Set only after both waits return, and it alone decides pass or fail.
                        PageReady = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        // The second wait timed out; the log still records a failure.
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
                // The first wait timed out; finally still logs the failed run.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {


                // Example: 9.996 seconds since pagestart is logged as Duration 10.0.
                TimeSpan elapsed = DateTime.Now - pagestart;
                string duration = string.Format("{0:0.00}", elapsed.TotalSeconds);

                var metrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = metrics;

                // One result row that carries the pass flag, duration and three metrics.
                pageTestResultLog.CreateLog(new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "New Workspace",
                    MethodName = url,
                    TestResult = PageReady,
                    Duration = Math.Round(elapsed.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    WidgetName = "New Workspace"
                });
            }

            // Either assert throws to end the test. Other exceptions from the waits skip both
            // after finally.
            if (PageReady)
                Assert.Pass();
            else
                Assert.Fail();
        }

        /// <summary>
        /// Closes the browser after each test that actually ran.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
