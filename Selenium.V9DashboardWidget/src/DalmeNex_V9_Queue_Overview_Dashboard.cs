/*
 * Logs in through a login form, opens one dashboard page and waits for jQuery to report no active
 * AJAX requests. It then records the timing, the browser performance metrics and a pass flag
 * through PageTestResultLog before asserting. SetUp calls driverUtil.Init_Browser before each test
 * and TearDown calls driverUtil.Close after it. DashBoardReady carries no test attribute, so it
 * runs only when CorrectLoginCredential calls it once the login wait succeeds. The _webDriver
 * field carries the driver from one method to the other.
 */
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using System;
using Selenium.Helper;
using System.Collections;
using OpenQA.Selenium.Support.Extensions;
using System.Collections.Generic;
using Selenium.Controller;

namespace Selenium.V9DashboardWidget
{
    public class DalmeNex_V9_Queue_Overview_Dashboard
    {
        /// <summary>
        /// The fixture instance holds this helper, which supplies the driver, the browser start and
        /// close, and the performance metrics.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        PageTestResultLog pageTestResultLog;
        /// <summary>
        /// CorrectLoginCredential sets this, and DashBoardReady replaces it with the driver
        /// returned for the dashboard URL.
        /// </summary>
        private IWebDriver _webDriver;
        public DalmeNex_V9_Queue_Overview_Dashboard()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// With the Ignore attribute, NUnit reports this test as ignored and never runs it, so the
        /// dashboard check below only runs if the attribute is removed.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string InputUrl = "https://v9.fensatix.example";
            _webDriver = driverUtil.getDriverAndSetUrl(InputUrl);
            _webDriver.Navigate().GoToUrl(InputUrl);
            // If the page title lacks "V9", the test fails here, before any credentials are typed.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("user.one@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Both conditions must hold in the same poll: the document is complete and no kc-login
            // element remains. On a 60-second timeout, Until throws WebDriverTimeoutException
            // instead of returning false, so the test stops before DashBoardReady.
            bool pageloaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (pageloaded)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Called only from CorrectLoginCredential, after the login wait has passed. It ends the
        /// test itself, because Assert.Pass and Assert.Fail both throw.
        /// </summary>
        public void DashBoardReady()
        {
            String InputUrl = "https://v9.fensatix.example/v9/Report/DashboardViewer?dashboardId=19833";
            Console.WriteLine(InputUrl);

            _webDriver = driverUtil.getDriverAndSetUrl(InputUrl);
            _webDriver.Navigate().GoToUrl(InputUrl);
            // The timer starts only after GoToUrl returns, so Duration covers the readiness
            // waits and not the first navigation.
            DateTime startElement = DateTime.Now;
            Boolean result = false;
            // Only WebDriverTimeoutException is caught below. Any other exception from the waits
            // still runs the finally block, so an entry with TestResult false is logged before the
            // exception propagates.
            try
            {
                // jQuery.active is jQuery's count of open AJAX requests, so the check passes once
                // it reaches zero. If it stays non-zero for 30 seconds, Until throws and the outer
                // catch handles it with result still false.
                bool pageIsReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string script = $"return jQuery.active == 0";
                    bool pageReady = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                    try
                    {
                        return pageReady;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });
                if (pageIsReady)
                {
                    try
                    {
                        // This wait repeats the same idle check with a fresh 30-second budget.
                        // result becomes true only after it returns, and a timeout here leaves
                        // result false.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string script = $"return jQuery.active == 0";
                            bool pageReady = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return pageReady;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");
                        result = true;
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
                // Duration is this span in seconds rounded to two places, so 12.3456 s is logged
                // as 12.35.
                var timespan = DateTime.Now - startElement;
                // The metrics are read after the waits. The same object is stored on driverUtil
                // and indexed for the three metric fields of the entry.
                var metrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = metrics;

                // The TestResult field takes the value result has at this point.
                var PageResult = new
                {
                    DateTime = DateTime.Now,
                    Url = InputUrl,
                    WebsiteName = "[DalmeNex] V9 Queue Overview Dashboard",
                    MethodName = InputUrl,
                    TestResult = result,
                    Duration = Math.Round(timespan.TotalSeconds, 2),
                    CompanyId = 18955,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    WidgetName = "[DalmeNex] V9 Queue Overview Dashboard",
                };
                // Because this call sits in finally, an entry is written whether the waits passed,
                // timed out or threw.
                pageTestResultLog.CreateLog(PageResult);
            }

            // The outcome reported to NUnit matches the TestResult just logged.
            if (result == true)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        [TearDown]
        public void close_Browser()
        {
            // TearDown also runs after a failed assertion or a timeout, so the browser is closed
            // in those cases too.
            driverUtil.Close();
        }
    }
}
