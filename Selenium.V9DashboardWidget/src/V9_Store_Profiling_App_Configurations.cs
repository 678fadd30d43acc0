/*
 * Signs in to a web portal, opens the store profiling app configuration page, and checks that its
 * jQuery requests settle. SetUp starts the browser through SeleniumBase, and TearDown closes it.
 * The single test waits for the post-login URL to reach the dashboard viewer before calling
 * DashBoardReady. DashBoardReady times two jQuery waits, then in its finally block gathers ten
 * performance metrics, writes them all into one page result log, and sends ten health-check
 * records one by one. The verdict is asserted only after that logging, so failed runs are recorded
 * as well.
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
    public class V9_Store_Profiling_App_Configurations
    {
        /// <summary>
        /// Built in the constructor and used only in the finally block of DashBoardReady.
        /// </summary>
        PageTestResultLog pageTestResultLog;
        public V9_Store_Profiling_App_Configurations()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// Overwritten with the driver from getDriverAndSetUrl before each navigation; both methods
        /// share it.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// SetUp's Init_Browser has to run before getDriverAndSetUrl, and TearDown's Close ends the
        /// session; the helper also provides the metrics dictionary.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();

        /// <summary>
        /// NUnit calls this before each test in the fixture.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// NUnit's only test in this class; DashBoardReady lacks a Test attribute and runs just
        /// from here.
        /// </summary>
        [Test]
        public void CorrectLoginCredential()
        {
            var url = "https://v9.fensatix.example";
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // The sign-in page title must contain the expected text, or the test fails before the
            // login form is filled.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("store.tester@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("YOUR_PASSWORD");
            // Submit posts the login button's form; a missing field or button makes FindElement
            // throw NoSuchElementException instead.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

                // Polls the address rather than the page state, for at most 60 seconds.
                var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                // Until returns true once the current URL contains the dashboard viewer path;
                // otherwise it throws WebDriverTimeoutException and DashBoardReady is not called.
                var Url = wait.Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

                if (Url == true) {
                    // Runs inside the test, so its Assert.Pass or Assert.Fail becomes this test's
                    // result.
                    DashBoardReady();
                }


        }


        /// <summary>
        /// Opens the configuration page, waits for jQuery to go idle, and logs the outcome with ten
        /// metrics in finally, so timeouts are recorded before the test fails.
        /// </summary>
        public void DashBoardReady() {
            var url = "https://v9.fensatix.example/v9/Apps/StoreProfilingApp/AppConfigurations";
            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            // The timer starts after GoToUrl returns, so Duration covers the jQuery waits
            // rather than the first navigation.
            DateTime startTime = DateTime.Now;
            // Only set to true after both waits succeed; it feeds TestResult and the closing
            // assertion.
            bool UAT_Pass = false;

            try
            {
                // Up to 60 seconds of polling jQuery.active; a timeout throws
                // WebDriverTimeoutException to the outer catch, leaving UAT_Pass false.
                var isPageReadyIfNoElementsFoundInPage = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until((driver) =>
                {
                    String PageLoadScript = "return jQuery.active == 0";
                    // The cast expects a boolean from the script; a script error, such as on a
                    // page without jQuery, escapes Until, though the finally block still logs.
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

                if (isPageReadyIfNoElementsFoundInPage == true)
                {
                    try
                    {
                        // A second wait on the same condition with a 30-second limit; its timeout
                        // is caught below, so UAT_Pass stays false.
                        var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until((driver) =>
                        {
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
                        // Reached only when both waits have returned.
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
                // A timeout from the 60-second wait ends up here.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Example: if the waits take 4.567 s, Duration is stored as 4.57.
                TimeSpan elapsed = DateTime.Now - startTime;
                // All ten metric keys read below must be present in this dictionary; a missing one
                // throws KeyNotFoundException before CreateLog and the health-check sends.
                Dictionary<string, object> ResultMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = ResultMetrics;

                // Carries the five base metrics plus five paint, interactivity, script and request
                // timings; TestResult holds UAT_Pass and MethodName repeats the URL.
                var PageResultLog = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "V9 Store Profiling App Configurations",
                    MethodName = url,
                    TestResult = UAT_Pass,
                    Duration = Math.Round(elapsed.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = ResultMetrics["LoadTime"],
                    TotalTransferredKB = ResultMetrics["TotalTransferredKB"],
                    TotalResourcesKB = ResultMetrics["TotalResourcesKB"],
                    DOMContentLoadedTime = ResultMetrics["DOMContentLoadedTime"],
                    TotalRequests= ResultMetrics["TotalRequests"],
                    FirstContentfulPaint = ResultMetrics["FirstContentfulPaint"],
                    LargestContentfulPaint = ResultMetrics["LargestContentfulPaint"],
                    TimeToInteractive = ResultMetrics["TimeToInteractive"],
                    JavaScriptExecutionTime = ResultMetrics["JavaScriptExecutionTime"],
                    HTTPRequestTime = ResultMetrics["HTTPRequestTime"],
                    WidgetName = "V9 Store Profiling App Configurations"
                };

                pageTestResultLog.CreateLog(PageResultLog);

                // Ten records, one per metric in the same order as the log fields, all sharing one
                // Id and told apart by HealthCheckType.
                var ServiceHealthCheckMetrics = new[]
                {
                            new ServiceHealthCheckLog()
                            {
                                // CurrentValue is the metric's ToString text, so the value type
                                // from GetPerformanceMetrics decides its format.
                                Id = Guid.Parse("08ddda21-1cb8-4519-8fe9-2187eb832410"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = "LoadTime",
                                CurrentValue = ResultMetrics["LoadTime"].ToString(),
                                TotalValue = "",
                            },
                            new ServiceHealthCheckLog()
                            {
                                Id = Guid.Parse("08ddda21-1cb8-4519-8fe9-2187eb832410"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = "TotalTransferredKB",
                                CurrentValue = ResultMetrics["TotalTransferredKB"].ToString(),
                                TotalValue = "",
                            },
                            new ServiceHealthCheckLog()
                            {
                                Id = Guid.Parse("08ddda21-1cb8-4519-8fe9-2187eb832410"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = "TotalResourcesKB",
                                CurrentValue = ResultMetrics["TotalResourcesKB"].ToString(),
                                TotalValue = ""
                            },
                            new ServiceHealthCheckLog()
                            {
                                Id = Guid.Parse("08ddda21-1cb8-4519-8fe9-2187eb832410"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = "DOMContentLoadedTime",
                                CurrentValue = ResultMetrics["DOMContentLoadedTime"].ToString(),
                                TotalValue = ""
                            },
                            new ServiceHealthCheckLog()
                            {
                                Id = Guid.Parse("08ddda21-1cb8-4519-8fe9-2187eb832410"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = "TotalRequests",
                                CurrentValue = ResultMetrics["TotalRequests"].ToString(),
                                TotalValue = ""
                            },
                            new ServiceHealthCheckLog()
                            {
                                Id = Guid.Parse("08ddda21-1cb8-4519-8fe9-2187eb832410"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = "FirstContentfulPaint",
                                CurrentValue = ResultMetrics["FirstContentfulPaint"].ToString(),
                                TotalValue = ""
                            },
                            new ServiceHealthCheckLog()
                            {
                                Id = Guid.Parse("08ddda21-1cb8-4519-8fe9-2187eb832410"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = "LargestContentfulPaint",
                                CurrentValue = ResultMetrics["LargestContentfulPaint"].ToString(),
                                TotalValue = ""
                            },
                            new ServiceHealthCheckLog()
                            {
                                Id = Guid.Parse("08ddda21-1cb8-4519-8fe9-2187eb832410"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = "TimeToInteractive",
                                CurrentValue = ResultMetrics["TimeToInteractive"].ToString(),
                                TotalValue = ""
                            },
                            new ServiceHealthCheckLog()
                            {
                                Id = Guid.Parse("08ddda21-1cb8-4519-8fe9-2187eb832410"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = "JavaScriptExecutionTime",
                                CurrentValue = ResultMetrics["JavaScriptExecutionTime"].ToString(),
                                TotalValue = ""
                            },
                            new ServiceHealthCheckLog()
                            {
                                Id = Guid.Parse("08ddda21-1cb8-4519-8fe9-2187eb832410"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = "HTTPRequestTime",
                                CurrentValue = ResultMetrics["HTTPRequestTime"].ToString(),
                                TotalValue = ""
                            },
                        };
                // Each call is awaited with Wait before the next starts; a faulted call throws out
                // of the finally block and the assertions below are skipped.
                foreach (var metric in ServiceHealthCheckMetrics)
                {
                    Utility.CallApi(metric).Wait();
                }


            }

            // Assertions
            if (UAT_Pass == true)
            {
                // Both assertions end the test by throwing and run only after logging completes.
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }


        /// <summary>
        /// NUnit calls this after every test, passed or failed, closing the browser.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }

}
