/*
 * After login, times how long the analytical workspace dashboard with id 20676 takes to stop
 * making jQuery AJAX requests. The result is reported in two ways: a page-test log entry, and five
 * health-check records sent one at a time through Utility.CallApi. NUnit opens the browser via
 * start_Browser before the test and closes it via close_Browser afterwards. CorrectLoginCredential
 * must log in first, because DashBoardReady is called only from there, against the same driverUtil
 * session. The test ends inside DashBoardReady with Assert.Pass or Assert.Fail, depending on
 * isDashboardReady.
 */
using OpenQA.Selenium;
using NUnit.Framework;
using Selenium.Controller;
using Selenium.Helper;
using OpenQA.Selenium.Support.UI;
using System;
using Selenium.Databases.PageTest;

namespace Selenium.V9DashboardWidget
{
    public class VelraTor_V9_Analytical_Workspace_Demo_Test
    {
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// Shared browser helper. setup opens it and teardown closes it, so DashBoardReady runs on
        /// the session that the login left signed in.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();

        public VelraTor_V9_Analytical_Workspace_Demo_Test()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        [Test]
        public void CorrectLoginCredential()
        {
            var urlTest= "https://v9.example";
            _webDriver = driverUtil.getDriverAndSetUrl(urlTest);
            _webDriver.Navigate().GoToUrl(urlTest);
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("dashboard.monitor@v9.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Waits up to 60 s until the document reports complete and the kc-login button is
            // gone, which means the login form was left. On timeout the exception ends the test
            // before the dashboard step.
            bool pageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (pageReady)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// The finally block always writes the log entry and posts the health checks. Only
        /// TestResult reflects whether the jQuery wait succeeded.
        /// </summary>
        public void DashBoardReady()
        {
            string dashboardurl = "https://v9.example/v9/AnalyticWorkspace/DashboardViewer?dashboardId=20676";
            Console.WriteLine(dashboardurl);
            // The dashboard URL is loaded in the driver returned here, which is why the earlier
            // login must happen in the same session.
            _webDriver = driverUtil.getDriverAndSetUrl(dashboardurl);
            _webDriver.Navigate().GoToUrl(dashboardurl);
            // Set after navigation, so the measured Duration covers only the AJAX-idle waits, not
            // the page load itself.
            var startTime = DateTime.Now;
            bool isDashboardReady = false;

            try
            {
                var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                // Polls jQuery.active == 0 for up to 60 s. A timeout falls through to the outer
                // catch with isDashboardReady still false.
                bool isJqueryReady = wait.Until(driver =>
                {
                    string javascript = "return jQuery.active == 0";
                    bool jQueryActive = (bool)((IJavaScriptExecutor)driver).ExecuteScript(javascript);
                    try
                    {
                        return jQueryActive;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                if (isJqueryReady)
                {
                    try
                    {
                        var wait1 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        // Repeats the idle check with a 30 s limit. Only when it returns is
                        // isDashboardReady set to true; a timeout here is absorbed by the inner
                        // catch.
                        bool isdashboardReady = wait1.Until(driver =>
                        {
                            string javascript = "return jQuery.active == 0";
                            bool isReady = (bool)((IJavaScriptExecutor)driver).ExecuteScript(javascript);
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
                        isDashboardReady = true;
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
                // Only WebDriverTimeoutException is caught. Any other exception still runs
                // finally, then leaves the method without reaching the asserts.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                var endTime = DateTime.Now;
                var loadtimeCalculate = endTime - startTime;
                string loadtime = String.Format("{0:0.00}", loadtimeCalculate.TotalSeconds);

                // Read once and reused by both the log entry and the health checks, so both report
                // the same numbers.
                var elapsedTime = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = elapsedTime;

                // Example: a wait of 8.456 s is stored as Duration 8.46. DateTime uses local time,
                // while the health checks below use UTC.
                var testlogentry = new
                {
                    DateTime = DateTime.Now,
                    Url = dashboardurl,
                    WebsiteName = "[VelraTor] V9 Analytical Workspace Demo Test",
                    MethodName = dashboardurl,
                    TestResult = isDashboardReady,
                    Duration = Math.Round(loadtimeCalculate.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = elapsedTime["LoadTime"],
                    TotalTransferredKB = elapsedTime["TotalTransferredKB"],
                    TotalResourcesKB = elapsedTime["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 Analytical Workspace Demo Test"
                };

                pageTestResultLog.CreateLog(testlogentry);


                // One record per metric, and all five share the same Id. HealthCheckType is the
                // metric key whose value is sent as text in CurrentValue, and TotalValue is left
                // empty. CreatedUtcDateTime is read as each record is built.
                ServiceHealthCheckLog[] healthcheckList = new ServiceHealthCheckLog[] {
                   new ServiceHealthCheckLog
                {
                    Id = Guid.Parse("08dcff0e-ed27-4dba-8edf-f791595096f3"),
                    CreatedUtcDateTime = DateTime.UtcNow,
                    HealthCheckType = "LoadTime",
                    CurrentValue = elapsedTime["LoadTime"].ToString(),
                    TotalValue =  ""
                },
                new ServiceHealthCheckLog
                {
                    Id = Guid.Parse("08dcff0e-ed27-4dba-8edf-f791595096f3"),
                    CreatedUtcDateTime = DateTime.UtcNow,
                    HealthCheckType = "TotalTransferredKB",
                    CurrentValue = elapsedTime["TotalTransferredKB"].ToString(),
                    TotalValue =  ""
                },
                new ServiceHealthCheckLog
                {
                    Id = Guid.Parse("08dcff0e-ed27-4dba-8edf-f791595096f3"),
                    CreatedUtcDateTime = DateTime.UtcNow,
                    HealthCheckType = "TotalResourcesKB",
                    CurrentValue = elapsedTime["TotalResourcesKB"].ToString(),
                    TotalValue =  ""
                },
                new ServiceHealthCheckLog
                {
                    Id = Guid.Parse("08dcff0e-ed27-4dba-8edf-f791595096f3"),
                    CreatedUtcDateTime = DateTime.UtcNow,
                    HealthCheckType = "DOMContentLoadedTime",
                    CurrentValue = elapsedTime["DOMContentLoadedTime"].ToString(),
                    TotalValue =  ""
                },
                new ServiceHealthCheckLog
                {
                    Id = Guid.Parse("08dcff0e-ed27-4dba-8edf-f791595096f3"),
                    CreatedUtcDateTime = DateTime.UtcNow,
                    HealthCheckType = "TotalRequests",
                    CurrentValue = elapsedTime["TotalRequests"].ToString(),
                    TotalValue =  ""
                },
                 };

                // Each call is awaited with Wait before the next starts, so records are sent in
                // array order. A failed call surfaces as an AggregateException, which skips the
                // rest of the records and the asserts.
                foreach (var healthCheckLog in healthcheckList)
                {
                    Utility.CallApi(healthCheckLog).Wait();
                }
            }

            // Assert.Pass and Assert.Fail both throw, so this block ends the test. The outcome
            // depends only on isDashboardReady.
            if (isDashboardReady)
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
            driverUtil.Close();
        }
    }
}
