/*
 * Measures a store performance page and records a wider set of metrics than the other page checks.
 * NUnit starts the browser in setup; the test signs in, waits for the dashboard address and then
 * calls DashBoardReady. That method loads the page and waits until jQuery reports no open
 * requests, once for up to 60 seconds and once more for up to 30. It times only those waits. It
 * then writes a result row holding all ten metrics and posts ten health-check entries under one
 * Id. The pass or fail verdict comes last, and teardown closes the browser.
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
    /// Setup, the test and teardown share this instance's helper and driver, so the sign-in carries
    /// over to the later page load.
    /// </summary>
    public class VelraTor_V9_Store_Performance_Dashboard_Footfall
    {
        /// <summary>
        /// Built in the constructor and used once per run to write the result row.
        /// </summary>
        PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Replaced from the helper each time a page is opened. DashBoardReady depends on it still
        /// holding the signed-in session.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// Browser helper: Init_Browser in setup, the driver for each page, the metrics after the
        /// waits, and Close in teardown.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        public VelraTor_V9_Store_Performance_Dashboard_Footfall()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// NUnit calls this before each test, giving each run its own browser.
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
            // The test stops here if the title does not contain "V9", so the credential fields are
            // never filled in on a wrong page.
            Assert.True(_webDriver.Title.Contains("V9"));
            //login
            _webDriver.FindElement(By.Id("username")).SendKeys("monitor.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            // Submit on the login button sends the form that contains it.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Loop until URL is found or max time reached
            bool isDashboardReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                .Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            // Until returns true once the address contains the dashboard path. On a 60 second
            // timeout it throws WebDriverTimeoutException, which ends the test before the
            // performance page is loaded.
            if (isDashboardReady)
            {
                DashBoardReady();
            }


        }

        /// <summary>
        /// Called only from the test after sign-in. It reuses the signed-in browser to load the
        /// performance page, then logs and judges the run.
        /// </summary>
        public void DashBoardReady()
        {
            String url = "https://v9.portal.example/v9/Apps/FootfallReporting/StorePerformance_Footfall?DashboardId=10201t";
            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl((url));


            // The clock starts after the navigation call returns. Duration covers only the wait
            // for background requests, not the first page load.
            DateTime startTime = DateTime.Now;
            // Becomes true only after both waits complete. It is written into TestResult and
            // decides whether the test passes or fails.
            Boolean isStateValid = false;

            try
            {
                // Polls until jQuery.active, jQuery's count of open ajax requests, is zero, for at
                // most 60 seconds. A timeout throws WebDriverTimeoutException, which is caught by
                // the outer handler.
                bool ajaxIsComplete = (new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)))
                .Until(driver =>
                {
                    var script = "return jQuery.active == 0";
                    // ExecuteScript returns the script result as an object, so it is cast to bool
                    // here.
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
                        // Runs the same zero-request check again with a 30 second limit. A timeout
                        // here is caught by the inner handler, which keeps isStateValid false
                        // without skipping the logging.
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
                        // Reached only when both waits returned without a timeout.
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
                // Handles a timeout of the first wait. For example, a page that keeps a request
                // open for the whole 60 seconds is logged with Duration near 60 and TestResult
                // false.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {


                // Computed in finally so a row is written whether the waits passed or timed out.
                TimeSpan elapsedTime = DateTime.Now - startTime;
                string formattedTime = string.Format("{0:0.00}", elapsedTime.TotalSeconds);


                // Metrics are read from the loaded page through the helper and stored on it again.
                var PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = PerformanceMetrics;


                // Unlike the sibling checks, this row carries all ten metrics. Duration is
                // rounded to two places, for example 12.346 s becomes 12.35.
                var newItem = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "[VelraTor] V9 Store Performance Dashboard (Footfall)",
                    MethodName = url,
                    TestResult = isStateValid,
                    Duration = Math.Round(elapsedTime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = PerformanceMetrics["LoadTime"],
                    TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"],
                    DOMContentLoadedTime = PerformanceMetrics["DOMContentLoadedTime"],
                    TotalRequests = PerformanceMetrics["TotalRequests"],
                    FirstContentfulPaint = PerformanceMetrics["FirstContentfulPaint"],
                    LargestContentfulPaint = PerformanceMetrics["LargestContentfulPaint"],
                    TimeToInteractive = PerformanceMetrics["TimeToInteractive"],
                    JavaScriptExecutionTime = PerformanceMetrics["JavaScriptExecutionTime"],
                    HTTPRequestTime = PerformanceMetrics["HTTPRequestTime"],
                    WidgetName = "[VelraTor] V9 Store Performance Dashboard (Footfall)"
                };

                // Stores the ten-metric row through the result log.
                pageTestResultLog.CreateLog(newItem);

                // Ten entries, one for each metric in the row, all carrying the same Id.
                // HealthCheckType names the metric, CurrentValue is its text form and TotalValue
                // is empty.
                var testLogs = new[]
                {
                    new Selenium.Databases.PageTest.ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcfc9d-0fca-49e0-8f54-65e7257b037e"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue = PerformanceMetrics["LoadTime"].ToString(),
                        TotalValue = ""
                    },
                    new Selenium.Databases.PageTest.ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcfc9d-0fca-49e0-8f54-65e7257b037e"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = PerformanceMetrics["TotalTransferredKB"].ToString(),
                        TotalValue = ""
                    },
                    new Selenium.Databases.PageTest.ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcfc9d-0fca-49e0-8f54-65e7257b037e"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = PerformanceMetrics["TotalResourcesKB"].ToString(),
                        TotalValue = ""
                    },
                    new Selenium.Databases.PageTest.ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcfc9d-0fca-49e0-8f54-65e7257b037e"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = PerformanceMetrics["DOMContentLoadedTime"].ToString(),
                        TotalValue = ""
                    },
                    new Selenium.Databases.PageTest.ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcfc9d-0fca-49e0-8f54-65e7257b037e"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = PerformanceMetrics["TotalRequests"].ToString(),
                        TotalValue = ""
                    },
                    new Selenium.Databases.PageTest.ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcfc9d-0fca-49e0-8f54-65e7257b037e"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "FirstContentfulPaint",
                        CurrentValue = PerformanceMetrics["FirstContentfulPaint"].ToString(),
                        TotalValue = ""
                    },
                    new Selenium.Databases.PageTest.ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcfc9d-0fca-49e0-8f54-65e7257b037e"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LargestContentfulPaint",
                        CurrentValue = PerformanceMetrics["LargestContentfulPaint"].ToString(),
                        TotalValue = ""
                    },
                    new Selenium.Databases.PageTest.ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcfc9d-0fca-49e0-8f54-65e7257b037e"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TimeToInteractive",
                        CurrentValue = PerformanceMetrics["TimeToInteractive"].ToString(),
                        TotalValue = ""
                    },
                    new Selenium.Databases.PageTest.ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcfc9d-0fca-49e0-8f54-65e7257b037e"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "JavaScriptExecutionTime",
                        CurrentValue = PerformanceMetrics["JavaScriptExecutionTime"].ToString(),
                        TotalValue = ""
                    },
                    new Selenium.Databases.PageTest.ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcfc9d-0fca-49e0-8f54-65e7257b037e"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "HTTPRequestTime",
                        CurrentValue = PerformanceMetrics["HTTPRequestTime"].ToString(),
                        TotalValue = ""
                    }
                };

                foreach (var log in testLogs)
                {
                    // Each call is finished with Wait before the next begins, so the ten entries
                    // are sent in array order. If a call fails, its exception leaves finally and
                    // the remaining entries and the verdict are skipped.
                    Utility.CallApi(log).Wait();
                }
            }




            // The verdict follows the logging. Assert.Pass and Assert.Fail both end the test by
            // throwing NUnit's result exceptions.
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
        /// NUnit runs this after each test, including failed ones, so the helper closes the browser
        /// every time.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
