/*
 * Logs in to the V9 portal, opens one client's in-store live operational dashboard, and measures
 * how long it takes for jQuery Ajax traffic to stop. Whole-page performance figures are recorded
 * both as a test result row and as health-check entries sent through Utility.CallApi. The flow
 * runs SetUp (start_Browser), then CorrectLoginCredential, which checks the title, submits the
 * sign-in form and waits for the viewer URL. It then calls DashBoardReady, which waits, logs and
 * asserts, and finally TearDown (close_Browser). Unlike the Ignore-marked tests, this test is not
 * skipped by NUnit.
 */
using Selenium.Controller;
using Selenium.Databases.PageTest;
using Selenium.Helper;
using System;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;


namespace Selenium.V9DashboardWidget
{
    /// <summary>
    /// State lives in instance fields: the log writer, the current driver, and the helper that
    /// starts, supplies and closes the browser.
    /// </summary>
    public class LorlaDor_InStore_Analytics_Live_Operational_Dashboard
    {
        private PageTestResultLog pageTestResultLog = null;
        private IWebDriver _webDriver;
        SeleniumBase driverUtil = new SeleniumBase();

        public LorlaDor_InStore_Analytics_Live_Operational_Dashboard() //constructor
        {
            // Created per fixture instance so each logged result goes through the same writer.
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            // Runs before each test to initialise the helper's browser.
            driverUtil.Init_Browser();
        }

        [Test]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.portal.example";

            // Get Webdriver
            _webDriver = driverUtil.getDriverAndSetUrl(url);

            // Opens url in driver
            _webDriver.Navigate().GoToUrl(url);
            // Assert.True throws when the title lacks V9, so login is not attempted on an
            // unexpected page.
            Assert.True(_webDriver.Title.Contains("V9"));

            //Credentials
            _webDriver.FindElement(By.Id("username")).SendKeys("demo.user2@portal.example");
            // The username and password inputs and the kc-login button are found by element id. If
            // the page uses other ids, FindElement throws NoSuchElementException and the test
            // fails here.
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");

            //Click Sign-In button
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Waits up to 60 seconds for the browser URL to contain /v9/dashboard/Viewer, which is
            // taken as a completed login. On timeout Until throws, so DashBoardReady runs only
            // after that redirect.
            bool isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            if (isPageReady)
            {
                // Pass or fail is set by the assertions at the end of DashBoardReady.
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            // The app's direct path, not a Viewer dashboardId. The same string is logged as both
            // Url and MethodName.
            string dashboardURL = "https://v9.portal.example/v9/Apps/InStoreAnalytics/LiveOperationalDashboard";
            Console.WriteLine(dashboardURL);

            // Get Webdriver
            _webDriver = driverUtil.getDriverAndSetUrl(dashboardURL);

            // Opens url in driver
            _webDriver.Navigate().GoToUrl(dashboardURL);

            //Start Stopwatch
            DateTime startTime = DateTime.Now;
            // True only after both waits succeed.
            bool finalResult = false;

            // The outer catch covers a first-wait timeout and the inner catch a second-wait
            // timeout. Both leave finalResult false, and the finally block still logs and sends
            // health checks.
            try
            {
                //Wait for Page load
                var anyResult = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
                {
                    string script = "return jQuery.active == 0";
                    // True once jQuery has no Ajax requests open. A script error, for example from
                    // a missing jQuery, is not a timeout: it escapes after the finally block runs,
                    // so no assertion is reached.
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

                if (anyResult)
                {
                    try
                    {
                        // A separate 30-second limit, so traffic still open half a minute after
                        // the first check turns the run into a failure.
                        var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)); // Wait for 30 seconds
                        wait.Until(driver =>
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
                        // This is the only assignment that makes the test pass.
                        finalResult = true;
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
                //Elapsed time
                TimeSpan duration = DateTime.Now - startTime;
                // Elapsed seconds as two-decimal text, for example 9.871 gives "9.87".
                string count_Sec = string.Format("{0:0.00}", duration.TotalSeconds);

                // Returns one set of figures for the whole page, read by name, so this run
                // produces a single result row rather than one per request.
                var performanceMetrics = driverUtil.GetPerformanceMetrics();

                // Stores the same figures on the helper as well as using them locally.
                driverUtil.PerformanceMetrics = performanceMetrics;
                // CompanyId is the fixed value 17048, not a measurement.
                object createLog = new
                {
                    DateTime = DateTime.Now,
                    Url = dashboardURL,
                    WebsiteName = "[LorlaDor] In-Store Analytics Live Operational Dashboard",
                    MethodName = dashboardURL,
                    TestResult = finalResult,
                    Duration = Math.Round(duration.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "[LorlaDor] In-Store Analytics Live Operational Dashboard"
                };
                // Written whether or not the waits succeeded, with TestResult showing the outcome.
                // Duration is rounded to two places, for example 9.871 becomes 9.87.
                pageTestResultLog.CreateLog(createLog);

                // Five entries, one per metric name, each carrying that metric's value converted
                // with ToString and a UTC timestamp taken as the entry is built.
                ServiceHealthCheckLog[] serviceHealthCheckLogArray = new[]
                {
                    new ServiceHealthCheckLog {
                        // All five entries use this same Id value.
                        Id = Guid.Parse("08ddda50-89f2-4046-8c91-d68ef9438a5c"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue = performanceMetrics["LoadTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog {
                        Id = Guid.Parse("08ddda50-89f2-4046-8c91-d68ef9438a5c"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = performanceMetrics["TotalTransferredKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog {
                        Id = Guid.Parse("08ddda50-89f2-4046-8c91-d68ef9438a5c"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = performanceMetrics["TotalResourcesKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog {
                        Id = Guid.Parse("08ddda50-89f2-4046-8c91-d68ef9438a5c"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = performanceMetrics["DOMContentLoadedTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog {
                        Id = Guid.Parse("08ddda50-89f2-4046-8c91-d68ef9438a5c"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = performanceMetrics["TotalRequests"].ToString(),
                        TotalValue = ""
                    }
                };

                // Entries are sent one at a time in array order, and Wait blocks until each call
                // finishes. A failed call is rethrown by Wait, which stops the loop and leaves the
                // method before the assertion.
                foreach (ServiceHealthCheckLog serviceHealthCheckLog in serviceHealthCheckLogArray)
                {
                    Utility.CallApi(serviceHealthCheckLog).Wait();
                }
            }

            // The result depends only on finalResult. The logged and sent figures do not affect
            // pass or fail.
            if (finalResult)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        /// <summary>
        /// Runs after each test, including failed ones, so the browser session is closed.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            //Close Browser
            driverUtil.Close();
        }
    }
}
