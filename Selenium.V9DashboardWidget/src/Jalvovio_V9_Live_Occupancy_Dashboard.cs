/*
 * Opens a live occupancy dashboard after a browser sign-in and measures how long its jQuery
 * requests take to settle. It logs a single row holding the result, the duration and the helper's
 * performance metrics. The NUnit lifecycle brackets everything: SetUp starts the browser through
 * the helper, CorrectLoginCredential signs in and then calls DashBoardReady, and TearDown closes
 * the browser. DashBoardReady keeps the outcome in a local flag that only the second successful
 * wait sets. The finally block reads that flag into the row before the closing assertion.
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
    /// NUnit fixture that signs in and opens the Jalvovio live occupancy dashboard, then logs one
    /// result row. The login test carries Ignore, so it runs only when selected explicitly.
    /// </summary>
    public class Jalvovio_V9_Live_Occupancy_Dashboard
    {

        /// <summary>
        /// Set in the constructor and used only by DashBoardReady to write the result row.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        SeleniumBase driverUtil = new SeleniumBase();
        /// <summary>
        /// Assigned twice per run, once for the sign-in page and once for the dashboard page.
        /// </summary>
        IWebDriver _webDriver;

        public Jalvovio_V9_Live_Occupancy_Dashboard()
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
            string sitetoTest = "https://v9.dashboard.example/";

            _webDriver = driverUtil.getDriverAndSetUrl(sitetoTest);
            _webDriver.Navigate().GoToUrl(sitetoTest);

            // A title without V9 fails the test at once, before the sign-in fields are looked up.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("tester.two@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // The lambda returns true only when the page has finished loading and the kc-login
            // element can no longer be found; after 60 seconds WebDriverWait throws
            // WebDriverTimeoutException, which ends the test.
            var completeWait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (completeWait)
            {
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            string sitetoTest = "https://v9.dashboard.example/v9/dashboard/Viewer?dashboardId=19975";

            Console.WriteLine(sitetoTest);
            _webDriver = driverUtil.getDriverAndSetUrl(sitetoTest);
            _webDriver.Navigate().GoToUrl(sitetoTest);
            

            // Because this is read after GoToUrl, navigation time is excluded; if the waits end
            // 5.004 seconds later, the row logs 5.
            DateTime startTime = DateTime.Now;

            bool testCaseResult = false;

            try
            {
                // Wait for the element to be present on the page (Ajax call ready)
                bool popup = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string script = "return jQuery.active == 0";
                    // The cast to bool relies on the script's comparison producing a boolean
                    // result.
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
                        // Polls again for up to 30 seconds; a timeout here is caught just below
                        // and leaves testCaseResult false.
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
                        // The only assignment to true, reached after both waits have returned.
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
                // Catches a timeout from the first wait, so execution still reaches the finally
                // block and the row is logged.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                TimeSpan executionTime = DateTime.Now - startTime;

                // LoadTime, TotalTransferredKB and TotalResourcesKB are looked up by key below; a
                // missing key throws before CreateLog runs.
                Dictionary<string, object> metrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = metrics;

                // TestResult is copied from testCaseResult here. TotalSeconds is rounded to two
                // places, so 8.004 is logged as 8.
                var result = new
                {
                    DateTime = DateTime.Now,
                    Url = sitetoTest,
                    WebsiteName = "[Jalvovio] Live Occupancy Dashboard",
                    MethodName = sitetoTest,
                    TestResult = testCaseResult,
                    Duration = Math.Round(executionTime.TotalSeconds, 2),
                    CompanyId = 19353,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    WidgetName = "[Jalvovio] Live Occupancy Dashboard"
                };
                pageTestResultLog.CreateLog(result);                
            }

            // The assertion comes after the finally block, so the logged row and the test outcome
            // always agree.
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
            // Closes the browser after each test through the same helper that opened it.
            driverUtil.Close();
        }
    }
}
