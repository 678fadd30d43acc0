/*
 * NUnit fixture that loads the site group page, waits for jQuery activity to stop, and logs timing
 * and browser metrics before it passes or fails. DashBoardReady does the work and has no test
 * attribute; CorrectLoginCredential signs in and then calls it, but that test is marked Ignore, so
 * NUnit skips it. NUnit runs start_Browser before each test and close_Browser afterwards, and both
 * use the same driverUtil helper that the test methods ask for drivers and metrics.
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
    public class Velrator_Settings_Configuration_SiteGroup
    {
        /// <summary>
        /// Constructed in the constructor; receives one record per DashBoardReady run from the
        /// finally block.
        /// </summary>
        PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// Per-fixture browser helper: SetUp starts it, the methods get drivers and metrics from
        /// it, and TearDown closes it.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public Velrator_Settings_Configuration_SiteGroup()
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
            // Asserted before login, so a landing page whose title lacks "V9" ends the test
            // immediately.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Each poll runs the readyState script and looks for kc-login; success needs
            // "complete" and no such element, and after 60 s a timeout exception escapes.
            bool dashboardReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d =>
               ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (dashboardReady)
            {
                DashBoardReady();
            }
        }
        /// <summary>
        /// Only called from CorrectLoginCredential; the pass or fail at the end rests on pageActive
        /// alone.
        /// </summary>
        public void DashBoardReady()
        {
            // The clock starts before the driver call and navigation, so both are part of Duration.
            DateTime start = DateTime.Now;
            string url = @"https://v9.dashboard.example/Configuration/SiteGroup";
            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // Turns true only after the second wait; every timeout path leaves it false.
            bool pageActive = false;
            // Handles timeouts only; any other exception is logged by finally and then leaves the
            // method without asserting.
            try
            {
                // Up to 30 s of polling for jQuery.active to be zero; a timeout bypasses the
                // second wait through the outer catch.
                bool isready = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string script = "return jQuery.active == 0";
                    // The script's result is cast directly to bool.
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
                        // Same condition with a new 30 s limit, so later requests must also
                        // finish; its timeout prints "Element not found".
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
                // Runs for success and for both timeouts; a first-wait timeout makes Duration at
                // least 30 s plus navigation.
                var duration = DateTime.Now - start;
                // Metrics come from the helper after the waits and are written back to its
                // PerformanceMetrics property.
                var performanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = performanceMetrics;
                // Duration holds elapsed seconds to two decimals, for example 9.996 gives 10.0. The
                // metric values are read by key name.
                var item = new
                {
                    DateTime = System.DateTime.Now,
                    Url = url,
                    WebsiteName = "V8 Settings_Configuration_SiteGroup",
                    MethodName = url,
                    TestResult = pageActive,
                    Duration = Math.Round(duration.TotalSeconds,2),
                    CompanyId = 17048,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "V8 Settings_Configuration_SiteGroup"
                };
                // MethodName copies the URL and WidgetName repeats WebsiteName; the record's
                // DateTime is later than start.
                pageTestResultLog.CreateLog(item);
            }
            // Logging happens first, so the record exists for either outcome; both assertion calls
            // end the test.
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
