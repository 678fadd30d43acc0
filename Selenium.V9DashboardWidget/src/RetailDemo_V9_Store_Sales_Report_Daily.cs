/*
 * Runs an NUnit Selenium check that logs into the V9 dashboard, opens a daily store sales report
 * and measures how long it takes for the page's outstanding jQuery requests to finish. The login
 * test calls DashBoardReady only after the login form is gone. The browser is created before each
 * test and closed after it. Each report run writes one result entry with its timing and browser
 * performance metrics, then passes or fails the test.
 */
using Selenium.Controller;
using static Selenium.Helper.SeleniumBase;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Net.Http;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using SeleniumExtras.WaitHelpers;
using Selenium.Helper;
using System.Web;

namespace Selenium.V9DashboardWidget
{
    public  class RetailDemo_V9_Store_Sales_Report_Daily
    {
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// Holds the browser for each test: SetUp starts it, getDriverAndSetUrl supplies the driver
        /// the test methods use, and TearDown closes it.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        public RetailDemo_V9_Store_Sales_Report_Daily()
        {
            pageTestResultLog = new PageTestResultLog();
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
            string url = "https://v9.dashboard.example/";
            _webDriver = driverUtil.getDriverAndSetUrl(url);


            _webDriver.Navigate().GoToUrl(url);
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("demo.user@mail.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();


            // Until keeps polling until the page has fully loaded and the login button is gone,
            // which shows the login form was left. After 60 seconds it throws
            // WebDriverTimeoutException, which nothing here catches, so the test ends in error.
            bool results = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d =>
                ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (results == true)
            {
                DashBoardReady();
            }


        }
        public void DashBoardReady()
        {

            string url = "https://v9.dashboard.example/v9/report/viewer?reportid=20115";
            Console.WriteLine(url);
            // The driver is fetched again with the report URL, replacing the one stored during
            // login.
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);


            // The clock starts after navigation returns, so Duration covers the waits and
            // everything else up to the finally block.
            DateTime start_time = DateTime.Now;
           

            bool result = false;
            try
            {
                //Wait until all the api load finish

                bool pageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string javascript = "return jQuery.active == 0";
                    bool result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(javascript);

                    try
                    {
                        return result;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }

                });
                if (pageReady)
                {
                    try
                    {
                        // A second 30-second wait repeats the same check, so a run can take about
                        // 60 seconds in the worst case. result becomes true only when this wait
                        // also ends without a timeout.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string javascript = "return jQuery.active == 0";
                            bool result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(javascript);

                            try
                            {
                                return result;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }

                        });
                        Console.WriteLine("Page Ready");
                        result = true;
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
                // The finally block runs after success, a timeout or any other exception, so each
                // run tries to write a log entry.
                TimeSpan elapsedTimeSpan = DateTime.Now - start_time;
                string elapsedSecondsString = string.Format("{0:0.00}", elapsedTimeSpan.TotalSeconds);

                // The dictionary must contain LoadTime, TotalTransferredKB and TotalResourcesKB.
                // If a key is missing, the indexer throws KeyNotFoundException and no entry is
                // logged.
                Dictionary<string, object> metrics = driverUtil.GetPerformanceMetrics();

                driverUtil.PerformanceMetrics = metrics;
                // Duration is rounded to two decimals, so 12.3456 seconds is stored as 12.35.
                // MethodName holds the report URL.
                var resultValue = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "[RetailDemo] V9 Store Sales Report (Daily)",
                    MethodName = url,
                    TestResult = result,
                    Duration = Math.Round(elapsedTimeSpan.TotalSeconds, 2),
                    CompanyId = 19425,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    WidgetName = "[RetailDemo] V9 Store Sales Report (Daily)",
                };
                pageTestResultLog.CreateLog(resultValue);
            }
            // The assertion comes after the finally block, so the result is logged before NUnit
            // records the outcome.
            if (result == true)
            { Assert.Pass(); }             
            else Assert.Fail();
        }
        
        [TearDown]
        public void close_Browser()
        {
            // TearDown also runs after a failed or errored test, so the browser is closed every
            // time.
            driverUtil.Close();
        }
    }
}
