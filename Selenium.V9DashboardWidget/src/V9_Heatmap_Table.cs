/*
 * Runs a single NUnit check of one dashboard widget page: it logs in through the login form, waits
 * for the viewer URL, then loads the heatmap table page and waits for jQuery to report zero active
 * AJAX requests. A SeleniumBase instance shared by the SetUp, test and TearDown methods starts the
 * browser, supplies the driver, gathers performance metrics and closes the browser. DashBoardReady
 * times the readiness waits, and its finally block always records a summary through
 * PageTestResultLog and posts ten per-metric health-check records through Utility.CallApi. The
 * test then passes or fails on a flag that only a fully successful readiness check sets.
 */
using OpenQA.Selenium;
using OpenQA.Selenium.Interactions;
using OpenQA.Selenium.Support.UI;
using OpenQA.Selenium.Firefox;
using Selenium.Controller;
using System;
using NUnit.Framework;
using Selenium.Helper;

namespace Selenium.V9DashboardWidget
{
    /// <summary>
    /// For the single test NUnit calls start_Browser, CorrectLoginCredential and close_Browser in
    /// that order, all on the same driverUtil.
    /// </summary>
    public class V9_Heatmap_Table
    {
        /// <summary>
        /// Built once in the constructor; DashBoardReady's finally block hands it the run's summary
        /// record.
        /// </summary>
        private PageTestResultLog pageTestResultLog;


        /// <summary>
        /// Reassigned from getDriverAndSetUrl in both test steps; it is null until
        /// CorrectLoginCredential starts.
        /// </summary>
        IWebDriver _webDriver;
        /// <summary>
        /// Field-initialised so SetUp can use it at once; every browser operation in this class
        /// goes through it.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public V9_Heatmap_Table()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// Runs before the test, so getDriverAndSetUrl below has a started browser to return.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            
            driverUtil.Init_Browser();
        }

        [Test]
        public void CorrectLoginCredential()
        {
            
            string url = "https://v9.vendor.example";
            
            // The driver is fetched for the start URL and then told to navigate there too, so the
            // login page is loaded before its title is checked.
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // If the title lacks the expected text the assertion throws here, before credentials
            // are entered and without any metrics being logged.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("tester@vendor.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("PASSWORD_PLACEHOLDER");
            // Submitting through the login button sends its enclosing form, which holds both
            // fields typed above.
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Returns true as soon as the URL contains the viewer path; after 60 seconds without
            // it, WebDriverTimeoutException propagates out of the test and DashBoardReady is never
            // called.
            var urlTest = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => d.Url.Contains("/v9/dashboard/Viewer"));
            if(urlTest == true){
                DashBoardReady();
            }
         
        }

        /// <summary>
        /// Continues in the signed-in browser session, times how long the heatmap table page takes
        /// to become idle, records the metrics and finishes the test with a pass or a fail.
        /// </summary>
        public void DashBoardReady()
        {
            
            // Stored as both Url and MethodName in the summary record below.
            string url = "https://v9.vendor.example/v9/dashboard/heatmaptable";
            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // Prints where the browser ended up after navigation, so a redirect away from the
            // requested page shows in the output.
            Console.WriteLine("Browser actually at: " + _webDriver.Url);
            
           
          

            // Timing starts after GoToUrl returns, so Duration covers only the readiness
            // waits and the metric collection.
            var start = DateTime.Now;
            
            // Set to true only after both readiness waits succeed; every other path leaves it
            // false and leads to Assert.Fail.
            bool isAssertionPass = false;

            try
            {
                    
                    // First gate: polls the script for up to 60 seconds, retrying while it returns
                    // false; a timeout goes to the outer catch and the second gate never runs.
                    var IsPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
                            {
                                // Check if all AJAX requests are complete
                                
                                var jQueryScript = "return jQuery.active == 0";
                                // Exceptions other than a wait timeout are not caught in this
                                // method, so they propagate once the finally block has logged and
                                // posted.
                                var IspageReady =(bool)((IJavaScriptExecutor)driver).ExecuteScript(jQueryScript);
                                try
                                {
                                    return IspageReady;
                                }
                                catch (NoSuchElementException)
                                {
                                    return false; // Element not found, continue waiting
                                }
                            });

                     if(IsPageReady == true)
                     {
                          try
                          {
                              // Second gate, limited to 30 seconds, repeating the same check.
                              // Example: first gate done at 10 s and this one at 11 s gives
                              // Duration about 11.00 with TestResult true; a timeout here gives
                              // about 40 with TestResult false.
                              var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                              wait.Until(driver =>
                              {
                                  var jQueryScript = "return jQuery.active == 0";
                                  var IspageReady = (bool)((IJavaScriptExecutor)driver).ExecuteScript(jQueryScript);

                                  try
                                  {
                                      
                                      return IspageReady;
                                  }
                                  catch (NoSuchElementException)
                                  {
                                      return false; // Element not found, continue waiting
                                  }
                              });

                              Console.WriteLine("Page Ready");
                              // The only success path; a second-gate timeout is caught by the
                              // inner catch and leaves the flag false.
                              isAssertionPass = true;
                          }
                          catch (WebDriverTimeoutException)
                          {
                              // Element not found within the specified timeout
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

                // Element not found within the specified timeout
                Console.WriteLine("Element not found or a timeout occurred");
               

            }
            finally 
            {
            
                   
                    // The elapsed time includes both waits. For example, 12.345 seconds becomes
                    // "12.35" here and 12.35 in Duration.
                    var stopTime = DateTime.Now - start;
                    string FinalloadTime = string.Format("{0:0.00}", stopTime.TotalSeconds);

                    // Collected after the waits, whether they succeeded or timed out, so every run
                    // logs metrics.
                    var performanceMetrics = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = performanceMetrics;
                    
                
                     // The ten metric fields use the same key names as the health-check records
                     // below; renaming a key means changing both places.
                     var resultData = new
                    {
                        DateTime = DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 Heatmap Table",
                        MethodName = url,
                        TestResult = isAssertionPass,
                        Duration = Math.Round(stopTime.TotalSeconds,2),
                        CompanyId = 17048,
                        LoadTime = performanceMetrics["LoadTime"],
                        TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                        TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                        DOMContentLoaded_UAT = performanceMetrics["DOMContentLoadedTime"],
                        NumberOfRequests_UAT = performanceMetrics["TotalRequests"],
                        FirstContentfulPaint_UAT = performanceMetrics["FirstContentfulPaint"],
                        LargestContentfulPaint_UAT = performanceMetrics["LargestContentfulPaint"],
                        TimeToInteractive_UAT = performanceMetrics["TimeToInteractive"],
                        JavaScriptExecutionTime_UAT = performanceMetrics["JavaScriptExecutionTime"],
                        HTTPRequestTime_UAT = performanceMetrics["HTTPRequestTime"],
                        WidgetName = "V9 Heatmap Table"
                       
                    };
                    // Called before the health-check posts, so a failing post cannot prevent this
                    // call.
                    pageTestResultLog.CreateLog(resultData);
                    
                    
                    // One record per metric, ten in all, differing only in HealthCheckType and in
                    // CurrentValue, the metric's ToString text; TotalValue is an empty string in
                    // each.
                    var V9Object = new Selenium.Databases.PageTest.ServiceHealthCheckLog[]
                    {
                        new Selenium.Databases.PageTest.ServiceHealthCheckLog
                        {
                            // Every record in this array repeats this Id; the other widget classes
                            // use a different Id in all ten of theirs.
                            Id = Guid.Parse("08dd6054-099c-4b7d-885b-94c132c637c3"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "LoadTime",
                            CurrentValue = performanceMetrics["LoadTime"].ToString(), 
                            TotalValue = ""
                        },
                        new Selenium.Databases.PageTest.ServiceHealthCheckLog
                        {
                            Id = Guid.Parse("08dd6054-099c-4b7d-885b-94c132c637c3"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "TotalTransferredKB",
                            CurrentValue = performanceMetrics["TotalTransferredKB"].ToString(), 
                            TotalValue = ""
                        },
                        new Selenium.Databases.PageTest.ServiceHealthCheckLog
                        {
                            Id = Guid.Parse("08dd6054-099c-4b7d-885b-94c132c637c3"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "TotalResourcesKB",
                            CurrentValue = performanceMetrics["TotalResourcesKB"].ToString(), 
                            TotalValue = ""
                        },
                        new Selenium.Databases.PageTest.ServiceHealthCheckLog
                        {
                            Id = Guid.Parse("08dd6054-099c-4b7d-885b-94c132c637c3"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "DOMContentLoadedTime",
                            CurrentValue = performanceMetrics["DOMContentLoadedTime"].ToString(), 
                            TotalValue = ""
                        },
                        new Selenium.Databases.PageTest.ServiceHealthCheckLog
                        {
                            Id = Guid.Parse("08dd6054-099c-4b7d-885b-94c132c637c3"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "TotalRequests",
                            CurrentValue = performanceMetrics["TotalRequests"].ToString(), 
                            TotalValue = ""
                        },
                        new Selenium.Databases.PageTest.ServiceHealthCheckLog
                        {
                            Id = Guid.Parse("08dd6054-099c-4b7d-885b-94c132c637c3"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "FirstContentfulPaint",
                            CurrentValue = performanceMetrics["FirstContentfulPaint"].ToString(), 
                            TotalValue = ""
                        },
                        new Selenium.Databases.PageTest.ServiceHealthCheckLog
                        {
                            Id = Guid.Parse("08dd6054-099c-4b7d-885b-94c132c637c3"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "LargestContentfulPaint",
                            CurrentValue = performanceMetrics["LargestContentfulPaint"].ToString(), 
                            TotalValue = ""
                        },
                        new Selenium.Databases.PageTest.ServiceHealthCheckLog
                        {
                            Id = Guid.Parse("08dd6054-099c-4b7d-885b-94c132c637c3"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "TimeToInteractive",
                            CurrentValue = performanceMetrics["TimeToInteractive"].ToString(), 
                            TotalValue = ""
                        },
                        new Selenium.Databases.PageTest.ServiceHealthCheckLog
                        {
                            Id = Guid.Parse("08dd6054-099c-4b7d-885b-94c132c637c3"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "JavaScriptExecutionTime",
                            CurrentValue = performanceMetrics["JavaScriptExecutionTime"].ToString(), 
                            TotalValue = ""
                        },
                        new Selenium.Databases.PageTest.ServiceHealthCheckLog
                        {
                            Id = Guid.Parse("08dd6054-099c-4b7d-885b-94c132c637c3"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "HTTPRequestTime",
                            CurrentValue = performanceMetrics["HTTPRequestTime"].ToString(), 
                            TotalValue = ""
                        },
                    };   
                    
                    // Posts the records one after another in array order, blocking on each.
                    foreach (var EachObject in V9Object)
                    {
                        // A faulted task makes Wait throw an AggregateException, which skips the
                        // remaining posts and the final assertion.
                        Selenium.Helper.Utility.CallApi(EachObject).Wait();
                    }
                    
                
            }
            

            // Assert.Pass and Assert.Fail both end the test by throwing NUnit result exceptions,
            // which CorrectLoginCredential passes up unchanged.
            if(isAssertionPass == true)
            {
                Assert.Pass();
            }
            else
            {
                // Reached when either gate timed out: the first after 60 seconds or the second
                // after 30.
                Assert.Fail();
            }
          
        }

        

        /// <summary>
        /// Runs after the test regardless of its outcome, so the browser from SetUp is closed after
        /// each run.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            // Goes through driverUtil, not _webDriver, so this line does not depend on the test
            // having assigned the driver field.
            driverUtil.Close();

            }
    }
}
