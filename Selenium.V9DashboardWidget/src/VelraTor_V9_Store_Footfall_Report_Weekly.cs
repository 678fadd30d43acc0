/*
 * Runs an NUnit browser test that signs in to the V9 report site, opens the weekly footfall report
 * and measures how long it takes until jQuery has no requests in flight. start_Browser runs before
 * and close_Browser after the test, and the driverUtil helper and _webDriver carry the browser
 * across all of them. CorrectLoginCredential performs the login and calls DashBoardReady.
 * DashBoardReady runs two waits and, in a finally block, collects metrics, writes one summary row
 * and posts a health-check record for each of ten metrics. The test passes only if both waits
 * complete in time.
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

namespace Selenium.V9DashboardWidget
{
    /// <summary>
    /// The fixture keeps the helper, the driver and the result log in fields, so SetUp, the test
    /// and TearDown act on the same browser session.
    /// </summary>
    public class VelraTor_V9_Store_Footfall_Report_Weekly
    {
        /// <summary>
        /// Assigned in the constructor and used once per run, when DashBoardReady writes its
        /// summary row.
        /// </summary>
        private PageTestResultLog pageTestResultLog;

        private IWebDriver _webDriver;
        /// <summary>
        /// Built by a field initializer when NUnit creates the fixture. The same helper later
        /// provides the driver and the performance metrics.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();

        public VelraTor_V9_Store_Footfall_Report_Weekly()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// Must run before CorrectLoginCredential, since the test asks this helper for a driver.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            //Init Browser, Enable DevTool and Clear cookies
            driverUtil.Init_Browser();
        }

        [Test]
        public void CorrectLoginCredential()
        {
            string loginlink = "https://v9.reports.example";

            _webDriver = driverUtil.getDriverAndSetUrl(loginlink);
            // This driver drives the login form. DashBoardReady swaps _webDriver for the driver
            // returned for the report address.
            _webDriver.Navigate().GoToUrl(loginlink);
            // The title check happens before any credentials are typed, so a wrong landing page
            // fails fast.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("report.user@reports.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            // The form containing kc-login is submitted. The wait below then looks for the
            // redirect to the viewer path.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            //wait until confirm page url is changed before we go to dashboard view
            bool isLogin = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            // If the redirect never comes, Until throws after 60 seconds and the test fails before
            // this point.
            if (isLogin == true)
            {

                //wait until dashboard is finish load and set url link
                DashBoardReady();
            }

        }

        public void DashBoardReady()
        {
            // Fixed weekly report address, recorded as both Url and MethodName in the summary row.
            var url = "https://v9.reports.example/v9/report/viewer?reportid=10148t";
            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            // Timing starts only after this navigation returns, so Duration excludes it.
            _webDriver.Navigate().GoToUrl(url);

            // Start of Transaction
            DateTime startTime = DateTime.Now;
            // Stays false unless the second wait returns without timing out.
            bool res = false;
            //Check XMLHttpRequest in progress or not
            try
            {
                // Polls jQuery.active for up to 60 seconds. Success returns true, and a timeout
                // throws to the outer catch instead of returning false.
                bool isSpinnerReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                                    .Until(driver =>
                                    {
                                        var script = "return jQuery.active == 0";
                                        // The result is cast straight to bool, which requires the
                                        // page to have jQuery so that the expression returns a
                                        // boolean.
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
                    // A second, 30-second wait re-checks that no requests are active. Its timeout
                    // is handled here, keeping res false while the finally block still runs.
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
                        // Set only after both waits pass, which makes the final assertion pass.
                        res = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        // The second wait timed out. The run is logged as failed.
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
                // Handles a timeout of the first wait. Logging in the finally block still happens.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            // End of Transaction
            finally
            {
                // Duration spans from after navigation to the start of the finally block. For
                // example, 20.4871 seconds is rounded to 20.49 for the summary row.
                TimeSpan duration = DateTime.Now - startTime;
                string formattedDuration = string.Format("{0:0.00}", duration.TotalSeconds);
                
                // Reading metrics in the finally block means every run reports them, whatever the
                // wait outcome. All ten keys used below must exist in the dictionary, or
                // KeyNotFoundException is thrown.
                Dictionary<string, object> metrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = metrics;
                // CompanyId is a fixed 17048. WebsiteName and WidgetName hold the weekly label that
                // identifies these log rows.
                var obj = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "[VelraTor] V9 Store Footfall Report (Weekly)",
                    MethodName = url,
                    TestResult = res,
                    Duration = Math.Round(duration.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    DOMContentLoadedTime = metrics["DOMContentLoadedTime"],
                    TotalRequests = metrics["TotalRequests"],
                    FirstContentfulPaint = metrics["FirstContentfulPaint"],
                    LargestContentfulPaint = metrics["LargestContentfulPaint"],
                    TimeToInteractive = metrics["TimeToInteractive"],
                    JavaScriptExecutionTime = metrics["JavaScriptExecutionTime"],
                    HTTPRequestTime = metrics["HTTPRequestTime"],
                    WidgetName = "[VelraTor] V9 Store Footfall Report (Weekly)",
                };
                // One summary row carries the result, the rounded duration and all ten metrics.
                pageTestResultLog.CreateLog(obj);
                
                // Ten records, one per metric, use the same Id and are told apart by
                // HealthCheckType. Each CurrentValue is the metric's ToString text.
                PageTest.ServiceHealthCheckLog[] postLogs = 
                    {
                        new PageTest.ServiceHealthCheckLog {  Id= Guid.Parse("08dce744-f046-491f-8f82-23a120f8b828"), CreatedUtcDateTime=DateTime.UtcNow,HealthCheckType="LoadTime",CurrentValue= metrics["LoadTime"].ToString(),TotalValue="" },
                        new PageTest.ServiceHealthCheckLog {  Id= Guid.Parse("08dce744-f046-491f-8f82-23a120f8b828"), CreatedUtcDateTime=DateTime.UtcNow,HealthCheckType="TotalTransferredKB",CurrentValue= metrics["TotalTransferredKB"].ToString(),TotalValue="" },
                        new PageTest.ServiceHealthCheckLog {  Id= Guid.Parse("08dce744-f046-491f-8f82-23a120f8b828"), CreatedUtcDateTime=DateTime.UtcNow,HealthCheckType="TotalResourcesKB",CurrentValue= metrics["TotalResourcesKB"].ToString(),TotalValue="" },
                        new PageTest.ServiceHealthCheckLog {  Id= Guid.Parse("08dce744-f046-491f-8f82-23a120f8b828"), CreatedUtcDateTime=DateTime.UtcNow,HealthCheckType="DOMContentLoadedTime",CurrentValue= metrics["DOMContentLoadedTime"].ToString(),TotalValue="" },
                        new PageTest.ServiceHealthCheckLog {  Id= Guid.Parse("08dce744-f046-491f-8f82-23a120f8b828"), CreatedUtcDateTime=DateTime.UtcNow,HealthCheckType="TotalRequests",CurrentValue= metrics["TotalRequests"].ToString(),TotalValue="" },
                        new PageTest.ServiceHealthCheckLog {  Id= Guid.Parse("08dce744-f046-491f-8f82-23a120f8b828"), CreatedUtcDateTime=DateTime.UtcNow,HealthCheckType="FirstContentfulPaint",CurrentValue= metrics["FirstContentfulPaint"].ToString(),TotalValue="" },
                        new PageTest.ServiceHealthCheckLog {  Id= Guid.Parse("08dce744-f046-491f-8f82-23a120f8b828"), CreatedUtcDateTime=DateTime.UtcNow,HealthCheckType="LargestContentfulPaint",CurrentValue= metrics["LargestContentfulPaint"].ToString(),TotalValue="" },
                        new PageTest.ServiceHealthCheckLog {  Id= Guid.Parse("08dce744-f046-491f-8f82-23a120f8b828"), CreatedUtcDateTime=DateTime.UtcNow,HealthCheckType="TimeToInteractive",CurrentValue= metrics["TimeToInteractive"].ToString(),TotalValue="" },
                        new PageTest.ServiceHealthCheckLog {  Id= Guid.Parse("08dce744-f046-491f-8f82-23a120f8b828"), CreatedUtcDateTime=DateTime.UtcNow,HealthCheckType="JavaScriptExecutionTime",CurrentValue= metrics["JavaScriptExecutionTime"].ToString(),TotalValue="" },
                        new PageTest.ServiceHealthCheckLog {  Id= Guid.Parse("08dce744-f046-491f-8f82-23a120f8b828"), CreatedUtcDateTime=DateTime.UtcNow,HealthCheckType="HTTPRequestTime",CurrentValue= metrics["HTTPRequestTime"].ToString(),TotalValue="" }
                    };

                foreach (var postLog in postLogs)
                {
                    // Wait makes each post finish before the next begins, in array order. A failed
                    // post throws AggregateException, which skips the remaining posts and the
                    // assertions.
                    Utility.CallApi(postLog).Wait();
                }

            }

            // The test's outcome rests only on res. Assert.Pass and Assert.Fail both throw NUnit
            // result exceptions.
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
        /// NUnit calls this after every test, including failures, once SetUp has completed.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            //After test, close browser
            driverUtil.Close();
        }

    }
}
