/*
 * Runs one report viewer page as an NUnit browser check: it logs in, opens the report, waits for
 * jQuery requests to settle, then records timing and page metrics. NUnit calls start_Browser
 * before the test and close_Browser after it, so the browser held by driverUtil lives only for
 * that span. CorrectLoginCredential signs in and, once the dashboard URL appears, hands off to
 * DashBoardReady, which reuses the same driverUtil and _webDriver fields. DashBoardReady writes a
 * result log and posts five metric entries inside a finally block, so a wait timeout does not skip
 * them. Only after that does it decide whether the test passes or fails.
 */
using System;
using System.Collections.Generic;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;

using Selenium.Databases.PageTest;
using Selenium.Controller;
using Selenium.Helper;

namespace Selenium.V9DashboardWidget {

    public class VelraTor_V9_Regional_Sales_Report_Daily_Custom {
        /// <summary>
        /// Created in the constructor and used only by DashBoardReady to store the page result.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Holds the browser session: started in start_Browser, closed in close_Browser, and asked
        /// for both the driver and the performance metrics.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();
        /// <summary>
        /// Assigned by getDriverAndSetUrl in the login test and again in DashBoardReady; null until
        /// the test runs.
        /// </summary>
        private IWebDriver _webDriver;

        public VelraTor_V9_Regional_Sales_Report_Daily_Custom() {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// Runs before each test, so the browser exists before CorrectLoginCredential asks
        /// driverUtil for a driver.
        /// </summary>
        [SetUp]
        public void start_Browser() {
            driverUtil.Init_Browser();
        }

        [Test]
        public void CorrectLoginCredential() {
            string pageUrl = "https://v9.reports.example";
            _webDriver = driverUtil.getDriverAndSetUrl(pageUrl);
            _webDriver.Navigate().GoToUrl(pageUrl);
            // Fails the test at once if the landing page title lacks "V9", before any credentials
            // are typed.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("tester@reports.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            // Submit sends the form that holds the kc-login element; the wait below detects the
            // redirect that follows.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Until returns only once the URL contains the viewer path; after 60 seconds it throws
            // WebDriverTimeoutException, which is not caught here, so the test fails without
            // calling DashBoardReady.
            bool IsReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            if (IsReady) {
                // DashBoardReady ends with Assert.Pass or Assert.Fail, so its result becomes this
                // test's outcome.
                DashBoardReady();
            }
        }

        /// <summary>
        /// Not a test on its own; it is called only from CorrectLoginCredential after the dashboard
        /// URL has appeared.
        /// </summary>
        public void DashBoardReady() {
            string pageUrl = "https://v9.reports.example/v9/report/viewer?reportid=20207i";

            //load test
            Console.WriteLine(pageUrl);
            _webDriver = driverUtil.getDriverAndSetUrl(pageUrl);
            _webDriver.Navigate().GoToUrl(pageUrl);
            // The clock starts after GoToUrl returns, so the time spent in GoToUrl is not counted
            // in Duration.
            DateTime tStartTime = DateTime.Now;

            // Stays false unless both waits below finish; any timeout leaves it false and leads to
            // Assert.Fail.
            bool IsLoadTimeOk = false;
            try {
                //Wait untill Ajax event finish - handle the element not visible, presence workaround
                bool isAjaxFinished = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver => {
                    // jQuery.active counts jQuery AJAX requests still in flight; the wait polls
                    // this script until it reports zero or 60 seconds pass.
                    String script = "return jQuery.active == 0";
                    // The script result is cast to bool, and WebDriverWait keeps polling while the
                    // lambda returns false.
                    var result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

                    try {
                        return result;
                    } catch (NoSuchElementException) {
                        return false;
                    }
                });

                if (isAjaxFinished) {
                    try {
                        //Custom wait until custom condition have finish
                        WebDriverWait waitPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        // Repeats the same check with a 30-second limit; a timeout here is caught
                        // just below and only leaves IsLoadTimeOk false.
                        waitPageReady.Until(driver => {
                            String script = "return jQuery.active == 0";
                            var result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

                            try {
                                return result;
                            } catch (NoSuchElementException) {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");

                        IsLoadTimeOk = true;
                    } catch (WebDriverTimeoutException) {
                        Console.WriteLine("Element not found");
                    }
                }
                else {
                    Console.WriteLine("Page Not Ready");
                }
            }
            catch (WebDriverTimeoutException) {
                // Catches a timeout of the first, 60-second wait; the finally block still runs
                // afterwards.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally {
                // Runs after a ready page and after a caught timeout alike, so both are logged and
                // reported.
                DateTime tEndTime = DateTime.Now;
                // Example: a start at 10:00:00.000 and an end at 10:00:12.346 give 12.346 seconds,
                // which Math.Round stores below as 12.35.
                TimeSpan tTimeTaken = tEndTime - tStartTime;

                // The dictionary indexer throws KeyNotFoundException if any of the five keys read
                // below is missing, which would stop the logging and the API calls.
                Dictionary<string, object> metrics = driverUtil.GetPerformanceMetrics();
                // Stored back on driverUtil so it keeps the metrics of the last measured page.
                driverUtil.PerformanceMetrics = metrics;

                // MethodName repeats the URL, TestResult carries IsLoadTimeOk, and the load and
                // size fields hold the raw objects from the metrics dictionary.
                var pageResult = new {
                    DateTime = DateTime.Now,
                    Url = pageUrl,
                    WebsiteName = "[VelraTor] V9 Regional Sales Report (Daily) (Custom)",
                    MethodName = pageUrl,
                    TestResult = IsLoadTimeOk,
                    Duration = Math.Round(tTimeTaken.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 Regional Sales Report (Daily) (Custom)"
                };

                pageTestResultLog.CreateLog(pageResult);

                //send to API
                ServiceHealthCheckLog[] systemHealthCheckLog = new ServiceHealthCheckLog[]{
                    new ServiceHealthCheckLog {
                        // All five entries share this Id and differ only in HealthCheckType and
                        // CurrentValue, which is the metric's ToString form; TotalValue is left
                        // empty. CreatedUtcDateTime is read separately for each entry, so the
                        // stamps can differ slightly.
                        Id = Guid.Parse("08dcfe41-7c42-487e-8338-abd57d7ef8b4"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue =  metrics["LoadTime"].ToString(),
                        TotalValue = "",
                    },
                    new ServiceHealthCheckLog {
                        Id = Guid.Parse("08dcfe41-7c42-487e-8338-abd57d7ef8b4"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = metrics["TotalTransferredKB"].ToString(),
                        TotalValue = "",
                    },
                    new ServiceHealthCheckLog {
                        Id =Guid.Parse("08dcfe41-7c42-487e-8338-abd57d7ef8b4"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = metrics["TotalResourcesKB"].ToString(),
                        TotalValue = "",
                    },
                    new ServiceHealthCheckLog {
                        Id =Guid.Parse("08dcfe41-7c42-487e-8338-abd57d7ef8b4"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = metrics["DOMContentLoadedTime"].ToString(),
                        TotalValue = "",
                    },
                    new ServiceHealthCheckLog {
                        Id =Guid.Parse("08dcfe41-7c42-487e-8338-abd57d7ef8b4"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = metrics["TotalRequests"].ToString(),
                        TotalValue = "",
                    },

                };

                // Posts the entries one at a time in array order; Wait blocks on each call, and a
                // faulted call throws AggregateException out of the finally block, so the asserts
                // below never run.
                foreach (ServiceHealthCheckLog systemlog in systemHealthCheckLog) {
                    Utility.CallApi(systemlog).Wait();
                }
            }

            // Assert.Pass ends the test as passed by throwing NUnit's success exception;
            // Assert.Fail ends it as failed.
            if (IsLoadTimeOk) {
                Assert.Pass();
            }
            else {
                Assert.Fail();
            }
        }

        /// <summary>
        /// Runs after the test, also when it fails, so the browser is closed whatever the outcome.
        /// </summary>
        [TearDown]
        public void close_Browser() {
            driverUtil.Close();
        }
    }
}
