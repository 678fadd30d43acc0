 /*
  * Runs an NUnit browser test that signs in to the V9 report site, opens one monthly footfall
  * report and times how long the page takes until jQuery reports no active requests. NUnit calls
  * start_Browser before the test and close_Browser after it, and all three share the driverUtil
  * helper and the _webDriver it hands out. CorrectLoginCredential logs in and then calls
  * DashBoardReady. DashBoardReady runs two waits on the page, then in a finally block gathers
  * performance metrics, writes one result-log row and posts one health-check record per metric.
  * The test passes only when both waits finish in time.
  */
 using System;
using System.Web;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using OpenQA.Selenium.Interactions;
using Selenium.Helper;
using OpenQA.Selenium.DevTools.V85.Debugger;
using OpenQA.Selenium.DevTools.V85.Performance;
using System.Net.Http;
using System.Text.Json;
using System.Collections.Generic;
using OpenQA.Selenium.DevTools.V85.Network;
using Newtonsoft.Json;
using Selenium.Databases;
using Microsoft.EntityFrameworkCore;
using Selenium.Controller;
using static Selenium.Controller.PageTestResultLog;
using PageTest = Selenium.Databases.PageTest;

namespace Selenium.V9DashboardWidget
{
    /// <summary>
    /// One fixture instance holds the helper, the driver and the result log, which SetUp, the test
    /// and TearDown all use.
    /// </summary>
    public class VelraTor_V9_Store_Footfall_Report_Monthly
    {
        /// <summary>
        /// Created in the constructor and used only in DashBoardReady, to write the summary row.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// The field initializer builds the helper together with the fixture. The same instance
        /// starts the browser, supplies the driver and metrics, and closes the browser.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();

        /// <summary>
        /// NUnit builds the fixture through this parameterless constructor, so the result log
        /// exists before any test method writes to it.
        /// </summary>
        public VelraTor_V9_Store_Footfall_Report_Monthly()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// NUnit runs this before each test method, so the browser is up before
        /// CorrectLoginCredential asks the helper for a driver.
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

            var loginlink = "https://v9.reports.example";
            // The driver returned here is used for the login form. DashBoardReady later replaces
            // _webDriver with the driver returned for the report address.
            _webDriver = driverUtil.getDriverAndSetUrl(loginlink);
            _webDriver.Navigate().GoToUrl(loginlink);
            // Fails the test at once if the landing page title lacks V9, before any credentials
            // are typed.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("report.user@reports.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            // Submit sends the form that holds the kc-login element. The wait below then watches
            // for the redirect that follows a good login.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            //wait until confirm page url is changed before we go to dashboard view
            bool isLogin = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            // Until throws WebDriverTimeoutException after 60 seconds if the address never
            // contains the viewer path, which fails the test. The report step therefore runs only
            // after that redirect was seen.
            if (isLogin == true)
            {
                DashBoardReady();
            }

        }

        // wait until dashboard is become ready

        public void DashBoardReady()
        {
            // The report address is fixed for this fixture and is written to the log as both Url
            // and MethodName.
            var url = "https://v9.reports.example/v9/report/viewer?reportid=10171t";
            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            // Navigation finishes before startTime is taken, so the time GoToUrl itself blocks is
            // not counted in Duration.
            _webDriver.Navigate().GoToUrl(url);

            // Start of Transaction
            DateTime startTime = DateTime.Now;
            // Starts false and is set true only after the second wait returns, so any timeout
            // leaves the run marked failed.
            bool res = false;
            //Check XMLHttpRequest in progress or not
            try
            {
                // The first wait polls for up to 60 seconds until the page's jQuery.active counter
                // reaches zero. Until returns true on success or throws WebDriverTimeoutException,
                // and the outer catch handles that exception.
                bool isSpinnerReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                                    .Until(driver =>
                                    {
                                        var script = "return jQuery.active == 0";
                                        // The script's result is cast to bool, so the page needs
                                        // jQuery loaded for the comparison to yield a boolean.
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
                    // The second check has its own 30-second limit and confirms the counter is
                    // still zero. A timeout here is caught locally, so res stays false and control
                    // still reaches the finally block.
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
                        // The only place res becomes true, which happens only after both waits
                        // succeed.
                        res = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        // Reached when the second wait times out. The run is still logged with
                        // TestResult false.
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
                // Catches a timeout of the first 60-second wait. The finally block still runs with
                // res false.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            // End of Transaction
            finally
            {
                // Duration runs from just after navigation to the start of the finally block, so
                // it covers both waits and any timeout. For example, 12.3456 seconds is stored as
                // 12.35 in the row below.
                TimeSpan duration = DateTime.Now - startTime;
                string formattedDuration = string.Format("{0:0.00}", duration.TotalSeconds);
                // Metrics are read in the finally block, so they are gathered and reported whether
                // the waits succeeded or timed out. Each key read below must be in the dictionary,
                // or the indexer throws KeyNotFoundException.
                Dictionary<string, object>  metrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = metrics;
                // CompanyId is fixed at 17048 rather than read from the page. WebsiteName and
                // WidgetName carry the same label, which identifies this report in the result log.
                var obj = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "[VelraTor] V9 Store Footfall Report (Monthly)",
                    MethodName = url,
                    TestResult = res,
                    Duration = Math.Round(duration.TotalSeconds,2),
                    CompanyId = 17048,
                    LoadTime= metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    DOMContentLoadedTime = metrics["DOMContentLoadedTime"],
                    TotalRequests = metrics["TotalRequests"],
                    FirstContentfulPaint = metrics["FirstContentfulPaint"],
                    LargestContentfulPaint = metrics["LargestContentfulPaint"],
                    TimeToInteractive = metrics["TimeToInteractive"],
                    JavaScriptExecutionTime = metrics["JavaScriptExecutionTime"],
                    HTTPRequestTime = metrics["HTTPRequestTime"],
                    WidgetName= "[VelraTor] V9 Store Footfall Report (Monthly)",
                };
                // Writes one summary row holding the result, the rounded duration and all ten
                // metrics.
                pageTestResultLog.CreateLog(obj);
                
                // Ten health-check records, one per metric, share the same Id and differ only by
                // HealthCheckType. Each CurrentValue is the metric's ToString text, and
                // CreatedUtcDateTime is read separately for each record.
                PageTest.ServiceHealthCheckLog[] postLogs = 
                    {
                        new PageTest.ServiceHealthCheckLog {  Id= Guid.Parse("08dce744-f3c4-4c10-8902-11559e7d6d80"), CreatedUtcDateTime=DateTime.UtcNow,HealthCheckType="LoadTime",CurrentValue= metrics["LoadTime"].ToString(),TotalValue="" },
                        new PageTest.ServiceHealthCheckLog {  Id= Guid.Parse("08dce744-f3c4-4c10-8902-11559e7d6d80"), CreatedUtcDateTime=DateTime.UtcNow,HealthCheckType="TotalTransferredKB",CurrentValue= metrics["TotalTransferredKB"].ToString(),TotalValue="" },
                        new PageTest.ServiceHealthCheckLog {  Id= Guid.Parse("08dce744-f3c4-4c10-8902-11559e7d6d80"), CreatedUtcDateTime=DateTime.UtcNow,HealthCheckType="TotalResourcesKB",CurrentValue= metrics["TotalResourcesKB"].ToString(),TotalValue="" },
                        new PageTest.ServiceHealthCheckLog {  Id= Guid.Parse("08dce744-f3c4-4c10-8902-11559e7d6d80"), CreatedUtcDateTime=DateTime.UtcNow,HealthCheckType="DOMContentLoadedTime",CurrentValue= metrics["DOMContentLoadedTime"].ToString(),TotalValue="" },
                        new PageTest.ServiceHealthCheckLog {  Id= Guid.Parse("08dce744-f3c4-4c10-8902-11559e7d6d80"), CreatedUtcDateTime=DateTime.UtcNow,HealthCheckType="TotalRequests",CurrentValue= metrics["TotalRequests"].ToString(),TotalValue="" },
                        new PageTest.ServiceHealthCheckLog {  Id= Guid.Parse("08dce744-f3c4-4c10-8902-11559e7d6d80"), CreatedUtcDateTime=DateTime.UtcNow,HealthCheckType="FirstContentfulPaint",CurrentValue= metrics["FirstContentfulPaint"].ToString(),TotalValue="" },
                        new PageTest.ServiceHealthCheckLog {  Id= Guid.Parse("08dce744-f3c4-4c10-8902-11559e7d6d80"), CreatedUtcDateTime=DateTime.UtcNow,HealthCheckType="LargestContentfulPaint",CurrentValue= metrics["LargestContentfulPaint"].ToString(),TotalValue="" },
                        new PageTest.ServiceHealthCheckLog {  Id= Guid.Parse("08dce744-f3c4-4c10-8902-11559e7d6d80"), CreatedUtcDateTime=DateTime.UtcNow,HealthCheckType="TimeToInteractive",CurrentValue= metrics["TimeToInteractive"].ToString(),TotalValue="" },
                        new PageTest.ServiceHealthCheckLog {  Id= Guid.Parse("08dce744-f3c4-4c10-8902-11559e7d6d80"), CreatedUtcDateTime=DateTime.UtcNow,HealthCheckType="JavaScriptExecutionTime",CurrentValue= metrics["JavaScriptExecutionTime"].ToString(),TotalValue="" },
                        new PageTest.ServiceHealthCheckLog {  Id= Guid.Parse("08dce744-f3c4-4c10-8902-11559e7d6d80"), CreatedUtcDateTime=DateTime.UtcNow,HealthCheckType="HTTPRequestTime",CurrentValue= metrics["HTTPRequestTime"].ToString(),TotalValue="" }
                    };

                foreach (var postLog in postLogs)
                {
                    // Wait blocks on each call before the next one starts, so records are posted
                    // one at a time in array order. A failed call surfaces as an
                    // AggregateException, which stops the remaining posts and skips the assertions
                    // below.
                    Utility.CallApi(postLog).Wait();
                }

            }

            // Assert.Pass and Assert.Fail both end the test by throwing NUnit result exceptions,
            // so the outcome rests only on res.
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
        /// NUnit runs this after each test, including a failed one, as long as SetUp completed.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            //After test, close browser
            driverUtil.Close();
            
        }

    }
}
