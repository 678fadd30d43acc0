/*
 * Signs in to a dashboard site and opens the staff view of a live occupancy dashboard. It records
 * one row with whether the page's jQuery requests settled, how long that took and the helper's
 * performance metrics. SetUp and TearDown open and close the browser through the same helper that
 * supplies the driver and the metrics. The login test submits credentials, waits for the form to
 * disappear and calls DashBoardReady. DashBoardReady polls jQuery.active twice, logs the row in a
 * finally block and then asserts on the flag set only after both polls.
 */
using System;
using System.Collections.Generic;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Helper;

namespace Selenium.V9DashboardWidget
{
    /// <summary>
    /// NUnit fixture for the Syneria staff view of the live occupancy dashboard. It signs in, waits
    /// for the Ajax load and logs one result row. SetUp and the test are both marked Ignore.
    /// </summary>
    public class Syneria_V9_Live_Occupancy_Dashboard_Staff_View
    {

        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// One helper per fixture instance; it starts and closes the browser and hands back the
        /// driver and the metrics dictionary.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        /// <summary>
        /// Holds the driver last returned by getDriverAndSetUrl; it is replaced before sign-in and
        /// again before the dashboard is opened.
        /// </summary>
        IWebDriver _webDriver;

        public Syneria_V9_Live_Occupancy_Dashboard_Staff_View()
        {
           pageTestResultLog = new PageTestResultLog();
        }


        [SetUp]
        [Ignore("This test is currently being ignored.")]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string sitetoTest = "https://v9.dashboard.example/";

            _webDriver = driverUtil.getDriverAndSetUrl(sitetoTest);
            _webDriver.Navigate().GoToUrl(sitetoTest);

            // The title check runs before the sign-in fields are looked up, so a wrong landing
            // page fails fast.
            Assert.True(_webDriver.Title.Contains("V9"));

            // FindElement throws NoSuchElementException when an id is missing, which fails the
            // test before the form is submitted.
            _webDriver.FindElement(By.Id("username")).SendKeys("tester.three@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Completes only once readyState is complete and no kc-login element remains; if 60
            // seconds pass first, WebDriverTimeoutException ends the test.
            var completeWait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (completeWait)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Invoked only from the login test, so the dashboard is opened in the session that sign-in
        /// set up.
        /// </summary>
        public void DashBoardReady()
        {
            string sitetoTest = "https://v9.dashboard.example/v9/dashboard/Viewer?dashboardId=20088";

            Console.WriteLine(sitetoTest);
            _webDriver = driverUtil.getDriverAndSetUrl(sitetoTest);
            _webDriver.Navigate().GoToUrl(sitetoTest);
            

            // Recorded once navigation has returned, so Duration spans the two waits; waits of 6.1
            // and 0.4 seconds log about 6.5.
            DateTime startTime = DateTime.Now;

            bool testCaseResult = false;

            try
            {
                // Wait for the element to be present on the page (Ajax call ready)
                bool popup = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string script = "return jQuery.active == 0";
                    bool popupBoolean = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

                    try
                    {
                        return popupBoolean;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }

                });

                if (popup)
                {
                    try
                    {
                        // A fresh 30 second limit; if jQuery is still idle, the first poll returns
                        // at once.
                        var waitJQuery = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            bool popupBoolean = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

                            try
                            {
                                return popupBoolean;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        // Set only here, after both waits have succeeded; every other path leaves
                        // it false.
                        testCaseResult = true;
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
                // Catches a timeout from the first wait so the finally block can still log a
                // failed row.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                TimeSpan executionTime = DateTime.Now - startTime;

                // Read after executionTime, so collecting metrics does not add to Duration; the
                // key lookups below throw KeyNotFoundException if a key is missing.
                Dictionary<string, object> metrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = metrics;

                // TestResult takes the value of testCaseResult at this moment. Seconds are rounded
                // to two places, so 21.996 is logged as 22.
                var result = new
                {
                    DateTime = DateTime.Now,
                    Url = sitetoTest,
                    WebsiteName = "[Syneria] Live Occupancy Dashboard (Staff View)",
                    MethodName = sitetoTest,
                    TestResult = testCaseResult,
                    Duration = Math.Round(executionTime.TotalSeconds, 2),
                    CompanyId = 18907,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    WidgetName = "[Syneria] Live Occupancy Dashboard (Staff View)"
                };
                // Written before the assertion below, so every run that reaches this point leaves
                // a row whatever the verdict.
                pageTestResultLog.CreateLog(result);                
            }

            if (testCaseResult)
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
            // Runs after each test, closing the browser whether the run passed or failed.
            driverUtil.Close();
        }
    }
}
