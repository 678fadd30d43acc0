/*
 * Checks the Retail Marketing ROI events-comparison page with one NUnit test. Setup starts a
 * browser through the shared SeleniumBase helper. The test signs in, waits for the viewer URL, and
 * then DashBoardReady opens the page and waits until jQuery reports no requests in progress.
 * Whatever the wait outcome, the finally block reads the performance metrics, writes one page-test
 * log entry and sends five health-check records one after another. Only then is the test passed or
 * failed on the success flag, and teardown closes the browser through the same helper, so
 * driverUtil is the state that setup, test and teardown share.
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
    public class Ixmezo_Retail_Marketing_ROI_EventsComparison
    {

        /// <summary>
        /// Created in the constructor and given one entry per DashBoardReady run, whether or not
        /// the page became ready.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// The browser, the driver and the performance readings all come from this one helper
        /// instance, so it must be the same object that Init_Browser was called on in setup.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public Ixmezo_Retail_Marketing_ROI_EventsComparison()
        {
            // Initialize your variables here
            pageTestResultLog = new PageTestResultLog();
        }
        /// <summary>
        /// NUnit runs this before each test, so the browser exists before CorrectLoginCredential
        /// asks driverUtil for a driver.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        [Test]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.dashboard.example";
            // The driver returned by the helper replaces _webDriver, and GoToUrl then loads the
            // address on it.
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // A title without "V9" stops the test here with an assertion failure, before any
            // credentials are typed; teardown still runs.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("dashboard.user@mail.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            // Submit sends the form that holds the sign-in button.
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Until polls the URL check until it holds and then returns true, or throws
            // WebDriverTimeoutException after 60 s; that exception is not caught here, so the test
            // ends with an error and DashBoardReady is never reached.
            var raise = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
            .Until(d => {
                return d.Url.Contains("/v9/dashboard/Viewer");
            });
            if (raise)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Opens the target page and judges it ready by two rounds of the jQuery idle check. The
        /// outcome is kept in success until the metrics and logs have been sent, and the assertion
        /// comes last, so logging happens on pass and fail alike.
        /// </summary>
        public void DashBoardReady()
        {

            // READY URL
            var a = "https://v9.dashboard.example/v9/Apps/RetailMarketingROI/EventsComparison";
            Console.WriteLine(a);
            _webDriver = driverUtil.getDriverAndSetUrl(a);
            _webDriver.Navigate().GoToUrl(a);
            // The clock starts after GoToUrl returns, so Duration counts only the waits below and
            // not the navigation itself.
            var start_time = DateTime.Now;
            var success = false;
            try
            {
                // jQuery.active is the number of jQuery Ajax requests in progress, so the
                // condition holds once none are pending; a timeout after 60 s lands in the outer
                // catch with success still false.
                bool waitResult = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                    .Until(driver =>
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


                if (waitResult)
                {
                    try
                    {
                        // Runs the same check again with a 30 s limit, so a request still running,
                        // or one started after the first round passed, keeps this round waiting;
                        // success is set only when this round also passes.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string script1 = "return jQuery.active == 0";
                            bool result1 = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script1);
                            try
                            {
                                return result1;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        success = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        // A second-round timeout ends here, leaving success false while the
                        // metrics are still logged below.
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
                // Example: a wait that takes 12.3456 s is recorded as
                // Duration 12.35.
                TimeSpan elapsedTime = DateTime.Now - start_time;
                string formattedTime = string.Format("{0:0.00}", elapsedTime.TotalSeconds);
                // Metrics are read whether or not the page became ready, so a failed run is logged
                // too.
                var PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = PerformanceMetrics;
                // Example trace: the first round is satisfied after 4.2 s and the second at once,
                // which gives TestResult true and Duration near 4.2. A first-round timeout gives
                // TestResult false and a Duration a little over 60.
                var log = new
                {
                    DateTime = DateTime.Now,
                    Url = a,
                    WebsiteName = "[Ixmezo] V9 Retail Marketing ROI Event Comparison",
                    MethodName = a,
                    TestResult = success,
                    Duration = Math.Round(elapsedTime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = PerformanceMetrics["LoadTime"],
                    TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"],
                    WidgetName = "[Ixmezo] V9 Retail Marketing ROI Event Comparison",
                };
                this.pageTestResultLog.CreateLog(log);
                // The five records share one Id and differ only by HealthCheckType and
                // CurrentValue; each value is read from the metrics under the key that matches its
                // type.
                var healthCheckLogService = new ServiceHealthCheckLog[]
                {
                  new ServiceHealthCheckLog()
                  {
                     Id =  Guid.Parse("08ddda4c-fe20-479b-8097-08574c6ce2d9"),
                     CreatedUtcDateTime = DateTime.UtcNow,
                     HealthCheckType = "LoadTime",
                     CurrentValue = PerformanceMetrics["LoadTime"].ToString(),
                     TotalValue = "",
                  },
                  new ServiceHealthCheckLog()
                  {
                    Id =  Guid.Parse("08ddda4c-fe20-479b-8097-08574c6ce2d9"),
                     CreatedUtcDateTime = DateTime.UtcNow,
                     HealthCheckType = "TotalTransferredKB",
                     CurrentValue = PerformanceMetrics["TotalTransferredKB"].ToString(),
                     TotalValue = "",
                  },
                  new ServiceHealthCheckLog()
                  {
                    Id =  Guid.Parse("08ddda4c-fe20-479b-8097-08574c6ce2d9"),
                     CreatedUtcDateTime = DateTime.UtcNow,
                     HealthCheckType = "TotalResourcesKB",
                     CurrentValue = PerformanceMetrics["TotalResourcesKB"].ToString(),
                     TotalValue = "",
                  },
                  new ServiceHealthCheckLog()
                  {
                    Id =  Guid.Parse("08ddda4c-fe20-479b-8097-08574c6ce2d9"),
                     CreatedUtcDateTime = DateTime.UtcNow,
                     HealthCheckType = "DOMContentLoadedTime",
                     CurrentValue = PerformanceMetrics["DOMContentLoadedTime"].ToString(),
                     TotalValue = "",
                  },
                  new ServiceHealthCheckLog()
                  {
                    Id =  Guid.Parse("08ddda4c-fe20-479b-8097-08574c6ce2d9"),
                     CreatedUtcDateTime = DateTime.UtcNow,
                     HealthCheckType = "TotalRequests",
                     CurrentValue = PerformanceMetrics["TotalRequests"].ToString(),
                     TotalValue = "",
                  }
                };
                foreach (var item in healthCheckLogService)
                {
                    // Wait blocks on each call in turn, so the records are sent one at a time in
                    // array order. A failing call surfaces as AggregateException, which skips the
                    // remaining records and the assertion below.
                    Utility.CallApi(item).Wait();
                }
            }
            // Assert.Pass and Assert.Fail both end the test by throwing, so nothing after this
            // branch would run.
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
        /// Runs after each test whatever its outcome, including the assertion exceptions thrown
        /// above.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {

            driverUtil.Close();
        }
    }
}
