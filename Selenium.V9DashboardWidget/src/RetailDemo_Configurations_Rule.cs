/*
 * Logs into the portal and then loads the rules index page, measuring how long it takes for jQuery
 * to show no pending requests. CorrectLoginCredential fills the username and password fields,
 * submits, and calls DashBoardReady only after its 60-second wait sees the kc-login element
 * disappear. DashBoardReady runs two readiness waits and writes a result record in a finally
 * block, then ends the test with Assert.Pass or Assert.Fail. All steps share one SeleniumBase
 * helper, opened by start_Browser and closed by close_Browser around each test.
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
    public class RetailDemo_Configurations_Rule
    {
        /// <summary>
        /// Receives one record per DashBoardReady run, created once when the fixture object is
        /// constructed.
        /// </summary>
        private Selenium.Controller.PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Set from getDriverAndSetUrl in both test methods, so it always holds the driver most
        /// recently handed out by the helper.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// Shared across SetUp, the test methods and TearDown. Init_Browser runs before and Close
        /// after each test in that order.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public RetailDemo_Configurations_Rule()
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
            // The title check comes first, so a wrong landing page fails the test before any field
            // is filled.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("retail.demo@analytics-portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>"); ;
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Until keeps polling for up to 60 seconds and throws WebDriverTimeoutException if the
            // document never completes or kc-login stays present, so DashBoardReady is reached
            // only after a true result.
            Boolean loadnext = (new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (loadnext == true)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Navigates, confirms background requests are done, records timing and metrics, and
        /// reports the result as an NUnit assertion.
        /// </summary>
        public  void DashBoardReady()
        {
            string URL = "https://v9.analytics-portal.example/v9/rules/index";
            Console.WriteLine(URL);
            _webDriver = driverUtil.getDriverAndSetUrl(URL);
            _webDriver.Navigate().GoToUrl(URL);
            // The start time is taken after GoToUrl, so the initial document load is excluded from
            // Duration.
            DateTime startTime = DateTime.Now;
            bool isPass = false;

            try
            {

                // Evaluates jQuery.active == 0 repeatedly for up to 30 seconds. A timeout is
                // thrown to the outer catch, with isPass still false.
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
                        // A second, separate 30-second wait on the same condition. isPass turns
                        // true only if this completes too.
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
                // Catches timeouts from the first wait. Other exceptions pass by this catch,
                // though the finally block still runs first.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {


                // Covers both waits. A 5.2 s first wait plus a 0.3 s second wait gives 5.5 s.
                TimeSpan timeTaken = DateTime.Now - startTime;
                string CalculateTimeSpan = string.Format("{0:0.00}", timeTaken.TotalSeconds);
                // Collected after the waits whether or not they timed out. Three of its entries
                // feed LoadTime, TotalTransferredKB and TotalResourcesKB in the record.
                var PageMetric = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = PageMetric;
                // Duration keeps two decimals, for example 7.891 s is logged as 7.89.
                var pageTestResult = new { DateTime = DateTime.Now, Url = URL, WebsiteName = "V9 Configurations Rules", MethodName = URL,
                    TestResult = isPass, Duration = Math.Round(timeTaken.TotalSeconds, 2), CompanyId = 19425, LoadTime = PageMetric["LoadTime"], TotalTransferredKB = PageMetric["TotalTransferredKB"], TotalResourcesKB = PageMetric["TotalResourcesKB"], WidgetName = "V9 Configurations Rules" };
                // Placed in finally so a record is written for both successful and timed-out runs.
                pageTestResultLog.CreateLog(pageTestResult);

            }

            // The log must precede this, because Assert.Pass and Assert.Fail throw to end the test
            // and later code would be skipped.
            if (isPass == true)
                Assert.Pass();
            else
                Assert.Fail();
        }

        /// <summary>
        /// Called after each test, whether it passed or failed, to close the browser opened by
        /// start_Browser.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }

}
