/*
 * Signs in to a dashboard site and checks that a zone utilisation dashboard opens and finishes its
 * jQuery requests, then records a timed result row with page metrics. The helper object drives the
 * browser across NUnit's SetUp, test and TearDown calls. _webDriver is refreshed from the helper
 * both before sign-in and before the dashboard is opened. After the sign-in form disappears,
 * DashBoardReady navigates and waits twice for jQuery.active to reach zero. It then computes
 * Duration, fetches metrics and logs a row in a finally block, and passes or fails the test on
 * whether both waits succeeded.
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
    /// Each instance owns its own helper and result log; the dashboard URL and CompanyId are
    /// written into DashBoardReady rather than held as fields.
    /// </summary>
    public class DalnoliaPOC_V9_Zone_Utilisation_Dashboard
    {

        private PageTestResultLog pageTestResultLog;
        SeleniumBase driverUtil = new SeleniumBase();
        IWebDriver _webDriver;

        public DalnoliaPOC_V9_Zone_Utilisation_Dashboard()
        {
           pageTestResultLog = new PageTestResultLog();
        }


        [SetUp]
        public void start_Browser()
        {
            // NUnit runs this before each test, so the browser exists by the time
            // CorrectLoginCredential asks the helper for a driver.
            driverUtil.Init_Browser();
        }

        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string sitetoTest = "https://v9.dashboard.example/";

            _webDriver = driverUtil.getDriverAndSetUrl(sitetoTest);
            _webDriver.Navigate().GoToUrl(sitetoTest);

            Assert.True(_webDriver.Title.Contains("V9"));

            // Each FindElement throws NoSuchElementException if its id is absent, which fails the
            // test before the wait below starts.
            _webDriver.FindElement(By.Id("username")).SendKeys("tester.one@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Sign-in counts as done only when both parts hold at a single poll: readyState is
            // complete and FindElements finds zero kc-login elements.
            var completeWait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (completeWait)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Reached only from the login test, so it runs in the signed-in session; it has no Test
        /// attribute, so NUnit does not run it alone.
        /// </summary>
        public void DashBoardReady()
        {
            string sitetoTest = "https://v9.dashboard.example/v9/dashboard/Viewer?dashboardId=18371";

            Console.WriteLine(sitetoTest);
            _webDriver = driverUtil.getDriverAndSetUrl(sitetoTest);
            _webDriver.Navigate().GoToUrl(sitetoTest);
            

            // The clock starts after GoToUrl returns, so Duration covers only the Ajax
            // waits and not the initial navigation.
            DateTime startTime = DateTime.Now;

            bool testCaseResult = false;

            try
            {
                // Wait for the element to be present on the page (Ajax call ready)
                bool popup = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string script = "return jQuery.active == 0";
                    // The script compares jQuery's count of open requests with zero, so the
                    // condition becomes true once no jQuery request is pending.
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
                        // A second poll with its own 30 second limit; it returns at its first
                        // check when no request has started since the first wait ended.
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
                        // Reached only when both waits returned, so a true result means jQuery was
                        // idle at two checks in a row.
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
                TimeSpan executionTime = DateTime.Now - startTime;

                Dictionary<string, object> metrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = metrics;

                // TestResult captures testCaseResult as the waits above left it. For example,
                // 12.3456 seconds is logged as 12.35.
                var result = new
                {
                    DateTime = DateTime.Now,
                    Url = sitetoTest,
                    WebsiteName = "[DalnoliaPOC] Zone Utilisation Dashboard",
                    MethodName = sitetoTest,
                    TestResult = testCaseResult,
                    Duration = Math.Round(executionTime.TotalSeconds, 2),
                    CompanyId = 19174,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    WidgetName = "[DalnoliaPOC] Zone Utilisation Dashboard"
                };
                // Logged before the verdict below, so failed and timed-out runs also leave a row,
                // with TestResult false.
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
            // Runs after each test, including one that failed an assertion, so the browser is
            // closed whatever the outcome.
            driverUtil.Close();
        }
    }
}
