/*
 * Opens one portal dashboard in a browser, waits until its jQuery requests settle, and logs how
 * long that took along with page metrics. NUnit calls start_Browser before each test and
 * close_Browser after it. CorrectLoginCredential is marked Ignore. When it does run, it logs in,
 * waits for the login form to disappear, then calls DashBoardReady. DashBoardReady writes the log
 * record and ends the test with Assert.Pass or Assert.Fail.
 */
using System;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using Selenium.Controller;
using System.Net.Http;
using OpenQA.Selenium.Support.UI;
using Selenium.Helper;

namespace Selenium.V9DashboardWidget
{
    /*
     [RetailDemo] V9 Office Live Occupancy

    Running from start to end of this script.
    */
    public class RetailDemo_V9_Office_Live_Occupancy
    {
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// Init_Browser, both driver lookups, GetPerformanceMetrics and Close all go through this
        /// one instance, so each test works on the browser its setup started.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public RetailDemo_V9_Office_Live_Occupancy()
        {

            

            pageTestResultLog = new PageTestResultLog();

        }

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// Because of the Ignore attribute, NUnit reports this test as ignored without running it.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.portal.example/";

            _webDriver = driverUtil.getDriverAndSetUrl(url);

            _webDriver.Navigate().GoToUrl(url);

            // Until throws WebDriverTimeoutException after 60 seconds instead of returning false,
            // and nothing in this method catches it, so the check on pageIsReady only ever sees
            // true.
            OpenQA.Selenium.Support.UI.WebDriverWait wait = new OpenQA.Selenium.Support.UI.WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));

            // A failed Assert.True throws, so no credentials are typed when the title lacks V9.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("demo.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Login counts as done once the document has fully loaded and no kc-login element is
            // left on the page.
            bool pageIsReady = wait.Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (pageIsReady)
            {
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            String url1 = "https://v9.portal.example/v9/dashboard/Viewer?dashboardId=20084";
            Console.WriteLine(url1);

            _webDriver = driverUtil.getDriverAndSetUrl(url1);
            _webDriver.Navigate().GoToUrl(url1);


            // Timing starts after GoToUrl returns, so Duration covers the readiness waits rather
            // than the navigation.
            DateTime startTime = DateTime.Now;
            var success = false;

            try
            {
                // jQuery.active counts unfinished AJAX requests, so the script returns true once
                // none are pending. Until polls it, by default every 500 ms, for up to 30 seconds.
                // A timeout jumps to the outer catch with success still false.
                bool clockIconVisible = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string js = "return jQuery.active == 0";
                    bool isVisible = (bool)((IJavaScriptExecutor)driver).ExecuteScript(js);

                    try
                    {
                        return isVisible;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });
                if (clockIconVisible)
                {
                    try
                    {
                        // A second wait on the same condition gets a fresh 30 second limit.
                        // success is set only if both waits end, and a timeout here is caught just
                        // below.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string js = "return jQuery.active == 0";
                            bool isVisible = (bool)((IJavaScriptExecutor)driver).ExecuteScript(js);

                            try
                            {
                                return isVisible;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        success = true;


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
                // The finally block also runs after a timeout, so failed loads are still logged
                // with TestResult false.
                TimeSpan duration = DateTime.Now - startTime;


                // Seconds with two fixed decimals, e.g. 7.5 becomes "7.50".
                string executionTimeFormatted = String.Format("{0:0.00}", duration.TotalSeconds);

                // The result must hold the keys LoadTime, TotalTransferredKB and TotalResourcesKB,
                // which the record reads below; it is also stored back on driverUtil.
                var PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = PerformanceMetrics;

                // Duration is rounded to two decimals, for example 8.004 s becomes 8.00.
                var log = new
                {
                    DateTime = DateTime.Now,
                    Url = url1,
                    WebsiteName = "[RetailDemo] V9 Office Live Occupancy",
                    MethodName = url1,
                    TestResult = success,
                    Duration = Math.Round(duration.TotalSeconds, 2),
                    CompanyId = 19425,
                    LoadTime = PerformanceMetrics["LoadTime"],
                    TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"],
                    WidgetName = "[RetailDemo] V9 Office Live Occupancy"
                };

                // The record's DateTime is the time of logging, after the waits, not startTime.
                pageTestResultLog.CreateLog(log);
            }

            // Runs after finally, so the record is written first; Assert.Pass and Assert.Fail each
            // throw to end the test with that outcome.
            if (success)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        /// <summary>
        /// NUnit runs this after each test, passed or failed, so the browser from start_Browser is
        /// closed.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }

    }
}
