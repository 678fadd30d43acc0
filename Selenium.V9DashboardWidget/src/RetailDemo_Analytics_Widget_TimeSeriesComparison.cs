/*
 * Signs in through a login form, then opens the time series comparison page and waits for its
 * background requests to settle. The result is logged with timing and page metrics. The login test
 * calls DashBoardReady only after its 60-second wait confirms the kc-login element is gone, and
 * both methods use the same driverUtil helper for the driver. NUnit runs start_Browser before each
 * test and close_Browser after it, so the helper's browser lives for exactly one test. The log
 * record is written before the final assertion, because the assertion ends the test.
 */
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Helper;
using System;
using static System.Net.Mime.MediaTypeNames;

namespace Selenium.V9DashboardWidget
{
    public class RetailDemo_Analytics_Widget_TimeSeriesComparison
    {
        /// <summary>
        /// Writer for result records, filled once per DashBoardReady call inside its finally block.
        /// </summary>
        private Selenium.Controller.PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Replaced by each getDriverAndSetUrl call, so the login steps and the page check each act
        /// on the driver the helper returns at that moment.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// One helper per fixture object, shared by SetUp, both test methods and TearDown, which
        /// call Init_Browser before and Close after each test body.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public RetailDemo_Analytics_Widget_TimeSeriesComparison()
        {
            pageTestResultLog = new Selenium.Controller.PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        [Ignore("This test is currently being ignored.")]
        [Test]
        public void CorrectLoginCredential()
        {
            string URL = "https://v9.analytics-portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(URL);
            _webDriver.Navigate().GoToUrl(URL);
            // Stops the test before any credentials are typed if the landing page title lacks V9.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("retail.demo@analytics-portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>"); ;
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Polls up to 60 seconds for readyState complete with no kc-login element left. Until
            // returns true or throws WebDriverTimeoutException, so on a timeout the test fails
            // before DashBoardReady.
            Boolean loadnext = (new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (loadnext == true)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Opens the page, waits for jQuery.active to reach zero, logs the outcome with metrics,
        /// then converts it into an NUnit pass or fail.
        /// </summary>
        public  void DashBoardReady()
        {
            string URL = "https://v9.analytics-portal.example/v9/dashboard/timeseriescomparison";
            Console.WriteLine(URL);
            _webDriver = driverUtil.getDriverAndSetUrl(URL);
            _webDriver.Navigate().GoToUrl(URL);
            // Timing begins after navigation returns, so the logged Duration measures only the
            // ajax wait.
            DateTime startTime = DateTime.Now;
            bool isPass = false;

            try
            {

                // Waits up to 30 seconds for jQuery to report no outstanding ajax requests. A
                // timeout throws into the outer catch and leaves isPass false.
                bool isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30))
   .Until(driver =>
   {
       var CheckIfLoaded = "return jQuery.active == 0";
       bool AjaxLoaded = (Boolean)((IJavaScriptExecutor)driver).ExecuteScript(CheckIfLoaded);
       try
       {
           return AjaxLoaded;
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
                        // Repeats the same zero-requests check with its own 30-second limit, and
                        // isPass is set only after this one also succeeds.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            var CheckIfLoaded = "return jQuery.active == 0";
                            bool AjaxLoaded = (Boolean)((IJavaScriptExecutor)driver).ExecuteScript(CheckIfLoaded);
                            try
                            {
                                return AjaxLoaded;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }

                        });

                        Console.WriteLine("Page Ready");

                        isPass = true;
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
                // Timeouts from the first wait land here. Any other exception skips this catch but
                // still runs the finally block before it propagates.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {


                // Spans both waits. For example, 2.3 s for the first and 0.1 s for the second
                // gives a Duration of 2.40.
                TimeSpan timeTaken = DateTime.Now - startTime;
                string CalculateTimeSpan = string.Format("{0:0.00}", timeTaken.TotalSeconds);
                // Metrics are read after the waits even on a timeout, and their LoadTime,
                // TotalTransferredKB and TotalResourcesKB entries are copied into the record.
                var PageMetric = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = PageMetric;
                // MethodName repeats the URL, and WebsiteName and WidgetName carry the same label.
                var pageTestResult = new { DateTime = DateTime.Now, Url = URL, WebsiteName = "V9 Analytics Widget > Time Series Comparison", MethodName = URL,
                    TestResult = isPass, Duration = Math.Round(timeTaken.TotalSeconds, 2), CompanyId = 19425, LoadTime = PageMetric["LoadTime"], TotalTransferredKB = PageMetric["TotalTransferredKB"], TotalResourcesKB = PageMetric["TotalResourcesKB"], WidgetName = "V9 Analytics Widget > Time Series Comparison" };
                // Inside finally, so both passing and timed-out runs produce a record.
                pageTestResultLog.CreateLog(pageTestResult);

            }

            // Comes after the log because Assert.Pass and Assert.Fail end the test by throwing, so
            // nothing placed after them would run.
            if (isPass == true)
                Assert.Pass();
            else
                Assert.Fail();
        }

        /// <summary>
        /// Runs after every test, including ones ended by Assert.Pass or Assert.Fail, to close the
        /// browser started in SetUp.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }

}
