/*
 * Opens the workspace tuning progress page after sign-in and treats it as ready once jQuery shows
 * zero active AJAX requests in two consecutive 30-second waits. The result, the time spent
 * waiting, and three network figures taken from driverUtil.GetPerformanceMetrics are logged as one
 * record through PageTestResultLog. CorrectLoginCredential is the only [Test] method and carries
 * Ignore, so the runner skips it. When it runs, start_Browser precedes it and close_Browser
 * follows.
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
    public class brinoriauser1_Maintenance_TuningProgress
    {

        PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// Field-initialised, so it exists before the constructor body runs and before NUnit calls
        /// start_Browser.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public brinoriauser1_Maintenance_TuningProgress()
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
            // Checks the portal title before typing anything; an assertion failure here stops the
            // test before the credentials are sent.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("testuser1@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("YOUR_PASSWORD");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Until polls the condition until both parts hold: readyState is complete and the
            // kc-login element is absent. Only then is DashBoardReady called; a 60-second timeout
            // throws instead.
            bool pageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                .Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (pageReady == true)
            {
                DashBoardReady();
            }
        }


        public void DashBoardReady()
        {

            string url = "https://v9.portal.example/v9/workspace/tuningprogress";
            System.Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            // Start of the measured interval. It follows GoToUrl, so only the waits are timed.
            DateTime pageStartTime = DateTime.Now;
            bool pageresult = false;
            try
            {

                // Casting the script result to bool assumes ExecuteScript returns a Boolean for
                // this expression, which it does when jQuery is defined.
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
                        // Second wait on the same condition with a separate 30-second limit. Its
                        // WebDriverTimeoutException is caught by the inner handler, which leaves
                        // pageresult false without reaching the outer catch.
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
                        // Set only when both waits returned without a timeout.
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
                // Example: 0.5 seconds elapsed gives Duration 0.5.
                TimeSpan elapsed = DateTime.Now - pageStartTime;
                String loadTimeInSecs = String.Format("{0:0.00}", elapsed.TotalSeconds);
                // Fetched after the waits, whatever they did. The three keys indexed below must be
                // present, or KeyNotFoundException is thrown and no record is logged.
                Dictionary<string, object> netMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = netMetrics;
                //Write to Database
                object testrecord =
                    new
                    {
                        DateTime = DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 Tuning Progress",
                        MethodName = url,
                        TestResult = pageresult,
                        Duration = Math.Round(elapsed.TotalSeconds, 2),
                        CompanyId = 19011,
                        LoadTime = netMetrics["LoadTime"],
                        TotalTransferredKB = netMetrics["TotalTransferredKB"],
                        TotalResourcesKB = netMetrics["TotalResourcesKB"],
                        WidgetName = "V9 Tuning Progress",
                    };
                // Written from finally, so timed-out runs are logged with TestResult false just as
                // passing runs are logged with true.
                pageTestResultLog.CreateLog(testrecord);
            }
            // Turns the stored verdict into the NUnit outcome only after logging, so the record
            // exists even when Assert.Fail ends the test.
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
        /// Runs after each test in this fixture, including ones ended by an assertion, as long as
        /// start_Browser finished.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }



    }
}
