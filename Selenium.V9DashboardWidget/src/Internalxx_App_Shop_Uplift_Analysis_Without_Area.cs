/*
 * Checks when the Shop Uplift Analysis dashboard's without-area view stops issuing jQuery Ajax
 * requests, and stores a result row for each dashboard item request seen during the run.
 * start_Browser (SetUp) and close_Browser (TearDown) bracket each test on the one driverUtil
 * helper the class holds. CorrectLoginCredential loads the site root, waits for readyState
 * complete, then calls DashBoardReady. DashBoardReady opens the dashboard, runs two jQuery.active
 * waits of 60 and 30 seconds, logs from its finally block and then asserts on the outcome. NUnit
 * skips the test because of its Ignore attribute.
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
    /// The fields hold per-instance state: the log writer, the current driver and the helper that
    /// owns the browser.
    /// </summary>
    public class Internalxx_App_Shop_Uplift_Analysis_Without_Area
    {
        private PageTestResultLog pageTestResultLog = null;
        private IWebDriver _webDriver;
        SeleniumBase driverUtil = new SeleniumBase();

        public Internalxx_App_Shop_Uplift_Analysis_Without_Area() //constructor
        {
            // Built in the constructor so the log writer exists before any test method needs it.
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            // NUnit runs this before each test, so the helper's browser is ready when a driver is
            // requested.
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

            // Waits up to 60 seconds for readyState complete. A timeout throws
            // WebDriverTimeoutException and ends the test before DashBoardReady runs.
            bool isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState")
                .Equals("complete"));

            if (isPageReady)
            {
                // DashBoardReady carries its own Assert.Pass or Assert.Fail, which decides the
                // result of this test.
                DashBoardReady();
            }
        }


        public void DashBoardReady()
        {
            // dashboardId selects the without-area data, and this string is also logged as Url on
            // every row.
            string dashboardURL = "https://internalxx-app.portal.example/ShopUpliftAnalysis?dashboardId=data_without_area";
            Console.WriteLine(dashboardURL);

            // Get Webdriver
            _webDriver = driverUtil.getDriverAndSetUrl(dashboardURL);

            // Opens url in driver
            _webDriver.Navigate().GoToUrl(dashboardURL);

            //Start Stopwatch
            DateTime startTime = DateTime.Now;
            // Starts false and is set true only when the second wait succeeds.
            bool finalResult = false;
            // The outer catch covers a timeout in the first wait and the inner catch covers one in
            // the second. Either way finalResult is left false and the finally block still runs.
            try
            {
                //Wait for Page load
                var anyResult = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
                {
                    string script = "return jQuery.active == 0";
                    // True when jQuery has no open Ajax requests. A script error, such as jQuery
                    // being undefined, is not a timeout: it leaves the method after the finally
                    // block without reaching an assertion.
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
                        // The second check has its own 30-second limit, so if requests are still
                        // open 30 seconds after the first check succeeded, the run counts as
                        // failed.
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
                // Two-decimal text of the elapsed seconds, for example 12.345 seconds gives
                // "12.35" or "12.34" depending on the binary value of the double.
                string count_Sec = string.Format("{0:0.00}", duration.TotalSeconds);

                //Get Ajax Performance Results
                List<Dictionary<string, object>> performanceMetrics = driverUtil.GetAjaxPerformanceMetrics();

                // Each entry is one captured Ajax request. Url must be present in every entry, or
                // the Dictionary indexer throws KeyNotFoundException.
                foreach (var metric in performanceMetrics)
                {
                    string url = metric["Url"].ToString();
                    // A case-sensitive substring match on the request URL. When nothing matches,
                    // the run leaves no row at all.
                    if (url.Contains("DashboardItemGetAction"))
                    {
                        // Every row from one run shares the whole-page Duration; LoadTime and
                        // sizes are per request.
                        object createLog = new
                        {
                            DateTime = DateTime.Now,
                            Url = dashboardURL,
                            WebsiteName = "[InternalXX-App] Shop Uplift Analysis Without Area",
                            MethodName = metric["Url"],
                            TestResult = finalResult,
                            Duration = Math.Round(duration.TotalSeconds, 2),
                            CompanyId = 0,
                            LoadTime = metric["LoadTime"],
                            TotalTransferredKB = metric["TotalTransferredKB"],
                            TotalResourcesKB = metric["TotalResourcesKB"],
                            WidgetName = "CSP without Area"
                        };
                        // A separate CreateLog call is made for each matching request, so a
                        // dashboard with five item requests yields five rows.
                        pageTestResultLog.CreateLog(createLog);
                    }
                }
            }

            // Only finalResult decides the outcome. The logged timings do not affect pass or fail.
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
        /// NUnit runs this after each test, including ones that ended in an assertion exception, so
        /// the browser is always closed.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            //Close Browser
            driverUtil.Close();
        }
    }
}
