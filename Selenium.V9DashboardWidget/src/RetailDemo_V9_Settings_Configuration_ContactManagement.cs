/*
 * Runs a browser check of a contact-management configuration page across three tabs. A login test,
 * marked ignored, signs in and then calls DashBoardReady. DashBoardReady opens the page and, for
 * the first tab and then after clicking Data and Commercial, waits for jQuery to report no active
 * requests and logs a timed entry with browser performance metrics. Each tab's flag is folded into
 * allPassed, and the final assertion passes only if all three logged flags are true and no
 * exception interrupted the flow. SetUp and TearDown wrap every test with the SeleniumBase
 * helper's Init_Browser and Close.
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
    public class RetailDemo_V9_Settings_Configuration_ContactManagement
    {
        /// <summary>
        /// Built once per instance in the constructor and receives one entry per tab through
        /// CreateLog, written whether that tab's check passed or not.
        /// </summary>
        private PageTestResultLog pageTestResultLog;

        public RetailDemo_V9_Settings_Configuration_ContactManagement()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// Assigned from driverUtil.getDriverAndSetUrl before each navigation; DashBoardReady
        /// reassigns it for the contact page.
        /// </summary>
        IWebDriver _webDriver;
        /// <summary>
        /// Supplies Init_Browser for SetUp, Close for TearDown, and GetPerformanceMetrics for each
        /// entry, whose result is also stored on its PerformanceMetrics property.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        /// <summary>
        /// NUnit runs this before every test, so the browser exists before the test asks driverUtil
        /// for a driver.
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
            var baseUrl = "https://v9.fensatix.example/v9/";
            _webDriver = driverUtil.getDriverAndSetUrl(baseUrl);
            _webDriver.Navigate().GoToUrl(baseUrl);
            // Confirms the sign-in page loaded before any fields are filled.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("retail.demo@fensatix.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Waits up to 60 seconds for a fully loaded document with no login button left. A
            // timeout throws WebDriverTimeoutException, so DashBoardReady is not reached.
            bool ret = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).
                    ExecuteScript("return document.readyState").
                    Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (ret == true)
            {
               DashBoardReady();
            }
            
        }
        
        

        public void DashBoardReady()  {
            var target = "https://v9.fensatix.example/v9/Configuration/ContactManagement";
            Console.WriteLine(target);
            _webDriver = driverUtil.getDriverAndSetUrl(target);
            _webDriver.Navigate().GoToUrl(target);
            // Starts timing the first tab's entry, including both jQuery waits below.
            DateTime startTime = DateTime.Now;
            
            // Reused for each tab in turn: it holds the current tab's result, which is logged and
            // then folded into allPassed.
            bool functionalPass = false;
            // Starts true and is ANDed with each tab's flag right after its entry is logged, so
            // one failed tab fails the run; for flags true, false, true it goes true, false,
            // false.
            bool allPassed = true;
            try
            {
                //wait until the javascript has loaded on the target page
                var pageLoadStatus = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver => (bool)((IJavaScriptExecutor)driver).ExecuteScript("return jQuery.active == 0"));
                if (pageLoadStatus)
                {
                    try
                    {
                        // A second 30-second wait; a timeout leaves functionalPass false while the
                        // finally block still logs the first entry.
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
                // Only timeouts are caught here; any other exception still runs the finally block
                // and then leaves the method before the assertion.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally {
                // Everything after the first load sits in this try, so a missing tab, a click
                // error or an absent metrics key is printed and fails the run instead of escaping
                // the finally block.
                try {
                // Calculate the time taken
                TimeSpan duration = DateTime.Now - startTime;
                string durationSec = String.Format("{0:0.00}", duration.TotalSeconds);
                // Indexing a key that GetPerformanceMetrics did not return throws
                // KeyNotFoundException, which the catch below handles.
                Dictionary<string, object> performanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics =  performanceMetrics;
                // Duration is rounded to two decimals (2.004 s is logged as 2.0), and Url and
                // MethodName both hold the target string.
                var rlog = new { 
                    DateTime = DateTime.Now,
                    Url = target, 
                    WebsiteName = "V9 Configuration_ContactManagement > Technical Tab",
                    MethodName =  target,
                    TestResult = functionalPass,
                    Duration = Math.Round(duration.TotalSeconds,2),
                    CompanyId = 19425,
                    LoadTime = performanceMetrics["LoadTime"], 
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"], 
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "V9 Configuration_ContactManagement > Technical Tab"
                };
                pageTestResultLog.CreateLog(rlog);
                // Records the first tab's result before functionalPass is reused for the Data tab.
                allPassed &= functionalPass;

                // Restarts the clock so this entry times only the Data tab switch.
                startTime = DateTime.Now;
                By Tab2 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Data']");
                // NoSuchElementException is swallowed so polling continues until the tab is
                // displayed and enabled. After 60 seconds the timeout goes to the catch below,
                // skipping this tab's entry and every later one.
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
                IWebElement channelsClickTab2 = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Data']"));
                channelsClickTab2.Click();
                // Reset before the wait so a leftover true from the first tab cannot mark this tab
                // as passed.
                functionalPass = false;
                //wait until the javascript has loaded on the target page
                try
                {
                    new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver => (bool)((IJavaScriptExecutor)driver).ExecuteScript("return jQuery.active == 0"));

                    // Page is ready, so proceed with interactions
                    Console.WriteLine("Page Ready");
                    // The flag for each entry comes from the wait just before it. A timeout leaves
                    // it false.
                    functionalPass = true;
                }
                catch (WebDriverTimeoutException)
                {
                    //notify user of element not being present
                    Console.WriteLine("Element not found");
                }
                // Calculate the time taken
                 duration = DateTime.Now - startTime;
                 durationSec = String.Format("{0:0.00}", duration.TotalSeconds);
                performanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics =  performanceMetrics;
                // Same shape as the first entry; only the names, timing, metrics and flag differ.
                var rlog2 = new { 
                    DateTime = DateTime.Now,
                    Url = target, 
                    WebsiteName = "V9 Configuration_ContactManagement > Data Tab",
                    MethodName =  target,
                    TestResult = functionalPass,
                    Duration = Math.Round(duration.TotalSeconds,2),
                    CompanyId = 19425,
                    LoadTime = performanceMetrics["LoadTime"], 
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"], 
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "V9 Configuration_ContactManagement > Data Tab"
                };
                pageTestResultLog.CreateLog(rlog2);
                // A false here keeps allPassed false even if the Commercial tab later succeeds.
                allPassed &= functionalPass;
                
                // Tab 3 functional test
                startTime = DateTime.Now;
                // Same steps as the Data tab, with a fresh start time, wait, click and log entry.
                By Tab3 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Commercial']");
                new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver => {
                    try {
                        IWebElement element = driver.FindElement(Tab3);
                        return element.Displayed && element.Enabled;
                    }
                    catch (NoSuchElementException) {
                        return false;
                    }
                });
                IWebElement channelsClickTab3 = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Commercial']"));
                channelsClickTab3.Click();
                // Same reset as for the Data tab, so this entry reflects only the Commercial wait.
                functionalPass = false;

                //wait until the javascript has loaded on the target page
                try
                {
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
                // Calculate the time taken
                 duration = DateTime.Now - startTime;
                 durationSec = String.Format("{0:0.00}", duration.TotalSeconds);
                performanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics =  performanceMetrics;
                // Logged last; its flag is also the value functionalPass carries into the final
                // combination.
                var rlog3 = new { 
                    DateTime = DateTime.Now,
                    Url = target, 
                    WebsiteName = "V9 Configuration_ContactManagement > Commercial Tab",
                    MethodName =  target,
                    TestResult = functionalPass,
                    Duration = Math.Round(duration.TotalSeconds,2),
                    CompanyId = 19425,
                    LoadTime = performanceMetrics["LoadTime"], 
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"], 
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "V9 Configuration_ContactManagement > Commercial Tab"
                };
                pageTestResultLog.CreateLog(rlog3);
                // Folds in the Commercial result before the final combination.
                allPassed &= functionalPass;
                }
                catch (Exception ex) {
                    // Reached on any exception after the first load. Entries already logged stay
                    // logged, and forcing the flag false makes the final assertion fail.
                    Console.WriteLine(ex.Message);
                    functionalPass = false;
                }
                // Combines the last tab's flag with the running AND. If the first tab failed but
                // Data and Commercial passed, functionalPass is true but allPassed is false, so
                // the run fails.
                functionalPass = functionalPass && allPassed;
            }

            // In NUnit, Assert.Pass and Assert.Fail both throw, ending the test with the matching
            // outcome after all entries were written.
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
