/*
 * Times how long the partner portal's company health-check support page takes to become idle, then
 * logs the outcome and the browser metrics. NUnit calls start_Browser, CorrectLoginCredential and
 * close_Browser in that order, all through one SeleniumBase helper. After signing in, the test
 * moves to DashBoardReady only once the sign-in button has gone from a fully loaded document.
 * DashBoardReady waits for jQuery to report no pending requests, twice. Its finally block writes a
 * page-test entry and posts five health-check records, and the test is passed or failed
 * afterwards.
 */
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Databases.PageTest;
using Selenium.Helper;
using System;
using System.Linq;

namespace Selenium.V9DashboardWidget
{
    public class PartnerPortal_Project_Company_Health_Checks
    {
        /// <summary>
        /// Filled in the constructor, so it is ready before NUnit calls any test method.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        private OpenQA.Selenium.IWebDriver _webDriver;
        /// <summary>
        /// Holds the browser state for the whole test class instance; setup, both navigations and
        /// teardown go through it.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public PartnerPortal_Project_Company_Health_Checks()
        {
            // Initialize your variables here
            pageTestResultLog = new PageTestResultLog();
        }
        /// <summary>
        /// Starts the browser before each test; CorrectLoginCredential relies on this having run.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        [Test]
        public void CorrectLoginCredential()
        {
            string url = "https://partner.portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // A missing "Partner" in the title fails the test before any field is filled.
            Assert.True(_webDriver.Title.Contains("Partner"));
            _webDriver.FindElement(By.Id("username")).SendKeys("partner.user@mail.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Waits up to 60 s for a complete document with no element of id kc-login. A timeout
            // throws out of the test uncaught, so DashBoardReady runs only after the button has
            // gone.
            var raise = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
            .Until(d => {
                return ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0;
            });
            if (raise)
            {
                DashBoardReady();
            }
        }
        /// <summary>
        /// Opens the health-check page, records whether both idle checks passed, and always logs
        /// the timing and metrics before the final assertion.
        /// </summary>
        public void DashBoardReady()
        {

            // READY URL
            var a = "https://partner.portal.example/v2/Support/CompanyHealthCheck";
            Console.WriteLine(a);
            _webDriver = driverUtil.getDriverAndSetUrl(a);
            _webDriver.Navigate().GoToUrl(a);

            // Started after navigation, so the recorded Duration reflects only the time spent
            // waiting for jQuery to go idle.
            var start_time = DateTime.Now;
            var success = false;
            try
            {
                // Succeeds as soon as jQuery reports zero active Ajax requests; if that never
                // happens within 60 s, the outer catch handles the timeout.
                bool waitResult = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                    .Until(driver =>
                    {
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


                if (waitResult)
                {
                    try
                    {
                        // A second idle check with a 30 s limit must also pass before success is
                        // set, so Ajax activity that is still running, or begins after the first
                        // check, is waited out.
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
            catch (WebDriverTimeoutException wte)
            {
                // Reached when the first 60 s wait times out; the second wait is then skipped and
                // success stays false.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Example: the first round passes after 1.5 s and the second after 0.75 s more,
                // giving about 2.25 s and Duration 2.25.
                TimeSpan elapsedTime = DateTime.Now - start_time;
                string formattedTime = string.Format("{0:0.00}", elapsedTime.TotalSeconds);
                // Metrics are read on every path through the try, so a run that timed out is still
                // logged with them.
                var PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = PerformanceMetrics;
                // WebsiteName and WidgetName hold the same text, so both should be
                // changed together.
                var log = new
                {
                    DateTime = DateTime.Now,
                    Url = a,
                    WebsiteName = "Partner Portal Project Company Health Checks",
                    MethodName = a,
                    TestResult = success,
                    Duration = Math.Round(elapsedTime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = PerformanceMetrics["LoadTime"],
                    TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"],
                    WidgetName = "Partner Portal Project Company Health Checks",
                };
                this.pageTestResultLog.CreateLog(log);
                // Five records, one per metric key, all under the same Id; CurrentValue is the
                // metric value's ToString text.
                var healthCheckLogService = new ServiceHealthCheckLog[]
                {
                  new ServiceHealthCheckLog()
                  {
                     Id =  Guid.Parse("08dce77c-3e6d-436f-8cde-c81a9faadc21"),
                     CreatedUtcDateTime = DateTime.UtcNow,
                     HealthCheckType = "LoadTime",
                     CurrentValue = PerformanceMetrics["LoadTime"].ToString(),
                     TotalValue = "",
                  },
                  new ServiceHealthCheckLog()
                  {
                    Id =  Guid.Parse("08dce77c-3e6d-436f-8cde-c81a9faadc21"),
                     CreatedUtcDateTime = DateTime.UtcNow,
                     HealthCheckType = "TotalTransferredKB",
                     CurrentValue = PerformanceMetrics["TotalTransferredKB"].ToString(),
                     TotalValue = "",
                  },
                  new ServiceHealthCheckLog()
                  {
                    Id =  Guid.Parse("08dce77c-3e6d-436f-8cde-c81a9faadc21"),
                     CreatedUtcDateTime = DateTime.UtcNow,
                     HealthCheckType = "TotalResourcesKB",
                     CurrentValue = PerformanceMetrics["TotalResourcesKB"].ToString(),
                     TotalValue = "",
                  },
                  new ServiceHealthCheckLog()
                  {
                    Id =  Guid.Parse("08dce77c-3e6d-436f-8cde-c81a9faadc21"),
                     CreatedUtcDateTime = DateTime.UtcNow,
                     HealthCheckType = "DOMContentLoadedTime",
                     CurrentValue = PerformanceMetrics["DOMContentLoadedTime"].ToString(),
                     TotalValue = "",
                  },
                  new ServiceHealthCheckLog()
                  {
                    Id =  Guid.Parse("08dce77c-3e6d-436f-8cde-c81a9faadc21"),
                     CreatedUtcDateTime = DateTime.UtcNow,
                     HealthCheckType = "TotalRequests",
                     CurrentValue = PerformanceMetrics["TotalRequests"].ToString(),
                     TotalValue = "",
                  }
                };
                foreach (var item in healthCheckLogService)
                {
                    // Calls are made one by one and each is waited on. An exception from any call
                    // arrives as AggregateException and stops the loop, so the assertion below is
                    // not reached.
                    Utility.CallApi(item).Wait();
                }
            }
            // Reached only after logging completes; both branches throw to end the test with
            // success deciding the result.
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
        /// Closes the browser through the shared helper after every test, whether it passed, failed
        /// or errored.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {

            driverUtil.Close();
        }
    }
}
