/*
 * Measures how long a dashboard page takes to become idle and records the result with page
 * metrics. start_Browser and close_Browser wrap each test. CorrectLoginCredential, skipped by
 * NUnit because of its Ignore attribute, fills the portal login form, waits for the form to go,
 * and hands over to DashBoardReady. That method waits twice for jQuery to report zero active
 * requests, logs a record in its finally block, then passes or fails the test on the outcome.
 */
using System;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using Selenium.Controller;
using OpenQA.Selenium.Support.UI;
using System.Net.Http;
using Selenium.Helper;

namespace Selenium.V9DashboardWidget
{
    /*
     [RetailDemo] V9 Regional Live Footfall Dashboard

    Running from start to end of this script.
    */
    public class RetailDemo_V9_Regional_Live_Footfall_Dashboard
    {
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// Every browser call in this class, from setup through metrics to teardown, goes through
        /// this one instance.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public RetailDemo_V9_Regional_Live_Footfall_Dashboard()
        {
            pageTestResultLog = new PageTestResultLog();            
        }

        /// <summary>
        /// NUnit calls this before each test, so a browser exists before any driver is requested.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.portal.example/";

            _webDriver = driverUtil.getDriverAndSetUrl(url);

            _webDriver.Navigate().GoToUrl(url);

            // The title check, typing and submit below run without waiting; this 60 second wait is
            // used only after Submit.
            OpenQA.Selenium.Support.UI.WebDriverWait wait = new OpenQA.Selenium.Support.UI.WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));

            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("demo.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // ExecuteScript returns the readyState string, compared with "complete". FindElements
            // returns an empty list rather than throwing, so a count of zero is how the vanished
            // login form is detected.
            bool pageIsReady = wait.Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (pageIsReady)
            {
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            String url1 = "https://v9.portal.example/v9/Report/DashboardViewer?dashboardId=20060";
            Console.WriteLine(url1);
            
            _webDriver = driverUtil.getDriverAndSetUrl(url1);
            _webDriver.Navigate().GoToUrl(url1);


            // Timing begins only after navigation has returned, so Duration reflects the two waits
            // below.
            DateTime startTime = DateTime.Now;
            var success = false;

            try
            {
                // Polls the jQuery.active == 0 script for up to 30 seconds. On timeout,
                // WebDriverTimeoutException goes to the outer catch and success stays false.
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
                // Until hands back only a true result, so a timeout goes to the outer catch
                // instead of the else branch.
                if (clockIconVisible)
                {
                    try
                    {
                        // Same condition checked again under its own 30 second limit; success
                        // becomes true only after both waits return.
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
                // Reached by a first-wait timeout; the finally block still logs the run.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Runs whether the waits succeeded or timed out, so a record with TestResult false
                // is still written after a timeout.
                TimeSpan duration = DateTime.Now - startTime;


                // Two fixed decimals, e.g. 9.2 seconds becomes "9.20".
                string executionTimeFormatted = String.Format("{0:0.00}", duration.TotalSeconds);

                // The record below reads LoadTime, TotalTransferredKB and TotalResourcesKB from
                // this result, which is also stored on driverUtil.
                var PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = PerformanceMetrics;

                // Duration keeps two decimals: 20.005 s is logged as 20.01 or 20.00, depending
                // on binary rounding.
                var log = new
                {
                    DateTime = DateTime.Now,
                    Url = url1,
                    WebsiteName = "[RetailDemo] V9 Regional Live Footfall Dashboard",
                    MethodName = url1,
                    TestResult = success,
                    Duration = Math.Round(duration.TotalSeconds, 2),
                    CompanyId = 19425,
                    LoadTime = PerformanceMetrics["LoadTime"],
                    TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"],
                    WidgetName = "[RetailDemo] V9 Regional Live Footfall Dashboard"
                };

                // Written before the Assert calls below, so both passing and failing runs leave a
                // record.
                pageTestResultLog.CreateLog(log);
            }

            // Assert.Pass and Assert.Fail both throw, ending the test with the outcome set by the
            // waits.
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
        /// NUnit runs this after each test, even a failed one, closing the browser through
        /// driverUtil.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }

    }
}
