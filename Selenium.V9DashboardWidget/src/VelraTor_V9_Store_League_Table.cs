/*
 * Checks a league table page through the same sign-in and wait sequence. NUnit opens the browser
 * in setup and closes it in teardown. The test signs in, waits for the dashboard address, then
 * calls DashBoardReady. That method loads the table page and waits twice for jQuery to report no
 * open requests. Whatever those waits produce, it reads page metrics, logs one result row, sends
 * five health-check entries under one Id and then passes or fails the test.
 */
using System;
using System.Linq;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Helper;

namespace Selenium.V9DashboardWidget
{
    /// <summary>
    /// Setup, test and teardown of one instance share the helper and driver fields declared below.
    /// </summary>
    public class VelraTor_V9_Store_League_Table
    {
        /// <summary>
        /// Used once per run to store the result row built in DashBoardReady.
        /// </summary>
        PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Holds the driver from the helper; DashBoardReady reuses it with the session signed in by
        /// the test.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// Starts the browser in setup, supplies the driver and metrics, and closes the browser in
        /// teardown.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        public VelraTor_V9_Store_League_Table()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// Runs before every test so each run begins with its own browser.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }
        [Test]
        public void CorrectLoginCredential()
        {
            String url = "https://v9.portal.example";

            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl((url));
            // A title without "V9" fails the test before the login form is touched.
            Assert.True(_webDriver.Title.Contains("V9"));
            //login
            _webDriver.FindElement(By.Id("username")).SendKeys("monitor.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            // Submitting through the login button element posts its enclosing form.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Loop until URL is found or max time reached
            bool isDashboardReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                .Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            // Until either returns true or throws WebDriverTimeoutException after 60 seconds. That
            // exception is not handled in this method, so the table page is never opened after a
            // timeout.
            if (isDashboardReady)
            {
                DashBoardReady();
            }


        }

        /// <summary>
        /// Called only from the test after sign-in, since the table page needs the signed-in
        /// session.
        /// </summary>
        public void DashBoardReady()
        {
            String url = "https://v9.portal.example/v9/Apps/FootfallReporting/StoreLeagueTable?dashboardId=10198t";
            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl((url));


            // The clock starts after the navigation call returns. Duration covers only the wait
            // for background requests.
            DateTime startTime = DateTime.Now;
            // Set to true only after both waits succeed. It becomes TestResult and chooses between
            // Assert.Pass and Assert.Fail.
            Boolean isStateValid = false;

            try
            {
                // Re-evaluates the script until it returns true or 60 seconds pass. The script
                // compares jQuery's count of active ajax requests with zero.
                bool ajaxIsComplete = (new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)))
                .Until(driver =>
                {
                    var script = "return jQuery.active == 0";
                    bool result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

                    try
                    {
                        return result;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }

                });
                if (ajaxIsComplete)
                {
                    try
                    {
                        // Repeats the same zero-request check with a 30 second limit. Its timeout
                        // is caught just below, so the run is logged as failed and not aborted.
                        var waitParameterTable = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        waitParameterTable.Until(driver =>
                        {
                            var script = "return jQuery.active == 0";
                            bool result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

                            try
                            {
                                return result;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }

                        });
                        Console.WriteLine("Page Ready");
                        isStateValid = true;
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
                // Catches a timeout of the first wait and leaves isStateValid false. Other
                // exception types are not caught and still reach the finally block.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {


                // Elapsed time runs from startTime to this point in the finally block, so it
                // includes any time spent in a timed-out wait.
                TimeSpan elapsedTime = DateTime.Now - startTime;
                string formattedTime = string.Format("{0:0.00}", elapsedTime.TotalSeconds);


                // Metrics come from the helper for the page now loaded and are also kept on the
                // helper.
                var PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = PerformanceMetrics;


                // Duration is rounded to two places, for example 12.346 s becomes 12.35. Only
                // three of the metrics go into this row.
                var newItem = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "[VelraTor] V9 Store League Table",
                    MethodName = url,
                    TestResult = isStateValid,
                    Duration = Math.Round(elapsedTime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = PerformanceMetrics["LoadTime"],
                    TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 Store League Table"
                };

                // Writes the row built above through the result log.
                pageTestResultLog.CreateLog(newItem);

                // One entry per metric, all with the same Id. CurrentValue holds the metric as
                // text and TotalValue is an empty string.
                var testLogs = new[]
                {
                    new Selenium.Databases.PageTest.ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcfc98-2c4f-4912-80e9-f22fe0251559"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue = PerformanceMetrics["LoadTime"].ToString(),
                        TotalValue = ""
                    },
                    new Selenium.Databases.PageTest.ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcfc98-2c4f-4912-80e9-f22fe0251559"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = PerformanceMetrics["TotalTransferredKB"].ToString(),
                        TotalValue = ""
                    },
                    new Selenium.Databases.PageTest.ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcfc98-2c4f-4912-80e9-f22fe0251559"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = PerformanceMetrics["TotalResourcesKB"].ToString(),
                        TotalValue = ""
                    },
                    new Selenium.Databases.PageTest.ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcfc98-2c4f-4912-80e9-f22fe0251559"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = PerformanceMetrics["DOMContentLoadedTime"].ToString(),
                        TotalValue = ""
                    },
                    new Selenium.Databases.PageTest.ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcfc98-2c4f-4912-80e9-f22fe0251559"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = PerformanceMetrics["TotalRequests"].ToString(),
                        TotalValue = ""
                    }
                };

                foreach (var log in testLogs)
                {
                    // Each call is awaited with Wait before the next starts. An exception from one
                    // call propagates out of finally, so later entries and the assertion are
                    // skipped.
                    Utility.CallApi(log).Wait();
                }
            }




            // The verdict is decided only after logging, so both outcomes leave records.
            if (isStateValid)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
    }

        /// <summary>
        /// Runs after every test whatever its result, closing the browser through the helper.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
