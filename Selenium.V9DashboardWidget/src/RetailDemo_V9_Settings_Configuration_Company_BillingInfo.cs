/*
 * Runs a browser check of a billing-info configuration page. A login test, marked ignored, fills
 * in the sign-in form, waits for the form to go away, and then calls DashBoardReady.
 * DashBoardReady opens the page, waits for jQuery to report no active requests, and logs a timed
 * Transaction-tab entry with browser performance metrics. It then clicks the Settings tab, waits
 * again, and logs a second entry. Both entries and the final Assert.Pass or Assert.Fail share one
 * functionalPass flag, and SetUp and TearDown wrap every test with the helper's Init_Browser and
 * Close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Microsoft.VisualStudio.TestPlatform.ObjectModel;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Helper;
using SeleniumExtras.WaitHelpers;

namespace Selenium.V9DashboardWidget
{
    /// <summary>
    /// NUnit test fixture; each instance holds its own result log, driver reference and
    /// SeleniumBase helper.
    /// </summary>
    public class RetailDemo_V9_Settings_Configuration_Company_BillingInfo
    {
        /// <summary>
        /// Built once per instance in the constructor and receives one anonymous-object entry per
        /// checked tab through CreateLog.
        /// </summary>
        private PageTestResultLog pageTestResultLog;

        public RetailDemo_V9_Settings_Configuration_Company_BillingInfo()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// Assigned from driverUtil.getDriverAndSetUrl before each navigation, and DashBoardReady
        /// reassigns it for its own target page.
        /// </summary>
        IWebDriver _webDriver;
        /// <summary>
        /// Drives the browser lifecycle: Init_Browser in SetUp, Close in TearDown, and
        /// GetPerformanceMetrics for each log entry, whose result is also stored on its
        /// PerformanceMetrics property.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        /// <summary>
        /// NUnit runs this before every test, so the browser is initialised before the test asks
        /// driverUtil for a driver.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            var baseUrl = "https://v9.fensatix.example/";
            _webDriver = driverUtil.getDriverAndSetUrl(baseUrl);
            _webDriver.Navigate().GoToUrl(baseUrl);
            // Confirms the sign-in page loaded before any fields are filled.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("retail.demo@fensatix.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Polls for up to 60 seconds until the document has finished loading and the login
            // button is no longer present, meaning the form was left. On timeout Until throws
            // WebDriverTimeoutException, so DashBoardReady is not reached.
            bool ret = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).
                    ExecuteScript("return document.readyState").
                    Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (ret == true)
            {
               DashBoardReady();
            }
            
        }
        
        

        public void DashBoardReady()  {
            // The query string picks the record whose page is tested, and this same string is
            // logged as both Url and MethodName.
            var target = "https://v9.fensatix.example/v9/Configuration/BillingInfo?financialEntityName=Retail%20Demo&companyBillingId=04a59923-5fe0-4d3f-a2a4-fa7b2f489691";
            Console.WriteLine(target);
            _webDriver = driverUtil.getDriverAndSetUrl(target);
            _webDriver.Navigate().GoToUrl(target);
            // Starts the clock for the first log entry, so the time spent in the waits below
            // counts toward its Duration.
            DateTime startTime = DateTime.Now;
            
            // Shared by both log entries and the final assertion; it turns true only when the
            // second jQuery wait returns.
            bool functionalPass = false;
            try
            {
                //wait until the javascript has loaded on the target page
                var pageLoadStatus = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver => (bool)((IJavaScriptExecutor)driver).ExecuteScript("return jQuery.active == 0"));
                if (pageLoadStatus)
                {
                    try
                    {
                        // Waits up to 30 more seconds for jQuery.active == 0. A timeout here
                        // leaves functionalPass false, but the finally block still logs the entry.
                        new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver => (bool)((IJavaScriptExecutor)driver).ExecuteScript("return jQuery.active == 0"));

                        // Page is ready, so proceed with interactions
                        Console.WriteLine("Page Ready");
                        functionalPass = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        //notify user of element not being present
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
                // Only timeouts are caught here. Any other exception from the waits still runs the
                // finally block and then leaves the method before the assertion.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally {
                // Everything after the first load sits in this try. A failed metrics lookup, a
                // missing Settings tab or a click error is printed and turns the run into a fail
                // instead of escaping the finally block.
                try {
                // Calculate the time taken
                TimeSpan duration = DateTime.Now - startTime;
                string durationSec = String.Format("{0:0.00}", duration.TotalSeconds);
                // Indexing a key that GetPerformanceMetrics did not return throws
                // KeyNotFoundException, which the catch below handles.
                Dictionary<string, object> performanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics =  performanceMetrics;
                // Duration is rounded to two decimals (3.456 s is logged as 3.46), and TestResult
                // records the flag as it stands after the first load.
                var rlog = new { 
                    DateTime = DateTime.Now,
                    Url = target, 
                    WebsiteName = "V9 Configuration_CompanySettings > Billing Info > Transaction Tab",
                    MethodName =  target,
                    TestResult = functionalPass,
                    Duration = Math.Round(duration.TotalSeconds,2),
                    CompanyId = 19425,
                    LoadTime = performanceMetrics["LoadTime"], 
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"], 
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "V9 Configuration_CompanySettings > Billing Info > Transaction Tab"
                };
                pageTestResultLog.CreateLog(rlog);

                // Restarts the clock so the Settings entry times only the tab switch and its wait.
                startTime = DateTime.Now;
                By Tab2 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Settings']");
                // The lambda swallows NoSuchElementException so polling continues until the tab is
                // displayed and enabled. After 60 seconds the timeout falls to the catch below,
                // and no Settings entry is logged.
                new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver => {
                    try {
                        IWebElement element = driver.FindElement(Tab2);
                        return element.Displayed && element.Enabled;
                    }
                    catch (NoSuchElementException) {
                        return false;
                    }
                });
                // The tab is located again after the wait and clicked to switch views.
                IWebElement channelsClickTab2 = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Settings']"));
                channelsClickTab2.Click();
                //wait until the javascript has loaded on the target page
                try
                {
                    new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver => (bool)((IJavaScriptExecutor)driver).ExecuteScript("return jQuery.active == 0"));

                    // Page is ready, so proceed with interactions
                    Console.WriteLine("Page Ready");
                }
                catch (WebDriverTimeoutException)
                {
                    //notify user of element not being present
                    Console.WriteLine("Element not found");
                    // Only a timeout clears the flag here; on success the Settings entry carries
                    // the value left by the first check.
                    functionalPass = false;
                }
                // Calculate the time taken
                 duration = DateTime.Now - startTime;
                 durationSec = String.Format("{0:0.00}", duration.TotalSeconds);
                performanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics =  performanceMetrics;
                // Uses the same target URL as the first entry; only the names, timing, metrics and
                // flag differ.
                var rlog2 = new { 
                    DateTime = DateTime.Now,
                    Url = target, 
                    WebsiteName = "V9 Configuration_CompanySettings > Billing Info > Settings Tab",
                    MethodName =  target,
                    TestResult = functionalPass,
                    Duration = Math.Round(duration.TotalSeconds,2),
                    CompanyId = 19425,
                    LoadTime = performanceMetrics["LoadTime"], 
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"], 
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "V9 Configuration_CompanySettings > Billing Info > Settings Tab"
                };
                pageTestResultLog.CreateLog(rlog2);
                }
                catch (Exception ex) {
                Console.WriteLine(ex.Message);
                functionalPass = false;
                }
            }

            // In NUnit, Assert.Pass and Assert.Fail both throw, ending the test with the matching
            // outcome after the entries above were written.
            if (functionalPass)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }

        }
        /// <summary>
        /// NUnit runs this after every test, including one that ended through Assert.Fail or an
        /// exception.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
