/*
 * Signs into the V9 portal and, once the browser reaches the dashboard viewer, opens the company
 * overview dashboard and waits for its jQuery requests to finish. The NUnit cycle is
 * start_Browser, CorrectLoginCredential, then close_Browser; CorrectLoginCredential hands over to
 * DashBoardReady. All of them share one SeleniumBase helper and the _webDriver it returns. The
 * finally block writes one result row for the page and passes five browser metrics to
 * Utility.CallApi. Only then does the test pass or fail, on whether both waits finished.
 */
using System;
using NUnit.Framework;
using OpenQA.Selenium;
using Selenium.Controller;
using Selenium.Helper;
using OpenQA.Selenium.Support.UI;
using SeleniumExtras.WaitHelpers;
using System.Collections.Generic;
using Selenium.Databases.PageTest;

namespace Selenium.V9DashboardWidget
{
    public class VelraTor_V9_Company_Daily_Overview
    {
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;

        private SeleniumBase driverUtil = new SeleniumBase();

        public VelraTor_V9_Company_Daily_Overview()
        {
            pageTestResultLog = new PageTestResultLog();
        }
        /// <summary>
        /// NUnit calls this ahead of each test, so the helper's browser is set up before any driver
        /// is requested.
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

            // Fails the test before the credentials are typed if the title lacks the text V9.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("qa.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");

            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Case-sensitive match on the post-login URL, so a path spelled /v9/dashboard/viewer
            // would not count. The wait would then time out after 60 seconds with an uncaught
            // WebDriverTimeoutException, skipping DashBoardReady.
            bool isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                .Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            if (isPageReady)
            {
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            string site_url = "https://v9.portal.example/v9/dashboard/V9CompanyOverview";
            Console.WriteLine(site_url);

            _webDriver = driverUtil.getDriverAndSetUrl(site_url);
            _webDriver.Navigate().GoToUrl(site_url);


            // The clock starts after navigation returns, so the page's own load is excluded from
            // Duration.
            DateTime startTime = DateTime.Now;
            // Set only after the second wait completes, so any timeout leaves the test failing.
            bool isSuccess = false;

            try
            {
                // Until keeps re-running the lambda until it yields true or 60 seconds pass; the
                // timeout comes out as WebDriverTimeoutException and lands in the outer catch.
                bool isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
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

                if (isPageReady)
                {
                    try
                    {
                        // A second pass of the same jQuery check with a 30-second limit, whose
                        // timeout is caught here rather than by the outer catch.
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
                // Runs on every exit from the try, so even a timed-out load is logged and its
                // metrics sent.
                DateTime endTime = DateTime.Now;
                TimeSpan duration = endTime - startTime;
                string durationInSeconds = string.Format("{0:0.00}", duration.TotalSeconds);

                // The five keys read below must all be present, or the indexer throws
                // KeyNotFoundException and the rest of this block is skipped; the same dictionary
                // is also kept on the helper.
                Dictionary<string, object> performanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = performanceMetrics;

                // Url and MethodName both carry the page address; Duration is rounded to two
                // places, e.g. 8.126 seconds is logged as 8.13.
                var myPageTestLog = new
                {
                    DateTime = DateTime.Now,
                    Url = site_url,
                    WebsiteName = "[VelraTor] V9 Company Daily Overview",
                    MethodName = site_url,
                    TestResult = isSuccess,
                    Duration = Math.Round(duration.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 Company Daily Overview"
                };

                pageTestResultLog.CreateLog(myPageTestLog);

                // One Id for all five rows, which differ only in HealthCheckType;
                // CreatedUtcDateTime is UTC while the result row used local time.
                ServiceHealthCheckLog[] healthChecks = new ServiceHealthCheckLog[]
                {
                    new ServiceHealthCheckLog { Id = Guid.Parse("08ddd8a3-8416-4e87-8d1f-8cb9a18ff21b"), CreatedUtcDateTime =  DateTime.UtcNow, HealthCheckType = "LoadTime", CurrentValue = performanceMetrics["LoadTime"].ToString(), TotalValue = "" },
                    new ServiceHealthCheckLog { Id = Guid.Parse("08ddd8a3-8416-4e87-8d1f-8cb9a18ff21b"), CreatedUtcDateTime =  DateTime.UtcNow, HealthCheckType = "TotalTransferredKB", CurrentValue = performanceMetrics["TotalTransferredKB"].ToString(), TotalValue = "" },
                    new ServiceHealthCheckLog { Id = Guid.Parse("08ddd8a3-8416-4e87-8d1f-8cb9a18ff21b"), CreatedUtcDateTime =  DateTime.UtcNow, HealthCheckType = "TotalResourcesKB", CurrentValue = performanceMetrics["TotalResourcesKB"].ToString(), TotalValue = "" },
                    new ServiceHealthCheckLog { Id = Guid.Parse("08ddd8a3-8416-4e87-8d1f-8cb9a18ff21b"), CreatedUtcDateTime =  DateTime.UtcNow, HealthCheckType = "DOMContentLoadedTime", CurrentValue = performanceMetrics["DOMContentLoadedTime"].ToString(), TotalValue = "" },
                    new ServiceHealthCheckLog { Id = Guid.Parse("08ddd8a3-8416-4e87-8d1f-8cb9a18ff21b"), CreatedUtcDateTime =  DateTime.UtcNow, HealthCheckType = "TotalRequests", CurrentValue = performanceMetrics["TotalRequests"].ToString(), TotalValue = "" }
                };

                // Wait makes each call finish before the next starts; a failed call throws an
                // AggregateException here and the asserts below are not reached.
                foreach (var healthCheckLog in healthChecks)
                {
                    Utility.CallApi(healthCheckLog).Wait();
                }
            }

            // Assert.Pass and Assert.Fail end the test by throwing NUnit's result exceptions, so
            // the outcome hinges only on isSuccess.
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
        /// NUnit runs this after each test whatever its result, so the helper's browser is closed
        /// every time.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }

    }
}
