/*
 * Tests, as an NUnit fixture, that the control panel settings page of the portal loads, and
 * records its timing and metrics. start_Browser and close_Browser open and close a browser through
 * driverUtil around each test. CorrectLoginCredential signs in on the portal start page and calls
 * DashBoardReady once the login form has disappeared. DashBoardReady navigates to the page, waits
 * for jQuery to report no active requests, and in a finally block logs a record with duration,
 * readiness and metrics. It then passes or fails the test. The Ignore attribute on the login test
 * keeps NUnit from running this sequence.
 */
using NUnit.Framework;
using System;
using System.Collections.Generic;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Helper;

namespace Selenium.V9DashboardWidget
{
    public class Velrator_Settings_Configuration_Company
    {
        /// <summary>
        /// Writes the record DashBoardReady produces; it is created once, by the constructor.
        /// </summary>
        PageTestResultLog pageTestResultLog;

        /// <summary>
        /// Fetched from driverUtil before each navigation rather than in SetUp.
        /// </summary>
        private IWebDriver _webDriver;

        /// <summary>
        /// Manages the browser's lifetime and supplies the driver and the performance metrics.
        /// NUnit's default single fixture instance shares it among this class's tests.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        
        public Velrator_Settings_Configuration_Company()
        {
            pageTestResultLog = new PageTestResultLog();
        }
        
        /// <summary>
        /// Invoked before each test so every test gets a browser from driverUtil.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {   
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// NUnit skips this test while the attribute remains.
        /// </summary>
        [Ignore("This test is currently being ignored.")]

        [Test]
        public void CorrectLoginCredential()
        {
            string baseUrl = @"https://v9.portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(baseUrl);
            _webDriver.Navigate().GoToUrl(baseUrl);

            // Fails before any input is typed if the start page title lacks "V9".
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            // Submitting through the button element sends its containing form.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Polls up to 60 seconds until the document is complete and no kc-login element
            // exists, so the login form has been left. FindElements returns zero elements instead
            // of throwing. On timeout, Until throws WebDriverTimeoutException and DashBoardReady
            // is not called.
            bool pagereadystatus = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (pagereadystatus == true)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Loads the settings page, waits for readiness, logs one record and decides the test. It
        /// is called from CorrectLoginCredential after sign-in.
        /// </summary>
        public void DashBoardReady()
        {
            // Timing begins before navigation, so the page request is part of Duration.
            DateTime startTime = DateTime.Now;

            string baseUrl = @"https://v9.portal.example/FensaTix/ControlPanelSettingPage";
            Console.WriteLine(@baseUrl);

            _webDriver = driverUtil.getDriverAndSetUrl(baseUrl);
            _webDriver.Navigate().GoToUrl(baseUrl);

            DateTime start0 = DateTime.Now;

            // Set only after both waits finish, so every timeout or error is recorded and asserted
            // as a failure.
            bool pageReady = false;

            try
            {
                // Polls for up to 30 seconds until jQuery.active is 0, meaning no jQuery AJAX
                // request is running. Until returns when the lambda yields true, or throws
                // WebDriverTimeoutException, which the outer catch takes. A page lacking jQuery
                // raises a script error instead, which escapes both catches after finally has
                // logged.
                bool isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string script = "return jQuery.active == 0";
                    bool status = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

                    try
                    {
                        return status;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                if (isPageReady)
                {
                    try
                    {
                        // Repeats the idle check with a new 30-second limit, with its timeout
                        // caught below. The two waits together can last about 60 seconds.
                        WebDriverWait element = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        element.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            bool status = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

                            try
                            {
                                return status;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");
                        pageReady = true;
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
                // A first-wait timeout comes here; pageReady is still false.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Two timeouts make this a little over 60 seconds plus the navigation time.
                TimeSpan elapsedTime = DateTime.Now - startTime;

                string elapsedTimeSeconds = string.Format("{0:0.00}", elapsedTime.TotalSeconds);

                // Taken in finally, so metrics are logged on success and on timeout.
                Dictionary<string, object> PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = PerformanceMetrics;

                // Every key read here must be in the metrics dictionary, or the indexer throws
                // KeyNotFoundException out of finally. Duration keeps two decimals: 31.237 seconds
                // becomes 31.24. CompanyId is a fixed number written into each record.
                object tableData = new
                {
                    DateTime = DateTime.Now,
                    Url = baseUrl,
                    WebsiteName = "V8 Control Panel Setting Page",
                    MethodName = baseUrl,
                    TestResult = pageReady,
                    Duration = Math.Round(elapsedTime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = PerformanceMetrics["LoadTime"],
                    TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"],
                    WidgetName = "V8 Control Panel Setting Page"
                };

                pageTestResultLog.CreateLog(tableData);
            }

            // Comes after finally, so the record is written before Assert.Pass or Assert.Fail
            // throws to end the test.
            if (pageReady)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        /// <summary>
        /// NUnit runs this after each test whose SetUp succeeded, even a failed one, so the browser
        /// is always closed.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
