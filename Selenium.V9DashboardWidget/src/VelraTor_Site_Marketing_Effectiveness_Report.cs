/*
 * Checks that a report page of the web portal finishes loading after a browser login, then records
 * how long that took together with page performance metrics. NUnit calls start_Browser first, then
 * CorrectLoginCredential, which signs in through the login form, waits for the dashboard viewer
 * address and only then calls DashBoardReady. DashBoardReady opens the report page and times two
 * waits for jQuery to show no active requests. Its finally block then writes one result log and
 * posts five health-check records, whatever the waits returned. Pass or fail is asserted only
 * after that reporting, and close_Browser runs last.
 */
using System;
using System.Collections.Generic;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using NUnit.Framework;
using System.Numerics;
using Selenium.Databases.PageTest;
using Selenium.Helper;
using Selenium.Controller;
using System.Linq;

namespace Selenium.V9DashboardWidget
{
    public class VelraTor_Site_Marketing_Effectiveness_Report
    {
        /// <summary>
        /// Result log writer built in the constructor; DashBoardReady hands it one anonymous object
        /// per run, and TestResult is false when the page never became ready.
        /// </summary>
        PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Browser helper used by every method here: start_Browser initialises it, both test
        /// methods take their driver from it, DashBoardReady reads performance metrics from it, and
        /// close_Browser shuts it down.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        /// <summary>
        /// Assigned from driverUtil in CorrectLoginCredential and assigned again in DashBoardReady;
        /// the readiness waits use the second assignment.
        /// </summary>
        IWebDriver _webDriver;

        public VelraTor_Site_Marketing_Effectiveness_Report()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// Runs before each test, so the browser exists before CorrectLoginCredential asks
        /// driverUtil for a driver.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// The only NUnit entry point in this class; DashBoardReady is reached only through it, and
        /// only after the login redirect succeeds.
        /// </summary>
        [Test]
        public void CorrectLoginCredential()
        {
            //TEST SEQUENCE START

            string weburl = "https://v9.fensatix.com";   //Production

            // Takes the driver from the helper, then loads the portal root explicitly so the login
            // form is on screen for the steps below.
            _webDriver = driverUtil.getDriverAndSetUrl(weburl);
            _webDriver.Navigate().GoToUrl(weburl);
            // A title without this substring fails the test here, before any credentials are typed
            // and before anything is logged.
            Assert.True(_webDriver.Title.Contains("V9"));   //Check page title contains V9

            // Both fields are located by id; a missing element makes FindElement throw
            // NoSuchElementException, which ends the test without calling DashBoardReady.
            _webDriver.FindElement(By.Id("username")).SendKeys("monitor.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");

            // Submit on the login button submits the form that contains it.
            _webDriver.FindElement(By.Id("kc-login")).Submit();     //Submit

            // Polls the current address for up to 60 seconds. Until returns true once the viewer
            // path appears and otherwise throws WebDriverTimeoutException, so a failed login ends
            // the test with that exception and no result log.
            var urlComplete = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d =>
            {
                return d.Url.Contains("/v9/dashboard/Viewer");
            });
            if (urlComplete)
            {
                DashBoardReady();
            }

        }
        /// <summary>
        /// Opens the report page, measures how long it takes to settle and reports the outcome;
        /// statusLog becomes true only when both jQuery waits finish within their limits.
        /// </summary>
        public void DashBoardReady()
        {
            string weburl = "https://v9.fensatix.com/v9/Report/SiteMarketingEffectivenessReport"; //Production

            Console.WriteLine(weburl);

            // The returned driver replaces _webDriver, and GoToUrl then navigates to the report
            // page.
            _webDriver = driverUtil.getDriverAndSetUrl(weburl);
            _webDriver.Navigate().GoToUrl(weburl);

            //START OF TIMING

            DateTime localTime = System.DateTime.Now;
            // The clock just above starts after GoToUrl has returned, so the measured duration
            // covers the readiness waits rather than the initial navigation. statusLog starts
            // false, so any timeout is logged and asserted as a failure.
            Boolean statusLog = false;
            // Only WebDriverTimeoutException is caught. Any other exception still runs the
            // reporting in finally and then propagates, skipping the assertions at the end.
            try
            {
                // Wait until no jQuery requests are pending
                bool pageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
                {
                    // jQuery.active counts the page's outstanding jQuery ajax requests, so this
                    // expression is true when none are in flight.
                    string windowStateScript = "return jQuery.active == 0";
                    // ExecuteScript returns the JavaScript boolean boxed as a .NET bool, and the
                    // cast unboxes it. Until keeps re-running the lambda until it returns true or
                    // 60 seconds pass.
                    bool windowState = (bool)((IJavaScriptExecutor)driver).ExecuteScript(windowStateScript);

                    try
                    {
                        return windowState;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                // Until either returns true or throws, so this branch runs whenever the first wait
                // succeeded.
                if (pageReady)
                {
                    try
                    {
                        // Wait once more until no jQuery requests are pending
                        WebDriverWait secondWaitCondition = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));

                        // A second idle check with a 30 second limit catches requests that the
                        // page starts after its first idle moment. A timeout here lands in the
                        // inner catch and leaves statusLog false.
                        secondWaitCondition.Until(driver =>
                        {
                            string windowStateScript = "return jQuery.active == 0";
                            bool windowState = (bool)((IJavaScriptExecutor)driver).ExecuteScript(windowStateScript);

                            try
                            {
                                return windowState;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");

                        // Reached only when both waits returned true.
                        statusLog = true;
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
                // A timeout from the first wait ends up here; the finally block still logs the run
                // as failed.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                //END OF TIMING

                TimeSpan timeRequire = System.DateTime.Now - localTime;
                String strTemp = String.Format("{0:0.00}", timeRequire.TotalSeconds);

                //MONITORING START

                Dictionary<string, object> performanceMetrics = driverUtil.GetPerformanceMetrics();
                // Metrics are read just after the waits and stored back on the helper. The
                // indexers below need the keys LoadTime, TotalTransferredKB, TotalResourcesKB,
                // DOMContentLoadedTime and TotalRequests; an absent key throws
                // KeyNotFoundException inside finally.
                driverUtil.PerformanceMetrics = performanceMetrics;
                // Duration is rounded to two places, so a wait of 12.3456 seconds is stored as
                // 12.35. Url and MethodName both hold the report address, and WebsiteName and
                // WidgetName hold the same label.
                var insertObject = new
                {
                    DateTime = DateTime.Now,
                    Url = weburl,
                    WebsiteName = "[VelraTor] Site Marketing Effectiveness Report",
                    MethodName = weburl,
                    TestResult = statusLog,
                    Duration = Math.Round(timeRequire.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] Site Marketing Effectiveness Report"
                };

                // Written before the health checks, so a failure while posting them does not lose
                // this result log.
                pageTestResultLog.CreateLog(insertObject);

                //MONITORING START

                ServiceHealthCheckLog[] serviceHealths = new ServiceHealthCheckLog[]
                {
                    new ServiceHealthCheckLog()
                    {
                        // All five records share this Id and differ only in HealthCheckType and
                        // CurrentValue; each CurrentValue is the ToString form of the matching
                        // metric.
                        Id = Guid.Parse("08ddda1e-1e2a-4e17-88bd-2319d10956b0"),
                        CreatedUtcDateTime = DateTime.UtcNow,  // Set to current UTC time for accurate logging
                        HealthCheckType = "LoadTime",
                        CurrentValue = performanceMetrics["LoadTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog()
                    {
                        Id = Guid.Parse("08ddda1e-1e2a-4e17-88bd-2319d10956b0"),
                        CreatedUtcDateTime = DateTime.UtcNow,  // Set to current UTC time for accurate logging
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = performanceMetrics["TotalTransferredKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog()
                    {
                        Id = Guid.Parse("08ddda1e-1e2a-4e17-88bd-2319d10956b0"),
                        CreatedUtcDateTime = DateTime.UtcNow,  // Set to current UTC time for accurate logging
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = performanceMetrics["TotalResourcesKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog()
                    {
                       Id = Guid.Parse("08ddda1e-1e2a-4e17-88bd-2319d10956b0"),
                CreatedUtcDateTime = DateTime.UtcNow,  // Set to current UTC time for accurate logging
                HealthCheckType = "DOMContentLoadedTime",
                CurrentValue = performanceMetrics["DOMContentLoadedTime"].ToString(),
                TotalValue = ""
            },
            new ServiceHealthCheckLog()
            {
                Id = Guid.Parse("08ddda1e-1e2a-4e17-88bd-2319d10956b0"),
                CreatedUtcDateTime = DateTime.UtcNow,  // Set to current UTC time for accurate logging
                HealthCheckType = "TotalRequests",
                CurrentValue = performanceMetrics["TotalRequests"].ToString(),
                TotalValue = ""
                    },
                };

                foreach (var item in serviceHealths)
                {
                    // Wait blocks until each post completes, so records go out one at a time in
                    // array order. A failed call surfaces from Wait as an AggregateException,
                    // which stops the remaining posts and the assertions.
                    Utility.CallApi(item).Wait();
                }

                //MONITORING END
            }


            // The verdict comes only after reporting, so the logs exist whether the test passes or
            // fails.
            if (statusLog)
            {
                // Assert.Pass ends the test immediately by throwing NUnit's success exception.
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        /// <summary>
        /// Runs after each test, failed ones included, and closes the browser through the helper.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
