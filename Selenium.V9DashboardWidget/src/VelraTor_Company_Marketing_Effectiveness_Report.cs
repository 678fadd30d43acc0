/*
 * Logs into the V9 portal in Chrome, opens the company marketing effectiveness report, and records
 * how long the page takes after navigation for jQuery to have no requests in flight. start_Browser
 * and close_Browser bracket the single NUnit test. CorrectLoginCredential signs in and waits for
 * the dashboard viewer URL before calling DashBoardReady. DashBoardReady waits for the page, then
 * always logs one page record and sends five health check entries taken from the collected
 * metrics, in sequence. It then passes or fails the test depending on whether both waits
 * completed.
 */
using System;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using OpenQA.Selenium.Interactions;
using Selenium.Controller;
using Selenium.Helper;
using System.Collections.Generic;
using Newtonsoft.Json;
using Selenium.Databases.PageTest;

namespace Selenium.V9DashboardWidget
{
    public class VelraTor_Company_Marketing_Effectiveness_Report
    {
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Set by both methods from driverUtil. DashBoardReady sets it again before navigating to
        /// the report, and its waits use that value.
        /// </summary>
        private IWebDriver _webDriver;
        private SeleniumBase driverUtil = new SeleniumBase();

        public VelraTor_Company_Marketing_Effectiveness_Report()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            //Initialize the Chrome Driver
            driverUtil.Init_Browser();
        }

        [Test]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.portal.example";

            _webDriver = driverUtil.getDriverAndSetUrl(url);

            //Launch website
            _webDriver.Navigate().GoToUrl(url);

            //Check for the title of the website to check that we are in the correct website
            Assert.True(_webDriver.Title.Contains("V9"));

            // Locate the email and password input boxes
            _webDriver.FindElement(By.Id("username")).SendKeys("qa.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");

            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Until returns true as soon as the URL contains the dashboard viewer path. It does
            // not catch its own 60 s timeout, so a failed login, like a failed title check above,
            // ends the test without running DashBoardReady or writing any log.
            var waitForDashboard = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            if (waitForDashboard)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// This method has no Test attribute and runs only when CorrectLoginCredential reaches it
        /// after logging in.
        /// </summary>
        public void DashBoardReady()
        {
            //NEW url
            string url = "https://v9.portal.example/v9/Report/CompanyMarketingEffectivenessReport";
            Console.WriteLine(url);

            _webDriver = driverUtil.getDriverAndSetUrl(url);
            // navigate to the page
            _webDriver.Navigate().GoToUrl(url);

            //write to performance test
            DateTime startTime = DateTime.Now;
            // The start time is taken after GoToUrl has returned, so Duration measures the waits
            // and not the navigation. The flag stays false unless both waits succeed.
            bool performanceTestPass = false;

            try
            {
                // Wait for the page to load
                WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                // jQuery.active counts jQuery AJAX requests that have not finished. Until re-runs
                // the check until it is 0, or throws WebDriverTimeoutException after 60 s, which
                // the outer catch handles.
                bool isPageReady = wait.Until((driver) =>
                {
                    string jqueryActiveCount = "return jQuery.active == 0";
                    bool result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(jqueryActiveCount);
                    try
                    {
                        return result;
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
                        // wait again until no jQuery requests are active
                        WebDriverWait elementWait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        // The same idle check is run again for up to 30 s. The inner catch handles
                        // its timeout, so the outer catch is skipped and the flag is never set.
                        elementWait.Until((driver) =>
                        {
                            string jqueryActiveCount = "return jQuery.active == 0";
                            bool result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(jqueryActiveCount);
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

                        //write to performance test
                        performanceTestPass = true;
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
                // The finally block runs whether the waits succeeded or timed out, so every run
                // that gets this far sends its record and health checks. The end time is taken
                // before GetPerformanceMetrics, so neither that call nor the API posts count
                // toward Duration.
                DateTime endTime = DateTime.Now;  // Get current time after the performance test
                TimeSpan timeTaken = endTime - startTime;  // Calculate time difference
                string velratorWeeklyReportTimeTaken = string.Format("{0:0.00}", timeTaken.TotalSeconds);  // Convert to string with two decimal places
                
                //get the loadtime and transferred in response from the performance metrics
                Dictionary<string, object> res = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = res;

                // Duration is rounded to two decimals. For example, 8.004 s becomes 8.00.
                var pageTestCreateLog = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "[VelraTor] Company Marketing Effectiveness Report",
                    MethodName = url,
                    TestResult = performanceTestPass,
                    Duration = Math.Round(timeTaken.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = res["LoadTime"],
                    TotalTransferredKB = res["TotalTransferredKB"],
                    TotalResourcesKB = res["TotalResourcesKB"],
                    WidgetName = "[VelraTor] Company Marketing Effectiveness Report"
                };

                // Created before the health check calls, so an error from one of those calls does
                // not stop this record from being written.
                pageTestResultLog.CreateLog(pageTestCreateLog);

                // One entry per metric, all with the same Id. HealthCheckType matches the res key
                // read for CurrentValue, and TotalValue stays empty. All five keys must exist in
                // res, or the indexer throws KeyNotFoundException inside finally.
                ServiceHealthCheckLog[] healthChecks = new ServiceHealthCheckLog[]
                {
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08ddd8a6-d704-4624-8441-8ebc52f221cf"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue = res["LoadTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08ddd8a6-d704-4624-8441-8ebc52f221cf"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = res["TotalTransferredKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08ddd8a6-d704-4624-8441-8ebc52f221cf"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = res["TotalResourcesKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08ddd8a6-d704-4624-8441-8ebc52f221cf"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = res["DOMContentLoadedTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08ddd8a6-d704-4624-8441-8ebc52f221cf"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = res["TotalRequests"].ToString(),
                        TotalValue = ""
                    }
                };

                // Each task is waited on before the next call starts, so the calls run one after
                // another in array order. If one throws, finally exits with that exception and the
                // assertion below does not run.
                foreach (var val in healthChecks)
                {
                    Utility.CallApi(val).Wait();
                }
            }

            // The outcome depends only on whether both waits succeeded. Both assertions end the
            // test by throwing.
            if (performanceTestPass == true)
            {
                // if the test passed to give it a pass result
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        /// <summary>
        /// NUnit calls this after the test whatever the outcome, so the browser opened in
        /// start_Browser is closed each time.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            //Close the instance 
            driverUtil.Close();
        }
    }
}
