/*
 * Checks that a portal dashboard page opened without a dashboard id loads, timing the wait and
 * logging the outcome with page metrics. NUnit runs start_Browser and close_Browser around each
 * test. CorrectLoginCredential is ignored by NUnit. When enabled, it signs in through the login
 * form and then calls DashBoardReady. DashBoardReady waits for jQuery to report no active
 * requests, writes one record in finally, and then passes or fails the test.
 */
using Selenium.Helper;
using System;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using Selenium.Controller;
using OpenQA.Selenium.Firefox;
using OpenQA.Selenium.Support.UI;
using System.Net.Http;

namespace Selenium.V9DashboardWidget
{
    /*
     [RetailDemo] V9 Dashboard - All Dashboards

    Running from start to end of this script.
    */
    public class RetailDemo_V9_dashboard_AllDashboards
    {
        /// <summary>
        /// Created once per instance in the constructor and used for every record that instance
        /// writes.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// setup, driver lookups, metrics and teardown all use this instance, so each test drives
        /// the browser its setup started.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public RetailDemo_V9_dashboard_AllDashboards()
        {
            pageTestResultLog = new PageTestResultLog();            
        }

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// Ignore makes NUnit skip this test and report it as ignored.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.portal.example/";

            _webDriver = driverUtil.getDriverAndSetUrl(url);

            _webDriver.Navigate().GoToUrl(url);

            // A 60 second limit for the post-login check; when it runs out, Until throws and this
            // method lets the exception end the test.
            OpenQA.Selenium.Support.UI.WebDriverWait wait = new OpenQA.Selenium.Support.UI.WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));

            // Assert.True throws on a missing V9 in the title, before any credential is entered.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("demo.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Until returns only when the page has fully loaded and no kc-login element remains,
            // so the pageIsReady branch is taken whenever this line completes.
            bool pageIsReady = wait.Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (pageIsReady)
            {
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            String url1 = "https://v9.portal.example/v9/dashboard/v9Dashboard";
            Console.WriteLine(url1);

            _webDriver = driverUtil.getDriverAndSetUrl(url1);
            _webDriver.Navigate().GoToUrl(url1);


            // Measured from after GoToUrl returns, so Duration counts only the readiness waits.
            DateTime startTime = DateTime.Now;
            var success = false;

            try
            {
                // Checks jQuery.active == 0, meaning no AJAX requests are outstanding, polling for
                // up to 30 seconds. A timeout throws WebDriverTimeoutException to the outer catch
                // with success still false.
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
                        // Checks the same condition once more with a new 30 second limit; only
                        // when this returns too does success become true.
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
                        // A timeout of the second wait ends here, with success still false.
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
                // This runs on timeout too, so a record with TestResult false is still
                // written.
                TimeSpan duration = DateTime.Now - startTime;


                // Two fixed decimals, e.g. 4 seconds becomes "4.00".
                string executionTimeFormatted = String.Format("{0:0.00}", duration.TotalSeconds);

                // The keys LoadTime, TotalTransferredKB and TotalResourcesKB are read from this
                // result below; it is also kept on driverUtil.
                var PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = PerformanceMetrics;

                // Duration keeps two decimals: 12.3456 s is logged as 12.35.
                var log = new
                {
                    DateTime = DateTime.Now,
                    Url = url1,
                    WebsiteName = "V9 Dashboard All Dashboards",
                    MethodName = url1,
                    TestResult = success,
                    Duration = Math.Round(duration.TotalSeconds, 2),
                    CompanyId = 19425,
                    LoadTime = PerformanceMetrics["LoadTime"],
                    TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"],
                    WidgetName = "V9 Dashboard All Dashboards"
                };

                // The record's DateTime is the time of logging, after the waits, not startTime.
                pageTestResultLog.CreateLog(log);
            }

            // Runs after finally has logged; Assert.Pass or Assert.Fail then throws to end the
            // test with that result.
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
        /// NUnit calls this after each test whatever its outcome, closing the browser through
        /// driverUtil.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }

    }
}
