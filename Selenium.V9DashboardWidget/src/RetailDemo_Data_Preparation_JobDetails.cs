/*
 * Signs in and then opens a job details page for one fixed IncidentGuid, waiting for jQuery to
 * report no active ajax requests. CorrectLoginCredential submits the login form and calls
 * DashBoardReady only after its 60-second wait sees a complete document with no kc-login element.
 * DashBoardReady chains two 30-second readiness waits and writes timing and page metrics to the
 * result log in a finally block. It then turns the outcome into an NUnit assertion. One
 * SeleniumBase helper serves every method, with its browser started before and closed after each
 * test.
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
    public class RetailDemo_Data_Preparation_JobDetails
    {
        /// <summary>
        /// Log writer created once per fixture object and used only from DashBoardReady's finally
        /// block.
        /// </summary>
        private Selenium.Controller.PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Holds whichever driver getDriverAndSetUrl returned most recently, and is reassigned in
        /// both test methods.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// Shared helper. start_Browser initializes it before each test and close_Browser closes it
        /// afterwards.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public RetailDemo_Data_Preparation_JobDetails()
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
            // Checked before typing, so a wrong landing page fails the test without submitting
            // anything.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("retail.demo@analytics-portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>"); ;
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Until returns true once the document is complete and kc-login is gone. It throws
            // WebDriverTimeoutException after 60 seconds otherwise, so DashBoardReady runs only
            // after a confirmed login.
            Boolean loadnext = (new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (loadnext == true)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Opens the job details page, waits for ajax to go idle, records the timing and metrics,
        /// then passes or fails the test.
        /// </summary>
        public  void DashBoardReady()
        {
            // The IncidentGuid in the query string is fixed, so every run opens the same job.
            string URL = "https://v9.analytics-portal.example/v9/rules/JobDetails?IncidentGuid=08dc3f4b-21c8-4ca0-8343-285cb8bdeb8d";
            Console.WriteLine(URL);
            _webDriver = driverUtil.getDriverAndSetUrl(URL);
            _webDriver.Navigate().GoToUrl(URL);
            // Taken after GoToUrl returns, so Duration leaves out the initial document load.
            DateTime startTime = DateTime.Now;
            bool isPass = false;

            try
            {

                // Repeats jQuery.active == 0 for up to 30 seconds. A timeout throws to the outer
                // catch and isPass stays false.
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
                        // Independent second wait on the same condition, and isPass is set only
                        // once it returns.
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
                // Receives timeouts from the first wait. Other exceptions skip this catch but
                // still pass through finally.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {


                // Covers both waits. For example, 3.1 s plus 0.4 s yields 3.5 s.
                TimeSpan timeTaken = DateTime.Now - startTime;
                string CalculateTimeSpan = string.Format("{0:0.00}", timeTaken.TotalSeconds);
                // Read after the waits even when they timed out, and three of its entries are
                // copied into the record.
                var PageMetric = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = PageMetric;
                // Duration is rounded to two decimals, for example 3.005 s is logged as about 3.0
                // or 3.01 depending on the binary value.
                var pageTestResult = new { DateTime = DateTime.Now, Url = URL, WebsiteName = "V9 Data Preparation Job Details", MethodName = URL,
                    TestResult = isPass, Duration = Math.Round(timeTaken.TotalSeconds, 2), CompanyId = 19425, LoadTime = PageMetric["LoadTime"], TotalTransferredKB = PageMetric["TotalTransferredKB"], TotalResourcesKB = PageMetric["TotalResourcesKB"], WidgetName = "V9 Data Preparation Job Details" };
                // Written in finally so successful and timed-out runs both leave a record.
                pageTestResultLog.CreateLog(pageTestResult);

            }

            // Must follow the log, since Assert.Pass and Assert.Fail throw to end the test.
            if (isPass == true)
                Assert.Pass();
            else
                Assert.Fail();
        }

        /// <summary>
        /// Runs after each test, passed or failed, to close the browser started in SetUp.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
