/*
 * NUnit fixture that checks the site tree view page settles and records how long it took.
 * DashBoardReady opens the page, waits twice for jQuery's active request count to reach zero, and
 * in a finally block logs duration, metrics and the outcome through PageTestResultLog. Only then
 * does it pass or fail. CorrectLoginCredential, the fixture's sole [Test], is marked Ignore, so
 * NUnit skips it; when it runs, it signs in and then calls DashBoardReady. start_Browser and
 * close_Browser open and close the browser around each test through driverUtil.
 */
using System;
using NUnit.Framework;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Helper;
using OpenQA.Selenium;
using Microsoft.EntityFrameworkCore;

namespace Selenium.V9DashboardWidget
{
    public class Velrator_Settings_Configuration_Site
    {
        /// <summary>
        /// Assigned in the constructor and used once per DashBoardReady run to store the result
        /// record.
        /// </summary>
        PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// Shared browser helper used in SetUp, in both methods to get the driver, in finally for
        /// metrics, and in TearDown.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        public Velrator_Settings_Configuration_Site() {
            pageTestResultLog = new PageTestResultLog();
        }
    
        [SetUp]
        public void start_Browser()
        {
            //Initialize browser
            driverUtil.Init_Browser();
        }

        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string url = @"https://v9.dashboard.example";
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // The title must contain "V9" or the test fails here, before any login input.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Waits up to 60 s for a fully loaded document without a kc-login element; a timeout
            // throws out of the test uncaught.
            bool dashboardReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d =>
               ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (dashboardReady)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Without a [Test] attribute it runs only through CorrectLoginCredential; success requires
        /// both jQuery waits to complete.
        /// </summary>
        public void DashBoardReady()
        {
            // Measured from before the driver call, so Duration covers setup and navigation as well
            // as loading.
            DateTime start = DateTime.Now;
            string url = @"https://v9.dashboard.example/Configuration/SiteTreeView";
            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // Defaults to false, so any timeout is logged and asserted as a failure.
            bool pageActive = false;
            // Only timeouts are caught; another exception is still logged by finally and then
            // propagates past the asserts.
            try
            {
                // Polls at most 30 s for jQuery.active to be zero; timing out skips straight to
                // the outer catch.
                bool isready = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string script = "return jQuery.active == 0";
                    // The cast expects a boolean from the script.
                    bool isReady = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                    try
                    {
                        return isReady;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });
                if (isready)
                {
                    try
                    {
                        // Second check with its own 30 s limit catches requests that begin after
                        // the first check; its timeout is handled locally.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            bool isReady = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return isReady;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }

                        });
                        Console.WriteLine("Page Ready");
                        pageActive = true;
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
            finally
            {
                // If the second wait times out after the first took 5 s, Duration is roughly
                // navigation time plus 35 s.
                var duration = DateTime.Now - start;
                // Metrics are read once the waits end and also saved to the helper's
                // PerformanceMetrics.
                var performanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = performanceMetrics;
                // Duration rounds elapsed seconds to two places, for example 7.891 gives 7.89. The
                // three metric values are looked up by key.
                var item = new
                {
                    DateTime = System.DateTime.Now,
                    Url = url,
                    WebsiteName = "V8 Settings_Configuration_Site",
                    MethodName = url,
                    TestResult = pageActive,
                    Duration = Math.Round(duration.TotalSeconds,2),
                    CompanyId = 17048,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "V8 Settings_Configuration_Site"
                };
                // The record's Url and MethodName are the same URL, and its DateTime is taken
                // later than start.
                pageTestResultLog.CreateLog(item);
            }
            // The assertion follows the logging so every run leaves a record; either call ends the
            // test immediately.
            if (pageActive)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
    
        }

        //Close browser
        [TearDown]
        public void close_Browser()
        {
            //Close browser
            driverUtil.Close();
        }
    }
}
