/*
 * Runs an NUnit browser test for the store location estimator app: it signs in, opens the app
 * viewer and waits for jQuery Ajax activity to drop to zero. The test is marked Ignore, so NUnit
 * skips it. SetUp and TearDown start and close the browser through the SeleniumBase helper. After
 * the waits, a finally block writes one page-test log row with the helper's metrics, and the test
 * then passes or fails on the readiness flag. No health-check records are sent from this fixture.
 */
using System;
using System.Collections.Generic;
using OpenQA.Selenium;
using NUnit.Framework;
using OpenQA.Selenium.Interactions;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Helper;

namespace Selenium.V9DashboardWidget { 
    /// <summary>
    /// The driver field is refreshed from driverUtil in each step, so both steps operate on
    /// whatever browser the helper currently holds.
    /// </summary>
    public class Velrator_App_StoreLocationEstimator {   
        PageTestResultLog pageTestResultLog; 
        private IWebDriver _webDriver = null;
        SeleniumBase driverUtil = new SeleniumBase();
       

        public Velrator_App_StoreLocationEstimator()
        {
            pageTestResultLog = new PageTestResultLog(); 
        }

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();   
        }

        /// <summary>
        /// [Ignore] makes NUnit report this test as skipped instead of running it.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string sURL = "https://v9.portal.example";

            _webDriver = driverUtil.getDriverAndSetUrl(sURL);
            _webDriver.Navigate().GoToUrl(sURL);
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>"); 
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Ready means the document has finished loading and the kc-login button is gone; the
            // URL is not checked. A 60 s timeout throws, so DashBoardReady runs only after
            // success.
            bool readyPage = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                .Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (readyPage) {
                DashBoardReady();
            }
           
        }

        /// <summary>
        /// Entered only from the login step; its final assertion sets the test result.
        /// </summary>
        public void DashBoardReady()
        {
           
            // The clock starts before navigation, so Duration here includes page navigation as
            // well as the Ajax wait.
            DateTime startTime = DateTime.Now;
            string dURL = "https://v9.portal.example/v9/beta/app_viewer?appId=27";
            Console.WriteLine(dURL);
            _webDriver = driverUtil.getDriverAndSetUrl(dURL);
            _webDriver.Navigate().GoToUrl(dURL);

            bool dashboardReady = false;

            // Both waits here use 30 s limits; a timeout in the first is caught by the outer catch
            // and one in the second by the inner catch, and either leaves dashboardReady false.
            try
            {
               
                    // Wait until the page is fully loaded
                    bool pageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30))
                        .Until(driver =>
                        {
                            // Polls until jQuery reports no Ajax requests in flight.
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
                // Elapsed wall-clock time from startTime. For example, 12.346 s becomes
                // Duration 12.35 after rounding to two places.
                TimeSpan ts = (DateTime.Now - startTime);
                string getFirstContentfulPaint = String.Format("{0:0.00}", ts.TotalSeconds);
                // The indexers below expect the LoadTime, TotalTransferredKB and TotalResourcesKB
                // keys; a missing one throws KeyNotFoundException from finally.
                Dictionary<string, object> metrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = metrics;

                // The same fixed text serves as both WebsiteName and WidgetName, and MethodName
                // repeats the page URL.
                object pageTestResult = new {
                    DateTime = DateTime.Now,
                    Url = dURL,
                    WebsiteName= "V9 App Store Location Estimator",
                    MethodName= dURL,
                    TestResult = dashboardReady,
                    Duration =  Math.Round(ts.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    WidgetName = "V9 App Store Location Estimator"
                };
                
                pageTestResultLog.CreateLog(pageTestResult);         
            }
             

            // Runs only after the log row is written, so skipped or failed pages still leave a
            // record before Assert.Fail throws.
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
        /// Closes the browser after each test through the same helper that SetUp initialised.
        /// </summary>
        [TearDown]

        public void close_Browser()
        {
            driverUtil.Close();
           
        }   
    }
}
