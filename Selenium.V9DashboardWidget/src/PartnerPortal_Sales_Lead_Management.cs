/*
 * Verifies that the partner portal lead management page loads and reports its timing to two
 * places. Around each test NUnit calls start_Browser and close_Browser on a shared SeleniumBase
 * helper. CorrectLoginCredential checks the page title, submits the login form, waits until the
 * form is gone, and calls DashBoardReady. DashBoardReady opens the lead management URL and waits
 * for jQuery to report no active requests. In finally it gathers browser metrics, writes one
 * record through PageTestResultLog, and sends five ServiceHealthCheckLog records one after another
 * through Utility.CallApi. Only after all of that does the assertion set the test result.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Databases.PageTest;
using Selenium.Helper;
using Console = System.Console;

namespace Selenium.V9DashboardWidget
{
    public class PartnerPortal_Sales_Lead_Management
    {
        /// <summary>
        /// Created in the constructor and given one result object per DashBoardReady run.
        /// </summary>
        PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Reassigned from getDriverAndSetUrl in both methods, so it holds the driver for the most
        /// recent URL.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// Shared by setup, teardown and both methods, so the browser session and stored metrics
        /// are the same throughout a test.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();
        public PartnerPortal_Sales_Lead_Management()
        {
            this.pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// Runs before each test so the helper has started a browser before any URL is requested.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// Not ignored, so NUnit runs this method and, through it, the page check in
        /// DashBoardReady.
        /// </summary>
        [Test]
        public void CorrectLoginCredential()
        {
            var url = "https://partner.portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url); //enter partner portal url
            // Fails the test with an assertion before any field is filled in if the title does not
            // contain Partner.
            Assert.True(_webDriver.Title.Contains("Partner"));
            _webDriver.FindElement(By.Id("username")).SendKeys("partner.user@portal.example"); //enter partner portal username
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>"); //enter partner portal password
            _webDriver.FindElement(By.Id("kc-login")).Submit(); //login
            // Waits up to 60 seconds until the document is complete and no element with id
            // kc-login remains, taken as the login form having gone; FindElements returns an empty
            // list rather than throwing.
            bool pageketReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d)
                .ExecuteScript("return document.readyState")
                .Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            // Until returns only when its condition is true and throws WebDriverTimeoutException
            // on timeout, so a login that never completes ends the test with that exception.
            if (pageketReady)
            {
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            string url = "https://partner.portal.example/v2/Sales/LeadManagement";
            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // The clock starts after GoToUrl has returned, so Duration covers the readiness
            // waits and not the initial navigation.
            var startTime = DateTime.Now;
            // Becomes true only once both waits have returned; finally reads it on every exit
            // path.
            bool isPass = false;
            try
            {

                // jQuery.active is the number of jQuery requests still pending, so the condition
                // holds at zero. This first wait allows 60 seconds, and its timeout is handled by
                // the outer catch.
                bool isReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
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

                if (isReady)
                {
                    try
                    {
                        // A second idle check with a shorter 30-second limit; its timeout is
                        // caught by the inner catch and leaves isPass false.
                        var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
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
                        isPass = true;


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
                // Traced example: 21.5049 seconds between startTime and this line is logged as
                // Duration 21.5 after rounding to two decimals.
                TimeSpan timeTaken = DateTime.Now - startTime;
                string totalSeconds = string.Format("{0:0.00}", timeTaken.TotalSeconds);
                // Five keys are read from this dictionary below, including DOMContentLoadedTime
                // and TotalRequests; a missing key throws KeyNotFoundException inside finally, and
                // later records and calls are skipped.
                Dictionary<string, object> PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                // Also stored on the helper, replacing metrics left there by an earlier run.
                driverUtil.PerformanceMetrics = PerformanceMetrics;
                // Duration rounds to two decimals, for example 12.3456 s becomes 12.35.
                // CompanyId is a fixed value, not a measured one.
                var ti = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "Partner Portal Lead Management",
                    MethodName = url,
                    TestResult = isPass,
                    Duration = Math.Round(timeTaken.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = PerformanceMetrics["LoadTime"],
                    TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"],
                    WidgetName = "Partner Portal Lead Management"
                };
                // Written before the health records are sent, so this record survives a later
                // failure in CallApi.
                pageTestResultLog.CreateLog(ti);

                // All five records carry the same Id and differ by HealthCheckType and
                // CurrentValue. TotalValue stays empty, and UtcNow is read once per record, so the
                // timestamps can differ slightly. ToString on a null metric value would throw
                // NullReferenceException.
                var serviceHealthLogList = new[] {
                    new ServiceHealthCheckLog() {
                        Id = Guid.Parse("08dce767-f9ea-4b4a-8b90-7b6bf573c9fb"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue = PerformanceMetrics["LoadTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog() {
                        Id = Guid.Parse("08dce767-f9ea-4b4a-8b90-7b6bf573c9fb"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = PerformanceMetrics["TotalTransferredKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog() {
                        Id = Guid.Parse("08dce767-f9ea-4b4a-8b90-7b6bf573c9fb"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = PerformanceMetrics["TotalResourcesKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog() {
                        Id = Guid.Parse("08dce767-f9ea-4b4a-8b90-7b6bf573c9fb"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = PerformanceMetrics["DOMContentLoadedTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog() {
                        Id = Guid.Parse("08dce767-f9ea-4b4a-8b90-7b6bf573c9fb"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = PerformanceMetrics["TotalRequests"].ToString(),
                        TotalValue = ""
                    }
                };

                // Sends the records in array order, blocking on each call. If a call faults, Wait
                // throws AggregateException, so the remaining records are not sent and the
                // assertion is not reached.
                foreach (var item in serviceHealthLogList)
                {
                    Utility.CallApi(item).Wait();
                }
            }
            // Both branches end the method by throwing NUnit result exceptions, after logging and
            // API calls have finished.
            if (isPass)
                Assert.Pass();
            else
                Assert.Fail();
        }

        /// <summary>
        /// Runs after each test, even one ended by an exception, and closes the browser.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
