/*
 * Measures whether the history log page for job 36 becomes idle, meaning jQuery reports no active
 * AJAX requests, and records pass or fail with duration and network totals through
 * PageTestResultLog. Login happens in CorrectLoginCredential, which the Ignore attribute stops
 * NUnit from running, and it reaches DashBoardReady only after the login form has gone.
 * start_Browser and close_Browser bracket every test, so Init_Browser and Close are called once
 * around each run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using OpenQA.Selenium;
using Selenium.Controller;
using Selenium.Helper;
using SeleniumExtras.WaitHelpers;
using OpenQA.Selenium.Support.UI;

namespace Selenium.V9DashboardWidget
{
    public class brinoriauser1_ImportExport_ViewLog
    {
        PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Reassigned in both test methods from driverUtil.getDriverAndSetUrl before any
        /// navigation.
        /// </summary>
        private IWebDriver _webDriver;
        SeleniumBase driverUtil = new SeleniumBase();

        public brinoriauser1_ImportExport_ViewLog()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.portal.example/";

            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("testuser1@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("YOUR_PASSWORD");
            // Submit on the kc-login element sends its enclosing form, starting the sign-in round
            // trip that the next statement waits on.
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Blocks for up to 60 seconds until the page is fully loaded and no kc-login element
            // remains. On timeout the WebDriverTimeoutException propagates and DashBoardReady is
            // never called.
            bool pageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                .Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (pageReady == true)
            {
                DashBoardReady();
            }
        }


        public void DashBoardReady()
        {

            string url = "https://v9.portal.example/v9/ImportExport/HistoryLogs?jobId=36";
            System.Console.WriteLine(url);
            // The helper returns the driver for this URL, which replaces the field; GoToUrl then
            // loads the history log page on it.
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            // Captured after navigation, so a slow GoToUrl does not count toward the logged
            // Duration.
            DateTime pageStartTime = DateTime.Now;
            bool pageresult = false;
            try
            {

                bool pageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30))
                    .Until(driver =>
                    {

                        // Returns true only when jQuery.active equals 0. If the page has no jQuery
                        // global, the script raises a script error instead of returning false.
                        const string script = "return jQuery.active == 0";
                        // Execute the JavaScript snippet and return the result.
                        var jQueryIsNotRunning = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                        try
                        {

                            //check if not running
                            return jQueryIsNotRunning;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }

                    });

                if (pageReady == true)
                {
                    try
                    {
                        // A fresh WebDriverWait with its own 30-second budget, so the longest path
                        // through both waits is about 60 seconds.
                        WebDriverWait wait1 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait1.Until(driver =>
                        {

                            const string script = "return jQuery.active == 0";
                            // Execute the JavaScript snippet and return the result.
                            var jQueryIsNotRunning = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {

                                //check if not running
                                return jQueryIsNotRunning;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }

                        });

                        System.Console.WriteLine("Page Ready");
                        pageresult = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        System.Console.WriteLine("Element not found");
                    }

                }
                else
                {
                    Console.WriteLine("Page Not Ready");
                }


            }
            catch (WebDriverTimeoutException)
            {
                // Catches only the first wait's timeout; the verdict stays false and the finally
                // block still writes a record.
                System.Console.WriteLine("Element not found or a timeout occurred");
            }

            finally
            {
                // Example: 3.456 seconds elapsed gives Duration 3.46.
                TimeSpan elapsed = DateTime.Now - pageStartTime;
                String loadTimeInSecs = String.Format("{0:0.00}", elapsed.TotalSeconds);
                // Read after the waits finish or time out. A missing LoadTime, TotalTransferredKB
                // or TotalResourcesKB key makes the indexer throw KeyNotFoundException before
                // CreateLog is called.
                Dictionary<string, object> netMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = netMetrics;
                //Write to Database
                object testrecord =
                    new
                    {
                        DateTime = DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 ImportExport ViewLog",
                        MethodName = url,
                        TestResult = pageresult,
                        Duration = Math.Round(elapsed.TotalSeconds, 2),
                        CompanyId = 19011,
                        LoadTime = netMetrics["LoadTime"],
                        TotalTransferredKB = netMetrics["TotalTransferredKB"],
                        TotalResourcesKB = netMetrics["TotalResourcesKB"],
                        WidgetName = "V9 ImportExport ViewLog",
                    };
                // Because it sits in finally, this also runs when an exception other than
                // WebDriverTimeoutException leaves the try, and that exception continues upward
                // afterward.
                pageTestResultLog.CreateLog(testrecord);
            }
            if (pageresult == true)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }






        /// <summary>
        /// Called by NUnit after each test once start_Browser has succeeded, whether the test
        /// passed, failed or threw.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }



    }
}
