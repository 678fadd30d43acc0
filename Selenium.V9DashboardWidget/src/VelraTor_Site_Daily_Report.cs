/*
 * Runs an NUnit check of the site daily report page: CorrectLoginCredential signs in, waits for
 * the dashboard viewer URL and then hands over to DashBoardReady. That method loads the report,
 * waits until jQuery has no AJAX requests pending, and in its finally block logs the duration and
 * driverUtil's performance metrics before posting five health-check entries. The fixture's SetUp
 * and TearDown call Init_Browser and Close on driverUtil around the test.
 */
using System;
using System.Collections.Generic;
using OpenQA.Selenium;
using NUnit.Framework;
using OpenQA.Selenium.Support.UI;
using Selenium.Helper;
using Selenium.Controller;
using Selenium.Databases.PageTest;


namespace Selenium.V9DashboardWidget
{
    /// <summary>
    /// NUnit by default builds one instance of the fixture, so pageTestResultLog, _webDriver and
    /// driverUtil are shared by start_Browser, the test and close_Browser.
    /// </summary>
    public class VelraTor_Site_Daily_Report
    {
        PageTestResultLog pageTestResultLog;
        IWebDriver _webDriver;
        SeleniumBase driverUtil = new SeleniumBase();

        public VelraTor_Site_Daily_Report()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        [Test()]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(url);

            _webDriver.Navigate().GoToUrl(url);

            Assert.True(_webDriver.Title.Contains("V9"));


            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("YOUR_PASSWORD");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Wait until the dashboard viewer is opened
            var isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                    .Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            // Until throws WebDriverTimeoutException instead of returning false, so this line is
            // reached only after the viewer URL appeared; the timeout itself is not caught and
            // ends the test as an error.
            if (isPageReady) { DashBoardReady(); }
        }

        /// <summary>
        /// Its result reaches NUnit only through Assert.Pass or Assert.Fail at its end, which throw
        /// to finish the calling test; the method has no [Test] attribute of its own.
        /// </summary>
        public void DashBoardReady()
        {
            string url = @"https://v9.portal.example/v9/report/SiteDailyReport";
            System.Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);

            // The timer starts after this call returns, so the request time is not part of
            // Duration.
            _webDriver.Navigate().GoToUrl(url);

            DateTime startLoadTime = DateTime.Now;

            // Set to true only after both jQuery waits succeed; any timeout leaves it false for
            // the log and for the final Assert.Fail.
            bool isPASS = false;

            try
            {
                // Wait until the jquery state is 0
                bool isjQueryReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
                {
                    // Reads jQuery.active, the number of jQuery AJAX requests in flight, and polls
                    // until it is zero or 60 seconds have passed.
                    var result = (bool)((IJavaScriptExecutor)driver)
                       .ExecuteScript("return jQuery.active == 0");

                    try
                    {
                        return result;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                if (isjQueryReady)
                {
                    try
                    {
                        // After the first wait succeeds, a separate 30-second wait re-checks the
                        // same count, so any requests begun in between must finish before the page
                        // counts as ready.
                        var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));

                        wait.Until(driver =>
                        {
                            var result = (bool)((IJavaScriptExecutor)driver)
                                .ExecuteScript("return jQuery.active == 0");

                            try
                            {
                                return result;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        System.Console.WriteLine("Page Ready");
                        isPASS = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        // A timeout here is swallowed, so control falls through to finally with
                        // isPASS still false.
                        System.Console.WriteLine("Element not found");
                    }
                }
                else
                {
                    System.Console.WriteLine("Page Not Ready");
                }
            }
            catch (WebDriverTimeoutException)
            {
                System.Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                TimeSpan elapsedTime = DateTime.Now - startLoadTime;
                string result2 = string.Format("{0:0.00}", elapsedTime.TotalSeconds);

                // GetPerformanceMetrics runs only after the waits, and its dictionary is written
                // back to driverUtil.PerformanceMetrics. The indexers below assume all five keys
                // exist; a missing key throws KeyNotFoundException from finally and the assert
                // after it never runs.
                Dictionary<string, object> performanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = performanceMetrics;

                // CommandType fills both WebsiteName and WidgetName, and the page URL is used for
                // both Url and MethodName.
                var CommandType = "[VelraTor] Site Daily Report";
                // TestResult records the outcome of the waits.
                pageTestResultLog.CreateLog(new {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = CommandType,
                    MethodName = url,
                    TestResult = isPASS,
                    Duration = Math.Round(elapsedTime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = CommandType,
                });


                // One entry per metric, all under the same Id, with HealthCheckType naming the
                // metric and CurrentValue holding its ToString form; each entry gets its own UTC
                // timestamp.
                var Monitors = new List<ServiceHealthCheckLog>{
                    // Page load time
                    new ServiceHealthCheckLog{
                                Id = Guid.Parse("08ddda1d-dd23-44bb-8f6e-1e44cb659eb6"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = @"LoadTime" ,
                                CurrentValue = performanceMetrics["LoadTime"].ToString(),
                                TotalValue = @""
                    },
                    new ServiceHealthCheckLog{
                                Id = Guid.Parse("08ddda1d-dd23-44bb-8f6e-1e44cb659eb6"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = @"TotalTransferredKB" ,
                                CurrentValue = performanceMetrics["TotalTransferredKB"].ToString(),
                                TotalValue = @""
                    },
                    new ServiceHealthCheckLog{
                                Id = Guid.Parse("08ddda1d-dd23-44bb-8f6e-1e44cb659eb6"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = @"TotalResourcesKB" ,
                                CurrentValue = performanceMetrics["TotalResourcesKB"].ToString(),
                                TotalValue = @""
                    },
                    new ServiceHealthCheckLog{
                                Id = Guid.Parse("08ddda1d-dd23-44bb-8f6e-1e44cb659eb6"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = @"DOMContentLoadedTime" ,
                                CurrentValue = performanceMetrics["DOMContentLoadedTime"].ToString(),
                                TotalValue = @""
                    },
                    new ServiceHealthCheckLog{
                                Id = Guid.Parse("08ddda1d-dd23-44bb-8f6e-1e44cb659eb6"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = @"TotalRequests" ,
                                CurrentValue = performanceMetrics["TotalRequests"].ToString(),
                                TotalValue = @""
                    }
                };

                foreach (var monitor in Monitors){
                        // Posts are awaited one at a time in list order through Wait; if one
                        // fails, Wait throws an AggregateException and the rest are not sent.
                        Selenium.Helper.Utility.CallApi(monitor).Wait();
                }
            }

            // Assert the result

            if (isPASS) { Assert.Pass(); } else { Assert.Fail(); };
        }

        [TearDown]
        public void close_Browser()
        {
            // TearDown runs even when the test ended through Assert.Fail or another exception, so
            // Close is called after every run that got past SetUp.
            driverUtil.Close();
        }

    }
}
