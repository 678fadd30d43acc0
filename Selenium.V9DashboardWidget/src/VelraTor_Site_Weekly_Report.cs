/*
 * Confirms that a report page of the web portal goes idle after a browser login, and records the
 * time it took together with page performance metrics. NUnit runs start_Browser, then
 * CorrectLoginCredential, which submits the login form, waits for the dashboard viewer address and
 * then calls DashBoardReady. DashBoardReady loads the report page and times two waits for jQuery
 * to report no active requests. Its finally block logs a result and posts five health-check
 * records, whatever the waits returned. The pass or fail assertion follows that reporting, and
 * close_Browser closes the browser at the end.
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
    public class VelraTor_Site_Weekly_Report
    {
        /// <summary>
        /// Result log writer made in the constructor; DashBoardReady passes it one anonymous record
        /// per run, and TestResult is false if the page never settled.
        /// </summary>
        PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Browser helper that every method here relies on: start_Browser initialises it, the test
        /// methods take their driver from it, DashBoardReady gets metrics from it, and
        /// close_Browser closes it.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        /// <summary>
        /// Filled from driverUtil at login and again in DashBoardReady; the readiness waits run on
        /// the second value.
        /// </summary>
        IWebDriver _webDriver;

        public VelraTor_Site_Weekly_Report()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// Called before each test so the browser is up before CorrectLoginCredential requests a
        /// driver.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// The single NUnit test here; it calls DashBoardReady only after the login redirect has
        /// been seen.
        /// </summary>
        [Test]
        public void CorrectLoginCredential()
        {
            //TEST SEQUENCE START

            string weburl = "https://v9.fensatix.com";   //Production

            // Takes the driver from the helper and then opens the portal root explicitly to bring
            // up the login form.
            _webDriver = driverUtil.getDriverAndSetUrl(weburl);
            _webDriver.Navigate().GoToUrl(weburl);
            // A title without this substring stops the test here, before credentials go in and
            // before any logging.
            Assert.True(_webDriver.Title.Contains("V9"));   //Check page title contains V9

            // Both inputs are located by id; a missing one makes FindElement throw
            // NoSuchElementException, so the test ends without DashBoardReady.
            _webDriver.FindElement(By.Id("username")).SendKeys("monitor.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");

            // Submit on the login button submits its surrounding form.
            _webDriver.FindElement(By.Id("kc-login")).Submit();     //Submit

            // Checks the address repeatedly for up to 60 seconds. Until returns true once the
            // viewer path appears and otherwise throws WebDriverTimeoutException, so a login that
            // does not redirect fails the test with no log.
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
        /// Loads the report page, measures the time until it goes idle and reports the result;
        /// statusLog becomes true only when both jQuery waits complete within their limits.
        /// </summary>
        public void DashBoardReady()
        {
            string weburl = "https://v9.fensatix.com/v9/report/SiteWeeklyReport"; //Production

            Console.WriteLine(weburl);

            // _webDriver is replaced by the helper's driver, and GoToUrl then loads the report
            // page.
            _webDriver = driverUtil.getDriverAndSetUrl(weburl);
            _webDriver.Navigate().GoToUrl(weburl);

            //START OF TIMING

            DateTime localTime = System.DateTime.Now;
            // Timing begins once GoToUrl has returned, so the recorded duration covers the waits,
            // not the navigation. With statusLog starting false, every timeout path is logged and
            // asserted as a failure.
            Boolean statusLog = false;
            // WebDriverTimeoutException is the only exception handled. Anything else passes
            // through the finally reporting and then propagates past the final assertions.
            try
            {
                // Wait until no jQuery requests are pending
                bool pageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
                {
                    // jQuery.active reports how many jQuery ajax requests are still open, so the
                    // expression is true when that number is zero.
                    string windowStateScript = "return jQuery.active == 0";
                    // The JavaScript result arrives boxed as a .NET bool and the cast unboxes it.
                    // Until keeps re-running the lambda until it returns true or 60 seconds have
                    // passed.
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

                // Until yields true or throws, so this branch runs whenever the first wait
                // succeeded.
                if (pageReady)
                {
                    try
                    {
                        // Wait once more until no jQuery requests are pending
                        WebDriverWait secondWaitCondition = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));

                        // The second 30 second idle check catches requests started after the
                        // page's first idle moment. Its timeout goes to the inner catch, and
                        // statusLog stays false.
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

                        // Set only once both waits have returned true.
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
                // A timeout from the first wait lands here, and the finally block still logs a
                // failed run.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                //END OF TIMING

                TimeSpan timeRequire = System.DateTime.Now - localTime;
                String strTemp = String.Format("{0:0.00}", timeRequire.TotalSeconds);

                //MONITORING START

                Dictionary<string, object> performanceMetrics = driverUtil.GetPerformanceMetrics();
                // Metrics are collected right after the waits and written back to the helper. The
                // indexers below require the keys LoadTime, TotalTransferredKB, TotalResourcesKB,
                // DOMContentLoadedTime and TotalRequests; a missing key throws
                // KeyNotFoundException inside finally.
                driverUtil.PerformanceMetrics = performanceMetrics;
                // Duration is rounded to two decimal places, so 20.004 seconds is stored as 20.
                // Url and MethodName both carry the report address, and WebsiteName and WidgetName
                // carry one shared label.
                var insertObject = new
                {
                    DateTime = DateTime.Now,
                    Url = weburl,
                    WebsiteName = "[VelraTor] Site Weekly Report",
                    MethodName = weburl,
                    TestResult = statusLog,
                    Duration = Math.Round(timeRequire.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] Site Weekly Report"
                };

                // Stored ahead of the health-check posts, so a failure in them cannot block this
                // result log.
                pageTestResultLog.CreateLog(insertObject);

                //MONITORING START

                ServiceHealthCheckLog[] serviceHealths = new ServiceHealthCheckLog[]
                {
                     new ServiceHealthCheckLog()
                    {
                        // This Id is repeated across all five records; only HealthCheckType and
                        // CurrentValue change, and CurrentValue is the ToString output of the
                        // matching metric.
                        Id = Guid.Parse("08ddda1d-a6f8-4c2a-8a94-7b465149124b"),
                        CreatedUtcDateTime = DateTime.UtcNow,  // Set to current UTC time for accurate logging
                        HealthCheckType = "LoadTime",
                        CurrentValue = performanceMetrics["LoadTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog()
                    {
                        Id = Guid.Parse("08ddda1d-a6f8-4c2a-8a94-7b465149124b"),
                        CreatedUtcDateTime = DateTime.UtcNow,  // Set to current UTC time for accurate logging
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = performanceMetrics["TotalTransferredKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog()
                    {
                       Id = Guid.Parse("08ddda1d-a6f8-4c2a-8a94-7b465149124b"),
                        CreatedUtcDateTime = DateTime.UtcNow,  // Set to current UTC time for accurate logging
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = performanceMetrics["TotalResourcesKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog()
                    {
                       Id = Guid.Parse("08ddda1d-a6f8-4c2a-8a94-7b465149124b"),
                CreatedUtcDateTime = DateTime.UtcNow,  // Set to current UTC time for accurate logging
                HealthCheckType = "DOMContentLoadedTime",
                CurrentValue = performanceMetrics["DOMContentLoadedTime"].ToString(),
                TotalValue = ""
            },
            new ServiceHealthCheckLog()
            {
                Id = Guid.Parse("08ddda1d-a6f8-4c2a-8a94-7b465149124b"),
                CreatedUtcDateTime = DateTime.UtcNow,  // Set to current UTC time for accurate logging
                HealthCheckType = "TotalRequests",
                CurrentValue = performanceMetrics["TotalRequests"].ToString(),
                TotalValue = ""
                    },
                };

                foreach (var item in serviceHealths)
                {
                    // Wait makes each post finish before the next starts, so the records are sent
                    // sequentially in array order. A failing call throws AggregateException from
                    // Wait, ending the loop and skipping the assertions.
                    Utility.CallApi(item).Wait();
                }

                //MONITORING END
            }


            // The assertion follows the reporting, so the logs are written for passing and failing
            // runs alike.
            if (statusLog)
            {
                // Assert.Pass stops the test right away by throwing NUnit's success exception.
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        /// <summary>
        /// Runs after each test, failed ones too, and closes the browser through the helper.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
