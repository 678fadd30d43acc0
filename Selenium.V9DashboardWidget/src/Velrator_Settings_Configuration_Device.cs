/*
 * NUnit fixture that opens a browser through SeleniumBase and loads the device management page. It
 * waits for jQuery requests to finish, records timing and browser metrics through
 * PageTestResultLog, and then passes or fails. The only [Test] method, CorrectLoginCredential, is
 * marked Ignore, so NUnit skips it; when it does run, it logs in and then calls DashBoardReady,
 * which has no test attribute of its own. NUnit calls start_Browser before each test and
 * close_Browser after it, around the one driverUtil instance.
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
    public class Velrator_Settings_Configuration_Device
    {
        /// <summary>
        /// Created in the constructor and used only in DashBoardReady's finally block, which writes
        /// one entry per run.
        /// </summary>
        PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// Helper that owns the browser: it is initialised in SetUp, gives a driver for each URL,
        /// supplies metrics and is closed in TearDown.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        public Velrator_Settings_Configuration_Device()
        {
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
            // Fails the test at once if the landing page title lacks "V9", before any credentials
            // are typed.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Polls until the document is fully loaded and no kc-login element remains; after 60 s
            // Until throws WebDriverTimeoutException, which is not caught here.
            bool dashboardReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d =>
               ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (dashboardReady)
            {
                DashBoardReady();
            }
        }
        /// <summary>
        /// Its result comes from pageActive, which turns true only when both jQuery waits finish
        /// inside their 30 s limits.
        /// </summary>
        public void DashBoardReady()
        {

            // Timing starts before the driver call and navigation, so Duration includes both.
            DateTime start = DateTime.Now;
            string url = @"https://v9.dashboard.example/Device/DeviceManagement";
            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // Stays false on either timeout, and this value is both logged and asserted.
            bool pageActive = false;
            // Only WebDriverTimeoutException is caught; any other exception still passes through
            // finally, so it is logged before it escapes and skips the asserts.
            try
            {
                // First wait polls for at most 30 s until no jQuery request is active; a timeout
                // jumps to the outer catch and skips the second wait.
                bool isready = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string script = "return jQuery.active == 0";
                    // The cast expects the script to return a JavaScript boolean.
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
                if(isready)
                {
                    try
                    {
                        // Checks jQuery.active again, so requests started after the first check
                        // must also settle within another 30 s; a timeout is caught just below.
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
                // If the first wait times out, Duration is at least 30 s plus the navigation time,
                // for example about 33 when navigation takes 3 s.
                var duration = DateTime.Now - start;
                // Metrics are read after the waits and also stored on the helper's
                // PerformanceMetrics property.
                var performanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = performanceMetrics;
                // Duration is rounded to two places, for example 4.5678 s gives 4.57. The three
                // metric keys are read by name from the helper's result.
                var item = new
                {
                    DateTime = System.DateTime.Now,
                    Url = url,
                    WebsiteName = "V8 Settings_Configuration_Device",
                    MethodName = url,
                    TestResult = pageActive,
                    Duration = Math.Round(duration.TotalSeconds,2),
                    CompanyId = 17048,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "V8 Settings_Configuration_Device"
                };
                // Url and MethodName both hold the page URL, and the entry's DateTime is taken
                // after the waits, so it is later than start.
                pageTestResultLog.CreateLog(item);
            }
            // The outcome is asserted only after logging, so an entry exists either way;
            // Assert.Pass and Assert.Fail both end the test at once.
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
