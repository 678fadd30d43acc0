/*
 * Signs in through a browser, opens the Retail Marketing ROI event-types page, and waits until
 * jQuery shows no pending AJAX requests. NUnit runs start_Browser before the test and
 * close_Browser after it. CorrectLoginCredential hands off to DashBoardReady inside the same test
 * and browser session. The timing and browser metrics go to a result log and to five health-check
 * records, and then the test passes or fails on the wait outcome.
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
    public class VelraTor_Retail_Marketing_ROI_Event_Types
    {
        /// <summary>
        /// Built in the constructor; DashBoardReady writes one row through it.
        /// </summary>
        PageTestResultLog pageTestResultLog;

        public VelraTor_Retail_Marketing_ROI_Event_Types()
        {
            pageTestResultLog = new PageTestResultLog();
        }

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

            // Fails the test at once if the sign-in page title lacks "V9".
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("tester@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Either returns true once the viewer path appears, or throws after 60 seconds and
            // ends the test before DashBoardReady runs.
            bool pageTest = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            if (pageTest)
                DashBoardReady();
        }

        /// <summary>
        /// Assumes the browser is already signed in by CorrectLoginCredential.
        /// </summary>
        public void DashBoardReady()
        {
            string url = "https://v9.dashboard.example/v9/Apps/RetailMarketingROI/EventTypes";
            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // Taken after GoToUrl returns, so the measured time is the AJAX wait rather than the
            // navigation.
            DateTime requestStartTime = DateTime.Now;
            // Set true only after both waits return.
            var pageTest = false;

            try
            {
                // Repeats until jQuery.active is zero; after 60 seconds it throws into the outer
                // catch.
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
                        // A second, 30-second check of the same condition; its timeout is caught
                        // just below and pageTest stays false.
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
                // Runs on success and on timeout alike; for example, 4.005 s rounds to a Duration
                // of 4.0 or 4.01 depending on binary representation.
                var requestDuration = DateTime.Now - requestStartTime;
                var requestTime = string.Format("{0:0.00}", requestDuration.TotalSeconds);
                // The same metric keys feed both the result row and the health-check records.
                var perfMetrics = driverUtil.GetPerformanceMetrics();

                driverUtil.PerformanceMetrics = perfMetrics;

                // Url and MethodName carry the same address.
                var logValue = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "[VelraTor] V9 Retail Marketing ROI Event Types",
                    MethodName = url,
                    TestResult = pageTest,
                    Duration = Math.Round(requestDuration.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = perfMetrics["LoadTime"],
                    TotalTransferredKB = perfMetrics["TotalTransferredKB"],
                    TotalResourcesKB = perfMetrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 Retail Marketing ROI Event Types"
                };

                // TestResult here keeps the value set by the waits.
                pageTestResultLog.CreateLog(logValue);
                ServiceHealthCheckLog[] logValues = {
                        new ServiceHealthCheckLog {
                            // Each of the five records reuses this Id and gets its own UtcNow
                            // timestamp.
                            Id = Guid.Parse("08ddda46-f525-4e75-8d2b-8b4a6345cf63"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "LoadTime",
                            CurrentValue = perfMetrics["LoadTime"].ToString(),
                            TotalValue = ""
                        },
                        new ServiceHealthCheckLog {
                            Id = Guid.Parse("08ddda46-f525-4e75-8d2b-8b4a6345cf63"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "TotalTransferredKB",
                            CurrentValue = perfMetrics["TotalTransferredKB"].ToString(),
                            TotalValue = ""
                        },
                        new ServiceHealthCheckLog {
                            Id = Guid.Parse("08ddda46-f525-4e75-8d2b-8b4a6345cf63"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "TotalResourcesKB",
                            CurrentValue = perfMetrics["TotalResourcesKB"].ToString(),
                            TotalValue = ""
                        },
                        new ServiceHealthCheckLog {
                            Id = Guid.Parse("08ddda46-f525-4e75-8d2b-8b4a6345cf63"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "DOMContentLoadedTime",
                            CurrentValue = perfMetrics["DOMContentLoadedTime"].ToString(),
                            TotalValue = ""
                        },
                        new ServiceHealthCheckLog {
                            Id = Guid.Parse("08ddda46-f525-4e75-8d2b-8b4a6345cf63"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "TotalRequests",
                            CurrentValue = perfMetrics["TotalRequests"].ToString(),
                            TotalValue = ""
                        }
                    };

                foreach(ServiceHealthCheckLog logValueEach in logValues)
                {
                    // Sends each record in turn, blocking until it completes; an exception from
                    // Wait skips the Assert below.
                    Utility.CallApi(logValueEach).Wait();
                }

            } 

            // Assert.Pass and Assert.Fail both throw, ending the test.
            if (pageTest)

                Assert.Pass();
            
            else

                Assert.Fail();
        }

        [TearDown]
        public void close_Browser()
        {
            // NUnit runs this after each test, even a failed one.
            driverUtil.Close();
        }
    }
}
