/*
 * An NUnit browser test that signs in, opens the footfall trend analytics page, waits for jQuery
 * AJAX activity to stop and records how it went. SetUp and TearDown open and close the browser via
 * the shared SeleniumBase helper. After the login redirect, DashBoardReady measures the wait. In
 * its finally block it writes a PageTestResult and five health-check entries, then passes or fails
 * the test on whether both waits finished.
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
    public class VelraTor_V9_Trend_Analytics
    {
        /// <summary>
        /// Created in the constructor and used by DashBoardReady to store the result row.
        /// </summary>
        private PageTestResultLog pageTestResultLog ;

        /// <summary>
        /// Holds the driver from login, then the one DashBoardReady gets back from
        /// getDriverAndSetUrl.
        /// </summary>
        private IWebDriver _webDriver;

        /// <summary>
        /// All browser work in start_Browser, the test steps and close_Browser goes through this
        /// helper. NUnit calls start_Browser first and close_Browser last.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();

        public VelraTor_V9_Trend_Analytics()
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

            // If the title lacks V9, the test fails right away and no credentials are entered.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("tester@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();


            // Until returns true when the URL shows the viewer path, or throws
            // WebDriverTimeoutException after 60 seconds. The throw ends the test without
            // DashBoardReady, so nothing is logged.
            bool isReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            if(isReady){
                DashBoardReady();
            }

        }

        public void  DashBoardReady(){
            string targetUrl = "https://dashboard.example/v9/Apps/FootfallReporting/TrendAnalytics";
            Console.WriteLine(targetUrl);

            _webDriver = driverUtil.getDriverAndSetUrl(targetUrl);


            _webDriver.Navigate().GoToUrl(targetUrl);

            // Started after GoToUrl returns, so Duration spans only the jQuery waits. For example,
            // 3 s and 0.5 s of waiting log about 3.5 s.
            DateTime startTime = DateTime.Now;
            // Becomes true only after both waits succeed. It is stored as TestResult and picks
            // which assertion ends the test.
            var hasSubmitIotRuleSetup =false;

            try
            {
                // Wait until jQuery.active is 0 (AJAX requests finished)
                bool isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver => {
                    // jQuery.active counts jQuery AJAX requests not yet finished. Until keeps
                    // polling until this is true, or throws WebDriverTimeoutException after 60
                    // seconds into the outer catch.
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
                        // Second check with a 30 second limit. A timeout is caught just below, so
                        // hasSubmitIotRuleSetup remains false.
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
                // Catches timeouts only. Any other exception runs the finally block and then
                // escapes the test.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {

   

                // Reached after success, timeout or error, so failing runs still produce a row and
                // health checks.
                DateTime stopTime = DateTime.Now;
                TimeSpan duration = stopTime - startTime;

                string totalTimeTaken = string.Format("{0:0.00}",duration.TotalSeconds);

         
                // Fetch the performance metrics for the entire page load
                Dictionary<string, object> metrics = driverUtil.GetPerformanceMetrics();
                // Every key read below must exist. A missing one throws KeyNotFoundException
                // within finally, replacing any exception in flight and stopping the logging that
                // follows.
                driverUtil.PerformanceMetrics =  metrics;

                // Property names must match PageTestResult for the JSON copy in CreateLog.
                // Duration keeps two decimals: 3.456 s becomes 3.46.
                object pageTestResultLogJson = new{

                    DateTime = DateTime.Now,
                    Url = targetUrl,
                    WebsiteName = "[VelraTor] V9 Trend Analytics",
                    MethodName = targetUrl,
                    TestResult = hasSubmitIotRuleSetup,
                    Duration = Math.Round(duration.TotalSeconds,2),
                    CompanyId = 17048,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 Trend Analytics",
                };
   
             

                // CreateLog stamps its own DateTime over the one set above.
                pageTestResultLog.CreateLog(pageTestResultLogJson);

                // Five entries carry the same fixed Id, distinguished by HealthCheckType, with
                // CurrentValue as the metric's ToString text.
                var loadTime = new ServiceHealthCheckLog{
                    Id = Guid.Parse("08dcfe43-2d6b-4eb7-8cf1-8e2787116f9c"),
                    CreatedUtcDateTime = DateTime.UtcNow,
                    HealthCheckType = "LoadTime",
                    CurrentValue = metrics["LoadTime"].ToString(),
                    TotalValue = "",                  
                };
                var TotalTransferredKB = new ServiceHealthCheckLog
                {
                    Id = Guid.Parse("08dcfe43-2d6b-4eb7-8cf1-8e2787116f9c"),
                    CreatedUtcDateTime = DateTime.UtcNow,
                    HealthCheckType = "TotalTransferredKB",
                    CurrentValue = metrics["TotalTransferredKB"].ToString(),
                    TotalValue = "",
                  
                };
                var TotalResourcesKB = new ServiceHealthCheckLog
                {
                    Id = Guid.Parse("08dcfe43-2d6b-4eb7-8cf1-8e2787116f9c"),
                    CreatedUtcDateTime = DateTime.UtcNow,
                    HealthCheckType = "TotalResourcesKB",
                    CurrentValue = metrics["TotalResourcesKB"].ToString(),
                    TotalValue = "",
                 
                };
               
                var DOMContentLoadedTime = new ServiceHealthCheckLog
                {
                    Id = Guid.Parse("08dcfe43-2d6b-4eb7-8cf1-8e2787116f9c"),
                    CreatedUtcDateTime = DateTime.UtcNow,
                    HealthCheckType = "DOMContentLoadedTime",
                    CurrentValue =  metrics["DOMContentLoadedTime"].ToString(),
                    TotalValue = "",
                  
                };

                var TotalRequests = new ServiceHealthCheckLog
                {
                    Id = Guid.Parse("08dcfe43-2d6b-4eb7-8cf1-8e2787116f9c"),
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
                    // Wait makes the calls run one after another. A faulted call surfaces as
                    // AggregateException, skipping the rest and the assertion below.
                    Utility.CallApi(model).Wait();
                }
            }


          
            if(hasSubmitIotRuleSetup)
            {
                // Assert.Pass and Assert.Fail each throw an NUnit result exception that ends the
                // test.
                Assert.Pass();
            }else{
                Assert.Fail();
            }
        }


 
        [TearDown]
        public void close_Browser()
        {
            // NUnit calls this after the test body, whether it passed, failed or threw.
            driverUtil.Close();
        }
    }
}
