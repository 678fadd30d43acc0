/*
 * Checks one report page in a browser. NUnit starts a browser before the test and closes it
 * afterwards. The test signs in through the login form, waits for the dashboard address, then
 * calls DashBoardReady. That method opens the report, waits until jQuery has no requests in
 * flight, and records a pass flag with the time the wait took. It then collects page metrics from
 * the shared helper, writes one result row and posts one health-check entry per listed metric, and
 * only after that gives the NUnit verdict.
 */
using System;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Helper;

namespace Selenium.V9DashboardWidget
{
    /// <summary>
    /// Each instance holds its own helper and result log, so browser state is shared only between
    /// this class's setup, test and teardown.
    /// </summary>
    public class VelraTor_V9_Store_Footfall_Report_Weekly_Custom
    {
        /// <summary>
        /// Created in the constructor and written to once per run, from the finally block of
        /// DashBoardReady.
        /// </summary>
        PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Reassigned from the helper before each navigation; the signed-in session from the test
        /// carries over into DashBoardReady through this field.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// Owns the browser's lifetime: Init_Browser in setup, Close in teardown, and
        /// GetPerformanceMetrics for the metrics read after the wait.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        public VelraTor_V9_Store_Footfall_Report_Weekly_Custom()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// NUnit calls this before each test, so every run starts in a new browser.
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
            // If the title lacks "V9", the test stops here before any credentials are typed.
            Assert.True(_webDriver.Title.Contains("V9"));
            //login
            _webDriver.FindElement(By.Id("username")).SendKeys("monitor.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            // Submit on this element sends the login form that contains it.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Loop until URL is found or max time reached
            bool isDashboardReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                .Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            // Until returns true only once the address matches. After 60 seconds it throws
            // WebDriverTimeoutException, which is not caught here, so the test ends with that
            // error and DashBoardReady does not run.
            if (isDashboardReady)
            {
                DashBoardReady();
            }


        }

        /// <summary>
        /// Not an NUnit test itself. It relies on the browser already being signed in by
        /// CorrectLoginCredential.
        /// </summary>
        public void DashBoardReady()
        {
            String url = "https://v9.portal.example/v9/report/viewer?reportid=20079i";
            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl((url));


            // The clock starts after the navigation call returns. Duration therefore covers only
            // the wait for background requests, not the initial page load.
            DateTime startTime = DateTime.Now;
            // Stays false unless both waits below finish. It feeds TestResult in the row and
            // decides the final verdict.
            Boolean isStateValid = false;

            try
            {
                // Polls for up to 60 seconds. jQuery.active counts open jQuery ajax requests, so
                // the condition holds only when that count is zero.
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
                        // A second check of the same condition, for up to 30 seconds. For example,
                        // if the first wait passes after 4 s and this one times out, Duration is
                        // about 34 s and TestResult is false.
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
                // Reached when the first 60 second wait times out; isStateValid stays false.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {


                // The finally block runs after success and after a timeout alike, so a timed-out
                // run still produces a row and health entries.
                TimeSpan elapsedTime = DateTime.Now - startTime;
                string formattedTime = string.Format("{0:0.00}", elapsedTime.TotalSeconds);


                // The metrics are read from the current browser session and stored back on the
                // helper.
                var PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = PerformanceMetrics;


                // This result row carries the health status and Duration rounded to two places,
                // for example 12.346 s becomes 12.35. Only three of the metrics go into it.
                var newItem = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "[VelraTor] V9 Store Footfall Report (Weekly) (Custom)",
                    MethodName = url,
                    TestResult = isStateValid,
                    Duration = Math.Round(elapsedTime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = PerformanceMetrics["LoadTime"],
                    TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 Store Footfall Report (Weekly) (Custom)"
                };

                pageTestResultLog.CreateLog(newItem);

                // Five entries share one Id. Each entry names a metric in HealthCheckType, puts
                // the metric's string form in CurrentValue and leaves TotalValue empty.
                var testLogs = new[]
                {
                    new Selenium.Databases.PageTest.ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcfd71-ee1e-4158-83d0-33d498a63c26"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue = PerformanceMetrics["LoadTime"].ToString(),
                        TotalValue = ""
                    },
                    new Selenium.Databases.PageTest.ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcfd71-ee1e-4158-83d0-33d498a63c26"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = PerformanceMetrics["TotalTransferredKB"].ToString(),
                        TotalValue = ""
                    },
                    new Selenium.Databases.PageTest.ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcfd71-ee1e-4158-83d0-33d498a63c26"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = PerformanceMetrics["TotalResourcesKB"].ToString(),
                        TotalValue = ""
                    },
                    new Selenium.Databases.PageTest.ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcfd71-ee1e-4158-83d0-33d498a63c26"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = PerformanceMetrics["DOMContentLoadedTime"].ToString(),
                        TotalValue = ""
                    },
                    new Selenium.Databases.PageTest.ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcfd71-ee1e-4158-83d0-33d498a63c26"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = PerformanceMetrics["TotalRequests"].ToString(),
                        TotalValue = ""
                    }
                };

                foreach (var log in testLogs)
                {
                    // Wait blocks on each call, so entries go out one at a time in array order. A
                    // failed call surfaces as an exception that leaves the finally block and skips
                    // the remaining entries and the verdict.
                    Utility.CallApi(log).Wait();
                }
            }




            // The verdict comes after all logging. Assert.Pass and Assert.Fail both end the test
            // by throwing NUnit's result exceptions.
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
        /// NUnit calls this after each test, including failed ones, so the browser is closed
        /// through the helper every time.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
