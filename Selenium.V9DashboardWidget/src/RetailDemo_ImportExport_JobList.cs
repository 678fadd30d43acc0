/*
 * Signs in through the login form, then loads the import/export job list and times how long jQuery
 * takes to report no pending ajax requests. The login test hands control to DashBoardReady only
 * after a 60-second wait sees a complete document with no kc-login element. DashBoardReady
 * performs two readiness waits and always logs a result with timing and performance metrics. It
 * finishes with an NUnit pass or fail. A single SeleniumBase helper is used throughout, with its
 * browser started before and closed after each test.
 */
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Helper;
using System;

namespace Selenium.V9DashboardWidget
{
    public class RetailDemo_ImportExport_JobList
    {
        /// <summary>
        /// Created in the constructor and written once per DashBoardReady run from its finally
        /// block.
        /// </summary>
        private Selenium.Controller.PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Overwritten by each getDriverAndSetUrl call, so it refers to the helper's latest driver.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// One helper for the fixture. SetUp opens its browser and TearDown closes it around every
        /// test.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public RetailDemo_ImportExport_JobList()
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
            string URL = "https://v9.analytics-portal.example/";
            _webDriver = driverUtil.getDriverAndSetUrl(URL);
            _webDriver.Navigate().GoToUrl(URL);
            // Ends the test on a wrong title before any field is filled in.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("retail.demo@analytics-portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>"); ;
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Polls up to 60 seconds until the document is complete and kc-login has disappeared.
            // A timeout throws WebDriverTimeoutException, so DashBoardReady follows only a
            // successful login.
            Boolean loadnext = (new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (loadnext == true)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Navigates to the job list, waits until jQuery is idle, logs duration and metrics, then
        /// asserts the result.
        /// </summary>
        public  void DashBoardReady()
        {
            string URL = "https://v9.analytics-portal.example/v9/ImportExport/JobList";
            Console.WriteLine(URL);
            _webDriver = driverUtil.getDriverAndSetUrl(URL);
            _webDriver.Navigate().GoToUrl(URL);
            // The clock starts after GoToUrl, so the initial document load is excluded from
            // Duration.
            DateTime startTime = DateTime.Now;
            bool isPass = false;

            try
            {

                // Checks jQuery.active == 0 for up to 30 seconds. A timeout jumps to the outer
                // catch, leaving isPass false.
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
                        // A fresh 30-second wait on the same check, and success here is what sets
                        // isPass.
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
                // Catches timeouts from the first wait. Other exceptions bypass it, but the
                // finally block still runs.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {


                // Spans both waits. For example, 4.2 s and 0.6 s give 4.8 s, rounded to two
                // decimals in the record.
                TimeSpan timeTaken = DateTime.Now - startTime;
                string CalculateTimeSpan = string.Format("{0:0.00}", timeTaken.TotalSeconds);
                // Fetched after the waits even on timeout, and three of its entries fill the
                // record's metric fields.
                var PageMetric = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = PageMetric;
                var pageTestResult = new { DateTime = DateTime.Now, Url = URL, WebsiteName = "V9 ImportExport JobList", MethodName = URL,
                    TestResult = isPass, Duration = Math.Round(timeTaken.TotalSeconds, 2), CompanyId = 19425, LoadTime = PageMetric["LoadTime"], TotalTransferredKB = PageMetric["TotalTransferredKB"], TotalResourcesKB = PageMetric["TotalResourcesKB"], WidgetName = "V9 ImportExport JobList" };
                // Being in finally, it logs successful and timed-out runs alike.
                pageTestResultLog.CreateLog(pageTestResult);

            }

            // Placed after logging because Assert.Pass and Assert.Fail throw and would skip
            // anything that follows.
            if (isPass == true)
                Assert.Pass();
            else
                Assert.Fail();
        }

        /// <summary>
        /// Closes the browser after each test, whatever its outcome.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }

}
