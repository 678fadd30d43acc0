/*
 * Signs in to a dashboard site in a browser, opens one daily footfall report page and logs a timed
 * result row with page performance metrics. SetUp starts the browser through the shared helper
 * before the test and TearDown closes it afterwards. CorrectLoginCredential fills in the sign-in
 * form. Once that form is gone it calls DashBoardReady, which navigates to the report and waits
 * twice for jQuery.active to reach zero. It then writes the row in a finally block and passes or
 * fails the test on the outcome of those waits.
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
    /// NUnit fixture for the DalmeNex daily company and regional footfall report. It logs in, waits
    /// for the report's Ajax loading and records one result row. The test is marked Ignore.
    /// </summary>
    public class DalmeNex_V9_Company_Regional_Footfall_Report_Daily
    {

        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Shared helper that starts the browser, hands out the driver, supplies performance
        /// metrics and closes the browser; the fixture keeps one instance for its lifetime.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        /// <summary>
        /// Replaced from getDriverAndSetUrl both before sign-in and before the report is opened, so
        /// later calls use whichever driver the helper returned last.
        /// </summary>
        IWebDriver _webDriver;

        public DalmeNex_V9_Company_Regional_Footfall_Report_Daily()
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
            string sitetoTest = "https://v9.dashboard.example";

            _webDriver = driverUtil.getDriverAndSetUrl(sitetoTest);
            _webDriver.Navigate().GoToUrl(sitetoTest);

            // Ends the test before any typing if the page title lacks V9.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("tester.four@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Polls for up to 60 seconds until the document is complete and no kc-login element is
            // left, which marks the login form as gone; a timeout throws
            // WebDriverTimeoutException, which nothing here catches, so the test fails.
            var completeWait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (completeWait)
            {
                // Runs inside the test, so its Assert.Pass or Assert.Fail becomes the test's
                // outcome.
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            string sitetoTest = "https://v9.dashboard.example/v9/Report/DashboardViewer?dashboardId=19881";

            Console.WriteLine(sitetoTest);
            _webDriver = driverUtil.getDriverAndSetUrl(sitetoTest);
            _webDriver.Navigate().GoToUrl(sitetoTest);
                        
            // Taken after navigation returns, so a run whose two waits take 3.2 and 0.1 seconds
            // logs a Duration of about 3.3.
            DateTime startTime = DateTime.Now;

            bool testCaseResult = false;
            // A timeout in the first wait reaches the outer catch and one in the second reaches
            // the inner catch; in both cases testCaseResult stays false and the row is still
            // logged.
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
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Measured before GetPerformanceMetrics, so time spent collecting metrics is not
                // part of Duration.
                TimeSpan executionTime = DateTime.Now - startTime;

                // The three key lookups below throw KeyNotFoundException if the helper's
                // dictionary lacks a key, and then no row is written.
                Dictionary<string, object> metrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = metrics;

                // TestResult reflects testCaseResult at creation. TotalSeconds is rounded to two
                // places, so 9.555 is logged as 9.56 or 9.55, depending on its binary value.
                var result = new
                {
                    DateTime = DateTime.Now,
                    Url = sitetoTest,
                    WebsiteName = "[DalmeNex] V9 Company / Regional Footfall Report (Daily)",
                    MethodName = sitetoTest,
                    TestResult = testCaseResult,
                    Duration = Math.Round(executionTime.TotalSeconds, 2),
                    CompanyId = 18955,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    WidgetName = "[DalmeNex] V9 Company / Regional Footfall Report (Daily)"
                };
                pageTestResultLog.CreateLog(result);                
            }

            // Assert.Pass and Assert.Fail both end the method by throwing, so the row logged above
            // is written whichever way the test ends.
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
            driverUtil.Close();
        }
    }
}
