/*
 * Signs in to a dashboard site, opens the public view of a live occupancy dashboard and logs one
 * row with its result, timing and page metrics. A single helper instance starts the browser in
 * SetUp, provides the driver and the metrics, and closes the browser in TearDown.
 * CorrectLoginCredential submits the sign-in form and, once that form is gone, hands over to
 * DashBoardReady. DashBoardReady waits twice for jQuery.active to reach zero and writes the row in
 * a finally block. It then turns the same local flag into Assert.Pass or Assert.Fail.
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
    /// NUnit fixture for the public view of the Jalvovio live occupancy dashboard. It logs in,
    /// opens the dashboard and records one result row. Both SetUp and the test carry Ignore.
    /// </summary>
    public class Jalvovio_V9_Live_Occupancy_Dashboard_Public_View
    {

        private PageTestResultLog pageTestResultLog;
        SeleniumBase driverUtil = new SeleniumBase();
        /// <summary>
        /// Overwritten with the helper's driver before sign-in and again before the dashboard is
        /// opened.
        /// </summary>
        IWebDriver _webDriver;

        public Jalvovio_V9_Live_Occupancy_Dashboard_Public_View()
        {
           // Created per fixture instance, so each instance writes rows through its own log
           // object.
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

            // Checks the landing page before the form is used; a title without V9 fails the test.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("tester.two@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Waits up to 60 seconds for a complete document with no kc-login element left;
            // WebDriverWait throws WebDriverTimeoutException on expiry, and the exception
            // propagates out of the test.
            var completeWait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (completeWait)
            {
                // DashBoardReady carries the assertions, so the login test passes or fails on the
                // dashboard check.
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            string sitetoTest = "https://v9.dashboard.example/v9/dashboard/Viewer?dashboardId=19979";

            Console.WriteLine(sitetoTest);
            _webDriver = driverUtil.getDriverAndSetUrl(sitetoTest);
            _webDriver.Navigate().GoToUrl(sitetoTest);
            

            // Started after GoToUrl has returned, so Duration measures only the waits that follow.
            DateTime startTime = DateTime.Now;

            bool testCaseResult = false;

            try
            {
                // Wait for the element to be present on the page (Ajax call ready)
                bool popup = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string script = "return jQuery.active == 0";
                    // The script reads jQuery.active, jQuery's count of open Ajax requests, and
                    // reports whether it is zero.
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
                        // Runs only after the first wait succeeded and gives jQuery another 30
                        // seconds to be idle.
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
                        // Success needs both waits to have returned; every other path leaves the
                        // flag false.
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
                // A timeout in the first wait lands here, and the finally block still runs.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Taken before the metrics call, so the time spent collecting metrics is not
                // counted.
                TimeSpan executionTime = DateTime.Now - startTime;

                Dictionary<string, object> metrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = metrics;

                // This row uses the same CompanyId as the non-public Jalvovio fixture.
                // Duration rounds to two decimals, so 15.678 is logged as 15.68.
                var result = new
                {
                    DateTime = DateTime.Now,
                    Url = sitetoTest,
                    WebsiteName = "[Jalvovio] Live Occupancy Dashboard (Public View)",
                    MethodName = sitetoTest,
                    TestResult = testCaseResult,
                    Duration = Math.Round(executionTime.TotalSeconds, 2),
                    CompanyId = 19353,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    WidgetName = "[Jalvovio] Live Occupancy Dashboard (Public View)"
                };
                pageTestResultLog.CreateLog(result);                
            }

            // Either assertion throws NUnit's result exception, so this decision is the last thing
            // the method does.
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
            // TearDown runs after each test, so the browser opened by SetUp is closed even after a
            // failure.
            driverUtil.Close();
        }
    }
}
