/*
 * An NUnit browser test that signs in to the dashboard, opens the thresholds page, waits for its
 * jQuery AJAX traffic to settle and records the outcome. SetUp and TearDown start and close the
 * browser through the shared SeleniumBase helper. After login, DashBoardReady times the wait and,
 * in its finally block, writes a PageTestResult and five health-check entries. It then passes or
 * fails the test on whether the wait succeeded.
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
    public class VelraTor_V9_Thresholds
    {
        /// <summary>
        /// Built once in the constructor and reused for the result row that DashBoardReady writes.
        /// </summary>
        private PageTestResultLog pageTestResultLog ;

        /// <summary>
        /// Assigned in CorrectLoginCredential and reassigned in DashBoardReady from
        /// getDriverAndSetUrl.
        /// </summary>
        private IWebDriver _webDriver;

        /// <summary>
        /// start_Browser, both navigation steps and close_Browser all go through this one helper.
        /// NUnit calls start_Browser before the test and close_Browser after it.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();

        public VelraTor_V9_Thresholds()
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

            // Fails the test before any credentials are typed if the landing page title lacks V9.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("tester@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();


            // Until returns true once the URL contains the viewer path, or throws
            // WebDriverTimeoutException after 60 seconds. The throw ends the test before
            // DashBoardReady runs, so nothing is logged.
            bool isReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            if(isReady){
                DashBoardReady();
            }

        }

        public void  DashBoardReady(){
            string targetUrl = "https://dashboard.example/v9/threshold/index";
            Console.WriteLine(targetUrl);

            _webDriver = driverUtil.getDriverAndSetUrl(targetUrl);


            _webDriver.Navigate().GoToUrl(targetUrl);

            // The clock starts after GoToUrl returns, so Duration measures the jQuery waits. For
            // example, waits of 4 s and 1.5 s give about 5.5 s.
            DateTime startTime = DateTime.Now;
            // Set to true only after both waits finish. It becomes the logged TestResult and
            // chooses Assert.Pass or Assert.Fail.
            var hasSubmitIotRuleSetup =false;

            try
            {
                // Wait until jQuery.active is 0 (AJAX requests finished)
                bool isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver => {
                    // jQuery.active counts open jQuery AJAX requests. Until polls this lambda
                    // until it yields true, or throws WebDriverTimeoutException after 60 seconds
                    // into the outer catch.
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
                        // A second check with its own 30 second limit. A timeout here lands in the
                        // inner catch, leaving hasSubmitIotRuleSetup false.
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
                // Only timeouts are caught. Any other exception still runs the finally block, then
                // propagates out of the test.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {

   

                // Runs whether the waits passed, timed out or threw, so failed runs are logged
                // too.
                DateTime stopTime = DateTime.Now;
                TimeSpan duration = stopTime - startTime;

                string totalTimeTaken = string.Format("{0:0.00}",duration.TotalSeconds);

         
                // Fetch the performance metrics for the entire page load
                Dictionary<string, object> metrics = driverUtil.GetPerformanceMetrics();
                // Each key read below must exist. A missing one throws KeyNotFoundException inside
                // finally, which replaces any exception already in flight and skips the remaining
                // logging.
                driverUtil.PerformanceMetrics =  metrics;

                // The property names must match PageTestResult, because CreateLog copies the
                // values over through a JSON round trip. Duration rounds to two places: 12.3456 s
                // becomes 12.35.
                object pageTestResultLogJson = new{

                    DateTime = DateTime.Now,
                    Url = targetUrl,
                    WebsiteName = "[VelraTor] V9 Thresholds",
                    MethodName = targetUrl,
                    TestResult = hasSubmitIotRuleSetup,
                    Duration = Math.Round(duration.TotalSeconds,2),
                    CompanyId = 17048,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 Thresholds",
                };
   
             

                // CreateLog swaps the DateTime set above for its own timestamp.
                pageTestResultLog.CreateLog(pageTestResultLogJson);

                // All five entries share one fixed Id and differ only by HealthCheckType. Each
                // CurrentValue is the metric's ToString text.
                var loadTime = new ServiceHealthCheckLog{
                    Id = Guid.Parse("08dcffcf-9e48-4f3a-8177-8f400c4631dd"),
                    CreatedUtcDateTime = DateTime.UtcNow,
                    HealthCheckType = "LoadTime",
                    CurrentValue = metrics["LoadTime"].ToString(),
                    TotalValue = "",                  
                };
                var TotalTransferredKB = new ServiceHealthCheckLog
                {
                    Id = Guid.Parse("08dcffcf-9e48-4f3a-8177-8f400c4631dd"),
                    CreatedUtcDateTime = DateTime.UtcNow,
                    HealthCheckType = "TotalTransferredKB",
                    CurrentValue = metrics["TotalTransferredKB"].ToString(),
                    TotalValue = "",
                  
                };
                var TotalResourcesKB = new ServiceHealthCheckLog
                {
                    Id = Guid.Parse("08dcffcf-9e48-4f3a-8177-8f400c4631dd"),
                    CreatedUtcDateTime = DateTime.UtcNow,
                    HealthCheckType = "TotalResourcesKB",
                    CurrentValue = metrics["TotalResourcesKB"].ToString(),
                    TotalValue = "",
                 
                };
               
                var DOMContentLoadedTime = new ServiceHealthCheckLog
                {
                    Id = Guid.Parse("08dcffcf-9e48-4f3a-8177-8f400c4631dd"),
                    CreatedUtcDateTime = DateTime.UtcNow,
                    HealthCheckType = "DOMContentLoadedTime",
                    CurrentValue =  metrics["DOMContentLoadedTime"].ToString(),
                    TotalValue = "",
                  
                };

                var TotalRequests = new ServiceHealthCheckLog
                {
                    Id = Guid.Parse("08dcffcf-9e48-4f3a-8177-8f400c4631dd"),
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
                    // Wait blocks until each call completes before the next begins. A faulted call
                    // throws AggregateException here, skipping the later entries and the assertion
                    // below.
                    Utility.CallApi(model).Wait();
                }
            }


          
            if(hasSubmitIotRuleSetup)
            {
                // Assert.Pass and Assert.Fail both end the test by throwing NUnit result
                // exceptions.
                Assert.Pass();
            }else{
                Assert.Fail();
            }
        }


 
        [TearDown]
        public void close_Browser()
        {
            // NUnit runs this after the test body whether it passed, failed or threw.
            driverUtil.Close();
        }
    }
}
