/*
 * Four NUnit fixtures each sign into the V9 site, open one report viewer page, and time how long
 * the page's jQuery request counter takes to reach zero. In every fixture SetUp opens a browser
 * through the fixture's SeleniumBase instance and TearDown closes it. The single test logs in,
 * waits for the dashboard URL, then hands over to DashBoardReady, which does the timing, the
 * logging and the final pass or fail. Results leave by two routes: one anonymous record goes to
 * PageTestResultLog.CreateLog, and a list of ServiceHealthCheckLog entries, all sharing one GUID
 * per fixture, is posted one at a time through Utility.CallApi. The fixtures differ in report id,
 * display names, GUID, and how many metrics they record.
 */
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Databases.PageTest;
using Selenium.Helper;
using System;
using System.Collections.Generic;
using SeleniumExtras.WaitHelpers;

namespace Selenium.V9DashboardWidget
{
    /// <summary>
    /// One fixture for the daily report; the fields below are shared between the test method and
    /// DashBoardReady, so the driver obtained at login is what the report check keeps using.
    /// </summary>
    public class VelraTor_V9_Store_Sales_Report_Daily
    {
        /// <summary>
        /// Built once in the constructor and written to exactly once per run, from the finally
        /// block of DashBoardReady.
        /// </summary>
        PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Null until CorrectLoginCredential runs; DashBoardReady replaces it with the driver
        /// returned for the report URL.
        /// </summary>
        IWebDriver _webDriver;

        /// <summary>
        /// SetUp, the test and TearDown all go through this one instance, so the browser started in
        /// start_Browser is the one close_Browser shuts.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public VelraTor_V9_Store_Sales_Report_Daily()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// NUnit runs this before the test, so Init_Browser must succeed before getDriverAndSetUrl
        /// is called.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            //creates a new browser
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// Runs login first and the report check second; DashBoardReady ends by throwing NUnit's
        /// pass or fail exception, so nothing after that call would run.
        /// </summary>
        [Test]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.analytics-portal.example";

            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // Assert.True fails the test here if the page title lacks "V9" (a case-sensitive
            // match), before any credentials are typed.
            Assert.True(_webDriver.Title.Contains("V9"));

            //Fill username and password and login
            _webDriver.FindElement(By.Id("username")).SendKeys("report.tester@analytics-portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            // Submit on the login button submits the form that encloses it.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Wait until the URL contains "/v9/dashboard/Viewer"
            bool isUrlReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                .Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            // Until returns true once the URL matches or throws WebDriverTimeoutException after 60
            // seconds; that exception is not caught here, so a slow or failed login ends the test
            // as an error and DashBoardReady never runs.
            if (isUrlReady)
            {
                //browse to the url
                DashBoardReady();
            }
        }

        /// <summary>
        /// Opens the report, waits twice for jQuery.active to reach zero, records timing and
        /// browser metrics, then asserts; the logging in finally runs whether the waits passed,
        /// timed out, or threw something else.
        /// </summary>
        public void DashBoardReady()
        {
            // The reportid query value is the only thing that selects which report this fixture
            // checks.
            string url_path = "https://v9.analytics-portal.example/v9/report/viewer?reportid=10151t";

            // Written to the test output so a failed run shows which report was opened.
            Console.WriteLine(url_path);
            _webDriver = driverUtil.getDriverAndSetUrl(url_path);

            _webDriver.Navigate().GoToUrl(url_path);

            // Taken after GoToUrl returns, so Duration covers only the jQuery waits and not
            // the initial navigation.
            DateTime startTime = DateTime.Now;
            // Stays false unless both waits below complete; it drives TestResult in the log record
            // and the final assert.
            bool isSuccess = false;

            try
            {
                // WebDriverWait re-runs the lambda until it returns true, throwing
                // WebDriverTimeoutException if 60 seconds pass first.
                var w = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                bool initialAjaxComplete = w.Until(driver =>
                {
                    string script = "return jQuery.active == 0";
                    // The script yields a JavaScript boolean, which comes back as object and is
                    // cast; the page must define jQuery for this to produce a bool.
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

                if (initialAjaxComplete)
                {
                    try
                    {
                        // Re-checks the same counter with a 30-second limit, so requests that
                        // start after the first wait returned are waited for as well; the whole
                        // check can take up to 90 seconds.
                        var elementLoadWait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        elementLoadWait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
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
                        // Reached only when the second Until returns, meaning the counter read
                        // zero again within its limit.
                        isSuccess = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        // A timeout of the second wait leaves isSuccess false; finally still logs
                        // the run.
                        Console.WriteLine("Element not found");
                    }
                }
                else
                {
                    Console.WriteLine("Page Not Ready");
                }
            }
            catch (OpenQA.Selenium.WebDriverTimeoutException)
            {
                // Catches a timeout from the first wait; the run is logged as failed rather than
                // ending the test with an error.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Measures from startTime to now, so on a timeout the duration is roughly the wait
                // limit that expired.
                TimeSpan duration = DateTime.Now - startTime;
                string durationInSeconds = String.Format("{0:0.00}", duration.TotalSeconds);

                // Read after the waits end, passed or timed out, so the metrics describe the page
                // as it was at that moment.
                var performanceMetrics = driverUtil.GetPerformanceMetrics();
                // Kept on driverUtil as well as used locally below.
                driverUtil.PerformanceMetrics = performanceMetrics;

                // Duration is rounded to two decimals. For example, a wait of 3.456 seconds
                // is stored as 3.46.
                var result = new
                {
                    DateTime = DateTime.Now,
                    Url = url_path,
                    WebsiteName = "[VelraTor] V9 Store Sales Report (Daily)",
                    MethodName = url_path,
                    TestResult = isSuccess,
                    Duration = Math.Round(duration.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 Store Sales Report (Daily)"
                };

                // Url and MethodName both carry url_path; TestResult carries isSuccess, so failed
                // runs are logged too.
                pageTestResultLog.CreateLog(result);

                // One entry per metric, five here, each stamped with its own UtcNow and an empty
                // TotalValue; the HealthCheckType string names the key read from
                // performanceMetrics.
                var healthCheckLogs = new List<ServiceHealthCheckLog>
                {
                    new ServiceHealthCheckLog {
                        // Every entry in this list uses the same GUID; Guid.Parse throws
                        // FormatException on a malformed literal, which would abort the rest of
                        // the finally block.
                        Id = Guid.Parse("08dce747-3379-422d-88a4-3d74b1e2f3ee"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue = performanceMetrics["LoadTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog {
                        Id = Guid.Parse("08dce747-3379-422d-88a4-3d74b1e2f3ee"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = performanceMetrics["TotalTransferredKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog {
                        Id = Guid.Parse("08dce747-3379-422d-88a4-3d74b1e2f3ee"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = performanceMetrics["TotalResourcesKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog {
                        Id = Guid.Parse("08dce747-3379-422d-88a4-3d74b1e2f3ee"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = performanceMetrics["DOMContentLoadedTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog {
                        Id = Guid.Parse("08dce747-3379-422d-88a4-3d74b1e2f3ee"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = performanceMetrics["TotalRequests"].ToString(),
                        TotalValue = ""
                    }
                };

                foreach (var healthCheckLog in healthCheckLogs)
                {
                    // Wait blocks until each call finishes, so entries are sent in list order and
                    // the assert waits for all of them; a faulted call makes Wait throw
                    // AggregateException, skipping the remaining posts and the assert.
                    Utility.CallApi(healthCheckLog).Wait();
                }
            }

            // The outcome is only asserted after logging, so the record and health checks are
            // written on both success and failure.
            if (isSuccess)
            {
                // Assert.Pass throws NUnit's SuccessException, ending the test as passed at this
                // point.
                Assert.Pass();
            }
            else
            {
                // Assert.Fail throws an AssertionException with no message; the console lines
                // printed earlier say which wait timed out.
                Assert.Fail();
            }
        }

        /// <summary>
        /// NUnit runs this after the test even when it failed, so the browser is closed in both
        /// cases.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }

    /// <summary>
    /// Same flow as the daily fixture, for a different report id, with its own display names and
    /// GUID.
    /// </summary>
    public class VelraTor_V9_Store_Sales_Report_Daily_Custom
    {
        PageTestResultLog pageTestResultLog;
        IWebDriver _webDriver;

        /// <summary>
        /// This fixture's own SeleniumBase, separate from the one in every other fixture.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public VelraTor_V9_Store_Sales_Report_Daily_Custom()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            //creates a new browser
            driverUtil.Init_Browser();
        }

        [Test]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.analytics-portal.example";

            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // Stops the test before login if the loaded page's title lacks "V9".
            Assert.True(_webDriver.Title.Contains("V9"));

            //Fill username and password and login
            _webDriver.FindElement(By.Id("username")).SendKeys("report.tester@analytics-portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Wait until the URL contains "/v9/dashboard/Viewer"
            bool isUrlReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                .Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            // A login timeout throws out of Until, so DashBoardReady runs only after a successful
            // redirect.
            if (isUrlReady)
            {
                //browse to the url
                DashBoardReady();
            }
        }

        /// <summary>
        /// Same waits, logging and assert as the daily fixture; only the report and the identifiers
        /// differ.
        /// </summary>
        public void DashBoardReady()
        {
            // Selects the custom daily report through its reportid value.
            string url_path = "https://v9.analytics-portal.example/v9/report/viewer?reportid=20112i";

            Console.WriteLine(url_path);
            _webDriver = driverUtil.getDriverAndSetUrl(url_path);

            _webDriver.Navigate().GoToUrl(url_path);

            // Captured after GoToUrl returns, so navigation time is outside the measured Duration.
            DateTime startTime = DateTime.Now;
            bool isSuccess = false;

            try
            {
                // First wait: up to 60 seconds for no active jQuery requests.
                var w = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                bool initialAjaxComplete = w.Until(driver =>
                {
                    string script = "return jQuery.active == 0";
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

                if (initialAjaxComplete)
                {
                    try
                    {
                        // Second wait: up to 30 more seconds for the counter to read zero again.
                        var elementLoadWait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        elementLoadWait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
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
                        // Set only after both waits have returned.
                        isSuccess = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        // Second-wait timeout: the run is logged as failed.
                        Console.WriteLine("Element not found");
                    }
                }
                else
                {
                    Console.WriteLine("Page Not Ready");
                }
            }
            catch (OpenQA.Selenium.WebDriverTimeoutException)
            {
                // First-wait timeout lands here and skips the second wait.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Elapsed wall-clock time since startTime, covering only the waits.
                TimeSpan duration = DateTime.Now - startTime;
                string durationInSeconds = String.Format("{0:0.00}", duration.TotalSeconds);

                var performanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = performanceMetrics;

                // Duration uses Math.Round with two decimals, which rounds a midpoint to the even
                // digit: 2.125 seconds is stored as 2.12, not 2.13.
                var result = new
                {
                    DateTime = DateTime.Now,
                    Url = url_path,
                    WebsiteName = "[VelraTor] V9 Store Sales Report (Daily) (Custom)",
                    MethodName = url_path,
                    TestResult = isSuccess,
                    Duration = Math.Round(duration.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 Store Sales Report (Daily) (Custom)"
                };

                // Written before the health checks are sent, so it is saved even if a later post
                // fails.
                pageTestResultLog.CreateLog(result);

                // Same five metric keys as the daily fixture, under this fixture's GUID.
                var healthCheckLogs = new List<ServiceHealthCheckLog>
                {
                    new ServiceHealthCheckLog {
                        // Every entry shares this GUID, which differs from the daily fixture's.
                        Id = Guid.Parse("08dcfd72-d469-48ec-8ae0-1ecd0e91b578"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue = performanceMetrics["LoadTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog {
                        Id = Guid.Parse("08dcfd72-d469-48ec-8ae0-1ecd0e91b578"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = performanceMetrics["TotalTransferredKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog {
                        Id = Guid.Parse("08dcfd72-d469-48ec-8ae0-1ecd0e91b578"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = performanceMetrics["TotalResourcesKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog {
                        Id = Guid.Parse("08dcfd72-d469-48ec-8ae0-1ecd0e91b578"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = performanceMetrics["DOMContentLoadedTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog {
                        Id = Guid.Parse("08dcfd72-d469-48ec-8ae0-1ecd0e91b578"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = performanceMetrics["TotalRequests"].ToString(),
                        TotalValue = ""
                    }
                };

                foreach (var healthCheckLog in healthCheckLogs)
                {
                    // Posts one entry at a time, blocking on each before the next.
                    Utility.CallApi(healthCheckLog).Wait();
                }
            }

            // Result is asserted only after all logging is done.
            if (isSuccess)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        /// <summary>
        /// Closes this fixture's browser after the test, whether it passed or failed.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }

    /// <summary>
    /// Monthly report fixture: same flow, but it records ten metrics, both in the log record and as
    /// health checks.
    /// </summary>
    public class VelraTor_V9_Store_Sales_Report_Monthly
    {
        PageTestResultLog pageTestResultLog;
        IWebDriver _webDriver;

        /// <summary>
        /// Separate SeleniumBase, so this fixture opens and closes its own browser.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public VelraTor_V9_Store_Sales_Report_Monthly()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            //creates a new browser
            driverUtil.Init_Browser();
        }

        [Test]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.analytics-portal.example";

            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // Title check guards the login form steps that follow.
            Assert.True(_webDriver.Title.Contains("V9"));

            //Fill username and password and login
            _webDriver.FindElement(By.Id("username")).SendKeys("report.tester@analytics-portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Wait until the URL contains "/v9/dashboard/Viewer"
            bool isUrlReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                .Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            // Reached only when Until returned; a timeout would have thrown before this.
            if (isUrlReady)
            {
                //browse to the url
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            // Selects the monthly report through its reportid value.
            string url_path = "https://v9.analytics-portal.example/v9/report/viewer?reportid=10153t";

            Console.WriteLine(url_path);
            _webDriver = driverUtil.getDriverAndSetUrl(url_path);

            _webDriver.Navigate().GoToUrl(url_path);

            // Measured from after navigation, so Duration reflects only the jQuery waits.
            DateTime startTime = DateTime.Now;
            bool isSuccess = false;

            try
            {
                var w = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                // Polls the jQuery counter for up to 60 seconds.
                bool initialAjaxComplete = w.Until(driver =>
                {
                    string script = "return jQuery.active == 0";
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

                if (initialAjaxComplete)
                {
                    try
                    {
                        var elementLoadWait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        // Second pass over the same counter, up to 30 seconds, catching requests
                        // that began after the first wait ended.
                        elementLoadWait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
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
                        // Marks success only after both waits return.
                        isSuccess = true;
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
            catch (OpenQA.Selenium.WebDriverTimeoutException)
            {
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Duration spans from startTime to now and ignores the navigation before it.
                TimeSpan duration = DateTime.Now - startTime;
                string durationInSeconds = String.Format("{0:0.00}", duration.TotalSeconds);

                // Must supply every key read below, including the seven extra metrics this fixture
                // records.
                var performanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = performanceMetrics;

                // Carries the seven extra metrics from FirstContentfulPaint to HTTPRequestTime on
                // top of the five the other fixtures send.
                var result = new
                {
                    DateTime = DateTime.Now,
                    Url = url_path,
                    WebsiteName = "[VelraTor] V9 Store Sales Report (Monthly)",
                    MethodName = url_path,
                    TestResult = isSuccess,
                    Duration = Math.Round(duration.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    DOMContentLoadedTime = performanceMetrics["DOMContentLoadedTime"],
                    TotalRequests = performanceMetrics["TotalRequests"],
                    FirstContentfulPaint = performanceMetrics["FirstContentfulPaint"],
                    LargestContentfulPaint = performanceMetrics["LargestContentfulPaint"],
                    TimeToInteractive = performanceMetrics["TimeToInteractive"],
                    JavaScriptExecutionTime = performanceMetrics["JavaScriptExecutionTime"],
                    HTTPRequestTime = performanceMetrics["HTTPRequestTime"],
                    WidgetName = "[VelraTor] V9 Store Sales Report (Monthly)"
                };

                // Saved with TestResult false on a timeout, so monthly failures are still
                // recorded.
                pageTestResultLog.CreateLog(result);

                // Ten entries, one per metric key, all under one GUID; the trailing comma after
                // the last entry is allowed in a C# collection initializer.
                var healthCheckLogs = new List<ServiceHealthCheckLog>
                {
                    new ServiceHealthCheckLog {
                        // This GUID is shared by all ten entries in the list.
                        Id = Guid.Parse("08dce747-2c58-4a29-8f97-17c7880e37f2"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue = performanceMetrics["LoadTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog {
                        Id = Guid.Parse("08dce747-2c58-4a29-8f97-17c7880e37f2"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = performanceMetrics["TotalTransferredKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog {
                        Id = Guid.Parse("08dce747-2c58-4a29-8f97-17c7880e37f2"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = performanceMetrics["TotalResourcesKB"].ToString(),
                        TotalValue = ""
                    },

                    new ServiceHealthCheckLog {
                        Id = Guid.Parse("08dce747-2c58-4a29-8f97-17c7880e37f2"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = performanceMetrics["DOMContentLoadedTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog {
                        Id = Guid.Parse("08dce747-2c58-4a29-8f97-17c7880e37f2"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = performanceMetrics["TotalRequests"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog {
                        Id = Guid.Parse("08dce747-2c58-4a29-8f97-17c7880e37f2"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "FirstContentfulPaint",
                        CurrentValue = performanceMetrics["FirstContentfulPaint"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog {
                        Id = Guid.Parse("08dce747-2c58-4a29-8f97-17c7880e37f2"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LargestContentfulPaint",
                        CurrentValue = performanceMetrics["LargestContentfulPaint"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog {
                        Id = Guid.Parse("08dce747-2c58-4a29-8f97-17c7880e37f2"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TimeToInteractive",
                        CurrentValue = performanceMetrics["TimeToInteractive"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog {
                        Id = Guid.Parse("08dce747-2c58-4a29-8f97-17c7880e37f2"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "JavaScriptExecutionTime",
                        CurrentValue = performanceMetrics["JavaScriptExecutionTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog {
                        Id = Guid.Parse("08dce747-2c58-4a29-8f97-17c7880e37f2"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "HTTPRequestTime",
                        CurrentValue = performanceMetrics["HTTPRequestTime"].ToString(),
                        TotalValue = ""
                    },
                };

                foreach (var healthCheckLog in healthCheckLogs)
                {
                    // Each post finishes before the next starts; ten posts run here against five
                    // in the other fixtures.
                    Utility.CallApi(healthCheckLog).Wait();
                }

            }

            // Assertion follows the logging, so both paths are recorded first.
            if (isSuccess)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        /// <summary>
        /// Shuts the browser after the monthly test.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }

    /// <summary>
    /// Custom monthly report fixture: same flow and the same five metrics as the daily fixtures,
    /// under its own report id, names and GUID.
    /// </summary>
    public class VelraTor_V9_Store_Sales_Report_Monthly_Custom
    {
        PageTestResultLog pageTestResultLog;
        IWebDriver _webDriver;

        SeleniumBase driverUtil = new SeleniumBase();

        public VelraTor_V9_Store_Sales_Report_Monthly_Custom()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            //creates a new browser
            driverUtil.Init_Browser();
        }

        [Test]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.analytics-portal.example";

            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            Assert.True(_webDriver.Title.Contains("V9"));

            //Fill username and password and login
            _webDriver.FindElement(By.Id("username")).SendKeys("report.tester@analytics-portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Wait until the URL contains "/v9/dashboard/Viewer"
            bool isUrlReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                .Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            if (isUrlReady)
            {
                //browse to the url
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            // Selects the custom monthly report through its reportid value.
            string url_path = "https://v9.analytics-portal.example/v9/report/viewer?reportid=20114i";

            Console.WriteLine(url_path);
            _webDriver = driverUtil.getDriverAndSetUrl(url_path);
            // Navigates to the report in the driver returned for that URL.
            _webDriver.Navigate().GoToUrl(url_path);

            // Started after navigation, so Duration reflects only the jQuery waits.
            DateTime startTime = DateTime.Now;
            bool isSuccess = false;

            try
            {
                var w = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                // Up to 60 seconds for the first zero reading of jQuery.active.
                bool initialAjaxComplete = w.Until(driver =>
                {
                    string script = "return jQuery.active == 0";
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

                if (initialAjaxComplete)
                {
                    try
                    {
                        // Up to 30 more seconds for a second zero reading.
                        var elementLoadWait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        elementLoadWait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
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
                        // Success requires both waits to have returned.
                        isSuccess = true;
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
            catch (OpenQA.Selenium.WebDriverTimeoutException)
            {
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Elapsed time since startTime; near a wait limit when that wait timed out.
                TimeSpan duration = DateTime.Now - startTime;
                string durationInSeconds = String.Format("{0:0.00}", duration.TotalSeconds);

                var performanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = performanceMetrics;

                // Holds the same fields as the daily records, with this report's names.
                var result = new
                {
                    DateTime = DateTime.Now,
                    Url = url_path,
                    WebsiteName = "[VelraTor] V9 Store Sales Report (Monthly) (Custom)",
                    MethodName = url_path,
                    TestResult = isSuccess,
                    Duration = Math.Round(duration.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 Store Sales Report (Monthly) (Custom)"
                };

                // Stored before any health-check post is attempted.
                pageTestResultLog.CreateLog(result);

                // Five entries, one per metric, each stamped at creation with UtcNow.
                var healthCheckLogs = new List<ServiceHealthCheckLog>
                {
                    new ServiceHealthCheckLog {
                        // All five entries share this GUID, unique to this fixture.
                        Id = Guid.Parse("08dd03be-9ebf-4b92-8d78-ef8882a4577a"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue = performanceMetrics["LoadTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog {
                        Id = Guid.Parse("08dd03be-9ebf-4b92-8d78-ef8882a4577a"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = performanceMetrics["TotalTransferredKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog {
                        Id = Guid.Parse("08dd03be-9ebf-4b92-8d78-ef8882a4577a"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = performanceMetrics["TotalResourcesKB"].ToString(),
                        TotalValue = ""
                    },

                    new ServiceHealthCheckLog {
                        Id = Guid.Parse("08dd03be-9ebf-4b92-8d78-ef8882a4577a"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = performanceMetrics["DOMContentLoadedTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog {
                        Id = Guid.Parse("08dd03be-9ebf-4b92-8d78-ef8882a4577a"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = performanceMetrics["TotalRequests"].ToString(),
                        TotalValue = ""
                    }
                };

                foreach (var healthCheckLog in healthCheckLogs)
                {
                    // Sequential, blocking posts; a failed one throws AggregateException and stops
                    // the loop.
                    Utility.CallApi(healthCheckLog).Wait();
                }
            }

            // Pass or fail is decided by isSuccess alone, after logging.
            if (isSuccess)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        /// <summary>
        /// Runs after the test to close this fixture's browser.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
