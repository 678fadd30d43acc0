/*
 * Signs into the V9 portal, opens one report viewer page and waits until the page has no jQuery
 * requests in flight, then reports the outcome with browser metrics. NUnit runs start_Browser,
 * then CorrectLoginCredential, then close_Browser. CorrectLoginCredential calls DashBoardReady
 * once the dashboard URL appears. All of them share one SeleniumBase helper and the _webDriver it
 * hands out. Whatever the waits do, one result row goes to PageTestResultLog and five metric
 * values are passed to Utility.CallApi before the test passes or fails.
 */
using System;
using System.Collections.Generic;
using NUnit.Framework;
using OpenQA.Selenium;
using Selenium.Controller;
using Selenium.Helper;
using OpenQA.Selenium.Support.UI;
using SeleniumExtras.WaitHelpers;
using Selenium.Databases.PageTest;

namespace Selenium.V9DashboardWidget
{
    public class VelraTor_V9_Area_Footfall_Report_Weekly
    {
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;

        private SeleniumBase driverUtil = new SeleniumBase();

        public VelraTor_V9_Area_Footfall_Report_Weekly()
        {
            pageTestResultLog = new PageTestResultLog();
        }
        /// <summary>
        /// NUnit calls this before each test of the fixture, so Init_Browser has run before
        /// CorrectLoginCredential asks the helper for a driver.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        [Test]
        public void CorrectLoginCredential()
        {
            string site_url = "https://v9.portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(site_url);
            _webDriver.Navigate().GoToUrl(site_url);

            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("demo.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");

            _webDriver.FindElement(By.Id("kc-login")).Submit();

            bool isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                .Until(d => d.Url.Contains("/v9/dashboard"));

            if (isPageReady)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Not marked as a test, so NUnit never runs it directly; it runs inside
        /// CorrectLoginCredential once the post-login URL has been seen.
        /// </summary>
        public void DashBoardReady()
        {
            string site_url = "https://v9.portal.example/v9/report/viewer?reportid=10221t";
            Console.WriteLine(site_url);

            _webDriver = driverUtil.getDriverAndSetUrl(site_url);
            _webDriver.Navigate().GoToUrl(site_url);


            // Taken after GoToUrl returns, so Duration measures only the waiting below, not the
            // navigation.
            DateTime startTime = DateTime.Now;
            bool isSuccess = false;
            try
            {
                // jQuery.active is the count of jQuery AJAX requests still open, so the condition
                // holds once none is pending; a 60-second timeout jumps to the outer catch.
                bool result = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                                .Until(driver =>
                                {
                                    string script = "return jQuery.active == 0";
                                    bool isReady = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                                    try
                                    {
                                        return isReady;
                                    }
                                    catch (NoSuchElementException)
                                    {
                                        return false;
                                    }
                                });

                if (result)
                {
                    try
                    {
                        // Repeats the same check with its own 30-second limit; a timeout here is
                        // caught locally and still leads to the finally block with isSuccess
                        // false.
                        WebDriverWait waits = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        waits.Until(driver => {
                            string script = "return jQuery.active == 0";
                            bool isReady = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return isReady;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        isSuccess = true;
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
                // Runs after success and after either timeout, so a failed load is still logged
                // and reported; other exceptions also pass through here before leaving the method.
                DateTime endTime = DateTime.Now;
                TimeSpan duration = endTime - startTime;
                string durationInSeconds = string.Format("{0:0.00}", duration.TotalSeconds);

                Dictionary<string, object> performanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = performanceMetrics;

                // Duration rounds to two places, e.g. 12.3456 s gives 12.35; DateTime here is
                // local time while the health-check rows use UTC.
                var myPageTestLog = new
                {
                    DateTime = DateTime.Now,
                    Url = site_url,
                    WebsiteName = "[VelraTor] V9 Area Footfall Report (Weekly)",
                    MethodName = site_url,
                    TestResult = isSuccess,
                    Duration = Math.Round(duration.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 Area Footfall Report (Weekly)"
                };

                pageTestResultLog.CreateLog(myPageTestLog);

                // The five entries share one Id and differ only by HealthCheckType, each value
                // sent as its ToString text with TotalValue left empty.
                ServiceHealthCheckLog[] healthChecks = new ServiceHealthCheckLog[]
                {
                    new ServiceHealthCheckLog { Id = Guid.Parse("08dce73e-27ef-4666-861c-1fc44ca1646a"), CreatedUtcDateTime =  DateTime.UtcNow, HealthCheckType = "LoadTime", CurrentValue = performanceMetrics["LoadTime"].ToString(), TotalValue = "" },
                    new ServiceHealthCheckLog { Id = Guid.Parse("08dce73e-27ef-4666-861c-1fc44ca1646a"), CreatedUtcDateTime =  DateTime.UtcNow, HealthCheckType = "TotalTransferredKB", CurrentValue = performanceMetrics["TotalTransferredKB"].ToString(), TotalValue = "" },
                    new ServiceHealthCheckLog { Id = Guid.Parse("08dce73e-27ef-4666-861c-1fc44ca1646a"), CreatedUtcDateTime =  DateTime.UtcNow, HealthCheckType = "TotalResourcesKB", CurrentValue = performanceMetrics["TotalResourcesKB"].ToString(), TotalValue = "" },
                    new ServiceHealthCheckLog { Id = Guid.Parse("08dce73e-27ef-4666-861c-1fc44ca1646a"), CreatedUtcDateTime =  DateTime.UtcNow, HealthCheckType = "DOMContentLoadedTime", CurrentValue = performanceMetrics["DOMContentLoadedTime"].ToString(), TotalValue = "" },
                    new ServiceHealthCheckLog { Id = Guid.Parse("08dce73e-27ef-4666-861c-1fc44ca1646a"), CreatedUtcDateTime =  DateTime.UtcNow, HealthCheckType = "TotalRequests", CurrentValue = performanceMetrics["TotalRequests"].ToString(), TotalValue = "" }
                };

                // Wait blocks on each call, so the calls go out one at a time in array order. A
                // faulted call throws AggregateException from Wait, which ends the block before
                // the asserts.
                foreach (var healthCheckLog in healthChecks)
                {
                    Utility.CallApi(healthCheckLog).Wait();
                }
            }

            if (isSuccess)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }

        }

        /// <summary>
        /// NUnit runs this after each test, including failed ones, so the helper closes the browser
        /// after every run.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }

    }
}
