/*
 * Runs an NUnit browser check that signs in to the V9 portal and then times how long the monthly
 * regional footfall report takes to settle. SetUp starts the browser through the SeleniumBase
 * helper. The test logs in, waits for the login form to disappear, and only then calls
 * DashBoardReady. DashBoardReady polls jQuery's pending-request count, records pass or fail, and
 * sends timing and page metrics to a result log and a health-check API. That logging sits in a
 * finally block ahead of the final assertion, so a timed-out load is still recorded, and TearDown
 * closes the browser after each test.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Databases.PageTest;
using Selenium.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Intrinsics.X86;
using System.Threading;

namespace Selenium.V9DashboardWidget
{
    public class CaldarixHK_AppRegionalFootfallReportMonthlySummary
    {
        /// <summary>
        /// Created once in the constructor; DashBoardReady passes it one anonymous summary record
        /// per run.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// Shared browser helper: SetUp starts its browser, both navigations take their driver from
        /// it, it supplies the performance metrics, and TearDown closes it.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public CaldarixHK_AppRegionalFootfallReportMonthlySummary()
        {

            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            //Object Initialization
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// A failure before the dashboard step ends the test without writing any metrics, because
        /// logging happens only inside DashBoardReady.
        /// </summary>
        [Test]
        public void CorrectLoginCredential()
        {
            string v9_Login_URL = "https://v9.portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(v9_Login_URL);
            _webDriver.Navigate().GoToUrl(v9_Login_URL);

            // Fails the test before any credentials are typed if the login page title lacks "V9";
            // TearDown still closes the browser.
            Assert.True(_webDriver.Title.Contains("V9"));

            // code for Enter username, password and clicking on Login Button
            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Polls for up to 60 seconds until readyState is "complete" and no element with the
            // login button's id is left, which shows the form has been left behind. Until returns
            // true once that holds, and on timeout it throws WebDriverTimeoutException out of the
            // test instead of returning false.
            bool isPageLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
            .Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (isPageLoaded)
            {
                DashBoardReady();
            }
        }
        public void DashBoardReady()
        {
            //Open the dashboard
            string dashBoard_Url = "https://v9.portal.example/v9/Apps/FootfallReporting/RegionalFootfallReport_Monthly?ReportId=10233t";
            Console.WriteLine(dashBoard_Url);
            _webDriver = driverUtil.getDriverAndSetUrl(dashBoard_Url);
            _webDriver.Navigate().GoToUrl(dashBoard_Url);



            // The clock starts only after GoToUrl has returned, so Duration measures the jQuery
            // waits below, not the navigation itself.
            DateTime startTime = DateTime.Now;

            // Stays false unless both waits below succeed; it feeds the logged TestResult and the
            // closing assertion.
            var pageResult = false;
            try
            {

                // Wait for all jQuery requests to finish
                var jQueryIsLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                    .Until(driver =>
                    {
                        // jQuery.active counts jQuery Ajax requests still in flight, so 0 means
                        // the page's data calls have finished; the cast expects the script to
                        // return a boolean.
                        string script = "return jQuery.active == 0";
                        var result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                        try
                        {

                            return result;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }
                    });

                if (jQueryIsLoaded)
                {
                    try
                    {
                        // Polls the same condition again with its own 30-second limit; a timeout
                        // here is caught just below and leaves pageResult false.
                        var elementWait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));

                        elementWait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            var result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {

                                return result;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        pageResult = true;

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

            catch (WebDriverTimeoutException ex)
            {
                // Reached when the 60-second jQuery wait times out; pageResult stays false and the
                // finally block still logs the run.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Elapsed time since startTime; for example 3.456 seconds formats as "3.46" here
                // and also rounds to 3.46 for Duration below.
                TimeSpan loadTime = DateTime.Now - startTime;
                string roundedLoadTime = string.Format("{0:0.00}", loadTime.TotalSeconds);

                // Getting performance metrics from the SeleniumBase instance
                Dictionary<string, object> PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                // The dictionary must hold LoadTime, TotalTransferredKB, TotalResourcesKB,
                // DOMContentLoadedTime and TotalRequests. A missing key throws
                // KeyNotFoundException inside finally, which replaces any exception already in
                // flight.
                driverUtil.PerformanceMetrics = PerformanceMetrics;
                // One summary row per run: the page URL fills both Url and MethodName, and one
                // display name fills both WebsiteName and WidgetName.
                var createlog = new
                {
                    DateTime = DateTime.Now,
                    Url = dashBoard_Url,
                    WebsiteName = "[Caldarix HK] V9 Apps Regional Footfall Report Monthly Summary",
                    MethodName = dashBoard_Url,
                    TestResult = pageResult,
                    Duration = (Math.Round(loadTime.TotalSeconds, 2)),
                    CompanyId = 17048,
                    LoadTime = PerformanceMetrics["LoadTime"],
                    TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"],
                    WidgetName = "[Caldarix HK] V9 Apps Regional Footfall Report Monthly Summary"
                };

                pageTestResultLog.CreateLog(createlog);

                // One record per metric, each with the same fixed Id for this page, so
                // HealthCheckType is what tells them apart; CurrentValue is the metric's string
                // form and TotalValue is left empty.
                ServiceHealthCheckLog[] healthCheckLogs = new ServiceHealthCheckLog[]{
            new ServiceHealthCheckLog { Id = Guid.Parse("08dd1511-8426-4416-8247-a7a41354fa0d"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "LoadTime", CurrentValue = PerformanceMetrics["LoadTime"].ToString(), TotalValue = "" },
            new ServiceHealthCheckLog { Id = Guid.Parse("08dd1511-8426-4416-8247-a7a41354fa0d"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "TotalTransferredKB", CurrentValue = PerformanceMetrics["TotalTransferredKB"].ToString(), TotalValue = "" },
            new ServiceHealthCheckLog { Id = Guid.Parse("08dd1511-8426-4416-8247-a7a41354fa0d"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "TotalResourcesKB", CurrentValue = PerformanceMetrics["TotalResourcesKB"].ToString(), TotalValue = "" },
            new ServiceHealthCheckLog { Id = Guid.Parse("08dd1511-8426-4416-8247-a7a41354fa0d"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "DOMContentLoadedTime", CurrentValue = PerformanceMetrics["DOMContentLoadedTime"].ToString(), TotalValue = "" },
            new ServiceHealthCheckLog { Id = Guid.Parse("08dd1511-8426-4416-8247-a7a41354fa0d"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "TotalRequests", CurrentValue = PerformanceMetrics["TotalRequests"].ToString(), TotalValue = "" }

        };

                // Sends the records one at a time and blocks on each call; a failed call surfaces
                // from Wait as an AggregateException and stops the remaining sends.
                foreach (var healthCheckLog in healthCheckLogs)
                {
                    // Call the API to log the health check metrics
                    Utility.CallApi(healthCheckLog).Wait();
                }


            }

            // Runs only after logging. Assert.Pass and Assert.Fail both end the method by
            // throwing, and because CorrectLoginCredential calls this method, they decide that
            // test's outcome.
            if (pageResult)
                Assert.Pass();
            else
                Assert.Fail();
        }


        /// <summary>
        /// Runs after each test, failed ones included, to close the browser that SetUp opened.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }

    }

}
