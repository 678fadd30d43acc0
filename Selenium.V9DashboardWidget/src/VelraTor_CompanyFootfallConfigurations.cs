/*
 * Runs an NUnit browser test that logs in, opens the company footfall configurations app page and
 * waits for its jQuery Ajax requests to finish. The SeleniumBase helper is started in SetUp and
 * closed in TearDown, and it supplies the driver and the performance metrics in between. Whatever
 * the waits produce, the finally block logs one page-test row and posts five health-check records
 * tagged with this page's Id. After that, the test passes or fails on the readiness flag.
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
    /// Both test steps share these fields, and the login step must run first because DashBoardReady
    /// is invoked only from it.
    /// </summary>
    public class VelraTor_CompanyFootfallConfigurations {   
        PageTestResultLog pageTestResultLog; 
        private IWebDriver _webDriver = null;
        /// <summary>
        /// One helper per fixture instance; it is the single source of the driver, the metrics
        /// dictionary and browser shutdown.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
       

        public VelraTor_CompanyFootfallConfigurations()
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
            // Asserts on the landing page title before typing credentials, so a wrong or
            // unreachable site fails here instead of at a missing element.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>"); 
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Until throws WebDriverTimeoutException if the viewer path never appears within 60 s,
            // which means the if below only ever sees true.
            bool readyPage = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
            .Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            if (readyPage) {
                DashBoardReady();
            }
           
        }

        /// <summary>
        /// Public but not marked [Test], so NUnit does not run it on its own; it relies on the
        /// logged-in browser left by CorrectLoginCredential.
        /// </summary>
        public void DashBoardReady()
        {
            string dURL = "https://v9.portal.example/v9/Apps/FootfallData/CompanyFootfallConfigurations";
            Console.WriteLine(dURL);
            _webDriver = driverUtil.getDriverAndSetUrl(dURL);
            // The clock below starts only after GoToUrl returns, so the initial page load is
            // outside Duration.
            _webDriver.Navigate().GoToUrl(dURL);

            //Measures the time at test start
            DateTime startTime = DateTime.Now;

            //check page on Ajax Complete before starting the test
            bool dashboardReady = false;

            // Only WebDriverTimeoutException is caught here; any other exception skips the asserts
            // but still passes through finally, so metrics are logged.
            try
            {
                // Wait until the page is fully loaded
                bool pageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                    .Until(driver =>
                    {
                        // Zero active jQuery requests is taken as the page having finished loading
                        // its data.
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

                // When the first wait succeeds, pageReady is true, so the else branch is reached
                // only if that wait returns false, not on a timeout, which goes to the outer
                // catch.
                if (pageReady)
                {
                    try
                    {
                        // A further 30 s idle check that must also pass before dashboardReady is
                        // set; its timeout is handled by the inner catch and prints a different
                        // message.
                        var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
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
                // For example, if the waits took 5.678 s, Duration is recorded as 5.68.
                TimeSpan ts = (DateTime.Now - startTime);
                string getFirstContentfulPaint = String.Format("{0:0.00}", ts.TotalSeconds);
                // Requires the helper to return all five metric keys used below; the same
                // dictionary is also stored on the helper.
                Dictionary<string, object> metrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = metrics;

                // CompanyId and the two name fields are fixed for this page, while Duration and
                // TestResult come from the waits above.
                object pageTestResult = new {
                    DateTime = DateTime.Now,
                    Url = dURL,
                    WebsiteName= "[VelraTor] V9 Apps Company Footfall Configurations",
                    MethodName= dURL,
                    TestResult = dashboardReady,
                    Duration =  Math.Round(ts.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 Apps Company Footfall Configurations"
                };
                pageTestResultLog.CreateLog(pageTestResult);
                // Posts one record per metric, all with the same Id, so each health check is told
                // apart only by HealthCheckType.
                ServiceHealthCheckLog[] logs = new ServiceHealthCheckLog[] {
                    new ServiceHealthCheckLog {
                        Id = Guid.Parse("08dd1504-8fd6-4035-81a8-00e65f5cf404"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue = metrics["LoadTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog {
                        Id = Guid.Parse("08dd1504-8fd6-4035-81a8-00e65f5cf404"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = metrics["TotalTransferredKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog {
                        Id = Guid.Parse("08dd1504-8fd6-4035-81a8-00e65f5cf404"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = metrics["TotalResourcesKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog {
                        Id = Guid.Parse("08dd1504-8fd6-4035-81a8-00e65f5cf404"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = metrics["DOMContentLoadedTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog {
                        Id = Guid.Parse("08dd1504-8fd6-4035-81a8-00e65f5cf404"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = metrics["TotalRequests"].ToString(),
                        TotalValue = ""
                    }
                };
            foreach (ServiceHealthCheckLog log in logs) {
                // Blocks on each call in turn; a failure here propagates and the test ends without
                // reaching Assert.Pass or Assert.Fail.
                Utility.CallApi(log).Wait();
            }         
            }
             

            // dashboardReady is true only if both idle waits finished in time, so any caught
            // timeout becomes Assert.Fail.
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
        /// NUnit calls this after every test in the fixture, whatever the outcome, so the browser
        /// is not left open.
        /// </summary>
        [TearDown]

        public void close_Browser()
        {
            driverUtil.Close();
           
        }   
    }
}
