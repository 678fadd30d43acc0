/*
 * Signs in to a web portal in a browser, opens the regional daily footfall report, and checks
 * whether its jQuery traffic settles within the time limits. The SetUp hook starts the browser
 * through SeleniumBase, and TearDown closes it. The single test submits the login form and hands
 * off to DashBoardReady once the page is loaded and the sign-in button has disappeared.
 * DashBoardReady collects performance metrics in its finally block and stores one page result log
 * and five health-check records. It asserts only after that, so a run that times out is still
 * recorded.
 */
using NUnit.Framework;
using OpenQA.Selenium;
using System;
using System.Collections.Generic;
using Selenium.Controller;
using Selenium.Databases;
using Selenium.Databases.PageTest;
using Selenium.Helper;
using SeleniumExtras.WaitHelpers;
using OpenQA.Selenium.Support.UI;

namespace Selenium.V9DashboardWidget
{
    public class CaldarixHK_AppRegionalFootfallReportDailySummary
    {
        PageTestResultLog pageTestResultLog;
        public CaldarixHK_AppRegionalFootfallReportDailySummary()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// Set from getDriverAndSetUrl on each navigation; both methods work on this shared driver.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// Init_Browser must run, via SetUp, before getDriverAndSetUrl is used; the helper also
        /// returns the metrics dictionary and keeps a copy in PerformanceMetrics.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// DashBoardReady carries no Test attribute, so this method is the only entry point NUnit
        /// runs.
        /// </summary>
        [Test]
        public void CorrectLoginCredential()
        {
            var url = "https://v9.fensatix.example";
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // A title without the expected text fails the test here, before the credential fields
            // are looked up.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("hk.tester@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("YOUR_PASSWORD");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Until keeps evaluating the condition for up to 60 seconds and returns true once it
            // holds; otherwise WebDriverTimeoutException ends the test without reaching
            // DashBoardReady.
            var waits = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));


            // Both parts must hold together: the document reports complete and FindElements finds
            // no login button, returning an empty list rather than throwing while the button is
            // gone.
            if (waits.Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0) == true)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Loads the report, waits for jQuery to go idle, and in finally logs the result and
        /// metrics whatever happened; its closing assertion sets the test outcome.
        /// </summary>
        public void DashBoardReady()
        {
            var url = "https://v9.fensatix.example/v9/Apps/FootfallReporting/RegionalFootfallReport_Daily?ReportId=10235t";
            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            // Timing starts after navigation, so Duration reflects the idle waits only.
            DateTime startTime = DateTime.Now;
            // Set to true only when both waits complete; it becomes TestResult and selects
            // Assert.Pass or Assert.Fail.
            bool UAT_Pass = false;

            try
            {
                // Until returns only when the script yields true; after 60 seconds it throws
                // WebDriverTimeoutException, handled by the outer catch.
                var isPageReadyIfNoElementsFoundInPage = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until((driver) =>
                {// wait for jQuery = 0, indicating all requests and responses are complete
                    String PageLoadScript = "return jQuery.active == 0";
                    // The script result is cast to Boolean; if the page lacks jQuery, the script
                    // error escapes Until. The finally block still logs, and the test then ends
                    // with that exception.
                    Boolean IfJqueryRunning = (Boolean)((IJavaScriptExecutor)driver).ExecuteScript(PageLoadScript);
                    try
                    {
                        return IfJqueryRunning;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                if (isPageReadyIfNoElementsFoundInPage == true) // Proceed to access element
                {
                    try
                    {
                        // A second 30-second wait on the same condition; its timeout is caught
                        // below and leaves UAT_Pass false.
                        var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until((driver) =>
                        {// wait for jQuery = 0, indicating all requests and responses are complete
                            String PageLoadScript = "return jQuery.active == 0";
                            Boolean IfJqueryRunning = (Boolean)((IJavaScriptExecutor)driver).ExecuteScript(PageLoadScript);
                            try
                            {
                                return IfJqueryRunning;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");
                        UAT_Pass = true;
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
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Example: waits lasting 7.2049 s give a Duration of 7.2.
                TimeSpan elapsed = DateTime.Now - startTime;
                string time = string.Format("{0:0.00}", elapsed.TotalSeconds);

                // The indexers below require the keys LoadTime, TotalTransferredKB,
                // TotalResourcesKB, DOMContentLoadedTime and TotalRequests; a missing key throws
                // KeyNotFoundException before CreateLog runs.
                Dictionary<string, object> ResultMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = ResultMetrics;

                // Holds UAT_Pass as TestResult, so timed-out runs are recorded too; Url and
                // MethodName both carry the report address.
                var PageResultLog = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "[Caldarix HK] V9 Apps Regional Footfall Report Daily Summary",
                    MethodName = url,
                    TestResult = UAT_Pass,
                    Duration = Math.Round(elapsed.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = ResultMetrics["LoadTime"],
                    TotalTransferredKB = ResultMetrics["TotalTransferredKB"],
                    TotalResourcesKB = ResultMetrics["TotalResourcesKB"],
                    WidgetName = "[Caldarix HK] V9 Apps Regional Footfall Report Daily Summary",
                };

                pageTestResultLog.CreateLog(PageResultLog);

                // One record per metric, all under the same Id, distinguished by HealthCheckType,
                // with the metric's ToString text as CurrentValue.
                var ServiceHealthCheckMetrics = new[]
                {
                            new ServiceHealthCheckLog()
                            {
                                Id = Guid.Parse("08dd1512-056b-4285-880e-3c94bbb28ea3"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = "LoadTime",
                                CurrentValue = ResultMetrics["LoadTime"].ToString(),
                                TotalValue = "",
                            },
                            new ServiceHealthCheckLog()
                            {
                                Id = Guid.Parse("08dd1512-056b-4285-880e-3c94bbb28ea3"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = "TotalTransferredKB",
                                CurrentValue = ResultMetrics["TotalTransferredKB"].ToString(),
                                TotalValue = "",
                            },
                            new ServiceHealthCheckLog()
                            {
                                Id = Guid.Parse("08dd1512-056b-4285-880e-3c94bbb28ea3"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = "TotalResourcesKB",
                                CurrentValue = ResultMetrics["TotalResourcesKB"].ToString(),
                                TotalValue = ""
                            },
                            new ServiceHealthCheckLog()
                            {
                                Id = Guid.Parse("08dd1512-056b-4285-880e-3c94bbb28ea3"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = "DOMContentLoadedTime",
                                CurrentValue = ResultMetrics["DOMContentLoadedTime"].ToString(),
                                TotalValue = ""
                            },
                            new ServiceHealthCheckLog()
                            {
                                Id = Guid.Parse("08dd1512-056b-4285-880e-3c94bbb28ea3"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = "TotalRequests",
                                CurrentValue = ResultMetrics["TotalRequests"].ToString(),
                                TotalValue = ""
                            },
                        };
                foreach (var metric in ServiceHealthCheckMetrics)
                {
                    // Wait makes the sends strictly sequential; an exception from a faulted call
                    // leaves the finally block and skips the assertions below.
                    Utility.CallApi(metric).Wait();
                }

            }

            // Assertions
            if (UAT_Pass == true)
            {
                // Each assertion ends the test by throwing, after all logging is done.
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }


        /// <summary>
        /// Runs after every test whatever its result, closing the browser the SetUp hook opened.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }

}
