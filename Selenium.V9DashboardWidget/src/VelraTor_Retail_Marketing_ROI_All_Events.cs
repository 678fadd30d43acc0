/*
 * Signs in through a browser, opens the Retail Marketing ROI all-events page, and treats the page
 * as ready once jQuery reports no AJAX requests in flight. NUnit runs start_Browser before the
 * test and close_Browser after it. CorrectLoginCredential calls DashBoardReady itself, so both
 * steps share one signed-in browser session. DashBoardReady times its waits and writes one result
 * row. It then posts five health-check records per metric and ends the test with Assert.Pass or
 * Assert.Fail.
 */
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Selenium.Helper;
using System;
using Selenium.Controller;
using Selenium.Databases.PageTest;
using System.Net.Http.Headers;
using Microsoft.EntityFrameworkCore;
using Selenium.DBManager.DbContexts;

namespace Selenium.V9DashboardWidget
{
    public class VelraTor_Retail_Marketing_ROI_All_Events
    {
        PageTestResultLog pageTestResultLog;

        public VelraTor_Retail_Marketing_ROI_All_Events()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// Reassigned from driverUtil at the start of both methods.
        /// </summary>
        private IWebDriver _webDriver;

        /// <summary>
        /// Owns the browser: Init_Browser in SetUp, Close in TearDown, and the performance metrics
        /// read after the waits.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        [Test]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.dashboard.example";
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            //Page Test: Login
            _webDriver.Navigate().GoToUrl(url);

            // A title without "V9" fails the test here, before any field lookup.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("tester@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Until returns only once the URL contains the viewer path. After 60 seconds it throws
            // WebDriverTimeoutException, which fails the test without writing any log rows.
            bool pageTest = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            if (pageTest)
                DashBoardReady();
        }

        /// <summary>
        /// Not a test itself; it depends on the signed-in session, so it only makes sense after the
        /// login steps.
        /// </summary>
        public void DashBoardReady()
        {
            string url = "https://v9.dashboard.example/v9/Apps/RetailMarketingROI/AllEvents";
            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // The clock starts after GoToUrl returns, so Duration covers the
            // background-request wait and not the initial page navigation.
            DateTime requestStartTime = DateTime.Now;
            // Stays false unless both waits below return; it drives TestResult and the final Pass
            // or Fail.
            var pageTest = false;

            try
            {
                // Polls every half second, the WebDriverWait default, until jQuery's count of
                // active AJAX requests is zero. On timeout Until throws and control goes to the
                // outer catch.
                var success = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
                {
                    var script = "return jQuery.active == 0";
                    // ExecuteScript returns an object, so the result is cast to bool.
                    var check = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                    try
                    {
                        return check;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });


                if (success)
                {
                    try
                    {
                        // A second check with a 30-second limit; a timeout lands in the inner
                        // catch and leaves pageTest false.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            var script = "return jQuery.active == 0";
                            var check = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return check;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        pageTest = true;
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
                // Includes both waits whether they passed or timed out; for example, 12.3456 s
                // becomes a Duration of 12.35.
                var requestDuration = DateTime.Now - requestStartTime;
                var requestTime = string.Format("{0:0.00}", requestDuration.TotalSeconds);
                var perfMetrics = driverUtil.GetPerformanceMetrics();

                driverUtil.PerformanceMetrics = perfMetrics;

                // Url and MethodName both hold the page address; DateTime is local time, while the
                // records below use UTC.
                var logValue = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "[VelraTor] V9 Retail Marketing ROI All Events",
                    MethodName = url,
                    TestResult = pageTest,
                    Duration = Math.Round(requestDuration.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = perfMetrics["LoadTime"],
                    TotalTransferredKB = perfMetrics["TotalTransferredKB"],
                    TotalResourcesKB = perfMetrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 Retail Marketing ROI All Events"
                };

                // The results-log row records TestResult, which reflects whether both waits passed.
                pageTestResultLog.CreateLog(logValue);
                // One record per metric, all sharing one Id; CurrentValue is the metric as text
                // and TotalValue is left empty.
                ServiceHealthCheckLog[] logValues = {
                        new ServiceHealthCheckLog {
                            Id = Guid.Parse("08ddda30-d960-426f-8c94-42cf326ba33e"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "LoadTime",
                            CurrentValue = perfMetrics["LoadTime"].ToString(),
                            TotalValue = ""
                        },
                        new ServiceHealthCheckLog {
                            Id = Guid.Parse("08ddda30-d960-426f-8c94-42cf326ba33e"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "TotalTransferredKB",
                            CurrentValue = perfMetrics["TotalTransferredKB"].ToString(),
                            TotalValue = ""
                        },
                        new ServiceHealthCheckLog {
                            Id = Guid.Parse("08ddda30-d960-426f-8c94-42cf326ba33e"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "TotalResourcesKB",
                            CurrentValue = perfMetrics["TotalResourcesKB"].ToString(),
                            TotalValue = ""
                        },
                        new ServiceHealthCheckLog {
                            Id = Guid.Parse("08ddda30-d960-426f-8c94-42cf326ba33e"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "DOMContentLoadedTime",
                            CurrentValue = perfMetrics["DOMContentLoadedTime"].ToString(),
                            TotalValue = ""
                        },
                        new ServiceHealthCheckLog {
                            Id = Guid.Parse("08ddda30-d960-426f-8c94-42cf326ba33e"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "TotalRequests",
                            CurrentValue = perfMetrics["TotalRequests"].ToString(),
                            TotalValue = ""
                        }
                    };

                foreach(ServiceHealthCheckLog logValueEach in logValues)
                {
                    // Wait blocks on each call, so records go out one at a time in array order; a
                    // failed call throws here and the Assert below is never reached.
                    Utility.CallApi(logValueEach).Wait();
                }

            } 

            // Both Assert.Pass and Assert.Fail end the test by throwing; the result row is already
            // written either way.
            if (pageTest)

                Assert.Pass();
            
            else

                Assert.Fail();
        }

        [TearDown]
        public void close_Browser()
        {
            // Runs after every test, including ones that stopped on an assertion.
            driverUtil.Close();
        }
    }
}
