/*
 * Measures how long the Shop Uplift Analysis dashboard (the with-area view) takes to settle its
 * jQuery Ajax traffic, and records one result row for each dashboard item request. NUnit calls
 * start_Browser before each test and close_Browser after it, and both act on the single driverUtil
 * helper owned by the class. CorrectLoginCredential opens the site root and waits for the document
 * to load, then hands off to DashBoardReady. DashBoardReady navigates to the dashboard and polls
 * jQuery.active twice. In its finally block it logs per-request metrics through pageTestResultLog,
 * and then it passes or fails the test. The Ignore attribute makes NUnit skip the test.
 */
using System;
using System.Collections.Generic;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using NUnit.Framework;
using SeleniumExtras.WaitHelpers;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Helper;

namespace Selenium.V9DashboardWidget
{
    /// <summary>
    /// Every method works through the shared driverUtil helper, so a browser session opened in
    /// start_Browser is the one the test and close_Browser use.
    /// </summary>
    public class Internalxx_App_Shop_Uplift_Analysis_With_Area
    {
        private PageTestResultLog pageTestResultLog = null;
        private IWebDriver _webDriver;
        SeleniumBase driverUtil = new SeleniumBase();

        /// <summary>
        /// Creates the log writer once per fixture instance, and every row written by
        /// DashBoardReady goes through it.
        /// </summary>
        public Internalxx_App_Shop_Uplift_Analysis_With_Area() //constructor
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            // Runs before each test, so the helper is initialised before CorrectLoginCredential
            // asks it for a driver.
            driverUtil.Init_Browser();
        }

        [Test, Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string url = "https://internalxx-app.portal.example/";

            // Get Webdriver
            _webDriver = driverUtil.getDriverAndSetUrl(url);

            // Opens url in driver
            _webDriver.Navigate().GoToUrl(url);

            // Polls document.readyState for up to 60 seconds until it is complete. On timeout
            // Until throws WebDriverTimeoutException, so DashBoardReady is reached only after the
            // root page reports loaded.
            bool isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState")
                .Equals("complete"));

            if (isPageReady)
            {
                // The test outcome is decided inside DashBoardReady, which ends in Assert.Pass or
                // Assert.Fail.
                DashBoardReady();
            }
        }


        public void DashBoardReady()
        {
            // The dashboardId query value picks the with-area view, and this same string is stored
            // as Url on every log row.
            string dashboardURL = "https://internalxx-app.portal.example/ShopUpliftAnalysis?dashboardId=data_with_area";
            Console.WriteLine(dashboardURL);

            // Get Webdriver
            _webDriver = driverUtil.getDriverAndSetUrl(dashboardURL);

            // Opens url in driver
            _webDriver.Navigate().GoToUrl(dashboardURL);

            //Start Stopwatch
            DateTime startTime = DateTime.Now;
            // True only when both jQuery waits finish.
            bool finalResult = false;
            // A timeout in the first wait lands in the outer catch, and one in the second wait
            // lands in the inner catch. In both cases finalResult stays false and the finally
            // block still logs.
            try
            {
                //Wait for Page load
                var anyResult = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
                {
                    string script = "return jQuery.active == 0";
                    // jQuery.active counts the Ajax requests jQuery still has open, so the script
                    // yields true once none is pending. If the page has no jQuery the script
                    // errors, and that exception is not a timeout, so it escapes both catches. The
                    // finally block then still logs, but the assertion below is never reached.
                    bool result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                    try
                    {
                        return result;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                if (anyResult)
                {
                    try
                    {
                        // Example: if the first check succeeds and a late request keeps
                        // jQuery.active above zero for more than 30 seconds, this wait throws and
                        // the run is recorded as failed.
                        var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)); // Wait for 30 seconds
                        wait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            bool result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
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
                        finalResult = true;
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
                //Elapsed time
                TimeSpan duration = DateTime.Now - startTime;
                // Rounds to two decimals as text, for example 7.456 seconds becomes "7.46".
                string count_Sec = string.Format("{0:0.00}", duration.TotalSeconds);

                //Get Ajax Performance Results
                List<Dictionary<string, object>> performanceMetrics = driverUtil.GetAjaxPerformanceMetrics();

                // Each dictionary describes one captured Ajax request. Url is read from every
                // entry, and a missing key makes the Dictionary indexer throw
                // KeyNotFoundException.
                foreach(var metric in performanceMetrics) {
                    string url = metric["Url"].ToString();
                    // The match is a case-sensitive substring test. If no captured request
                    // matches, no row is written for this run, even when it failed.
                    if (url.Contains("DashboardItemGetAction")) {
                        // Duration is the same whole-page figure on every row of this run;
                        // CompanyId is always 0 here.
                        object createLog = new
                        {
                            DateTime = DateTime.Now,
                            Url = dashboardURL,
                            WebsiteName = "[InternalXX-App] Shop Uplift Analysis With Area",
                            MethodName = metric["Url"],
                            TestResult = finalResult,
                            Duration = Math.Round(duration.TotalSeconds, 2),
                            CompanyId = 0,
                            LoadTime = metric["LoadTime"],
                            TotalTransferredKB = metric["TotalTransferredKB"],
                            TotalResourcesKB = metric["TotalResourcesKB"],
                            WidgetName = "CSP with Area"
                        };
                        // One row is written per matching request. Duration is rounded with
                        // Math.Round, for example 12.3456 seconds becomes 12.35.
                        pageTestResultLog.CreateLog(createLog);
                    }
                }
            }

            // Pass or fail depends only on finalResult. Timing and logged metrics have no bearing
            // on the outcome.
            if (finalResult)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        /// <summary>
        /// Runs after each test, including when the test ended by an assertion exception, so the
        /// browser is closed either way.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            //Close Browser
            driverUtil.Close();
        }
    }
}
