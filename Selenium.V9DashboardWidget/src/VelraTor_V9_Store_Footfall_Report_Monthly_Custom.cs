/*
 * Runs an NUnit browser test that signs in to the V9 report site, opens the custom variant of the
 * monthly footfall report and times how long it takes until jQuery shows no active requests. NUnit
 * calls start_Browser first and close_Browser last. In between, CorrectLoginCredential logs in and
 * hands over to DashBoardReady, and every step shares the driverUtil helper and _webDriver. After
 * the waits, a finally block reads performance metrics, writes a summary row carrying three of
 * them and posts five health-check records. The test passes only when both waits end in time.
 */
using System;
using System.Web;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using OpenQA.Selenium.Interactions;
using OpenQA.Selenium.DevTools.V85.Runtime;
using OpenQA.Selenium.DevTools.V85.Fetch;
using Selenium.Helper;
using System.Collections.Generic;
using OpenQA.Selenium.DevTools.V85.Debugger;
using Selenium.Databases.PageTest;
using OpenQA.Selenium.DevTools.V85.Performance;
using System.Net.Http;
using System.Net.Http.Headers;
using Selenium.Controller;
using static Selenium.Controller.PageTestResultLog;
using PageTest = Selenium.Databases.PageTest;
using Selenium.Databases;
using Newtonsoft.Json;

namespace Selenium.V9DashboardWidget
{
    public class VelraTor_V9_Store_Footfall_Report_Monthly_Custom
    {
        private PageTestResultLog pageTestResultLog;

        private IWebDriver _webDriver;
        /// <summary>
        /// One helper instance serves SetUp, the test and TearDown for this fixture, so the browser
        /// it starts is the one it later closes.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();

        public VelraTor_V9_Store_Footfall_Report_Monthly_Custom()
        {
            // The result log is built with the fixture and written once per run in DashBoardReady.
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            //Init Browser, Enable DevTool and Clear cookies
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// Depends on start_Browser having run first, because getDriverAndSetUrl is called on the
        /// helper that SetUp initialised.
        /// </summary>
        [Test]
        public void CorrectLoginCredential()
        {
            string loginlink = "https://v9.reports.example";

            _webDriver = driverUtil.getDriverAndSetUrl(loginlink);
            _webDriver.Navigate().GoToUrl(loginlink);
            // Stops the test before login if the page title lacks V9.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("report.user@reports.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            // After submit, the wait below blocks until the address contains the viewer path, or
            // throws after 60 seconds and fails the test.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            //wait until confirm page url is changed before we go to dashboard view
            bool isLogin = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            if (isLogin == true)
            {

                //wait until dashboard is finish load and set url link
                DashBoardReady();
            }

        }

        public void DashBoardReady()
        {
            // Fixed report address for the custom variant. It is logged as both Url and
            // MethodName.
            var url = "https://v9.reports.example/v9/report/viewer?reportid=20419i";
            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            // startTime is taken after this call returns, so the navigation itself is outside
            // Duration.
            _webDriver.Navigate().GoToUrl(url);

            // Start of Transaction
            DateTime startTime = DateTime.Now;
            // Only the success path of the second wait flips this to true.
            bool res = false;
            //Check XMLHttpRequest in progress or not
            try
            {
                // Polls jQuery.active for up to 60 seconds. On timeout Until throws rather than
                // returning false, and the outer catch takes over.
                bool isSpinnerReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                                    .Until(driver =>
                                    {
                                        var script = "return jQuery.active == 0";
                                        // The cast to bool expects the script to return a boolean,
                                        // which needs jQuery present on the page.
                                        var result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                                        try
                                        {
                                            return (result);
                                        }
                                        catch (NoSuchElementException)
                                        {
                                            return false;
                                        }
                                    });

                if (isSpinnerReady)
                {
                    //Check XMLHttpRequest all done or not
                    WebDriverWait spinnerWait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                    // A second 30-second wait re-checks the counter. Its timeout is caught here,
                    // leaving res false without skipping the finally block.
                    try
                    {
                        spinnerWait.Until(driver =>
                                    {
                                        var script = "return jQuery.active == 0";
                                        var result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                                        try
                                        {
                                            return (result);
                                        }
                                        catch (NoSuchElementException)
                                        {
                                            return false;
                                        }
                                    });

                        Console.WriteLine("Page Ready");
                        res = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        // Second wait timed out. The run is still logged and later fails on
                        // Assert.Fail.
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
                // First wait timed out. Metrics and logs are still produced by the finally block.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            // End of Transaction
            finally
            {
                // Covers both waits. For example, 8.005 seconds becomes 8 in Duration, because
                // Math.Round defaults to rounding midpoints to even.
                TimeSpan duration = DateTime.Now - startTime;
                string formattedDuration = string.Format("{0:0.00}", duration.TotalSeconds);
                
                // Read in the finally block so every run reports metrics. Any key indexed below
                // must exist, or KeyNotFoundException is thrown.
                Dictionary<string, object> metrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = metrics;
                // The WebsiteName and WidgetName label "(Custom)" separates these rows from the
                // plain monthly report. CompanyId is a fixed number.
                var obj = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "[VelraTor] V9 Store Footfall Report (Monthly) (Custom)",
                    MethodName = url,
                    TestResult = res,
                    Duration = Math.Round(duration.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 Store Footfall Report (Monthly) (Custom)",
                };
                // The summary row here carries only LoadTime, TotalTransferredKB and
                // TotalResourcesKB among the metrics.
                pageTestResultLog.CreateLog(obj);

                // Five records share one Id and differ by HealthCheckType. Each CurrentValue is
                // the metric's ToString text.
                PageTest.ServiceHealthCheckLog[] postLogs = {
                        new PageTest.ServiceHealthCheckLog {  Id= Guid.Parse("08dcfd6e-d73a-44a0-8d96-9ab0466d22d8"), CreatedUtcDateTime=DateTime.UtcNow,HealthCheckType="LoadTime",CurrentValue= metrics["LoadTime"].ToString(),TotalValue="" },
                        new PageTest.ServiceHealthCheckLog {  Id= Guid.Parse("08dcfd6e-d73a-44a0-8d96-9ab0466d22d8"), CreatedUtcDateTime=DateTime.UtcNow,HealthCheckType="TotalTransferredKB",CurrentValue= metrics["TotalTransferredKB"].ToString(),TotalValue="" },
                        new PageTest.ServiceHealthCheckLog {  Id= Guid.Parse("08dcfd6e-d73a-44a0-8d96-9ab0466d22d8"), CreatedUtcDateTime=DateTime.UtcNow,HealthCheckType="TotalResourcesKB",CurrentValue= metrics["TotalResourcesKB"].ToString(),TotalValue="" },
                        new PageTest.ServiceHealthCheckLog {  Id= Guid.Parse("08dcfd6e-d73a-44a0-8d96-9ab0466d22d8"), CreatedUtcDateTime=DateTime.UtcNow,HealthCheckType="DOMContentLoadedTime",CurrentValue= metrics["DOMContentLoadedTime"].ToString(),TotalValue="" },
                        new PageTest.ServiceHealthCheckLog {  Id= Guid.Parse("08dcfd6e-d73a-44a0-8d96-9ab0466d22d8"), CreatedUtcDateTime=DateTime.UtcNow,HealthCheckType="TotalRequests",CurrentValue= metrics["TotalRequests"].ToString(),TotalValue="" },
                    };

                foreach (var postLog in postLogs)
                {
                    // Each call is awaited synchronously in order. A failure throws
                    // AggregateException, ending the loop and skipping the assertions.
                    Utility.CallApi(postLog).Wait();
                }

            }


            // Assert.Pass and Assert.Fail throw NUnit result exceptions, so the test outcome
            // depends only on res.
            if (res == true)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        /// <summary>
        /// Runs after each test, pass or fail, once SetUp has succeeded.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            //After test, close browser
            driverUtil.Close();
        }
    }
}
