/*
 * Runs an NUnit browser check that logs into the V9 dashboard, opens the Data Preparation Rules
 * app page and records whether it finished loading and how long that took. NUnit calls
 * start_Browser before the test and close_Browser after it, and both go through the shared
 * driverUtil helper. The test logs in, waits for the login form to disappear, then calls
 * DashBoardReady. DashBoardReady navigates to the page and waits until jQuery reports no active
 * requests. In its finally block it writes a result log and posts five performance health-check
 * entries whatever the wait outcome, and the PageReady flag then decides between Assert.Pass and
 * Assert.Fail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using NUnit.Framework.Interfaces;
using OpenQA.Selenium;
using OpenQA.Selenium.Interactions;
using OpenQA.Selenium.Support.UI;
using static System.Net.Mime.MediaTypeNames;
using Selenium.Helper;
using Selenium.Controller;
using Selenium.Databases.PageTest;
using System.Runtime.CompilerServices;

namespace Selenium.V9DashboardWidget
{
    public class CaldarixHK_DataPreparationRules 
    {
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Setup, test and teardown must all use this one instance, because it starts the browser,
        /// hands out the driver, supplies the performance metrics and closes the browser.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();
        public CaldarixHK_DataPreparationRules()
        {
            pageTestResultLog = new PageTestResultLog();
        }
        /// <summary>
        /// Reassigned from driverUtil on each navigation; it is null until CorrectLoginCredential
        /// runs.
        /// </summary>
        private IWebDriver _webDriver;
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// A failed title assertion or a login wait timeout ends the test before DashBoardReady is
        /// reached.
        /// </summary>
        [Test]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.dashboard.example";
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            // A title without "V9" fails the test here, before any credentials are typed.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("qa.retail@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<RETAIL_PASSWORD>");

            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Login counts as done only when the document has fully loaded and no element with id
            // kc-login is left. Until polls for up to 60 seconds and throws
            // WebDriverTimeoutException instead of returning false, so a stuck login ends the test
            // here.
            bool pageIsReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                .Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (pageIsReady)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Depends on the logged-in session that CorrectLoginCredential sets up before calling it;
        /// without a [Test] attribute, NUnit never runs it on its own.
        /// </summary>
        public void DashBoardReady()
        {
            string selectedServerURL = "https://v9.dashboard.example";
            string url = selectedServerURL + "/v9/Apps/DataPreparation/Rules";
            Console.WriteLine(url);

            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            // The clock starts only after GoToUrl has returned, so Duration covers the readiness
            // waits and the logging setup, not the first navigation.
            DateTime start = DateTime.Now;

            // Becomes true only when both jQuery waits succeed; it is logged as TestResult and
            // decides the final assert.
            bool PageReady = false;

            try
            {

                // Polls jQuery.active for up to 60 seconds until no AJAX requests are in flight.
                // The page must define jQuery, and the script result is cast directly to bool.
                bool isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
                {
                    string javascript = "return jQuery.active == 0";
                    var javaScriptResult = (bool)((IJavaScriptExecutor)driver).ExecuteScript(javascript);
                    try
                    {
                        return javaScriptResult;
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
                        // A second check that jQuery is still idle. Requests started just after
                        // the first idle moment must also finish within 30 seconds before the page
                        // counts as ready.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string javascript = "return jQuery.active == 0";
                            var javaScriptResult = (bool)((IJavaScriptExecutor)driver).ExecuteScript(javascript);
                            try
                            {
                                return javaScriptResult;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");
                        PageReady = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        // A timeout in the second wait leaves PageReady false but still falls
                        // through to the logging in finally.
                        Console.WriteLine("Element not found");

                    }
                }
                else
                {
                    Console.WriteLine("Page Not Ready");
                }
            }
            catch (WebDriverTimeoutException e1)
            {
                // A timeout in the first wait lands here; the finally block still runs, and the
                // test then fails on PageReady.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {


                // Example: an elapsed time of 12.3456 seconds is logged as Duration 12.35 after
                // rounding to two places.
                TimeSpan elapsed = DateTime.Now - start;
                string duration = string.Format("{0:0.00}", elapsed.TotalSeconds);

                // Metrics are read after the waits whether they succeeded or not, and the same
                // object is also stored on driverUtil.
                var metrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = metrics;

                pageTestResultLog.CreateLog(new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "[Retailer HK] V9 Apps Data Preparation Rules",
                    MethodName = url,
                    TestResult = PageReady,
                    Duration = Math.Round(elapsed.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    WidgetName = "[Retailer HK] V9 Apps Data Preparation Rules"
                });



                // All five entries share one fixed Id and differ only by HealthCheckType. Each
                // carries its metric as a string and an empty TotalValue, and DOMContentLoadedTime
                // and TotalRequests are sent here but are not in the result log.
                List<ServiceHealthCheckLog> logs = new List<ServiceHealthCheckLog> {
                new ServiceHealthCheckLog { Id= Guid.Parse("08dd1506-aa22-4969-85f5-ddeb0e20c16d"),CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "LoadTime", CurrentValue = metrics["LoadTime"].ToString(),TotalValue = "" },
                new ServiceHealthCheckLog { Id= Guid.Parse("08dd1506-aa22-4969-85f5-ddeb0e20c16d"),CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "TotalTransferredKB", CurrentValue = metrics["TotalTransferredKB"].ToString(),TotalValue = "" },
                new ServiceHealthCheckLog { Id= Guid.Parse("08dd1506-aa22-4969-85f5-ddeb0e20c16d"),CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "TotalResourcesKB", CurrentValue = metrics["TotalResourcesKB"].ToString(),TotalValue = "" },
                new ServiceHealthCheckLog { Id= Guid.Parse("08dd1506-aa22-4969-85f5-ddeb0e20c16d"),CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "DOMContentLoadedTime", CurrentValue = metrics["DOMContentLoadedTime"].ToString(),TotalValue = "" },
                new ServiceHealthCheckLog { Id= Guid.Parse("08dd1506-aa22-4969-85f5-ddeb0e20c16d"),CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "TotalRequests", CurrentValue = metrics["TotalRequests"].ToString(),TotalValue = "" }
            };




                foreach (var logEntry in logs)
                {
                    // Each call is waited on synchronously, in list order. If a call fails, Wait
                    // throws, the exception leaves the finally block and the asserts below are
                    // skipped.
                    Utility.CallApi(logEntry).Wait();
                }



            }

            // Assert.Pass and Assert.Fail both end the test by throwing. Any exception from the
            // waits other than WebDriverTimeoutException skips this point and propagates once
            // finally has run.
            if (PageReady)
                Assert.Pass();
            else
                Assert.Fail();
        }

        /// <summary>
        /// NUnit runs this after each test, failed ones included.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
