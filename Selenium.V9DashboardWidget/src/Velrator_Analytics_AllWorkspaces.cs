/*
 * Holds an NUnit check that logs into the V9 dashboard with a second account and measures how fast
 * the analytics workspace list page becomes ready. Its single test is marked Ignore, so NUnit
 * skips it. When run, setup opens the browser through driverUtil, the test logs in and calls
 * DashBoardReady, and teardown closes the browser. DashBoardReady waits twice for jQuery to go
 * idle, writes one result log in finally and asserts on PageReady.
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
    public class Velrator_Analytics_AllWorkspaces
    {
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// The browser is owned by this helper, which setup, test and teardown share.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();
        public Velrator_Analytics_AllWorkspaces()
        {
            pageTestResultLog = new PageTestResultLog();
        }
        /// <summary>
        /// Replaced on each navigation; null until the test logs in.
        /// </summary>
        private IWebDriver _webDriver;
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// NUnit skips this test and reports it as ignored while the Ignore attribute is present.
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

            // Login counts as finished when the document is complete and kc-login has disappeared;
            // otherwise a timeout is thrown after 60 seconds.
            bool pageIsReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                .Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (pageIsReady)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Depends on the login that CorrectLoginCredential performs just before calling it.
        /// </summary>
        public void DashBoardReady()
        {
            string selectedServerURL = "https://v9.dashboard.example";
            string url = selectedServerURL + "/v9/dashboard/AnalyticsWorkspace";

            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            // Timed from after GoToUrl returns, so Duration leaves out the first navigation.
            DateTime start = DateTime.Now;

            bool PageReady = false;

            try
            {

                // Polls for up to 30 seconds until jQuery reports no active AJAX requests. A page
                // without jQuery breaks the bool cast.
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
                        // Repeats the idle check with a fresh 30-second limit before the page
                        // counts as ready.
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
                        // Only reached when both waits succeed, which makes the run a pass.
                        PageReady = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        // A timeout in the second wait leaves the run marked failed.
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
                // A timeout in the first wait ends up here; the result is still logged.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {


                // Example: 3.14159 seconds becomes Duration 3.14 after rounding.
                TimeSpan elapsed = DateTime.Now - start;
                string duration = string.Format("{0:0.00}", elapsed.TotalSeconds);

                // Metrics are read even when the waits failed.
                var metrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = metrics;

                // A single result row whose WebsiteName and WidgetName share one label.
                pageTestResultLog.CreateLog(new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "V9 Analytics Workspace",
                    MethodName = url,
                    TestResult = PageReady,
                    Duration = Math.Round(elapsed.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    WidgetName = "V9 Analytics Workspace"
                });



            }

            // Both asserts throw to end the test. Other exceptions from the waits bypass them
            // after finally.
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
