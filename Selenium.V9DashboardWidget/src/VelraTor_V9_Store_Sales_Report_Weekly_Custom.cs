/*
 * Signs into the V9 portal, opens one custom weekly store sales report and times how long its
 * jQuery requests take to drain. NUnit runs start_Browser before the test and close_Browser after
 * it. The test calls DashBoardReady only once login has redirected to the dashboard viewer.
 * DashBoardReady's finally block collects browser metrics from driverUtil, writes a result record
 * and posts health-check entries, and only then does the Pass or Fail assertion run. The driver,
 * driverUtil and the result log are instance fields that all these steps share.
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
    /// <summary>
    /// Fixture for the custom weekly store sales report; it logs three metrics and posts five to
    /// the health-check service.
    /// </summary>
    public class VelraTor_V9_Store_Sales_Report_Weekly_Custom
    {
        /// <summary>
        /// Set in the constructor and used once per run, in DashBoardReady's finally block, to
        /// write the result record.
        /// </summary>
        PageTestResultLog pageTestResultLog;
        IWebDriver _webDriver;
        /// <summary>
        /// Owns the browser: SetUp initialises it, each navigation takes _webDriver from it, it
        /// supplies the metrics, and TearDown closes it.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        public VelraTor_V9_Store_Sales_Report_Weekly_Custom()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// Init_Browser has to run before any getDriverAndSetUrl call, and NUnit runs this before
        /// each test.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        [Test]
        public void CorrectLoginCredential()
        {
            string baseUrl = "https://v9.portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(baseUrl);
            _webDriver.Navigate().GoToUrl(baseUrl);
            // If the landing page title lacks "V9", the assertion fails the test before any
            // credentials are typed.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("tester@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            var wait = new OpenQA.Selenium.Support.UI.WebDriverWait(_webDriver, System.TimeSpan.FromSeconds(60));
            // Until returns only when the lambda yields true and throws WebDriverTimeoutException
            // after 60 seconds, so on a timeout the exception leaves this method, DashBoardReady
            // never runs and no log is written.
            var success = wait.Until((driver) =>
            {
                return driver.Url.Contains("/v9/dashboard/Viewer");
            });


            if (success)
            {
                DashBoardReady();
            }

        }

        public void DashBoardReady()
        {



            // A different reportid from the plain weekly report; the page name and health-check Id
            // below belong to this one.
            string pageurl = "https://v9.portal.example/v9/report/viewer?reportid=20113i";
            Console.WriteLine(pageurl);
            // _webDriver is taken again from driverUtil for the report URL before navigating.
            _webDriver = driverUtil.getDriverAndSetUrl(pageurl);
            _webDriver.Navigate().GoToUrl(pageurl);
            // Timing starts once GoToUrl has returned, so Duration counts only the jQuery waits
            // and not the navigation.
            DateTime StartTime = DateTime.Now;

            // Becomes true only after both waits succeed. It is logged as TestResult and decides
            // the final Pass or Fail.
            var isExist = false;

            try
            {
                // PageReady is true whenever Until returns. A 60-second timeout throws instead and
                // is handled by the outer catch, which skips the second wait.
                var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                bool PageReady = wait.Until(driver => {
                    string script = $"return jQuery.active == 0";
                    // The cast throws if jQuery is missing or the script returns a non-bool, and
                    // the NoSuchElementException catch does not handle that.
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
                        // A fresh 30-second wait confirms jQuery is still idle after the first
                        // check passed.
                        var secondWait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));

                        // If this wait times out, the inner catch handles it and isExist stays
                        // false, but the finally block still logs and posts.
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
                // Handles only the first wait's timeout. Other exceptions, such as a failed bool
                // cast, still pass through finally and then leave the method.
                Console.WriteLine("Element not found or a timeout occurred");
            }

            finally
            {
                // Example: an elapsed time of 62.347 seconds is logged as a Duration of 62.35
                // after Math.Round. If both waits time out, the elapsed time is about 90 seconds.
                var ExecutionTime = DateTime.Now - StartTime;
                var executionTimeFormatted = string.Format("{0:0.00}", ExecutionTime.TotalSeconds);
                // Metrics are taken after both waits finish or time out, and the five keys used
                // below must exist or the indexer throws.
                Dictionary<string, object> metrics = driverUtil.GetPerformanceMetrics();
                // The metrics dictionary is also stored on driverUtil, so they share the same
                // dictionary.
                driverUtil.PerformanceMetrics = metrics;

                // This record holds only three of the metrics, while the health-check array below
                // posts five.
                var log = new
                {
                    DateTime = DateTime.Now,
                    Url = pageurl,
                    WebsiteName = "[VelraTor] V9 Store Sales Report (Weekly) (Custom)",
                    MethodName = pageurl,
                    TestResult = isExist,
                    Duration = Math.Round(ExecutionTime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 Store Sales Report (Weekly) (Custom)"
                };
                // The record is written before any health-check post, so it is kept even if a
                // later CallApi throws.
                pageTestResultLog.CreateLog(log);
                // Five entries share this page's Id, the same metric set as the support chat page,
                // posted one after another.
                var serviceHealthCheckLogs = new ServiceHealthCheckLog[]
{
    // Load Time
    new ServiceHealthCheckLog
    {
        // All five entries use this one Id and each gets its own UtcNow timestamp. TotalValue is
        // left empty.
        Id = Guid.Parse("08dcfd6e-021a-4bd0-8086-27ffe26a734a"),
        CreatedUtcDateTime = DateTime.UtcNow,
        HealthCheckType = "LoadTime",
        CurrentValue = metrics["LoadTime"].ToString(),
        TotalValue = ""
    },

    // Total Transferred KB
    new ServiceHealthCheckLog
    {
        Id = Guid.Parse("08dcfd6e-021a-4bd0-8086-27ffe26a734a"),
        CreatedUtcDateTime = DateTime.UtcNow,
        HealthCheckType = "TotalTransferredKB",
        CurrentValue = metrics["TotalTransferredKB"].ToString(),
        TotalValue = ""
    },

    // Total Resources KB
    new ServiceHealthCheckLog
    {
        Id = Guid.Parse("08dcfd6e-021a-4bd0-8086-27ffe26a734a"),
        CreatedUtcDateTime = DateTime.UtcNow,
        HealthCheckType = "TotalResourcesKB",
        CurrentValue = metrics["TotalResourcesKB"].ToString(),
        TotalValue = ""
    },

    // DOM Content Loaded Time
    new ServiceHealthCheckLog
    {
        Id = Guid.Parse("08dcfd6e-021a-4bd0-8086-27ffe26a734a"),
        CreatedUtcDateTime = DateTime.UtcNow,
        HealthCheckType = "DOMContentLoadedTime",
        CurrentValue = metrics["DOMContentLoadedTime"].ToString(),
        TotalValue = ""
    },

    // Total Requests
    new ServiceHealthCheckLog
    {
        Id = Guid.Parse("08dcfd6e-021a-4bd0-8086-27ffe26a734a"),
        CreatedUtcDateTime = DateTime.UtcNow,
        HealthCheckType = "TotalRequests",
        CurrentValue = metrics["TotalRequests"].ToString(),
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

            // This runs only if the finally block finished without throwing. Assert.Pass and
            // Assert.Fail both end the test by throwing NUnit's result exceptions.
            if (isExist)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        [TearDown]
        public void close_Browser()
        {
            // NUnit runs TearDown after each test, including one that failed or ended through
            // Assert.Pass, so the browser is closed either way.
            driverUtil.Close();
        }
    }
}
