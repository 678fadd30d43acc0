/*
 * Runs an ignored login test whose success path opens one dashboard, waits until jQuery reports
 * zero active requests and logs the result. The logged entry holds the duration, the performance
 * metrics from driverUtil and the pass flag. The pass flag is then turned into Assert.Pass or
 * Assert.Fail. SetUp and TearDown start and close the browser through driverUtil around each test,
 * and _webDriver carries the driver between CorrectLoginCredential and DashBoardReady.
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
    public class QuareRex_V9_Queue_Overview
    {
        /// <summary>
        /// A helper owned by this fixture that wraps browser setup, navigation, metrics and
        /// shutdown.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Set during login, then overwritten in DashBoardReady.
        /// </summary>
        private IWebDriver _webDriver;
        public QuareRex_V9_Queue_Overview()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// Ignore keeps NUnit from running this method, and DashBoardReady has no test attribute of
        /// its own.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string InputUrl = "https://v9.fensatix.example";
            _webDriver = driverUtil.getDriverAndSetUrl(InputUrl);
            _webDriver.Navigate().GoToUrl(InputUrl);
            // The login steps run only if the landing page title contains "V9".
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("user.three@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Until returns true or throws WebDriverTimeoutException after 60 seconds. A login
            // that never leaves the kc-login form ends the test here.
            bool pageloaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (pageloaded)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Invoked from CorrectLoginCredential after login, it ends that test itself through
        /// Assert.Pass or Assert.Fail.
        /// </summary>
        public void DashBoardReady()
        {
            String InputUrl = "https://v9.fensatix.example/v9/Report/DashboardViewer?dashboardId=20132";
            Console.WriteLine(InputUrl);

            // The dashboardId differs from the other QuareRex fixtures, but the CompanyId logged
            // below is the same.
            _webDriver = driverUtil.getDriverAndSetUrl(InputUrl);
            _webDriver.Navigate().GoToUrl(InputUrl);
            DateTime startElement = DateTime.Now;
            Boolean result = false;
            // Only timeouts are caught. Any other exception skips the asserts but still lets
            // finally log the entry with result false.
            try
            {
                // Polls until jQuery.active is zero. If that does not happen within 30 seconds,
                // the timeout goes to the outer catch.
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
                        // A second wait on the same condition with a new 30-second limit. result
                        // turns true only once it finishes.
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
                        // Reached when the second wait times out, with result still false.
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
                // For example, 3.004 s of waiting gives Duration 3.0 after rounding to two places.
                var timespan = DateTime.Now - startElement;
                // The metrics are read once, stored on driverUtil and then indexed by the
                // LoadTime, TotalTransferredKB and TotalResourcesKB keys below.
                var metrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = metrics;

                // TestResult captures result before the assignment that follows CreateLog.
                var PageResult = new
                {
                    DateTime = DateTime.Now,
                    Url = InputUrl,
                    WebsiteName = "[QuareRex] V9 Queue Overview",
                    MethodName = InputUrl,
                    TestResult = result,
                    Duration = Math.Round(timespan.TotalSeconds, 2),
                    CompanyId = 19354,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    WidgetName = "[QuareRex] V9 Queue Overview",
                };
                pageTestResultLog.CreateLog(PageResult);
                // The assertion below reads the same value that CreateLog recorded.
                result = PageResult.TestResult;
            }

            // Assert.Pass and Assert.Fail both throw, so the test stops at whichever one runs.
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
            // Runs after every test that passed SetUp, whatever the outcome, so the browser is
            // closed after failures too.
            driverUtil.Close();
        }
    }
}
