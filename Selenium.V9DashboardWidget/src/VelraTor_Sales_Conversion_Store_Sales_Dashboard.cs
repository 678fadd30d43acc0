/*
 * Signs in through a browser, opens the Sales Conversion store performance dashboard with a fixed
 * dashboardId, and waits until jQuery reports no active AJAX requests. NUnit brackets the run with
 * start_Browser and close_Browser. CorrectLoginCredential calls DashBoardReady within the same
 * signed-in session. The outcome and browser metrics are written as one result row and five
 * health-check records, and then the test passes or fails.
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
    public class VelraTor_Sales_Conversion_Store_Sales_Dashboard
    {
        /// <summary>
        /// Assigned in the constructor and used once in DashBoardReady's finally block.
        /// </summary>
        PageTestResultLog pageTestResultLog;

        public VelraTor_Sales_Conversion_Store_Sales_Dashboard()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// Updated from driverUtil at the start of each method.
        /// </summary>
        private IWebDriver _webDriver;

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

            // A missing "V9" in the title fails the test before the form is touched.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("tester@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Returns true once the viewer path shows; otherwise it throws after 60 seconds,
            // failing the test with no log rows.
            bool pageTest = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            if (pageTest)
                DashBoardReady();
        }

        /// <summary>
        /// Expects the signed-in browser left by CorrectLoginCredential.
        /// </summary>
        public void DashBoardReady()
        {
            // The dashboardId query value selects which dashboard the page opens.
            string url = "https://v9.dashboard.example/v9/Apps/SalesConversion/StorePerformanceDashboard?dashboardId=10185t";
            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // Captured after navigation returns, so Duration covers the waits only.
            DateTime requestStartTime = DateTime.Now;
            // Becomes true only after both waits succeed.
            var pageTest = false;

            try
            {
                // Rechecks jQuery.active until it is zero; on a 60-second timeout control passes
                // to the outer catch.
                var success = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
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


                if (success)
                {
                    try
                    {
                        // A 30-second recheck; its timeout is caught below and pageTest stays
                        // false.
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
                // Runs for both success and timeout; for example, 9.999 s is stored as a Duration
                // of 10.
                var requestDuration = DateTime.Now - requestStartTime;
                var requestTime = string.Format("{0:0.00}", requestDuration.TotalSeconds);
                // Supplies all five keys read below; this is the last browser access before
                // logging.
                var perfMetrics = driverUtil.GetPerformanceMetrics();

                driverUtil.PerformanceMetrics = perfMetrics;

                // Url and MethodName repeat the same address.
                var logValue = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "[VelraTor] Sales Conversion Store Sales Dashboard",
                    MethodName = url,
                    TestResult = pageTest,
                    Duration = Math.Round(requestDuration.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = perfMetrics["LoadTime"],
                    TotalTransferredKB = perfMetrics["TotalTransferredKB"],
                    TotalResourcesKB = perfMetrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] Sales Conversion Store Sales Dashboard"
                };

                // TestResult records the wait result.
                pageTestResultLog.CreateLog(logValue);
                // One record per metric, all sharing this Id; CurrentValue holds the text form of
                // each value.
                ServiceHealthCheckLog[] logValues = {
                        new ServiceHealthCheckLog {
                            Id = Guid.Parse("08ddda4d-ec85-4f52-8d32-5616bb6d1230"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "LoadTime",
                            CurrentValue = perfMetrics["LoadTime"].ToString(),
                            TotalValue = ""
                        },
                        new ServiceHealthCheckLog {
                            Id = Guid.Parse("08ddda4d-ec85-4f52-8d32-5616bb6d1230"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "TotalTransferredKB",
                            CurrentValue = perfMetrics["TotalTransferredKB"].ToString(),
                            TotalValue = ""
                        },
                        new ServiceHealthCheckLog {
                            Id = Guid.Parse("08ddda4d-ec85-4f52-8d32-5616bb6d1230"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "TotalResourcesKB",
                            CurrentValue = perfMetrics["TotalResourcesKB"].ToString(),
                            TotalValue = ""
                        },
                        new ServiceHealthCheckLog {
                            Id = Guid.Parse("08ddda4d-ec85-4f52-8d32-5616bb6d1230"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "DOMContentLoadedTime",
                            CurrentValue = perfMetrics["DOMContentLoadedTime"].ToString(),
                            TotalValue = ""
                        },
                        new ServiceHealthCheckLog {
                            Id = Guid.Parse("08ddda4d-ec85-4f52-8d32-5616bb6d1230"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "TotalRequests",
                            CurrentValue = perfMetrics["TotalRequests"].ToString(),
                            TotalValue = ""
                        }
                    };

                foreach(ServiceHealthCheckLog logValueEach in logValues)
                {
                    // Each post completes before the next starts; an exception from Wait bypasses
                    // the Assert below.
                    Utility.CallApi(logValueEach).Wait();
                }

            } 

            // Pass and Fail both throw to end the test.
            if (pageTest)

                Assert.Pass();
            
            else

                Assert.Fail();
        }

        [TearDown]
        public void close_Browser()
        {
            // Runs after each test regardless of its result.
            driverUtil.Close();
        }
    }
}
