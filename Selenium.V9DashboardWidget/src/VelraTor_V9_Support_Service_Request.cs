/*
 * Signs in to the portal through a browser and measures how quickly its service request workspace
 * page settles, judged by jQuery having no AJAX requests in flight. NUnit's SetUp and TearDown
 * start and close the browser held by the SeleniumBase helper around the single test.
 * CorrectLoginCredential logs in and waits for the dashboard URL before calling DashBoardReady.
 * DashBoardReady times two waits, records the outcome through PageTestResultLog, posts five
 * health-check readings, and finally asserts pass or fail from the readiness flag.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Firefox;
using NUnit.Framework;
using OpenQA.Selenium.Support.UI;
using Selenium.Helper;
using Selenium.Controller;
using Selenium.Databases.PageTest;

namespace Selenium.V9DashboardWidget

{
    public class VelraTor_V9_Support_Service_Request  
    {

        PageTestResultLog pageTestResultLog;

        IWebDriver _webDriver;
        /// <summary>
        /// Holds the browser between SetUp's Init_Browser and TearDown's Close, and provides the
        /// performance metrics read after the waits.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public VelraTor_V9_Support_Service_Request()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        [Test]
        public void CorrectLoginCredential()
        {
            //using this Username and Password to login to V9 portal
            string string_URL = "https://v9.portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(string_URL);
            //launching the Portal
            _webDriver.Navigate().GoToUrl(string_URL);
            // A failed title check stops the test before any credentials are entered, so nothing
            // is logged for that run.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("monitor.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            // Submit on the login button sends its enclosing form; the wait below then watches for
            // the dashboard URL rather than for page content.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Wait for the page to load and verify dashboard URL
            bool dashboardLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                .Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            // If the dashboard is loaded, open the page under test
            if (dashboardLoaded)
            {
                // Until returns only after the URL contains the dashboard path; on a 60 second
                // timeout it throws, so this line never runs with a false result.
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            //URL finding and launching in the selected browser
            string dashboardUrl = "https://v9.portal.example/v9/Workspace/ServiceRequest";
            Console.WriteLine(dashboardUrl);
            _webDriver = driverUtil.getDriverAndSetUrl(dashboardUrl);
            _webDriver.Navigate().GoToUrl(dashboardUrl);
            
            DateTime startTime = DateTime.Now;
            // Set only after both waits finish without timing out; it serves both as TestResult in
            // the record and as the pass or fail decision.
            bool isPageReady = false;

            // The catch below handles WebDriverTimeoutException only; other exceptions pass
            // through after the finally block has logged the run.
            try
            {
                // Initial check if the page is ready
                bool pageLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
                {
                    string readyState = "return jQuery.active == 0";
                    // Casts the script result to bool, which is true once jQuery.active, the
                    // number of jQuery AJAX requests in flight, reaches zero.
                    bool title = (bool)((IJavaScriptExecutor)driver).ExecuteScript(readyState);

                    try
                    {
                        return title;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                // For a bool condition Until returns true or throws, so this branch runs once
                // jQuery has been idle within 60 seconds.
                if (pageLoaded) // If the page is ready, check it once more
                {
                    try
                    {
                        // If jQuery is still idle this returns on its first poll; only requests
                        // started after the first wait can make it run for up to 30 seconds.
                        var retryWait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        retryWait.Until(driver =>
                        {
                            string readyState = "return jQuery.active == 0";
                            bool title = (bool)((IJavaScriptExecutor)driver).ExecuteScript(readyState);

                            try
                            {
                                return title;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        isPageReady = true;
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
                // Handle the timeout scenario
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
            // Measured before metrics and logging, so Duration reflects only the waits that follow
            // GoToUrl.
            TimeSpan loadingTime = DateTime.Now - startTime;
            string loadingDuration = string.Format("{0:0.00}", loadingTime.TotalSeconds); // Format to 2 decimal places

            // Log the dashboard details
            Dictionary<string, object> performanceMetrics = driverUtil.GetPerformanceMetrics();

            // Each key read below must be in this dictionary; a missing key throws
            // KeyNotFoundException from finally, discarding any exception already in flight.
            driverUtil.PerformanceMetrics = performanceMetrics;

           
       
               
                // TestResult records readiness as measured by the waits above. Duration is
                // rounded to two places, for example 1.237 seconds becomes 1.24.
                var pageLoadDetails = new
                {
                    DateTime = DateTime.Now, 
                    Url = dashboardUrl, 
                    WebsiteName = "[VelraTor] V9 Support Service Request", 
                    MethodName = dashboardUrl, 
                    TestResult = isPageReady,
                    Duration = Math.Round(loadingTime.TotalSeconds,2),
                    CompanyId = 17048,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 Support Service Request",
                    
                };

                // This sits in finally, so a record is written on timeouts as well as on success,
                // with TestResult showing readiness.
                pageTestResultLog.CreateLog(pageLoadDetails);

                // Send health check metrics
                Guid healthCheckId = Guid.Parse("08dd03c2-e9d2-494a-8993-586a79e70af2");
                // Five readings go out under one health-check Id, one per HealthCheckType;
                // DOMContentLoadedTime and TotalRequests are sent only here and not in the record
                // above.
                ServiceHealthCheckLog[] healthCheckLogs = new ServiceHealthCheckLog[]
                {
                    new ServiceHealthCheckLog() { Id = healthCheckId, CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "LoadTime", CurrentValue = performanceMetrics["LoadTime"].ToString(), TotalValue = "" },
                    new ServiceHealthCheckLog() { Id = healthCheckId, CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "TotalTransferredKB", CurrentValue = performanceMetrics["TotalTransferredKB"].ToString(), TotalValue = "" },
                    new ServiceHealthCheckLog() { Id = healthCheckId, CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "TotalResourcesKB", CurrentValue = performanceMetrics["TotalResourcesKB"].ToString(), TotalValue = "" },
                    new ServiceHealthCheckLog() { Id = healthCheckId, CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "DOMContentLoadedTime", CurrentValue = performanceMetrics["DOMContentLoadedTime"].ToString(), TotalValue = "" },
                    new ServiceHealthCheckLog() { Id = healthCheckId, CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "TotalRequests", CurrentValue = performanceMetrics["TotalRequests"].ToString(), TotalValue = "" }
                };

                foreach (ServiceHealthCheckLog healthCheckLog in healthCheckLogs)
                {
                    // Each call finishes with Wait before the next starts; a fault rethrows as
                    // AggregateException and skips the remaining readings and the assertions.
                    Utility.CallApi(healthCheckLog).Wait();
                }
                
            }

            // Assert the result
            if (isPageReady == true)
            {
                // Assert.Pass throws to end the test as passed, so all reporting has to happen
                // before it.
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        [TearDown]
        public void close_Browser()
        {
            // Runs after the test on pass or fail, provided SetUp completed.
            driverUtil.Close();
        }
    }
}
