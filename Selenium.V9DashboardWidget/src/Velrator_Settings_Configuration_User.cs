/*
 * Checks the user accounts configuration page in an NUnit fixture, though its test is ignored.
 * When run, the test signs in and waits until the page has loaded with the login form gone, then
 * DashBoardReady opens the page, waits for jQuery to have no pending AJAX requests, and logs the
 * duration and driverUtil's performance metrics through pageTestResultLog before asserting the
 * result.
 */
using System;
using System.Collections.Generic;
using OpenQA.Selenium;
using NUnit.Framework;
using OpenQA.Selenium.Support.UI;
using Selenium.Helper;
using Selenium.Controller;

namespace Selenium.V9DashboardWidget
{
    public class Velrator_Settings_Configuration_User
    {
        PageTestResultLog pageTestResultLog;
        SeleniumBase driverUtil = new SeleniumBase();

        IWebDriver _webDriver;

        public Velrator_Settings_Configuration_User()
        {
           pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// With the Ignore attribute below, NUnit reports this test as ignored and does not run its
        /// body.
        /// </summary>
        [Test()]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(url);

            _webDriver.Navigate().GoToUrl(url);

            Assert.True(_webDriver.Title.Contains("V9"));


            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("YOUR_PASSWORD");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Wait until the DOM is ready
            var isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                .Until((driverX) => ((IJavaScriptExecutor)driverX).ExecuteScript("return document.readyState").Equals("complete") && driverX.FindElements(By.Id("kc-login")).Count == 0);

            // The wait above passes only when document.readyState is "complete" and no element
            // with id kc-login is left, that is, after the sign-in form has gone; on a 60-second
            // timeout Until throws instead of returning false.
            if (isPageReady) { DashBoardReady(); }
        }

        public void DashBoardReady()
        {
            // The clock starts before the URL is requested, so Duration includes the page
            // navigation as well as both jQuery waits.
            DateTime startLoadTime = DateTime.Now;

            string url = @"https://v9.portal.example/Configuration/UserAccounts";
            System.Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);

            _webDriver.Navigate().GoToUrl(url);

            bool isPASS = false;


            try
            {
                // Wait until the jquery state is 0
                bool isjQueryReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    // Until polls this check of jQuery.active, jQuery's count of in-flight AJAX
                    // requests, for up to 30 seconds.
                    var result = (bool)((IJavaScriptExecutor)driver)
                       .ExecuteScript("return jQuery.active == 0");

                    try
                    {
                        return result;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                if (isjQueryReady)
                {
                    try
                    {
                        // The second wait re-checks the same count under its own 30-second limit;
                        // only when it also completes is isPASS set to true.
                        var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));

                        wait.Until(driver =>
                        {
                            var result = (bool)((IJavaScriptExecutor)driver)
                                .ExecuteScript("return jQuery.active == 0");

                            try
                            {
                                return result;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        System.Console.WriteLine("Page Ready");
                        isPASS = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        System.Console.WriteLine("Element not found");
                    }
                }
                else
                {
                    System.Console.WriteLine("Page Not Ready");
                }
            }
            catch (WebDriverTimeoutException)
            {
                // A timeout of the first wait lands here, leaving isPASS false; finally still
                // writes the log before the test fails.
                System.Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Example: 6.781 seconds between startLoadTime and now is logged as Duration 6.78.
                TimeSpan elapsedTime = DateTime.Now - startLoadTime;
                string result2 = string.Format("{0:0.00}", elapsedTime.TotalSeconds);

                // The metrics dictionary is also stored on driverUtil.PerformanceMetrics, and the
                // three keys read below must exist or the indexer throws KeyNotFoundException.
                Dictionary<string, object> performanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = performanceMetrics;

                // CommandType serves as both WebsiteName and WidgetName; this class writes only
                // the test-result log and posts no health-check entries.
                var CommandType = "V8 Settings_Configuration_User";
                pageTestResultLog.CreateLog(new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = CommandType,
                    MethodName = url,
                    TestResult = isPASS,
                    Duration = Math.Round(elapsedTime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = CommandType,
                }); ;
            }

            // Assert the result
            if (isPASS) { Assert.Pass(); } else { Assert.Fail(); };
        }

        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
