/*
 * Checks, as an NUnit fixture, that the configuration area list page of the portal becomes ready,
 * and logs load figures for it. driverUtil opens a browser in start_Browser before each test and
 * closes it in close_Browser afterwards. CorrectLoginCredential signs in from the portal's v9
 * start path and, when the login form is gone, calls DashBoardReady. DashBoardReady opens the
 * page, waits for jQuery to have no running requests, and in a finally block writes a record with
 * timings and browser metrics. Afterwards it asserts the outcome. Because the login test is marked
 * Ignore, NUnit skips this chain.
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
    public class Velrator_Settings_Configuration_AreaList_2024
    {
        /// <summary>
        /// Writes DashBoardReady's single result record; it is made once, in the constructor.
        /// </summary>
        PageTestResultLog pageTestResultLog;

        /// <summary>
        /// Obtained from driverUtil anew before every navigation, not set in SetUp.
        /// </summary>
        private IWebDriver _webDriver;

        /// <summary>
        /// Opens and closes the browser and supplies the driver and the performance metrics. It is
        /// shared by all tests of the one fixture instance NUnit uses by default.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();


        public Velrator_Settings_Configuration_AreaList_2024()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// Called before each test so every test has a browser from driverUtil.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// While present, NUnit skips this test entirely.
        /// </summary>
        [Ignore("This test is currently being ignored.")]

        [Test]
        public void CorrectLoginCredential()
        {
            // Sign-in starts from the v9 path rather than the site root.
            string baseUrl = @"https://v9.portal.example/v9/";
            _webDriver = driverUtil.getDriverAndSetUrl(baseUrl);
            _webDriver.Navigate().GoToUrl(baseUrl);

            // Ends the test before credentials are entered if the page title does not contain
            // "V9".
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            // Submit on the login button sends the surrounding form.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Polls for up to 60 seconds until readyState is "complete" and no kc-login element
            // remains, showing the sign-in form is gone. FindElements returns an empty list
            // instead of throwing. A timeout throws WebDriverTimeoutException, so DashBoardReady
            // is skipped.
            bool pagereadystatus = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (pagereadystatus == true)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Opens the page, waits for it to settle, logs one record and ends the test with a result.
        /// It is called from CorrectLoginCredential after login.
        /// </summary>
        public void DashBoardReady()
        {
            DateTime startTime = DateTime.Now;

            string baseUrl = @"https://v9.portal.example/v9/Configuration/AreaList";
            Console.WriteLine(@baseUrl);

            _webDriver = driverUtil.getDriverAndSetUrl(baseUrl);
            _webDriver.Navigate().GoToUrl(baseUrl);

            // True only once both waits finish, so any timeout or error is logged and asserted as
            // a failure.
            bool pageReady = false;

            try
            {
                // Waits up to 30 seconds for jQuery.active to equal 0, meaning no jQuery AJAX
                // request is pending. Until returns when the lambda gives true, and otherwise
                // throws WebDriverTimeoutException for the outer catch. Without jQuery on the
                // page, the script error is no timeout: it bypasses both catches and exits after
                // finally.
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
                        // Another idle wait with its own 30-second limit, whose timeout is caught
                        // below. In total, the waits can take about 60 seconds.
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
                // The first wait's timeout lands here, and pageReady stays false.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Includes the page request and both waits, because timing started before
                // navigation. Two timeouts make it slightly over 60 seconds.
                TimeSpan elapsedTime = DateTime.Now - startTime;

                string elapsedTimeSeconds = string.Format("{0:0.00}", elapsedTime.TotalSeconds);

                // Read inside finally, so metrics are logged for ready and timed-out pages alike.
                Dictionary<string, object> PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = PerformanceMetrics;

                // Missing metric keys make the indexer throw KeyNotFoundException. Rounding keeps
                // two places, for example 5.678 becomes 5.68. CompanyId matches the other
                // page fixtures.
                object tableData = new
                {
                    DateTime = DateTime.Now,
                    Url = baseUrl,
                    WebsiteName = "V9 Settings_Configuration_AreaList_2024",
                    MethodName = baseUrl,
                    TestResult = pageReady,
                    Duration = Math.Round(elapsedTime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = PerformanceMetrics["LoadTime"],
                    TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"],
                    WidgetName = "V9 Settings_Configuration_AreaList_2024"
                };

                pageTestResultLog.CreateLog(tableData);
            }

            // Placed after finally so the record exists before Assert.Pass or Assert.Fail throws
            // and ends the test.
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
        /// Runs after every test whose SetUp succeeded, failures included, so the browser is closed
        /// each time.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
