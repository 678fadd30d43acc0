/*
 * An NUnit browser test that logs in, opens the time series comparison page, waits until jQuery
 * reports no open AJAX requests, and records the result. The SeleniumBase helper starts the
 * browser in SetUp and closes it in TearDown. Once login lands on the viewer, DashBoardReady times
 * the wait. Its finally block logs a PageTestResult through PageTestResultLog and five health
 * checks through Utility.CallApi, and then the test is passed or failed.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using NUnit.Framework;
using Assert = NUnit.Framework.Assert;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Support.UI;
using Selenium.Helper;
using Selenium.Controller;
using Selenium.Databases.PageTest;
namespace Selenium.V9DashboardWidget
{
    public class VelraTor_V9_Time_Series_Comparison
    {
        /// <summary>
        /// One logger made in the constructor and used by DashBoardReady for the result row.
        /// </summary>
        private PageTestResultLog pageTestResultLog ;

        /// <summary>
        /// Set during login and overwritten in DashBoardReady with what getDriverAndSetUrl returns.
        /// </summary>
        private IWebDriver _webDriver;

        /// <summary>
        /// The single helper behind start_Browser, both navigation steps and close_Browser. NUnit
        /// runs start_Browser before the test and close_Browser after.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();

        public VelraTor_V9_Time_Series_Comparison()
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
            var dashboardurl = "https://dashboard.example";
            _webDriver = driverUtil.getDriverAndSetUrl(dashboardurl);


            _webDriver.Navigate().GoToUrl(dashboardurl);

            // A title without V9 fails the test immediately, before the login form is filled.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("tester@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();


            // Until either returns true when the URL reaches the viewer path, or throws
            // WebDriverTimeoutException after 60 seconds. On a throw the test ends without calling
            // DashBoardReady, so no row is written.
            bool isReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            if(isReady){
                DashBoardReady();
            }

        }

        public void  DashBoardReady(){
            string targetUrl = "https://dashboard.example/v9/dashboard/timeseriescomparison";
            Console.WriteLine(targetUrl);

            _webDriver = driverUtil.getDriverAndSetUrl(targetUrl);


            _webDriver.Navigate().GoToUrl(targetUrl);

            // Timing begins after GoToUrl returns, so Duration covers only the waits. For example,
            // 6 s plus 2 s of waiting logs about 8 s.
            DateTime startTime = DateTime.Now;
            // Turns true only when both waits complete. It is logged as TestResult and decides
            // Assert.Pass versus Assert.Fail.
            var hasSubmitIotRuleSetup =false;

            try
            {
                // Wait until jQuery.active is 0 (AJAX requests finished)
                bool isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver => {
                    // jQuery.active is the number of jQuery AJAX requests still open. Until
                    // re-runs this check until it is true, or throws WebDriverTimeoutException
                    // after 60 seconds, handled by the outer catch.
                    string script = "return jQuery.active == 0";
                    bool state = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                    try
                    {
                        return state;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                if (isPageReady)
                {
                    try
                    {
                        // Wait again until AJAX requests finished
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        // A repeat check limited to 30 seconds. Its timeout is caught by the inner
                        // catch, so hasSubmitIotRuleSetup stays false.
                        wait.Until(driver => {
                            string script = "return jQuery.active == 0";
                            bool state = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return state;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");

                     
                        hasSubmitIotRuleSetup = true;
                      
                        
                    }
                    catch (OpenQA.Selenium.WebDriverTimeoutException)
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
                // Only timeouts stop here. Other exceptions pass through the finally block and
                // then leave the test.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {

   

                // Executes on success, timeout or error alike, so every outcome that reaches this
                // block is logged.
                DateTime stopTime = DateTime.Now;
                TimeSpan duration = stopTime - startTime;

                string totalTimeTaken = string.Format("{0:0.00}",duration.TotalSeconds);

         
                // Fetch the performance metrics for the entire page load
                Dictionary<string, object> metrics = driverUtil.GetPerformanceMetrics();
                // Each key read below must be present. A missing key throws KeyNotFoundException
                // from inside finally, discarding any exception already pending and skipping the
                // remaining logging.
                driverUtil.PerformanceMetrics =  metrics;

                // The names must match PageTestResult properties for the JSON copy in CreateLog.
                // Duration is rounded to two decimals: 8.004 s becomes 8.0.
                object pageTestResultLogJson = new{

                    DateTime = DateTime.Now,
                    Url = targetUrl,
                    WebsiteName = "[VelraTor] V9 Time Series Comparison",
                    MethodName = targetUrl,
                    TestResult = hasSubmitIotRuleSetup,
                    Duration = Math.Round(duration.TotalSeconds,2),
                    CompanyId = 17048,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 Time Series Comparison",
                };
   
             

                // CreateLog replaces the DateTime given above with its own.
                pageTestResultLog.CreateLog(pageTestResultLogJson);

                // The five health-check entries use one fixed Id and are told apart by
                // HealthCheckType. CurrentValue holds the metric's ToString text.
                var loadTime = new ServiceHealthCheckLog{
                    Id = Guid.Parse("08ddda1f-3058-4e31-8330-c7e52fa0066b"),
                    CreatedUtcDateTime = DateTime.UtcNow,
                    HealthCheckType = "LoadTime",
                    CurrentValue = metrics["LoadTime"].ToString(),
                    TotalValue = "",                  
                };
                var TotalTransferredKB = new ServiceHealthCheckLog
                {
                    Id = Guid.Parse("08ddda1f-3058-4e31-8330-c7e52fa0066b"),
                    CreatedUtcDateTime = DateTime.UtcNow,
                    HealthCheckType = "TotalTransferredKB",
                    CurrentValue = metrics["TotalTransferredKB"].ToString(),
                    TotalValue = "",
                  
                };
                var TotalResourcesKB = new ServiceHealthCheckLog
                {
                    Id = Guid.Parse("08ddda1f-3058-4e31-8330-c7e52fa0066b"),
                    CreatedUtcDateTime = DateTime.UtcNow,
                    HealthCheckType = "TotalResourcesKB",
                    CurrentValue = metrics["TotalResourcesKB"].ToString(),
                    TotalValue = "",
                 
                };
               
                var DOMContentLoadedTime = new ServiceHealthCheckLog
                {
                    Id = Guid.Parse("08ddda1f-3058-4e31-8330-c7e52fa0066b"),
                    CreatedUtcDateTime = DateTime.UtcNow,
                    HealthCheckType = "DOMContentLoadedTime",
                    CurrentValue =  metrics["DOMContentLoadedTime"].ToString(),
                    TotalValue = "",
                  
                };

                var TotalRequests = new ServiceHealthCheckLog
                {
                    Id = Guid.Parse("08ddda1f-3058-4e31-8330-c7e52fa0066b"),
                    CreatedUtcDateTime = DateTime.UtcNow,
                    HealthCheckType = "TotalRequests",
                    CurrentValue =  metrics["TotalRequests"].ToString(),
                    TotalValue = "",
               
                };
                
                ServiceHealthCheckLog[] serviceHealthCheckLogs = new ServiceHealthCheckLog[]{
                    loadTime,
                    TotalTransferredKB,
                    TotalResourcesKB,
                    DOMContentLoadedTime,
                    TotalRequests
                };
                foreach(ServiceHealthCheckLog model in serviceHealthCheckLogs){
                    // Each call is awaited synchronously before the next. A faulted one throws
                    // AggregateException, so the later entries and the assertion below are
                    // skipped.
                    Utility.CallApi(model).Wait();
                }
            }


          
            if(hasSubmitIotRuleSetup)
            {
                // Both assertions throw NUnit result exceptions, ending the test here.
                Assert.Pass();
            }else{
                Assert.Fail();
            }
        }


 
        [TearDown]
        public void close_Browser()
        {
            // Runs after the test body whatever its outcome.
            driverUtil.Close();
        }
    }
}
