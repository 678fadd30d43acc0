/*
 * Checks in a browser that a dashboard viewer page finishes its jQuery requests after login, then
 * records the timing and browser performance metrics as a page test result. NUnit calls
 * start_Browser first. CorrectLoginCredential then fills in the login form and, once the form is
 * gone and the document is complete, calls DashBoardReady. DashBoardReady opens the dashboard,
 * waits twice for jQuery to go idle, writes one log row and then passes or fails the test.
 * close_Browser closes the browser afterward.
 */
using Newtonsoft.Json;
using NUnit.Framework;
using OpenQA.Selenium;
using Selenium.Databases.PageTest;
using Selenium.Helper;
using OpenQA.Selenium.Support.UI;
using System;
using Selenium.Controller;


namespace Selenium.V9DashboardWidget
{
    public class IxlaNix_V9_Store_Performance_Dashboard
    {
        /// <summary>
        /// Writes one page test row per DashBoardReady run. It is created in the constructor, so
        /// each fixture instance has its own.
        /// </summary>
        private PageTestResultLog pageTestResultLog;

        /// <summary>
        /// Reassigned by each getDriverAndSetUrl call, so the dashboard step works on the driver
        /// that its own call returns.
        /// </summary>
        private IWebDriver _webDriver;
        private SeleniumBase driverUtil = new SeleniumBase();
        public IxlaNix_V9_Store_Performance_Dashboard()
        {
            this.pageTestResultLog = new PageTestResultLog();
        }
        /// <summary>
        /// NUnit runs this before each test, so every test starts with a browser opened by
        /// Init_Browser.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {

            this.driverUtil.Init_Browser();

        }

        /// <summary>
        /// While the Ignore attribute stays on this method, NUnit skips the whole
        /// login-and-dashboard run.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string StartPage = "https://v9.portal.example/";


            _webDriver = driverUtil.getDriverAndSetUrl(StartPage);
            _webDriver.Navigate().GoToUrl(StartPage);
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("demo.store@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Polls for up to 60 s until the document is complete and the kc-login button can no
            // longer be found. On timeout, Until throws WebDriverTimeoutException, which ends the
            // test as an error before the dashboard step runs.
            var Waiting = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (Waiting == true)
            {

                // Runs inside the test, so the pass or fail asserted there decides this test's
                // outcome.
                DashBoardReady();

            }

        }

        public void DashBoardReady()
        {


            string URLExpected = "https://v9.portal.example/v9/dashboard/Viewer?dashboardId=20006";

            Console.WriteLine(URLExpected);

            _webDriver = driverUtil.getDriverAndSetUrl(URLExpected);

            _webDriver.Navigate().GoToUrl(URLExpected);
            // Taken after navigation returns, so the measured span covers only the jQuery waits
            // and any timeout.
            var startTime = DateTime.Now;
            bool IsLoaded = false;
            try
            {
                // Polls until jQuery reports no active AJAX requests, casting the script's result
                // straight to bool. A 30 s timeout throws to the outer handler and leaves IsLoaded
                // false.
                var pageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    var script = "return jQuery.active == 0";
                    bool IsDone = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                    try
                    {

                        return IsDone;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });
                if (pageReady)
                {
                    try
                    {
                        // A second 30 s idle check that must also pass before IsLoaded is set. Its
                        // timeout is caught just below.
                        var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        var pageReady1 = wait.Until(driver =>
                        {
                            var script = "return jQuery.active == 0";
                            bool IsDone1 = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return IsDone1;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });


                        Console.WriteLine("Page Ready");
                        // Set only when both waits pass. The logged TestResult reflects this.
                        IsLoaded = true;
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
                // Duration below is this span rounded to two places, so 16.447 s is stored as
                // 16.45.
                var respondTime = DateTime.Now - startTime;
                string loadTime = string.Format("{0:0.00}", respondTime.TotalSeconds);

                //Save to Page Test Results

                var Rs_MetricData = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = Rs_MetricData;
                var Rs_PageTests = new
                {

                    DateTime = DateTime.Now,
                    Url = URLExpected,
                    WebsiteName = "[IxlaNix] Store Performance Dashboard",
                    MethodName = URLExpected,
                    TestResult = IsLoaded,
                    Duration = Math.Round(respondTime.TotalSeconds,2),
                    CompanyId = 16441,
                    LoadTime = Rs_MetricData["LoadTime"],
                    TotalTransferredKB = Rs_MetricData["TotalTransferredKB"],
                    TotalResourcesKB = Rs_MetricData["TotalResourcesKB"],
                    WidgetName = "[IxlaNix] Store Performance Dashboard"


                };


                // TestResult is captured here, as the waits left the flag.
                pageTestResultLog.CreateLog(Rs_PageTests);

            }

            // The assertion comes after finally has logged, so a failed load is still recorded
            // before NUnit marks the test failed. Assert.Pass and Assert.Fail both end the test by
            // throwing.
            if (IsLoaded)
            {
                Assert.Pass();

            }
            else
            {
                Assert.Fail();
                
            }
        }


        /// <summary>
        /// NUnit runs this after each test, failed ones included, so the browser from start_Browser
        /// gets closed.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
