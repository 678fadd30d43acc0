/*
 * Drives a browser through the portal sign-in, then opens the support knowledge center page and
 * times how long it takes until jQuery reports no pending AJAX requests. The SeleniumBase helper
 * in driverUtil is started by start_Browser before the test and closed by close_Browser after it.
 * CorrectLoginCredential submits the login form, waits for the dashboard URL and calls
 * DashBoardReady. DashBoardReady runs two readiness waits, writes a result record through
 * PageTestResultLog, posts five health-check readings under one Id, and ends the test with
 * Assert.Pass or Assert.Fail.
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
    public class VelraTor_V9_Support_Knowledge_Center  
    {

        /// <summary>
        /// This is built in the constructor and used once, in DashBoardReady, to store the result
        /// record.
        /// </summary>
        PageTestResultLog pageTestResultLog;

        IWebDriver _webDriver;
        SeleniumBase driverUtil = new SeleniumBase();

        public VelraTor_V9_Support_Knowledge_Center()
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
            Assert.True(_webDriver.Title.Contains("V9"));
            // No wait precedes these lookups, so if the login form is not yet in the DOM,
            // FindElement throws NoSuchElementException and the test fails.
            _webDriver.FindElement(By.Id("username")).SendKeys("monitor.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Wait for the page to load and verify dashboard URL
            bool dashboardLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                .Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            // If the dashboard is loaded, open the page under test
            if (dashboardLoaded)
            {
                // This call is reached only after Until has seen the dashboard path in the URL;
                // after 60 seconds Until throws WebDriverTimeoutException instead of returning
                // false.
                DashBoardReady();
            }
        }

        /// <summary>
        /// Ends the test itself with an NUnit assertion, so code placed after its call in
        /// CorrectLoginCredential would not run.
        /// </summary>
        public void DashBoardReady()
        {
            //URL finding and launching in the selected browser
            string dashboardUrl = "https://v9.portal.example/v9/SupportTicket/KnowledgeCenter";
            Console.WriteLine(dashboardUrl);
            _webDriver = driverUtil.getDriverAndSetUrl(dashboardUrl);
            _webDriver.Navigate().GoToUrl(dashboardUrl);
            
            // Started after navigation returns; because loadingTime is taken at the start of
            // finally, Duration spans only the two waits.
            DateTime startTime = DateTime.Now;
            // Stays false unless both waits succeed; its final value becomes TestResult and
            // decides pass or fail.
            bool isPageReady = false;

            // Only timeouts are caught; any other exception still runs finally, so the record is
            // logged, but the assertions below are skipped.
            try
            {
                // Initial check if the page is ready
                bool pageLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
                {
                    string readyState = "return jQuery.active == 0";
                    // Until keeps polling while this returns false, that is, while jQuery.active
                    // (the count of jQuery AJAX requests in flight) is above zero.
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
                        // Checks idleness again with a 30 second limit; new requests started after
                        // the first check can make it time out, which leaves isPageReady false.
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
            TimeSpan loadingTime = DateTime.Now - startTime;
            string loadingDuration = string.Format("{0:0.00}", loadingTime.TotalSeconds); // Format to 2 decimal places

            // Log the dashboard details
            Dictionary<string, object> performanceMetrics = driverUtil.GetPerformanceMetrics();

            // The dictionary is also kept on the helper; each key read below must be present, or
            // KeyNotFoundException is thrown from inside finally.
            driverUtil.PerformanceMetrics = performanceMetrics;

           
       
               
                // TestResult captures readiness as measured by the waits above. Duration is
                // rounded to two places, for example 4.018 seconds becomes 4.02.
                var pageLoadDetails = new
                {
                    DateTime = DateTime.Now, 
                    Url = dashboardUrl, 
                    WebsiteName = "[VelraTor] V9 Support Knowledge Center", 
                    MethodName = dashboardUrl, 
                    TestResult = isPageReady,
                    Duration = Math.Round(loadingTime.TotalSeconds,2),
                    CompanyId = 17048,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 Support Knowledge Center",
                    
                };

                // Written from finally, so a record exists for ready and not-ready pages alike.
                pageTestResultLog.CreateLog(pageLoadDetails);

                // Send health check metrics
                Guid healthCheckId = Guid.Parse("08dd03bf-6ca1-480b-8962-279f9e5f4435");
                // Each of the five readings reads DateTime.UtcNow on its own, so their timestamps
                // can differ slightly; a null metric value would throw at ToString.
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
                    // Calls are sent one after another in array order; Wait rethrows a faulted
                    // call as AggregateException, which stops the remaining sends and skips the
                    // assertions.
                    Utility.CallApi(healthCheckLog).Wait();
                }
                
            }

            // Assert the result
            if (isPageReady == true)
            {
                // Assert.Pass throws NUnit's success exception to end the test, so it must come
                // after all reporting.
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
            // Runs after the test whatever its outcome, provided SetUp completed.
            driverUtil.Close();
        }
    }
}
