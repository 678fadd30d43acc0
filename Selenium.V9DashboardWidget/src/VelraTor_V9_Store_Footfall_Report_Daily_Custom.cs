/*
 * Signs in through the browser, opens one report viewer and times how long its jQuery requests
 * take to go idle. It then records the result as a log entry and as health-check records.
 * start_Browser precedes the test and close_Browser follows it. CorrectLoginCredential waits until
 * the address reaches the dashboard viewer path and calls DashBoardReady. DashBoardReady waits
 * twice for jQuery to go idle, then in finally logs three metrics, posts five health-check
 * records, and asserts the outcome last.
 */
using NUnit.Framework;
using Selenium.Controller;
using Selenium.Databases.PageTest;
using Selenium.Helper;
using System;
using System.Collections.Generic;
using OpenQA.Selenium;
using OpenQA.Selenium.Interactions;
using OpenQA.Selenium.Support.UI;
using System.Linq;

namespace Selenium.V9DashboardWidget
{
    public class VelraTor_V9_Store_Footfall_Report_Daily_Custom
    {
        private PageTestResultLog pageTestResultLog;


        private IWebDriver _webDriver;
        /// <summary>
        /// Shared helper for browser start and close and the source of the metrics dictionary.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        public VelraTor_V9_Store_Footfall_Report_Daily_Custom()
        {

            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// Not ignored, so NUnit runs the sign-in and the report check that follows it.
        /// </summary>
        [Test]
        public void CorrectLoginCredential()
        {

            string url = "https://v9.portal.example";

            _webDriver = driverUtil.getDriverAndSetUrl(url);

            _webDriver.Navigate().GoToUrl(url);

            // ---------------
            // Assert
            //------------------
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("qa.tester@mail.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Succeeds when the current address contains /v9/dashboard/Viewer, a case-sensitive
            // match. After 60 s without it, Until throws WebDriverTimeoutException and the test
            // fails before the report is opened.
            bool bResult = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d =>
            {
                return d.Url.Contains("/v9/dashboard/Viewer");
            });

            if (bResult == true)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Has no Test attribute; here it is called only after the login wait in
        /// CorrectLoginCredential has succeeded.
        /// </summary>
        public void DashBoardReady()
        {

            string url = "https://v9.portal.example/v9/report/viewer?reportid=20054i";
            Console.WriteLine(url);

            _webDriver = driverUtil.getDriverAndSetUrl(url);

            _webDriver.Navigate().GoToUrl(url);

            // The clock starts once GoToUrl returns, so Duration measures the idle waits rather
            // than the navigation.
            DateTime startTime = DateTime.Now;
            // True only when both idle waits complete; it feeds TestResult and the final
            // assertion.
            bool isPass = false;
            try
            {
                {


                    // Up to 60 s for jQuery.active, the number of open jQuery AJAX requests, to
                    // reach 0. A timeout goes to the outer catch and skips the second wait.
                    bool bResult = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
                    {
                        string script = "return jQuery.active == 0";
                        var status = ((IJavaScriptExecutor)driver).ExecuteScript(script);
                        try
                        {
                            return (bool)status;
                        }
                        catch (NoSuchElementException e)
                        {
                            return false;
                        }
                    });

                    if (bResult == true)
                    {
                        try
                        {

                            // Re-checks the idle state for up to 30 s; its timeout is caught
                            // locally, so finally runs with isPass false.
                            WebDriverWait dompage = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                            dompage.Until(driver =>
                            {
                                string script = "return jQuery.active == 0";
                                var status = ((IJavaScriptExecutor)driver).ExecuteScript(script);
                                try
                                {
                                    return (bool)status;
                                }
                                catch (NoSuchElementException e)
                                {
                                    return false;
                                }
                            });

                            Console.WriteLine("Page Ready");
                            isPass = true;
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
            }
            catch (WebDriverTimeoutException e)
            {
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {

                // Example: 3.141 s elapsed becomes Duration Math.Round(3.141, 2) = 3.14.
                TimeSpan timeSpan = DateTime.Now - startTime;
                string loadTime = string.Format("{0:0.00}", timeSpan.TotalSeconds);
                // Read on every exit through finally. The five keys used below must exist, or
                // KeyNotFoundException stops the entry, the records and the assertion.
                Dictionary<string, object> navigationTimings = driverUtil.GetPerformanceMetrics();

                driverUtil.PerformanceMetrics = navigationTimings;

                // Logs only three metrics; DOMContentLoadedTime and TotalRequests go only to the
                // health-check records below.
                var log = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "[VelraTor] V9 Store Footfall Report (Daily) (Custom)",
                    MethodName = url,
                    TestResult = isPass,
                    Duration = Math.Round(timeSpan.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = navigationTimings["LoadTime"],
                    TotalTransferredKB = navigationTimings["TotalTransferredKB"],
                    TotalResourcesKB = navigationTimings["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 Store Footfall Report (Daily) (Custom)",

                };


                // Written before the API calls, so it is kept even if posting a record fails.
                pageTestResultLog.CreateLog(log);


                // Five records, one per metric, all under a single Id and distinguished by
                // HealthCheckType. CurrentValue holds the metric's ToString text and TotalValue
                // stays empty.
                ServiceHealthCheckLog[] lstHealthCheckLog = new ServiceHealthCheckLog[]
                                                        {
                                                            new ServiceHealthCheckLog { Id=Guid.Parse("08dcfd70-9399-4fcd-8dbe-e29817e6d7c7"), CreatedUtcDateTime= DateTime.UtcNow, HealthCheckType = "LoadTime", CurrentValue= navigationTimings["LoadTime"].ToString(), TotalValue = ""},
                                                            new ServiceHealthCheckLog { Id=Guid.Parse("08dcfd70-9399-4fcd-8dbe-e29817e6d7c7"), CreatedUtcDateTime= DateTime.UtcNow, HealthCheckType = "TotalTransferredKB", CurrentValue= navigationTimings["TotalTransferredKB"].ToString(), TotalValue = ""},
                                                            new ServiceHealthCheckLog { Id=Guid.Parse("08dcfd70-9399-4fcd-8dbe-e29817e6d7c7"), CreatedUtcDateTime= DateTime.UtcNow, HealthCheckType = "TotalResourcesKB", CurrentValue= navigationTimings["TotalResourcesKB"].ToString(), TotalValue = ""},
                                                            new ServiceHealthCheckLog { Id=Guid.Parse("08dcfd70-9399-4fcd-8dbe-e29817e6d7c7"), CreatedUtcDateTime= DateTime.UtcNow, HealthCheckType = "DOMContentLoadedTime", CurrentValue= navigationTimings["DOMContentLoadedTime"].ToString(), TotalValue = ""},
                                                            new ServiceHealthCheckLog { Id=Guid.Parse("08dcfd70-9399-4fcd-8dbe-e29817e6d7c7"), CreatedUtcDateTime= DateTime.UtcNow, HealthCheckType = "TotalRequests", CurrentValue= navigationTimings["TotalRequests"].ToString(), TotalValue = ""},



                                                        };
                // Posts the records one after another and blocks on each Task with Wait. A faulted
                // call throws AggregateException, so the remaining records and the assertion are
                // skipped.
                foreach (var item in lstHealthCheckLog)
                {
                    Utility.CallApi(item).Wait();

                }

            }
            // Both assertions throw NUnit result exceptions, so the test ends here as a pass or a
            // failure.
            if (isPass == true)
            {
                Assert.Pass();
            }
            else {
                Assert.Fail();
            }
        }

        /// <summary>
        /// Runs after the test regardless of its result and closes the browser started in
        /// start_Browser.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();

        }

    }
}
