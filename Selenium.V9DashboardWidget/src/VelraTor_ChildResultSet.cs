/*
 * Runs an NUnit browser test that signs in to the portal, opens the child result set app page and
 * checks that its jQuery Ajax traffic goes idle. A SeleniumBase helper owns the browser: SetUp
 * starts it before each test, the test asks it for the driver, and TearDown closes it afterwards.
 * After the waits, the helper's performance metrics are written as one page-test log row and sent
 * as five health-check records. Only then is the test passed or failed from the readiness flag.
 * The reporting sits in a finally block, so it runs even when a wait times out.
 */
using System;
using System.Collections.Generic;
using OpenQA.Selenium;
using NUnit.Framework;
using OpenQA.Selenium.Interactions;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Databases.PageTest;
using Selenium.Helper;


namespace Selenium.V9DashboardWidget { 
    /// <summary>
    /// Fields are shared between the login step and DashBoardReady; _webDriver is taken again from
    /// driverUtil before each navigation rather than kept from construction.
    /// </summary>
    public class VelraTor_ChildResultSet {   
        PageTestResultLog pageTestResultLog; 
        private IWebDriver _webDriver = null;
        /// <summary>
        /// Created with the fixture and used for browser start, driver lookup, metrics and close;
        /// SetUp calls Init_Browser on it before the test body runs.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
       

        public VelraTor_ChildResultSet()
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
            string sURL = "https://v9.portal.example";

            _webDriver = driverUtil.getDriverAndSetUrl(sURL);
            _webDriver.Navigate().GoToUrl(sURL);
            // Fails the test at once if the landing page title lacks V9, before any credentials
            // are typed.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>"); 
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Until returns only once the URL contains the viewer path and otherwise throws
            // WebDriverTimeoutException after 60 s. So readyPage is always true when the next line
            // runs, and a failed login surfaces as that exception.
            bool readyPage = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
            .Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            if (readyPage) {
                DashBoardReady();
            }
           
        }

        /// <summary>
        /// Called only from CorrectLoginCredential after login; its Assert.Pass or Assert.Fail at
        /// the end decides the test's outcome.
        /// </summary>
        public void DashBoardReady()
        {
            string dURL = "https://v9.portal.example/v9/Apps/FootFallData/ChildResultSet";
            Console.WriteLine(dURL);
            _webDriver = driverUtil.getDriverAndSetUrl(dURL);
            _webDriver.Navigate().GoToUrl(dURL);

            //Measures the time at test start
            DateTime startTime = DateTime.Now;

            //check page on Ajax Complete before starting the test
            bool dashboardReady = false;

            // A timeout in either wait is caught below, so dashboardReady stays false and control
            // still reaches the reporting in finally.
            try
            {
                // Wait until the page is fully loaded
                bool pageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                    .Until(driver =>
                    {
                        // jQuery.active counts jQuery Ajax requests still in flight, so the wait
                        // keeps polling until none remain.
                        string jsScript = "return jQuery.active == 0";
                        bool pR = (bool)((IJavaScriptExecutor)driver).ExecuteScript(jsScript);
                        try
                        {
                            return pR;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }
                    });

                if (pageReady)
                {
                    try
                    {
                        var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        // A second idle check with its own 30 s limit; dashboardReady becomes true
                        // only when both checks succeed, and a timeout here is caught and leaves
                        // it false.
                        wait.Until(driver =>
                        {
                            string jsScript = "return jQuery.active == 0";
                            bool pR = (bool)((IJavaScriptExecutor)driver).ExecuteScript(jsScript);
                            try
                            {
                                return pR;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                    
                        Console.WriteLine("Page Ready");
                        dashboardReady = true; 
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
            finally {
                // startTime was taken after navigation, so Duration covers only the Ajax
                // waits. For example, 8.004 s is logged as 8.
                TimeSpan ts = (DateTime.Now - startTime);
                string getFirstContentfulPaint = String.Format("{0:0.00}", ts.TotalSeconds);
                // The indexers below expect the returned dictionary to hold LoadTime,
                // TotalTransferredKB, TotalResourcesKB, DOMContentLoadedTime and TotalRequests; a
                // missing key throws KeyNotFoundException out of finally.
                Dictionary<string, object> metrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = metrics;

                // Url and MethodName both hold dURL, and TestResult is false whenever a wait timed
                // out, so failed runs are logged too.
                object pageTestResult = new {
                    DateTime = DateTime.Now,
                    Url = dURL,
                    WebsiteName= "[VelraTor] V9 Apps Child Result Set",
                    MethodName= dURL,
                    TestResult = dashboardReady,
                    Duration =  Math.Round(ts.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 Apps Child Result Set"
                };
                pageTestResultLog.CreateLog(pageTestResult);

                // Five records share one Id and differ only by HealthCheckType, each carrying one
                // metric converted to a string, with TotalValue left empty.
                ServiceHealthCheckLog[] logs = new ServiceHealthCheckLog[] {
                    new ServiceHealthCheckLog {
                        Id = Guid.Parse("08ddda23-beb4-47d7-8e10-1ca29a4adcbc"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue = metrics["LoadTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog {
                        Id = Guid.Parse("08ddda23-beb4-47d7-8e10-1ca29a4adcbc"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = metrics["TotalTransferredKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog {
                        Id = Guid.Parse("08ddda23-beb4-47d7-8e10-1ca29a4adcbc"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = metrics["TotalResourcesKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog {
                        Id = Guid.Parse("08ddda23-beb4-47d7-8e10-1ca29a4adcbc"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = metrics["DOMContentLoadedTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog {
                        Id = Guid.Parse("08ddda23-beb4-47d7-8e10-1ca29a4adcbc"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = metrics["TotalRequests"].ToString(),
                        TotalValue = ""
                    }
                };
            // Each API call is waited on before the next starts, so records go out in array order;
            // an exception from a call leaves the finally block and the assertion below is never
            // reached.
            foreach (ServiceHealthCheckLog log in logs) {
                Utility.CallApi(log).Wait();
            }         
            }
             

            // Assert.Pass and Assert.Fail both end the test by throwing NUnit result exceptions,
            // so nothing after this branch runs.
            if (dashboardReady)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
          
        }

        /// <summary>
        /// Runs after each test, including failed ones, so the browser is closed even when an
        /// assertion or timeout ended the test.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
           
        }   
    }
}
