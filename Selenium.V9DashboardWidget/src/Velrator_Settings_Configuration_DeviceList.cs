/*
 * NUnit fixture that times how long the device list page takes to load and reports the outcome.
 * DashBoardReady loads the page, waits twice for the jQuery request count to reach zero, and then
 * logs duration and browser metrics through PageTestResultLog before it asserts. It has no [Test]
 * attribute, so it runs only when CorrectLoginCredential calls it after logging in, and that test
 * is marked Ignore, so NUnit skips it. The SetUp and TearDown methods open and close the browser
 * through the shared driverUtil helper around each test.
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
    public class Velrator_Settings_Configuration_DeviceList
    {
        /// <summary>
        /// Set in the constructor; DashBoardReady's finally block passes it one anonymous record
        /// per run.
        /// </summary>
        PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// One helper per fixture instance: it starts the browser, hands out drivers, returns
        /// metrics and closes the browser.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public Velrator_Settings_Configuration_DeviceList()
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
            // The title check runs before the login form is touched, so a wrong landing page stops
            // the test here.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Both conditions must hold at the same poll: readyState is "complete" and kc-login is
            // absent. After 60 s Until throws instead of returning false.
            bool dashboardReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d =>
               ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (dashboardReady)
            {
                DashBoardReady();
            }
        }
        /// <summary>
        /// pageActive decides the assertion at the end, and it becomes true only after both jQuery
        /// waits succeed.
        /// </summary>
        public void DashBoardReady()
        {
            // The start time is taken before the driver call and navigation, and both count toward
            // Duration.
            DateTime start = DateTime.Now;
            string url = @"https://v9.dashboard.example/v9/Configuration/DeviceList";
            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            // Stays false unless the second wait completes; a timeout in either wait leaves it
            // false.
            bool pageActive = false;
            // Catches only WebDriverTimeoutException; other exceptions leave after finally has
            // logged, and the asserts never run.
            try
            {
                // First wait, up to 30 s, returns once jQuery.active is zero; its timeout goes to
                // the outer catch.
                bool isready = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string script = "return jQuery.active == 0";
                    // Cast to bool, so the script's result must be a boolean.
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
                        // Repeats the same check with a fresh 30 s limit; a timeout here is caught
                        // locally and prints "Element not found".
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
                // The finally block runs after success and after either caught timeout, so failed
                // runs are logged too.
                var duration = DateTime.Now - start;
                // Metrics are taken after the waits and kept on the helper as well as in the
                // record.
                var performanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = performanceMetrics;
                // Duration is the elapsed seconds rounded to two decimals, for example 12.345 gives
                // 12.35 (banker's rounding applies at exact midpoints).
                var item = new
                {
                    DateTime = System.DateTime.Now,
                    Url = url,
                    WebsiteName = "V9 Settings Configuration DeviceList",
                    MethodName = url,
                    TestResult = pageActive,
                    Duration = Math.Round(duration.TotalSeconds,2),
                    CompanyId = 17048,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "V9 Settings Configuration DeviceList"
                };
                // The record repeats the URL as MethodName and reuses one label for WebsiteName
                // and WidgetName.
                pageTestResultLog.CreateLog(item);
            }
            // Assert.Pass and Assert.Fail both end the test at once, so nothing after this branch
            // runs.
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
