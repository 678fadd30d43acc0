/*
 * Drives a browser through the portal login and then times one dashboard viewer page until its
 * jQuery requests settle, recording the result in a page-test log. The only test is marked Ignore,
 * so NUnit skips it and none of the login or dashboard steps run. When run, login success is
 * judged by the page finishing loading with the login button gone, and DashBoardReady needs two
 * jQuery idle waits, of 60 and 30 seconds, to pass.
 */
using Microsoft.EntityFrameworkCore;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Firefox;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Support.UI;
using OpenQA.Selenium.Interactions;
using System.Timers;
using System;
using Selenium.Controller;
using Selenium.Databases.PageTest;
using Selenium.Helper;

namespace Selenium.V9DashboardWidget
{
    public class VelraTor_V9_report
    {
        /// <summary>
        /// Set in the constructor; DashBoardReady writes one row through it per run.
        /// </summary>
        private PageTestResultLog pageTestResultLog;

        public VelraTor_V9_report()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        private IWebDriver _webDriver;
        /// <summary>
        /// Starts the browser in SetUp, closes it in TearDown and provides the metrics logged after
        /// the waits.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// NUnit reports this test as ignored and does not execute its body.
        /// </summary>
        [Test, Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            var url = "https://v9.portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // A title without "V9" throws here, before any credentials are entered.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");

            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Both conditions must hold in the same poll: readyState "complete" and no element
            // with id kc-login; FindElements returns an empty collection rather than throwing, so
            // the count check works once the form is gone, and a 60-second timeout throws.
            bool hasLoad = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60.00)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (hasLoad)
            {
                // Only this call runs DashBoardReady, which has no Test attribute.
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            // The dashboardId query value selects the dashboard whose readiness is timed.
            var url = "https://v9.portal.example/v9/Report/DashboardViewer?dashboardId=20064";
            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            // Timing starts after navigation returns, so Duration covers the waits only.
            DateTime startTime = DateTime.Now;
            bool hasSucceed = false;

            try
            {
                // TEST - Wait until jQuery.active is 0
                bool isJQueryReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60.00)).Until(driver =>
                {
                    string script = "return jQuery.active == 0";
                    // Reads whether jQuery has zero AJAX requests open; the wait repeats this
                    // until it is true or the limit passes.
                    bool jQueryActive = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

                    try
                    {
                        return jQueryActive;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                // Passing the first Until means jQuery was idle; a timeout would have thrown into
                // the outer catch.
                if (isJQueryReady)
                {
                    try
                    {
                        // TEST - Wait again until jQuery.active is 0, at most 30 seconds
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30.00));
                        // A second idle reading within 30 seconds is needed before the run counts
                        // as a success.
                        wait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            bool jQueryActive = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

                            try
                            {
                                return jQueryActive;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");

                        // The only place the run is marked successful.
                        hasSucceed = true;
                    }
                    catch (WebDriverTimeoutException ex)
                    {
                        Console.WriteLine("Element not found");
                    }
                }
                else
                {
                    Console.WriteLine("Page Not Ready");
                }

            }
            catch (WebDriverTimeoutException ex)
            {
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Measured after the waits end; a first-wait timeout gives roughly 60 seconds.
                TimeSpan timeSpan = DateTime.Now - startTime;
                string totalSeconds = string.Format("{0:0.00}", timeSpan.TotalSeconds);

                var list = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = list;

                // Duration is rounded to two places, so 3.456 seconds is logged as 3.46.
                var pageTest = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "[VelraTor] V9 report",
                    MethodName = url,
                    TestResult = hasSucceed,
                    Duration = Math.Round(timeSpan.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = list["LoadTime"],
                    TotalTransferredKB = list["TotalTransferredKB"],
                    TotalResourcesKB = list["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 report"
                };

                // Written from the finally block, so failed runs are logged too; this is the only
                // record this method sends.
                pageTestResultLog.CreateLog(pageTest);
            }

            // Each assert throws an NUnit result exception, ending the test with the outcome held
            // in hasSucceed.
            if (hasSucceed)
                Assert.Pass();
            else
                Assert.Fail();
        }

        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
