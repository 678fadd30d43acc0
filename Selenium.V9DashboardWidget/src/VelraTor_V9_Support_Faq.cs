/*
 * Signs in to the web portal in a browser, opens the support FAQ page, and measures how long it
 * takes until jQuery reports no pending requests, then records the outcome. NUnit calls
 * start_Browser before the test and close_Browser after it, and the SeleniumBase helper in
 * driverUtil holds the browser between them. CorrectLoginCredential logs in and, once the
 * dashboard URL appears, hands control to DashBoardReady. DashBoardReady times two readiness
 * waits, writes one result record through PageTestResultLog, posts five health-check readings, and
 * then passes or fails the test from the readiness flag.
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
    public class VelraTor_V9_Support_Faq  
    {

        PageTestResultLog pageTestResultLog;

        IWebDriver _webDriver;
        /// <summary>
        /// SetUp calls Init_Browser on this helper and TearDown calls Close, so every driver
        /// request in the test falls between the two; the helper also supplies the performance
        /// metrics.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public VelraTor_V9_Support_Faq()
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
            // This check runs before any credentials are typed; if it fails, the test ends before
            // DashBoardReady, so no result record or health check is sent.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("monitor.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Wait for the page to load and verify dashboard URL
            bool dashboardLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                .Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            // If the dashboard is loaded, open the page under test
            if (dashboardLoaded)
            {
                // Until polls about every 500 ms and throws WebDriverTimeoutException after 60
                // seconds instead of returning false, so this call is reached only after the
                // dashboard URL appears.
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            //URL finding and launching in the selected browser
            string dashboardUrl = "https://v9.portal.example/v9/SupportTicket/faq";
            Console.WriteLine(dashboardUrl);
            _webDriver = driverUtil.getDriverAndSetUrl(dashboardUrl);
            _webDriver.Navigate().GoToUrl(dashboardUrl);
            
            // The clock starts after GoToUrl returns, so Duration covers the two jQuery waits and
            // not the navigation.
            DateTime startTime = DateTime.Now;
            // True only after both waits succeed; either timeout leaves it false, and that value
            // is stored as TestResult and fails the test.
            bool isPageReady = false;

            // Only WebDriverTimeoutException is caught; any other exception, such as a script
            // error, still runs finally but then skips the assertions.
            try
            {
                // Initial check if the page is ready
                bool pageLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
                {
                    string readyState = "return jQuery.active == 0";
                    // jQuery.active counts the jQuery AJAX requests still in flight, so the script
                    // returns true at zero; a false result makes Until poll again.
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

                if (pageLoaded) // If the page is ready, check it once more
                {
                    try
                    {
                        // A separate check with a 30 second limit: it succeeds on its first poll
                        // if jQuery is still idle, and its timeout is caught here, so isPageReady
                        // stays false.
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
            // Taken at the start of finally, so fetching metrics and sending logs do not count
            // toward Duration.
            TimeSpan loadingTime = DateTime.Now - startTime;
            string loadingDuration = string.Format("{0:0.00}", loadingTime.TotalSeconds); // Format to 2 decimal places

            // Log the dashboard details
            Dictionary<string, object> performanceMetrics = driverUtil.GetPerformanceMetrics();

            // The dictionary is kept on the helper as well; every key read below must exist, since
            // a missing one throws KeyNotFoundException inside finally and the assertions are
            // skipped.
            driverUtil.PerformanceMetrics = performanceMetrics;

           
       
               
                // TestResult records readiness as measured by the waits above. Duration is
                // rounded to two places, for example 2.3456 seconds becomes 2.35.
                var pageLoadDetails = new
                {
                    DateTime = DateTime.Now, 
                    Url = dashboardUrl, 
                    WebsiteName = "[VelraTor] V9 Support Faq", 
                    MethodName = dashboardUrl, 
                    TestResult = isPageReady,
                    Duration = Math.Round(loadingTime.TotalSeconds,2),
                    CompanyId = 17048,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 Support Faq",
                    
                };

                // This runs in finally, so a record is written for ready and not-ready pages
                // alike, with TestResult telling them apart.
                pageTestResultLog.CreateLog(pageLoadDetails);

                // Send health check metrics
                Guid healthCheckId = Guid.Parse("08dd03c2-b2fb-46e4-8ea4-0edb6d42ebae");
                // All five readings share one health-check Id and differ by HealthCheckType; a
                // null metric value would throw at ToString.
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
                    // Wait blocks on each call, so readings go out one at a time in array order; a
                    // faulted call rethrows as AggregateException and stops the rest.
                    Utility.CallApi(healthCheckLog).Wait();
                }
                
            }

            // Assert the result
            if (isPageReady == true)
            {
                // Assert.Pass ends the test by throwing NUnit's success exception, so it must stay
                // after all logging.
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
            // NUnit runs TearDown whatever the test outcome, provided SetUp completed, so the
            // browser is closed after passes and failures alike.
            driverUtil.Close();
        }
    }
}
