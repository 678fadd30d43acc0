/*
 * Signs in through a browser and then times how long an import and export job list page takes
 * until jQuery has no AJAX requests pending, reported as an NUnit test. The browser helper is
 * started in setup, lends its driver to both navigations, supplies the performance metrics and is
 * closed in teardown. CorrectLoginCredential leads to DashBoardReady once sign-in reaches the
 * viewer path. DashBoardReady's finally block records a page result and five health-check entries
 * whether or not the page settled. Only after that does it pass or fail the test.
 */
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using SeleniumExtras.WaitHelpers;
using System;
using System.Collections.Generic;
using Selenium.Helper;
using Selenium.Controller;
using Selenium.Databases.PageTest;

namespace Selenium.V9DashboardWidget
{
    public class VelraTor_V9_Import_And_Export
    {
        /// <summary>
        /// Assigned in the constructor and written to only once, in DashBoardReady's finally block.
        /// </summary>
        private PageTestResultLog pageTestResultLog;

        public VelraTor_V9_Import_And_Export()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        private IWebDriver _webDriver;
        /// <summary>
        /// Owns the browser for this fixture. Every browser action here, from setup through metrics
        /// to teardown, goes through this one instance.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();

        /// <summary>
        /// Runs before the test so that a browser is ready when CorrectLoginCredential requests the
        /// driver.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// The test NUnit runs. DashBoardReady is a plain public method reached only from here,
        /// after sign-in.
        /// </summary>
        [Test]
        public void CorrectLoginCredential()
        {
            var URL = "https://v9.analytics.example";

            _webDriver = driverUtil.getDriverAndSetUrl(URL);


            _webDriver.Navigate().GoToUrl(URL);


            // Checks the sign-in page title before typing anything. A failed assertion throws and
            // ends the test.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("helpdesk.user@analytics.example");

            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");

            // Submit on this element posts the form it belongs to.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Waits up to 60 seconds for the address to contain the viewer path, matched
            // case-sensitively. Until returns only true; a timeout throws
            // WebDriverTimeoutException, which this method does not catch.
            bool res = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d =>
            {
                return d.Url.Contains("/v9/dashboard/Viewer");
            });

            if (res)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// The result is tracked in IsLoadSuccess, which turns true only if the 60-second poll and
        /// then the 30-second poll both succeed. Timeouts are caught and leave it false, and the
        /// finally block logs metrics before the verdict either way.
        /// </summary>
        public void DashBoardReady()
        {

            var URL = "https://v9.analytics.example/v9/ImportExport/JobList";

            System.Console.WriteLine(URL);

            // Gets the driver for the job list URL, replacing the reference from sign-in, before
            // navigating there.
            _webDriver = driverUtil.getDriverAndSetUrl(URL);

            _webDriver.Navigate().GoToUrl(URL);


            // Starting the clock after GoToUrl returns means the navigation itself is not part of
            // Duration.
            var timeNow = DateTime.Now;

            var IsLoadSuccess = false;

            try
            {

                // Up to 60 seconds of polling for jQuery.active to equal zero, meaning no AJAX
                // requests are outstanding. The result is cast straight to bool, so the page must
                // load jQuery.
                bool pageReadyResult = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
                {

                    var jsScript = "return jQuery.active == 0";

                    bool result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(jsScript);

                    try
                    {
                        return result;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                if (pageReadyResult)
                {

                    try
                    {

                        // After the first poll succeeds, the same check runs again for up to 30
                        // seconds. Its own catch keeps a timeout here from reaching the outer
                        // handler.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            bool res = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

                            try
                            {
                                return res;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });


                        System.Console.WriteLine("Page Ready");

                        // The only assignment of true, reached after both polls return.
                        IsLoadSuccess = true;

                    }
                    catch (WebDriverTimeoutException)
                    {
                        // A timeout of the 30-second poll is reported here and the result stays
                        // failed.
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
                // Catches a timeout of the first poll. Exceptions of other types still pass
                // through the finally block and then leave the method.
                System.Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Measured before metrics are collected. Example: 7.004 seconds is logged as 7.00
                // in Duration.
                var timeTaken = DateTime.Now - timeNow;

                string formattedTotalSeconds = timeTaken.TotalSeconds.ToString("0.00");


                // The five metrics read below must each be present and non-null. Otherwise the
                // lookup or ToString throws inside finally, stopping the logging and skipping the
                // assertion.
                Dictionary<string, object> performaceMetrics = driverUtil.GetPerformanceMetrics();


                driverUtil.PerformanceMetrics = performaceMetrics;


                // WidgetName differs from WebsiteName only in the case of one word, and MethodName
                // holds the URL.
                var pageTestResult = new
                {
                    DateTime = DateTime.Now,
                    Url = URL,
                    WebsiteName = "[VelraTor] V9 Import And Export",
                    MethodName = URL,
                    TestResult = IsLoadSuccess,
                    Duration = Math.Round(timeTaken.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = performaceMetrics["LoadTime"],
                    TotalTransferredKB = performaceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performaceMetrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 Import and Export"
                };



                // The page result is written before any health-check post, so it is kept even if a
                // post fails.
                pageTestResultLog.CreateLog(pageTestResult);


                // Five entries, one per metric, share the same Id and are distinguished by
                // HealthCheckType. Each entry reads its own UTC timestamp as it is built.
                ServiceHealthCheckLog[] logItems = new[]
                {
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcffd2-83ac-42ee-8ce7-46b7e36173fb"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue = performaceMetrics["LoadTime"].ToString(),
                        TotalValue = ""
                    },
                     new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcffd2-83ac-42ee-8ce7-46b7e36173fb"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = performaceMetrics["TotalTransferredKB"].ToString(),
                        TotalValue = ""
                    },
                     new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcffd2-83ac-42ee-8ce7-46b7e36173fb"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = performaceMetrics["TotalResourcesKB"].ToString(),
                        TotalValue = ""
                    },
                     new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcffd2-83ac-42ee-8ce7-46b7e36173fb"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = performaceMetrics["DOMContentLoadedTime"].ToString(),
                        TotalValue = ""
                    },
                     new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcffd2-83ac-42ee-8ce7-46b7e36173fb"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = performaceMetrics["TotalRequests"].ToString(),
                        TotalValue = ""
                    },

                };


                foreach (var logItem in logItems)
                {
                    // Each post finishes before the next begins. A post that throws ends the loop
                    // early and bypasses the assertion below.
                    Utility.CallApi(logItem).Wait();
                }
            }

            // Assert.Pass and Assert.Fail each throw to end the test, giving
            // CorrectLoginCredential its result.
            if (IsLoadSuccess)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        /// <summary>
        /// NUnit runs this after the test whether it passed, failed or threw, so the browser is
        /// closed every time.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
