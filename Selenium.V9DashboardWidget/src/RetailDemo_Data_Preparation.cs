/*
 * Authenticates through the login form, then opens the data preparation page and times the wait
 * for its jQuery ajax activity to finish. The login test waits up to 60 seconds for the page to
 * finish loading without a kc-login element before handing off to DashBoardReady. DashBoardReady
 * runs two successive readiness waits and always writes a result record with timing and metrics.
 * It then ends the test with a pass or fail assertion. One SeleniumBase helper is shared by every
 * method, with the browser opened before and closed after each test.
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
    public class RetailDemo_Data_Preparation
    {
        /// <summary>
        /// Destination for result records, built once in the constructor and written by
        /// DashBoardReady's finally block.
        /// </summary>
        private Selenium.Controller.PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Reassigned on each getDriverAndSetUrl call, so each method works with the driver the
        /// helper returned last.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// Single helper instance for the fixture. SetUp initializes its browser and TearDown
        /// closes it around each test body.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public RetailDemo_Data_Preparation()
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
            // Fails the test on an unexpected title before credentials are entered.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("retail.demo@analytics-portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>"); ;
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Succeeds once readyState is complete and kc-login is absent. After 60 seconds Until
            // throws WebDriverTimeoutException instead, so the dashboard check never starts on a
            // failed login.
            Boolean loadnext = (new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (loadnext == true)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Loads the page, waits for jQuery to go idle, logs duration and metrics, then asserts the
        /// outcome.
        /// </summary>
        public  void DashBoardReady()
        {
            string URL = "https://v9.analytics-portal.example/v9/Rules/DataPreparation";
            Console.WriteLine(URL);
            _webDriver = driverUtil.getDriverAndSetUrl(URL);
            _webDriver.Navigate().GoToUrl(URL);
            // The clock starts after GoToUrl returns, so Duration covers only the background
            // loading wait and not the first document load.
            DateTime startTime = DateTime.Now;
            bool isPass = false;

            try
            {

                // Polls jQuery.active == 0 for up to 30 seconds. If it never holds, the thrown
                // timeout reaches the outer catch and isPass stays false.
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
                        // Same condition checked again under a new 30-second limit. Only its
                        // success sets isPass.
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
                // Handles timeouts raised by the first wait. Other exceptions are not caught here
                // but the finally block still executes.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {


                // Includes time spent in both waits. For example, 1.8 s and 0.2 s make 2.0 s.
                TimeSpan timeTaken = DateTime.Now - startTime;
                string CalculateTimeSpan = string.Format("{0:0.00}", timeTaken.TotalSeconds);
                // Gathered after the waits, including after a timeout, and three of its entries
                // are copied into the record.
                var PageMetric = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = PageMetric;
                // Duration is rounded to two places, for example 4.567 s is logged as 4.57.
                var pageTestResult = new { DateTime = DateTime.Now, Url = URL, WebsiteName = "V9 Data Preparation", MethodName = URL,
                    TestResult = isPass, Duration = Math.Round(timeTaken.TotalSeconds, 2), CompanyId = 19425, LoadTime = PageMetric["LoadTime"], TotalTransferredKB = PageMetric["TotalTransferredKB"], TotalResourcesKB = PageMetric["TotalResourcesKB"], WidgetName = "V9 Data Preparation" };
                // Inside finally so a record exists for successful and timed-out runs alike.
                pageTestResultLog.CreateLog(pageTestResult);

            }

            // Follows the log because both Assert.Pass and Assert.Fail stop the test by throwing.
            if (isPass == true)
                Assert.Pass();
            else
                Assert.Fail();
        }

        /// <summary>
        /// Closes the browser after every test, regardless of its outcome.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }

}
