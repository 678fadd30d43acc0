/*
 * Runs an NUnit browser check that signs in to the portal, opens the group result set page, waits
 * for its jQuery requests to settle, and records how long that took. SetUp prepares the browser
 * through driverUtil before the test and TearDown closes it afterwards, while
 * CorrectLoginCredential signs in and then calls DashBoardReady on the same instance.
 * DashBoardReady times the waits and writes one page result record through pageTestResultLog. It
 * then posts five health check records, one per performance metric, and only after that passes or
 * fails the test.
 */
using System;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using NUnit.Framework;
using Selenium.Controller;
using Selenium.Helper;
using Selenium.Databases.PageTest;
using System.Collections.Generic;

namespace Selenium.V9DashboardWidget
{
    public class VelraTor_GroupResultSet
    {
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Null until a method assigns it from driverUtil; both CorrectLoginCredential and
        /// DashBoardReady reassign it before they use it.
        /// </summary>
        private IWebDriver? _webDriver;

        /// <summary>
        /// One SeleniumBase per fixture instance; SetUp, the driver lookups, the metric read and
        /// TearDown all go through it.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public VelraTor_GroupResultSet()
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
            // Arrange

            var url = "https://v9.portal.example";
            // Gets the driver from driverUtil for the sign-in address; the GoToUrl below then
            // loads that address before the title check.
            _webDriver = driverUtil.getDriverAndSetUrl(url);

            // Act
            _webDriver.Navigate().GoToUrl(url);

            // Assert
            Assert.True(_webDriver.Title.Contains("V9"));

            // action set username
            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@portal.example"); ;
            _webDriver.FindElement(By.Id("password")).SendKeys("PASSWORD_PLACEHOLDER");
            // Submit sends the form holding the username and password fields filled in just above.
            _webDriver.FindElement(By.Id("kc-login")).Submit();


            // Sign-in counts as complete once the address contains the dashboard viewer path;
            // Until polls for up to 60 seconds and throws WebDriverTimeoutException otherwise,
            // which ends the test before DashBoardReady runs.
            var result = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
            .Until(d => d.Url.Contains("/v9/dashboard/Viewer"));
            if (result)
            {
                DashBoardReady();
            }

        }

        /// <summary>
        /// Timing starts only after GoToUrl returns, so Duration measures just the
        /// background-request waits and excludes the initial page request.
        /// </summary>
        public void DashBoardReady()
        {
            var Url = "https://v9.portal.example/v9/Apps/FootFallData/GroupResultSet";

            Console.WriteLine(Url);
            _webDriver = driverUtil.getDriverAndSetUrl(Url);

            // Act
            _webDriver.Navigate().GoToUrl(Url);

            var startTime = DateTime.Now;
            bool isSuccess = false;
            try
            {

                // jQuery.active counts the page's unfinished jQuery ajax requests, so this
                // condition holds once none are in flight; it is polled for up to 60 seconds, and
                // a timeout goes to the outer catch.
                var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                bool isPageLoaded = wait.Until(driver =>
                {
                    string script = "return jQuery.active == 0";
                    bool pageLoaded = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

                    try
                    {
                        return pageLoaded;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                if (isPageLoaded)
                {
                    try
                    {
                        // A second idle check with a 30 second limit: it returns at once if the
                        // page is still idle, or waits for requests started since the first check;
                        // its timeout is caught just below and leaves isSuccess false.
                        var wait2 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait2.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            bool pageLoaded = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

                            try
                            {
                                return pageLoaded;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        // isSuccess becomes true only after both waits have returned; every other
                        // path leaves it false.
                        isSuccess = true;
                    }
                    catch (WebDriverTimeoutException ex)
                    {
                        Console.WriteLine("Element not found");
                    }
                }
                else
                {
                    Console.WriteLine("Page Not Ready");
                }

            }
            catch (WebDriverTimeoutException ex)
            {
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                //result
                var endTime = DateTime.Now;
                var loadtime = endTime - startTime;
                var loadtimeString = $"{loadtime.TotalSeconds:0.00}";
                // Metrics are read after the waits end, whether they succeeded or timed out, and
                // stored on driverUtil; the record and the health check list below both index this
                // stored result.
                driverUtil.PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                // Duration covers only the two waits; for example 2.1 seconds in the first wait
                // plus 0.347 in the second gives 2.447, stored as 2.45.
                var myData = new
                {
                    DateTime = DateTime.Now,
                    Url = Url,
                    WebsiteName = "[VelraTor] V9 Apps Group Result Set",
                    MethodName = Url,
                    TestResult = isSuccess,
                    Duration = Math.Round(loadtime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = driverUtil.PerformanceMetrics["LoadTime"],
                    TotalTransferredKB = driverUtil.PerformanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = driverUtil.PerformanceMetrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 Apps Group Result Set"
                };

                // Written in finally, so a page that timed out still gets a record, with
                // TestResult false.
                pageTestResultLog.CreateLog(myData);

                // Five records, one per metric key; each has the same Id, names its metric in
                // HealthCheckType, takes CurrentValue from that metric's ToString and leaves
                // TotalValue empty.
                List<ServiceHealthCheckLog> healthCheckLogs = new List<ServiceHealthCheckLog>
                {
                    new ServiceHealthCheckLog
                    {
                        Id = new Guid("08ddda24-5af1-443b-8b9b-7230f1c9af1e"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue = driverUtil.PerformanceMetrics["LoadTime"].ToString(),
                        TotalValue = "",
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = new Guid("08ddda24-5af1-443b-8b9b-7230f1c9af1e"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = driverUtil.PerformanceMetrics["TotalTransferredKB"].ToString(),
                        TotalValue = "",
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = new Guid("08ddda24-5af1-443b-8b9b-7230f1c9af1e"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = driverUtil.PerformanceMetrics["TotalResourcesKB"].ToString(),
                        TotalValue = "",
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = new Guid("08ddda24-5af1-443b-8b9b-7230f1c9af1e"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = driverUtil.PerformanceMetrics["DOMContentLoadedTime"].ToString(),
                        TotalValue = "",
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = new Guid("08ddda24-5af1-443b-8b9b-7230f1c9af1e"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = driverUtil.PerformanceMetrics["TotalRequests"].ToString(),
                        TotalValue = "",
                    }
                };

                // Sends the records one at a time and blocks on each call before starting the
                // next; an exception from a call leaves the finally block, and the assertion below
                // is then not reached.
                foreach(var log in healthCheckLogs)
                {
                    Utility.CallApi(log).Wait();
                }
            }

            // The assertion comes after finally, so the log and health checks are already sent
            // when Assert.Pass or Assert.Fail ends the test by throwing.
            if (isSuccess)
                Assert.Pass();
            else
                Assert.Fail();

        }
        /// <summary>
        /// Runs after the test, including one that threw, and closes the browser prepared in SetUp.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
