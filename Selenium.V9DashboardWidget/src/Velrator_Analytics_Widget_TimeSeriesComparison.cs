/*
 * Signs an account in through the browser, then opens a time series comparison dashboard and
 * records how long its background requests take to finish, along with transfer figures. One driver
 * helper serves the whole fixture, with start_Browser and close_Browser around each test. The
 * single test is ignored by the runner. When run, it calls DashBoardReady, which logs in its
 * finally block and afterwards passes or fails.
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
    public class Velrator_Analytics_Widget_TimeSeriesComparison
    {
        /* Log Objects */
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Assigned only inside the test methods, from whatever driverUtil returns for the URL
        /// given.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// Created with the fixture and reused across its tests; Init_Browser runs before each test
        /// and Close after it.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();

        public Velrator_Analytics_Widget_TimeSeriesComparison()
        {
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
            // The title check runs before any field is filled, so a wrong page fails immediately.
            Assert.True(_webDriver.Title.Contains("V9"));

            IWebElement username = _webDriver.FindElement(By.Id("username"));
            username.SendKeys("user.one@portal.example");

            IWebElement password = _webDriver.FindElement(By.Id("password"));
            password.SendKeys("<PASSWORD>");

            IWebElement login = _webDriver.FindElement(By.Id("kc-login"));
            login.Submit();

            WebDriverWait wait = new WebDriverWait(_webDriver, new TimeSpan(0, 0, 60));
            // Up to 60 seconds for a complete document with no kc-login element left. FindElements
            // yields an empty list when the button is gone. If the condition is never met, the
            // timeout exception stops the test before DashBoardReady.
            bool bValidatePage = wait.Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (bValidatePage == true)
            {
                //Call the method to test the page loading.
                DashBoardReady();
            }

        }


        /// <summary>
        /// Runs only from CorrectLoginCredential in this class, after sign-in has finished.
        /// </summary>
        public void DashBoardReady()
        {
            var sUrl = @"https://portal.example/v9/dashboard/timeseriescomparison";
            Console.WriteLine(sUrl);

            _webDriver = driverUtil.getDriverAndSetUrl(sUrl);
            _webDriver.Navigate().GoToUrl(sUrl);

            // The clock starts once GoToUrl has returned, so Duration covers only the wait for
            // background requests.
            DateTime startTime = DateTime.Now;

            // Set to true only on the success path of the second wait; the log and the closing
            // assert both read it.
            bool bPageFullyLoad = false;

            try
            {
                // Create a flag to wait for the page to load
                bool jsReady = true;

                // Checks jQuery.active == 0 repeatedly for up to 30 seconds. A timeout skips to
                // the outer catch with the flag still false.
                jsReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string script = "return jQuery.active == 0";

                    // The result is cast straight to bool because ExecuteScript hands back a
                    // JavaScript boolean as bool. If jQuery is missing, the JavaScript error
                    // escapes both catches once the finally block has logged.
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
                        // If this wait times out, the inner catch handles it and the log row shows
                        // TestResult false.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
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
                // The first wait's timeout lands here, so the entry written next has TestResult
                // false.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                //Get the current performance data.
                TimeSpan timeSpan = DateTime.Now - startTime;
                // Formatted to two decimals like Duration, for example 21.999 seconds becomes
                // "22.00".
                string strTimeTaken = String.Format("{0:0.00}", timeSpan.TotalSeconds);
                // Retrieved after the waits in every case. The three metrics below are read by
                // key, so a missing one throws and no entry is written. Duration is rounded to two
                // places, so 3.336 seconds becomes 3.34.
                Dictionary<string, object> performanceData = this.driverUtil.GetPerformanceMetrics();
                this.driverUtil.PerformanceMetrics = performanceData;

                // TestResult captures the wait outcome at this point.
                this.pageTestResultLog.CreateLog(new
                {
                    DateTime = DateTime.Now,
                    Url = sUrl,
                    WebsiteName = "V9 Analytics Widget > Time Series Comparison",
                    MethodName = sUrl,
                    TestResult = bPageFullyLoad == true,
                    Duration = Math.Round(timeSpan.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = performanceData["LoadTime"],
                    TotalTransferredKB = performanceData["TotalTransferredKB"],
                    TotalResourcesKB = performanceData["TotalResourcesKB"],
                    WidgetName = "V9 Analytics Widget > Time Series Comparison"
                });
            }

            // Checked only after the log entry exists; Assert.Pass and Assert.Fail both end the
            // test by throwing.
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
            // Runs after each test whose SetUp succeeded, including failed ones, so the browser
            // always gets closed.
            driverUtil.Close();
        }
    }
}
