/*
 * Signs in to the partner portal and checks that the company settings page finishes its jQuery
 * requests, recording the result and the browser metrics either way. NUnit calls start_Browser,
 * then CorrectLoginCredential, then close_Browser, and the test method hands over to
 * DashBoardReady only after the sign-in wait succeeds. DashBoardReady replaces _webDriver with the
 * helper's driver and runs two idle checks of 60 s and 30 s. Its finally block then logs one
 * page-test entry and posts five health-check records before asserting on success.
 */
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Databases.PageTest;
using Selenium.Helper;
using System;
using System.Linq;
using System.Security.Cryptography;

namespace Selenium.V9DashboardWidget
{
    /// <summary>
    /// Same flow as the other page checks, but sign-in success is judged by document readiness
    /// and the sign-in button being gone rather than by a URL change.
    /// </summary>
    public class PartnerPortal_Project_Company
    {
        /// <summary>
        /// Receives one entry per DashBoardReady run, built from the anonymous log object.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        private OpenQA.Selenium.IWebDriver _webDriver;
        /// <summary>
        /// Shared by setup, test and teardown; the browser started in start_Browser is the one
        /// later closed through this same instance.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public PartnerPortal_Project_Company()
        {
            // Initialize your variables here
            pageTestResultLog = new PageTestResultLog();
        }
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        [Test]
        public void CorrectLoginCredential()
        {
            string url = "https://partner.portal.example";
            // _webDriver is set from the helper before any element lookup, and the explicit
            // GoToUrl loads the portal on it.
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // Confirms the portal page is showing before the username and password fields are
            // looked up; a title without "Partner" fails the test here.
            Assert.True(_webDriver.Title.Contains("Partner"));
            _webDriver.FindElement(By.Id("username")).SendKeys("partner.user@mail.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            // FindElement throws NoSuchElementException if any of these three ids is missing,
            // which ends the test before the wait below.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // The condition is polled until it returns true. After 60 s without that,
            // WebDriverTimeoutException leaves the method uncaught, so the company page is neither
            // opened nor logged.
            var raise = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
            .Until(d => {
                // readyState reports "complete" on any loaded page, including the sign-in form
                // shown again after rejected credentials, so the sign-in button must also be gone.
                return ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete")
                    && d.FindElements(By.Id("kc-login")).Count == 0;
            });
            if (raise)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Loads the company settings page and sets success only when both idle checks pass. The
        /// finally block then records metrics for every outcome that reaches it, and the pass/fail
        /// assertion waits until logging is done.
        /// </summary>
        public void DashBoardReady()
        {

            var a = "https://partner.portal.example/v2/Settings/Company";
            Console.WriteLine(a);
            _webDriver = driverUtil.getDriverAndSetUrl(a);
            _webDriver.Navigate().GoToUrl(a);

            // Timing starts once navigation has returned, so Duration covers the idle checks only.
            var start_time = DateTime.Now;
            bool success = false;
            try 
            { 
                // jQuery.active == 0 means no jQuery Ajax request is in flight, and the wait
                // returns true the first time that holds.
                var raise = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                .Until(driver => {
                    string script = "return jQuery.active == 0";
                    bool result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                    try
                    {
                        return result;
                    }
                    catch (OpenQA.Selenium.NoSuchElementException)
                    {
                        return false;
                    }
                });


                if (raise)
                {
                    try
                    {
                        // Repeats the idle check with a 30 s limit, so requests still running, or
                        // started after the first check passed, keep it waiting; success becomes
                        // true only after both rounds pass.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string script1 = "return jQuery.active == 0";
                            bool result1 = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script1);
                            try
                            {
                                return result1;
                            }
                            catch (OpenQA.Selenium.NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");
                        success = true;
                    }
                    catch (WebDriverTimeoutException ex)
                    {
                        // 处理超时异常
                        Console.WriteLine("Element not found");
                    }
                }
                else
                {
                    Console.WriteLine("Page Not Ready");
                }
            }
            catch
            (WebDriverTimeoutException wte)
            {
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {

                // Example: the first round is met after 2.5 s and the second after 1.25 s more, so
                // elapsed is about 3.75 s and Duration is 3.75.
                TimeSpan elapsedTime = DateTime.Now - start_time;
                string formattedTime = string.Format("{0:0.00}", elapsedTime.TotalSeconds);
                // Read after the waits whatever their outcome, and also stored on the helper's
                // PerformanceMetrics property.
                var PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = PerformanceMetrics;
                // MethodName carries the page URL, so log consumers see the URL in that field.
                var log = new
                {
                    DateTime = DateTime.Now,
                    Url = a,
                    WebsiteName = "Partner Portal Project Company",
                    MethodName = a,
                    TestResult = success,
                    Duration = Math.Round(elapsedTime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = PerformanceMetrics["LoadTime"],
                    TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"],
                    WidgetName = "Partner Portal Project Company",
                };
                this.pageTestResultLog.CreateLog(log);
                // All five records carry the same Id. HealthCheckType names the metric key that
                // supplied CurrentValue, and each record takes its own UtcNow timestamp.
                var healthCheckLogService = new ServiceHealthCheckLog[]
                {
                  new ServiceHealthCheckLog()
                  {
                     Id =  Guid.Parse("08dce77b-02ab-4640-8175-b9cc34ed026a"),
                     CreatedUtcDateTime = DateTime.UtcNow,
                     HealthCheckType = "LoadTime",
                     CurrentValue = PerformanceMetrics["LoadTime"].ToString(),
                     TotalValue = "",
                  },
                  new ServiceHealthCheckLog()
                  {
                    Id =  Guid.Parse("08dce77b-02ab-4640-8175-b9cc34ed026a"),
                     CreatedUtcDateTime = DateTime.UtcNow,
                     HealthCheckType = "TotalTransferredKB",
                     CurrentValue = PerformanceMetrics["TotalTransferredKB"].ToString(),
                     TotalValue = "",
                  },
                  new ServiceHealthCheckLog()
                  {
                    Id =  Guid.Parse("08dce77b-02ab-4640-8175-b9cc34ed026a"),
                     CreatedUtcDateTime = DateTime.UtcNow,
                     HealthCheckType = "TotalResourcesKB",
                     CurrentValue = PerformanceMetrics["TotalResourcesKB"].ToString(),
                     TotalValue = "",
                  },
                  new ServiceHealthCheckLog()
                  {
                    Id =  Guid.Parse("08dce77b-02ab-4640-8175-b9cc34ed026a"),
                     CreatedUtcDateTime = DateTime.UtcNow,
                     HealthCheckType = "DOMContentLoadedTime",
                     CurrentValue = PerformanceMetrics["DOMContentLoadedTime"].ToString(),
                     TotalValue = "",
                  },
                  new ServiceHealthCheckLog()
                  {
                    Id =  Guid.Parse("08dce77b-02ab-4640-8175-b9cc34ed026a"),
                     CreatedUtcDateTime = DateTime.UtcNow,
                     HealthCheckType = "TotalRequests",
                     CurrentValue = PerformanceMetrics["TotalRequests"].ToString(),
                     TotalValue = "",
                  }
                };
                foreach (var item in healthCheckLogService)
                {
                    // Each call is awaited synchronously in array order. A failing call raises
                    // AggregateException out of the finally block, so the later records and the
                    // assertion below are skipped.
                    Utility.CallApi(item).Wait();
                }
            }
            // Both assertions throw to end the test, so the result reported to NUnit is decided
            // only by success.
            if (success)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }
        /// <summary>
        /// Runs after the test even when an assertion or a timeout ended it, closing the browser
        /// through the same helper.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {

            driverUtil.Close();
        }
    }
}
