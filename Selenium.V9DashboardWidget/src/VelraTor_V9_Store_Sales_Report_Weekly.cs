/*
 * Checks that a weekly sales report page loads and records how it performed. SetUp starts a
 * browser through the SeleniumBase helper. The test then signs in and waits for the dashboard URL,
 * and DashBoardReady opens the report and waits twice for jQuery to show no Ajax requests in
 * flight. Whatever the waits end in, a finally block times them, reads performance metrics from
 * the same helper, writes one result log and posts ten health-check records one after another.
 * Only then does Assert give the verdict, and TearDown closes the browser.
 */
using System;
using System.Collections.Generic;
using NUnit.Framework;
using Selenium.Controller;
using Selenium.Databases.PageTest;
using Selenium.Helper;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;

namespace Selenium.V9DashboardWidget
{
    public class VelraTor_V9_Store_Sales_Report_Weekly
    {
        PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Stays null until CorrectLoginCredential sets it from getDriverAndSetUrl, and
        /// DashBoardReady sets it again.
        /// </summary>
        IWebDriver _webDriver;
        /// <summary>
        /// One helper instance starts the browser, supplies the driver, reads metrics and closes
        /// it, so all of these calls must go to this object.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        public VelraTor_V9_Store_Sales_Report_Weekly()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// NUnit runs this before each test, so every test starts with a browser from Init_Browser.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// A title without "V9" fails the Assert.True before any field is filled. A dashboard URL
        /// not reached within 60 s makes Until throw WebDriverTimeoutException, which is not caught
        /// here, so the test fails without calling DashBoardReady.
        /// </summary>
        [Test]
        public void CorrectLoginCredential()
        {
            string baseUrl = "https://v9.portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(baseUrl);
            _webDriver.Navigate().GoToUrl(baseUrl);
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("tester@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            var wait = new OpenQA.Selenium.Support.UI.WebDriverWait(_webDriver, System.TimeSpan.FromSeconds(60));
            // Until polls the lambda until it returns true or the timeout passes, then throws, so
            // success is true whenever the if below is reached.
            var success = wait.Until((driver) =>
            {
                return driver.Url.Contains("/v9/dashboard/Viewer");
            });


            if (success)
            {
                DashBoardReady();
            }

        }

        /// <summary>
        /// Not marked [Test], so NUnit reaches it only through CorrectLoginCredential after login.
        /// The Assert.Pass or Assert.Fail at its end throws and settles that test's result.
        /// </summary>
        public void DashBoardReady()
        {



            string pageurl = "https://v9.portal.example/v9/report/viewer?reportid=10152t";
            Console.WriteLine(pageurl);
            _webDriver = driverUtil.getDriverAndSetUrl(pageurl);
            _webDriver.Navigate().GoToUrl(pageurl);
            // Duration is taken in the finally before metrics are read, so it covers only the
            // readiness waits.
            DateTime StartTime = DateTime.Now;

            var isExist = false;

            try
            {
                // jQuery.active counts Ajax requests in flight, so this passes once the report has
                // none pending. If jQuery is undefined, ExecuteScript throws an exception that
                // neither catch handles: the finally still logs, and then that exception fails the
                // test.
                var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                bool PageReady = wait.Until(driver => {
                    string script = $"return jQuery.active == 0";
                    var var = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

                    try
                    {
                        return var;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }

                });

                if (PageReady)
                {
                    try
                    {
                        // Requires jQuery.active to read zero again after the first idle moment,
                        // so Ajax calls started in between hold it back. Its timeout is caught
                        // just below and leaves isExist false.
                        var secondWait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));

                        secondWait.Until(driver => {
                            string script = $"return jQuery.active == 0";
                            bool var = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return var;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }

                        });

                        Console.WriteLine("Page Ready");
                        // The only place isExist turns true, so a pass needs both waits to finish
                        // in time.
                        isExist = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        Console.WriteLine("Element not found");
                    }
                }
                else {
                    Console.WriteLine("Page Not Ready");
                }



            }
            catch (WebDriverTimeoutException)
            {
                Console.WriteLine("Element not found or a timeout occurred");
            }

            finally
            {
                // Runs after a timeout too, so a page that never settles still gets a log entry
                // with TestResult false.
                var ExecutionTime = DateTime.Now - StartTime;
                var executionTimeFormatted = string.Format("{0:0.00}", ExecutionTime.TotalSeconds);
                // Every key read below must be present, because the indexer throws
                // KeyNotFoundException for a missing key, and each value must be non-null for the
                // ToString calls.
                Dictionary<string, object> metrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = metrics;

                // Duration keeps two decimals, e.g. a TotalSeconds of 12.3467 is stored as 12.35.
                var log = new
                {
                    DateTime = DateTime.Now,
                    Url = pageurl,
                    WebsiteName = "[VelraTor] V9 Store Sales Report (Weekly)",
                    MethodName = pageurl,
                    TestResult = isExist,
                    Duration = Math.Round(ExecutionTime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    DOMContentLoadedTime = metrics["DOMContentLoadedTime"],
                    TotalRequests = metrics["TotalRequests"],
                    FirstContentfulPaint = metrics["FirstContentfulPaint"],
                    LargestContentfulPaint = metrics["LargestContentfulPaint"],
                    TimeToInteractive = metrics["TimeToInteractive"],
                    JavaScriptExecutionTime = metrics["JavaScriptExecutionTime"],
                    HTTPRequestTime = metrics["HTTPRequestTime"],
                    WidgetName = "[VelraTor] V9 Store Sales Report (Weekly)"
                };

                pageTestResultLog.CreateLog(log);

                // One record per metric, ten in all. They share the same Id, differ by
                // HealthCheckType and carry the metric value as a string.
                var serviceHealthCheckLogs = new ServiceHealthCheckLog[]
{
    // Load Time
    new ServiceHealthCheckLog
    {
        Id = Guid.Parse("08dce747-2f3b-497d-8af5-1e666071d05e"),
        CreatedUtcDateTime = DateTime.UtcNow,
        HealthCheckType = "LoadTime",
        CurrentValue = metrics["LoadTime"].ToString(),
        TotalValue = ""
    },

    // Total Transferred KB
    new ServiceHealthCheckLog
    {
        Id = Guid.Parse("08dce747-2f3b-497d-8af5-1e666071d05e"),
        CreatedUtcDateTime = DateTime.UtcNow,
        HealthCheckType = "TotalTransferredKB",
        CurrentValue = metrics["TotalTransferredKB"].ToString(),
        TotalValue = ""
    },

    // Total Resources KB
    new ServiceHealthCheckLog
    {
        Id = Guid.Parse("08dce747-2f3b-497d-8af5-1e666071d05e"), 
        CreatedUtcDateTime = DateTime.UtcNow,
        HealthCheckType = "TotalResourcesKB",
        CurrentValue = metrics["TotalResourcesKB"].ToString(),
        TotalValue = ""
    },

    // DOM Content Loaded Time
    new ServiceHealthCheckLog
    {
        Id = Guid.Parse("08dce747-2f3b-497d-8af5-1e666071d05e"), 
        CreatedUtcDateTime = DateTime.UtcNow,
        HealthCheckType = "DOMContentLoadedTime",
        CurrentValue = metrics["DOMContentLoadedTime"].ToString(),
        TotalValue = ""
    },

    // Total Requests
    new ServiceHealthCheckLog
    {
        Id = Guid.Parse("08dce747-2f3b-497d-8af5-1e666071d05e"), 
        CreatedUtcDateTime = DateTime.UtcNow,
        HealthCheckType = "TotalRequests",
        CurrentValue = metrics["TotalRequests"].ToString(),
        TotalValue = ""
    },

    // First Contentful Paint
    new ServiceHealthCheckLog
    {
        Id = Guid.Parse("08dce747-2f3b-497d-8af5-1e666071d05e"),
        CreatedUtcDateTime = DateTime.UtcNow,
        HealthCheckType = "FirstContentfulPaint",
        CurrentValue = metrics["FirstContentfulPaint"].ToString(),
        TotalValue = ""
    },

    // Largest Contentful Paint
    new ServiceHealthCheckLog
    {
        Id = Guid.Parse("08dce747-2f3b-497d-8af5-1e666071d05e"),
        CreatedUtcDateTime = DateTime.UtcNow,
        HealthCheckType = "LargestContentfulPaint",
        CurrentValue = metrics["LargestContentfulPaint"].ToString(),
        TotalValue = ""
    },

    // Time to Interactive
    new ServiceHealthCheckLog
    {
        Id = Guid.Parse("08dce747-2f3b-497d-8af5-1e666071d05e"), 
        CreatedUtcDateTime = DateTime.UtcNow,
        HealthCheckType = "TimeToInteractive",
        CurrentValue = metrics["TimeToInteractive"].ToString(),
        TotalValue = ""
    },

    // JavaScript Execution Time
    new ServiceHealthCheckLog
    {
        Id = Guid.Parse("08dce747-2f3b-497d-8af5-1e666071d05e"), 
        CreatedUtcDateTime = DateTime.UtcNow,
        HealthCheckType = "JavaScriptExecutionTime",
        CurrentValue = metrics["JavaScriptExecutionTime"].ToString(),
        TotalValue = ""
    },

    // HTTP Request Time
    new ServiceHealthCheckLog
    {
        Id = Guid.Parse("08dce747-2f3b-497d-8af5-1e666071d05e"), 
        CreatedUtcDateTime = DateTime.UtcNow,
        HealthCheckType = "HTTPRequestTime",
        CurrentValue = metrics["HTTPRequestTime"].ToString(),
        TotalValue = ""
    }
};

                // Foreach loop to iterate through the array
                foreach (var serviceHealth in serviceHealthCheckLogs)
                {
                    // Calling the CallApi method in Utility
                    Utility.CallApi(serviceHealth).Wait();
                    
                }
            }

            // Placed after the finally so logging and posting finish before the verdict. If a
            // CallApi task faults, Wait throws AggregateException out of the finally and these
            // asserts never run.
            if (isExist)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        /// <summary>
        /// NUnit runs this after each test, failed ones included, so the browser is closed even
        /// when an assert or timeout ended the test.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
