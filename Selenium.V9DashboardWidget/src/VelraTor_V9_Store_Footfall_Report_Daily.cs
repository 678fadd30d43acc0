/*
 * Signs in through the browser, opens one report viewer and times how long its jQuery requests
 * take to settle. The result is recorded in two ways. The NUnit flow is start_Browser, then
 * CorrectLoginCredential, which waits for the sign-in to land on the dashboard viewer path and
 * calls DashBoardReady. DashBoardReady runs two idle waits and, in finally, reads one metrics
 * dictionary from the helper. It writes a result entry from that dictionary and posts one
 * health-check record per metric through Utility.CallApi. Only after all of that does it pass or
 * fail the test, and close_Browser then shuts the browser.
 */
using NUnit.Framework;
using Selenium.Controller;
using Selenium.Databases.PageTest;
using Selenium.Helper;
using System;
using System.Collections.Generic;
using OpenQA.Selenium;
using OpenQA.Selenium.Interactions;
using OpenQA.Selenium.Support.UI;
using System.Linq;

namespace Selenium.V9DashboardWidget
{
    public class VelraTor_V9_Store_Footfall_Report_Daily
    {
        private PageTestResultLog pageTestResultLog;


        private IWebDriver _webDriver;
        /// <summary>
        /// Shared helper that starts and closes the browser and provides the page metrics read in
        /// finally.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        public VelraTor_V9_Store_Footfall_Report_Daily()
        {

            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// No Ignore attribute here, so NUnit runs this sign-in and, through it, the report check.
        /// </summary>
        [Test]
        public void CorrectLoginCredential()
        {

            string url = "https://v9.portal.example";

            _webDriver = driverUtil.getDriverAndSetUrl(url);

            _webDriver.Navigate().GoToUrl(url);

            // ---------------
            // Assert
            //------------------
            Assert.True(_webDriver.Title.Contains("V9"));


            _webDriver.FindElement(By.Id("username")).SendKeys("qa.tester@mail.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Waits up to 60 s for the address to contain /v9/dashboard/Viewer; string Contains is
            // case-sensitive, so a differently cased path never matches. A timeout throws
            // WebDriverTimeoutException out of the test before DashBoardReady runs.
            bool bResult = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d =>
            {
                return d.Url.Contains("/v9/dashboard/Viewer");
            });

            if (bResult == true)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Not a test by itself; here it is entered only from CorrectLoginCredential once the
        /// post-login address has been seen.
        /// </summary>
        public void DashBoardReady()
        {

            string url = "https://v9.portal.example/v9/report/viewer?reportid=10147t";
            Console.WriteLine(url);

            _webDriver = driverUtil.getDriverAndSetUrl(url);

            _webDriver.Navigate().GoToUrl(url);

            // Measured from the moment GoToUrl returns, so Duration spans the two idle waits and
            // not the navigation.
            DateTime startTime = DateTime.Now;
            // Flips to true only after the second wait succeeds; TestResult and the final
            // assertion both read it.
            bool isPass = false;
            try
            {
                {


                    // Polls up to 60 s until jQuery.active, the count of open jQuery AJAX
                    // requests, is 0. A timeout skips the second wait and is handled by the outer
                    // catch.
                    bool bResult = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
                    {
                        string script = "return jQuery.active == 0";
                        var status = ((IJavaScriptExecutor)driver).ExecuteScript(script);
                        try
                        {
                            return (bool)status;
                        }
                        catch (NoSuchElementException e)
                        {
                            return false;
                        }
                    });

                    if (bResult == true)
                    {
                        try
                        {

                            // A second idle check of up to 30 s; its timeout is caught just below,
                            // so isPass stays false and finally still runs.
                            WebDriverWait dompage = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                            dompage.Until(driver =>
                            {
                                string script = "return jQuery.active == 0";
                                var status = ((IJavaScriptExecutor)driver).ExecuteScript(script);
                                try
                                {
                                    return (bool)status;
                                }
                                catch (NoSuchElementException e)
                                {
                                    return false;
                                }
                            });

                            Console.WriteLine("Page Ready");
                            isPass = true;
                        }
                        catch (WebDriverTimeoutException ex)
                        {
                            Console.WriteLine("Element not found");
                        }

                    }
                    else
                    {
                        Console.WriteLine("Page Not Ready");
                    }

                }
            }
            catch (WebDriverTimeoutException e)
            {
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {

                // Example: 15.678 s elapsed is logged as Duration Math.Round(15.678, 2) = 15.68.
                TimeSpan timeSpan = DateTime.Now - startTime;
                string loadTime = string.Format("{0:0.00}", timeSpan.TotalSeconds);
                // Read on both the ready and the timeout path. All ten keys used below must exist,
                // or the indexer throws KeyNotFoundException from finally, so neither the entry,
                // the health checks nor the assertion happen.
                Dictionary<string, object> navigationTimings = driverUtil.GetPerformanceMetrics();

                driverUtil.PerformanceMetrics = navigationTimings;

                // Records ten metrics. The lookup key DOMContentLoadedTime is spelled differently
                // from the DomContentLoadedTime property, so the string must match the helper's
                // key exactly. Url and MethodName both hold the report address.
                var log = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "[VelraTor] V9 Store Footfall Report (Daily)",
                    MethodName = url,
                    TestResult = isPass,
                    Duration = Math.Round(timeSpan.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = navigationTimings["LoadTime"],
                    TotalTransferredKB = navigationTimings["TotalTransferredKB"],
                    TotalResourcesKB = navigationTimings["TotalResourcesKB"],
                    DomContentLoadedTime = navigationTimings["DOMContentLoadedTime"],
                    TotalRequests = navigationTimings["TotalRequests"],
                    FirstContentfulPaint = navigationTimings["FirstContentfulPaint"],
                    LargestContentfulPaint = navigationTimings["LargestContentfulPaint"],
                    TimeToInteractive = navigationTimings["TimeToInteractive"],
                    JavaScriptExecutionTime = navigationTimings["JavaScriptExecutionTime"],
                    HTTPRequestTime = navigationTimings["HTTPRequestTime"],
                    WidgetName = "[VelraTor] V9 Store Footfall Report (Daily)",

                };


                // Written before the health-check calls, so the entry survives even if one of
                // those calls fails.
                pageTestResultLog.CreateLog(log);



                // Holds ten records, one per metric, all sharing one Id and told apart by
                // HealthCheckType. CurrentValue is the metric's ToString text and TotalValue is
                // empty. Each CreatedUtcDateTime is read separately, so the stamps may differ
                // slightly.
                ServiceHealthCheckLog[] lstHealthCheckLog = new ServiceHealthCheckLog[]
                                                        {
                                                            new ServiceHealthCheckLog { Id=Guid.Parse("08dce744-eda9-4180-87c6-ddcdcabb177e"), CreatedUtcDateTime= DateTime.UtcNow, HealthCheckType = "LoadTime", CurrentValue= navigationTimings["LoadTime"].ToString(), TotalValue = ""},
                                                            new ServiceHealthCheckLog { Id=Guid.Parse("08dce744-eda9-4180-87c6-ddcdcabb177e"), CreatedUtcDateTime= DateTime.UtcNow, HealthCheckType = "TotalTransferredKB", CurrentValue= navigationTimings["TotalTransferredKB"].ToString(), TotalValue = ""},
                                                            new ServiceHealthCheckLog { Id=Guid.Parse("08dce744-eda9-4180-87c6-ddcdcabb177e"), CreatedUtcDateTime= DateTime.UtcNow, HealthCheckType = "TotalResourcesKB", CurrentValue= navigationTimings["TotalResourcesKB"].ToString(), TotalValue = ""},
                                                            new ServiceHealthCheckLog { Id=Guid.Parse("08dce744-eda9-4180-87c6-ddcdcabb177e"), CreatedUtcDateTime= DateTime.UtcNow, HealthCheckType = "DOMContentLoadedTime", CurrentValue= navigationTimings["DOMContentLoadedTime"].ToString(), TotalValue = ""},
                                                            new ServiceHealthCheckLog { Id=Guid.Parse("08dce744-eda9-4180-87c6-ddcdcabb177e"), CreatedUtcDateTime= DateTime.UtcNow, HealthCheckType = "TotalRequests", CurrentValue= navigationTimings["TotalRequests"].ToString(), TotalValue = ""},
                                                            new ServiceHealthCheckLog { Id=Guid.Parse("08dce744-eda9-4180-87c6-ddcdcabb177e"), CreatedUtcDateTime= DateTime.UtcNow, HealthCheckType = "FirstContentfulPaint", CurrentValue= navigationTimings["FirstContentfulPaint"].ToString(), TotalValue = ""},
                                                            new ServiceHealthCheckLog { Id=Guid.Parse("08dce744-eda9-4180-87c6-ddcdcabb177e"), CreatedUtcDateTime= DateTime.UtcNow, HealthCheckType = "LargestContentfulPaint", CurrentValue= navigationTimings["LargestContentfulPaint"].ToString(), TotalValue = ""},
                                                            new ServiceHealthCheckLog { Id=Guid.Parse("08dce744-eda9-4180-87c6-ddcdcabb177e"), CreatedUtcDateTime= DateTime.UtcNow, HealthCheckType = "TimeToInteractive", CurrentValue= navigationTimings["TimeToInteractive"].ToString(), TotalValue = ""},
                                                            new ServiceHealthCheckLog { Id=Guid.Parse("08dce744-eda9-4180-87c6-ddcdcabb177e"), CreatedUtcDateTime= DateTime.UtcNow, HealthCheckType = "JavaScriptExecutionTime", CurrentValue= navigationTimings["JavaScriptExecutionTime"].ToString(), TotalValue = ""},
                                                            new ServiceHealthCheckLog { Id=Guid.Parse("08dce744-eda9-4180-87c6-ddcdcabb177e"), CreatedUtcDateTime= DateTime.UtcNow, HealthCheckType = "HTTPRequestTime", CurrentValue= navigationTimings["HTTPRequestTime"].ToString(), TotalValue = ""},



                                                        };
                // Sends the records in array order, blocking on each Task with Wait. If one call
                // faults, Wait throws AggregateException, the later records are not sent and the
                // assertion below is skipped.
                foreach (var item in lstHealthCheckLog)
                {
                    Utility.CallApi(item).Wait();

                }

            }
            // Assert.Pass and Assert.Fail both end the test by throwing NUnit result exceptions.
            if (isPass == true)
            {
                Assert.Pass();
            }
            else {
                Assert.Fail();
            }
        }

        /// <summary>
        /// Runs after the test on success or failure and closes the browser opened in
        /// start_Browser.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();

        }

    }
}
