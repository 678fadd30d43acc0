/*
 * Loads the V9 Import/Export job list page in a browser, waits for jQuery AJAX traffic to go
 * quiet, and logs the result with timing and network figures through PageTestResultLog. NUnit
 * calls start_Browser before and close_Browser after the single [Test] method,
 * CorrectLoginCredential, and its Ignore attribute keeps the runner from executing it. That test
 * signs in at the portal root, waits for the login form to vanish, and then calls DashBoardReady
 * on the same driverUtil session. DashBoardReady writes its log record in a finally block whatever
 * the waits did, and only then passes or fails the test.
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
using OpenQA.Selenium.Interactions;
namespace Selenium.V9DashboardWidget
{
    public class brinoriauser1_ImportExport_JobList
    {

        PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// Owns the browser session for the fixture: start_Browser opens it, the test methods take
        /// the driver and performance metrics from it, and close_Browser shuts it.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public brinoriauser1_ImportExport_JobList()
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
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Polls until the document reports readyState complete and no element with id kc-login
            // is left. FindElements returns an empty list rather than throwing, so a count of 0
            // means the login form is gone. After 60 seconds Until throws
            // WebDriverTimeoutException, which nothing here catches.
            bool pageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                .Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (pageReady == true)
            {
                DashBoardReady();
            }
        }


        public void DashBoardReady()
        {

            string url = "https://v9.portal.example/v9/ImportExport/JobList";
            System.Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            // Taken after GoToUrl has returned, so Duration measures only the jQuery waits, not
            // the page navigation.
            DateTime pageStartTime = DateTime.Now;
            bool pageresult = false;
            try
            {

                // Until re-runs the lambda until it returns true and throws
                // WebDriverTimeoutException after 30 seconds. jQuery.active counts AJAX requests
                // still in flight, so 0 means none are pending.
                bool pageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30))
                    .Until(driver =>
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

                if (pageReady == true)
                {
                    try
                    {
                        // Waits a second time for the same idle state with its own 30-second
                        // limit, so requests started after the first check also have to finish. A
                        // timeout here is caught just below and only leaves pageresult false.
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
                System.Console.WriteLine("Element not found or a timeout occurred");
            }

            finally
            {
                // Example: 2.347 seconds elapsed gives Duration 2.35.
                TimeSpan elapsed = DateTime.Now - pageStartTime;
                String loadTimeInSecs = String.Format("{0:0.00}", elapsed.TotalSeconds);
                Dictionary<string, object> netMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = netMetrics;
                //Write to Database
                object testrecord =
                    new
                    {
                        DateTime = DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 ImportExport JobList",
                        MethodName = url,
                        TestResult = pageresult,
                        Duration = Math.Round(elapsed.TotalSeconds, 2),
                        CompanyId = 19011,
                        LoadTime = netMetrics["LoadTime"],
                        TotalTransferredKB = netMetrics["TotalTransferredKB"],
                        TotalResourcesKB = netMetrics["TotalResourcesKB"],
                        WidgetName = "V9 ImportExport JobList",
                    };
                // Runs from finally, so a record is written for a passing run, a timed-out run, or
                // one ending in another exception, which then keeps propagating.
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
        /// NUnit calls this after every test whose start_Browser completed, including tests ended
        /// by Assert.Pass or Assert.Fail.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }



    }
}
