/*
 * Signs in through a browser, then loads a heatmap table dashboard and logs whether its jQuery
 * requests settled, how long that took and the page's transfer figures. A fresh browser is set up
 * before, and closed after, each test by the same helper object. CorrectLoginCredential is marked
 * Ignore and so is skipped by NUnit. When it runs, it leads into DashBoardReady, whose finally
 * block always logs before the test passes or fails.
 */
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Helper;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Selenium.V9DashboardWidget
{
    public class Velrator_Analytics_Widget_HeatmapTableAnalytics
    {
        /* Log Objects */
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Holds the driver that driverUtil returned most recently; the test methods set it, SetUp
        /// does not.
        /// </summary>
        private IWebDriver _webDriver;
        private SeleniumBase driverUtil = new SeleniumBase();

        public Velrator_Analytics_Widget_HeatmapTableAnalytics()
        {
            // One log writer per fixture instance, shared by every DashBoardReady call on it.
            this.pageTestResultLog = new PageTestResultLog();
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
            var sUrl = "https://portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(sUrl);
            _webDriver.Navigate().GoToUrl(sUrl);
            // Stops the test before typing credentials if the title lacks the expected text.
            Assert.True(_webDriver.Title.Contains("V9"));

            IWebElement username = _webDriver.FindElement(By.Id("username"));
            username.SendKeys("user.one@portal.example");

            IWebElement password = _webDriver.FindElement(By.Id("password"));
            password.SendKeys("<PASSWORD>");

            IWebElement login = _webDriver.FindElement(By.Id("kc-login"));
            // Submit sends the form that encloses the button.
            login.Submit();

            WebDriverWait wait = new WebDriverWait(_webDriver, new TimeSpan(0, 0, 60));
            // Waits up to 60 seconds for the document to be complete with no kc-login element
            // left. FindElements returns an empty list, not an exception, when the button is gone.
            // A timeout throws and skips DashBoardReady.
            bool bValidatePage = wait.Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (bValidatePage == true)
            {
                //Call the method to test the page loading.
                DashBoardReady();
            }

        }


        /// <summary>
        /// Not a test by itself; it runs only after a successful sign-in in CorrectLoginCredential.
        /// </summary>
        public void DashBoardReady()
        {
            var sUrl = @"https://portal.example/v9/dashboard/heatmaptable";
            Console.WriteLine(sUrl);

            _webDriver = driverUtil.getDriverAndSetUrl(sUrl);
            _webDriver.Navigate().GoToUrl(sUrl);

            // Started after GoToUrl returns, so Duration measures only the wait for background
            // requests.
            DateTime startTime = DateTime.Now;

            // Only the success path of the second wait sets this, and the log and final assert
            // both rely on it.
            bool bPageFullyLoad = false;

            try
            {
                // Create a flag to wait for the page to load
                bool jsReady = true;

                // Repeatedly asks the page whether jQuery.active is 0, for up to 30 seconds. On
                // timeout, control jumps to the outer catch with the flag still false.
                jsReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string script = "return jQuery.active == 0";

                    // An undefined jQuery raises a JavaScript error that no catch here handles;
                    // the finally block still logs TestResult false before it propagates.
                    bool isElementVisible = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                    try
                    {
                        return isElementVisible;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                if (jsReady)
                {
                    // Use WebDriverWait to wait for the element to be visible
                    // Try to find the element within a maximum of 30 seconds
                    try
                    {
                        // A timeout in this wait is handled by the inner catch, so the log records
                        // TestResult false.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        // Starts a second 30-second budget for the same check, so a slow page gets
                        // about 60 seconds in total.
                        wait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";

                            bool isElementVisible = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return isElementVisible;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");
                        bPageFullyLoad = true;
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
                // Reached from the first wait's timeout; the log that follows shows TestResult
                // false.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                //Get the current performance data.
                TimeSpan timeSpan = DateTime.Now - startTime;
                // Two-decimal format matching Duration, for example 7.5 seconds becomes
                // "7.50".
                string strTimeTaken = String.Format("{0:0.00}", timeSpan.TotalSeconds);
                // Taken after the waits in every case. LoadTime, TotalTransferredKB and
                // TotalResourcesKB are read by key, so a missing key throws and no entry is
                // written. Duration is rounded to two places, for example 6.004 seconds becomes 6.
                Dictionary<string, object> performanceData = this.driverUtil.GetPerformanceMetrics();
                this.driverUtil.PerformanceMetrics = performanceData;

                // TestResult reads the flag at this point.
                this.pageTestResultLog.CreateLog(new
                {
                    DateTime = DateTime.Now,
                    Url = sUrl,
                    WebsiteName = "V9 Analytics Widget > Heatmap Table Analytics",
                    MethodName = sUrl,
                    TestResult = bPageFullyLoad == true,
                    Duration = Math.Round(timeSpan.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = performanceData["LoadTime"],
                    TotalTransferredKB = performanceData["TotalTransferredKB"],
                    TotalResourcesKB = performanceData["TotalResourcesKB"],
                    WidgetName = "V9 Analytics Widget > Heatmap Table Analytics"
                });
            }

            // Evaluated only after logging; Assert.Pass and Assert.Fail each finish the test by
            // throwing.
            if (bPageFullyLoad == true)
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
            // Runs after every test that got through SetUp, failed ones included.
            driverUtil.Close();
        }
    }
}
