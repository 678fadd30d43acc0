/*
 * Defines an NUnit test that signs in to the V9 portal and measures how long the weekly area and
 * area-group report dashboard takes to finish its jQuery requests; an Ignore attribute keeps NUnit
 * from running it. The test method logs in and calls DashBoardReady, which waits twice on
 * jQuery.active, records a result log in its finally block and then passes or fails the test. The
 * browser is started and closed around each test through the same SeleniumBase helper.
 */
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using NUnit.Framework;
using System;
using Selenium.Controller;
using Selenium;
using Selenium.Databases.PageTest;
using OpenQA.Selenium.Support.UI;
using Selenium.Helper;
using System.Net.Http.Headers;

namespace Selenium.V9DashboardWidget
{
    public class TorviRix_V9_Area_Area_Group_Level_Report_Weekly
    {
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// One helper serves SetUp, the test methods and TearDown, which keeps them all on the same
        /// browser it manages.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();

        public TorviRix_V9_Area_Area_Group_Level_Report_Weekly()
        {
            // A single log writer per instance, used by DashBoardReady.
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            // Called by NUnit ahead of each test method that runs, so the browser is started
            // before any driver is requested.
            driverUtil.Init_Browser();
        }

        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string StartUpUrl = "https://v9.portal.example";

            _webDriver = driverUtil.getDriverAndSetUrl(StartUpUrl);

            _webDriver.Navigate().GoToUrl(StartUpUrl);

            // Stops the test with an assertion failure if the page title lacks "V9"; no
            // credentials are typed in that case.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("monitor.user2@mail.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Succeeds once the document is fully loaded and the login button's id matches no
            // element; FindElements yields an empty list instead of throwing. A 60-second timeout
            // throws out of the method, so nothing is logged.
            bool isPageLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (isPageLoaded)
            {
                // Pass or fail is asserted inside DashBoardReady, which ends the test.
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {

            string DashBoardUrl = "https://v9.portal.example/v9/Report/DashboardViewer?dashboardId=19909";

            Console.WriteLine(DashBoardUrl);

            // _webDriver now holds the driver returned for the dashboard URL instead of the login
            // one.
            _webDriver = driverUtil.getDriverAndSetUrl(DashBoardUrl);

            _webDriver.Navigate().GoToUrl(DashBoardUrl);


            // Timing begins after GoToUrl returns, so the logged Duration excludes the document
            // load and reflects only the waits below.
            var loadingTimeStartSecond = DateTime.Now;

            var isSuccess = false;

            try
            {
                // Waits up to 30 seconds for jQuery.active, the count of jQuery requests in
                // flight, to reach zero; on timeout control passes to the outer catch and
                // isSuccess stays false.
                bool isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string script = "return jQuery.active == 0";
                    var isJQueryActive = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                    try
                    {
                        return isJQueryActive;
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
                        // Checks the same condition again with a new 30-second limit, so late
                        // requests must also complete; the two waits together can last about 60
                        // seconds.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            var isJQueryActive = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return isJQueryActive;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");

                        // The only assignment of true, made after both waits have returned.
                        isSuccess = true;

                    }
                    catch (WebDriverTimeoutException) // Handle timeout with TimeoutException type.
                    {
                        Console.WriteLine("Element not found"); // Handle exception.

                    }

                }
                else
                {
                    Console.WriteLine("Page Not Ready"); // Handle exception.

                }

            }
            catch (WebDriverTimeoutException) // Handle timeout with TimeoutException type.
            {
                Console.WriteLine("Element not found or a timeout occurred"); // Handle exception.

            }
            finally
            {
                // For example, if both waits return after 2.348 seconds, Duration is logged as
                // 2.35, since it is rounded to two decimals below.
                var loadTime = DateTime.Now - loadingTimeStartSecond;

                // Collected whatever the waits' outcome, stored on the helper as well, and used
                // for three of the log's fields.
                var performanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = performanceMetrics;

                // Logged on timeout too; the logged CompanyId matches the monthly fixture's, not
                // this URL's dashboardId.
                var log = new
                {
                    DateTime = DateTime.Now,
                    Url = DashBoardUrl,
                    WebsiteName = "[TorviRix] V9 Area/Area Group Level Report (Weekly)",
                    MethodName = DashBoardUrl,
                    TestResult = isSuccess,
                    Duration = Math.Round(loadTime.TotalSeconds, 2),
                    CompanyId = 19172,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "[TorviRix] V9 Area/Area Group Level Report (Weekly)"
                };

                // Written before the assertion, so a result entry exists for passing and failing
                // runs alike.
                pageTestResultLog.CreateLog(log);
            }

            // Deciding the outcome after the log is written keeps the NUnit result in line with
            // the logged TestResult.
            if (isSuccess)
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
            // Runs after every executed test, whether it passed or failed, so the browser is
            // always closed.
            driverUtil.Close();
        }

    }
}
