/*
 * Checks that the support chat page loads and reports its performance. SetUp starts a browser, the
 * test signs in and waits for the dashboard URL, and DashBoardReady opens the chat page and waits
 * twice for jQuery to show no Ajax requests in flight. A finally block then records the wait time
 * and three metrics in a result log and posts five health-check records. After that, Assert gives
 * the outcome, and TearDown closes the browser.
 */
using System;
using System.Collections.Generic;
using NUnit.Framework;
using Selenium.Databases.PageTest;
using Selenium.Controller;
using Selenium.Helper;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;

namespace Selenium.V9DashboardWidget
{
    public class VelraTor_V9_Support_Chat_App
    {
        PageTestResultLog pageTestResultLog;
        IWebDriver _webDriver;
        /// <summary>
        /// Shared by SetUp, the test and TearDown, so the browser it starts is the one this class
        /// drives and closes.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        public VelraTor_V9_Support_Chat_App()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// Runs before each test to give it a fresh browser from Init_Browser.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        [Test]
        public void CorrectLoginCredential()
        {
            string baseUrl = "https://v9.portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(baseUrl);
            _webDriver.Navigate().GoToUrl(baseUrl);
            // Confirms the sign-in page title before typing. A failure here throws and stops the
            // test before any credentials are sent.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("tester@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            var wait = new OpenQA.Selenium.Support.UI.WebDriverWait(_webDriver, System.TimeSpan.FromSeconds(60));
            // Returns only once the URL shows the dashboard viewer. After 60 s it throws
            // WebDriverTimeoutException out of this method instead of returning false.
            var success = wait.Until((driver) =>
            {
                return driver.Url.Contains("/v9/dashboard/Viewer");
            });


            if (success)
            {
                DashBoardReady();
            }

        }

        /// <summary>
        /// Called only from CorrectLoginCredential once sign-in has reached the dashboard. Its
        /// final Assert throws and ends that test.
        /// </summary>
        public void DashBoardReady()
        {



            string pageurl = "https://v9.portal.example/v9/SupportTicket/SupportChatApp";
            Console.WriteLine(pageurl);
            _webDriver = driverUtil.getDriverAndSetUrl(pageurl);
            _webDriver.Navigate().GoToUrl(pageurl);
            // Timing starts after GoToUrl returns and stops at the top of the finally, so Duration
            // covers just the two waits.
            DateTime StartTime = DateTime.Now;

            var isExist = false;

            try
            {

                // Holds true once jQuery.active reads zero within 60 s. A timeout throws to the
                // outer catch, so isExist stays false.
                var isElementMissing = new OpenQA.Selenium.Support.UI.WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until((driver) =>
                {
                    string script = "return jQuery.active == 0";
                    bool var = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                    try
                    {
                        return var;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }

                });



                if (isElementMissing)
                {
                    try
                    {
                        // A second check with up to 30 s more; Ajax started after the first idle
                        // reading keeps it waiting. Its timeout lands in the inner catch.
                        var secondWait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));

                        secondWait.Until(driver => {
                            string script = $"return jQuery.active == 0";
                            bool var = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return var;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }

                        });

                        Console.WriteLine("Page Ready");
                        // Set only after both idle checks pass, which is the one way the test can
                        // pass.
                        isExist = true;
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
                var ExecutionTime = DateTime.Now - StartTime;
                var executionTimeFormatted = string.Format("{0:0.00}", ExecutionTime.TotalSeconds);
                // Each key read below must exist in this dictionary, or the indexer throws
                // KeyNotFoundException inside the finally.
                Dictionary<string, object> metrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = metrics;

                // The log holds LoadTime and the two KB figures only; DOMContentLoadedTime and
                // TotalRequests go out through the health-check records alone.
                var log = new
                {
                    DateTime = DateTime.Now,
                    Url = pageurl,
                    WebsiteName = "[VelraTor] V9 Support Chat App",
                    MethodName = pageurl,
                    TestResult = isExist,
                    Duration = Math.Round(ExecutionTime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 Support Chat App"
                };
                pageTestResultLog.CreateLog(log);
                // Five records with one shared Id, told apart by HealthCheckType. They are posted
                // in order, and each post is awaited before the next.
                var serviceHealthCheckLogs = new ServiceHealthCheckLog[]
{

// Load Time
new ServiceHealthCheckLog
{
    Id = Guid.Parse("08DD048E-0E16-40DA-8B5D-AC4F5C714861"),
    CreatedUtcDateTime = DateTime.UtcNow,
    HealthCheckType = "LoadTime",
    CurrentValue = metrics["LoadTime"].ToString(), // Set current value from metrics
    TotalValue = ""
},

// Total Transferred KB
new ServiceHealthCheckLog
{
    Id = Guid.Parse("08DD048E-0E16-40DA-8B5D-AC4F5C714861"),
    CreatedUtcDateTime = DateTime.UtcNow,
    HealthCheckType = "TotalTransferredKB",
    CurrentValue = metrics["TotalTransferredKB"].ToString(), // Set current value from metrics
    TotalValue = ""
},

// Total Resources KB
new ServiceHealthCheckLog
{
    Id = Guid.Parse("08DD048E-0E16-40DA-8B5D-AC4F5C714861"),
    CreatedUtcDateTime = DateTime.UtcNow,
    HealthCheckType = "TotalResourcesKB",
    CurrentValue = metrics["TotalResourcesKB"].ToString(), // Set current value from metrics
    TotalValue = ""
},

// DOM Content Loaded Time
new ServiceHealthCheckLog
{
    Id = Guid.Parse("08DD048E-0E16-40DA-8B5D-AC4F5C714861"),
    CreatedUtcDateTime = DateTime.UtcNow,
    HealthCheckType = "DOMContentLoadedTime",
    CurrentValue = metrics["DOMContentLoadedTime"].ToString(), // Set current value from metrics
    TotalValue = ""
},

// Total Requests
new ServiceHealthCheckLog
{
    Id = Guid.Parse("08DD048E-0E16-40DA-8B5D-AC4F5C714861"),
    CreatedUtcDateTime = DateTime.UtcNow,
    HealthCheckType = "TotalRequests",
    CurrentValue = metrics["TotalRequests"].ToString(), // Set current value from metrics
    TotalValue = ""
},


};

                // Foreach loop to iterate through the array
                foreach (var serviceHealth in serviceHealthCheckLogs)
                {
                    // Calling the CallApi method in Utility
                    Utility.CallApi(serviceHealth).Wait();

                }




            }

            // Runs after logging, so every run leaves a record before the test is marked. A
            // faulted CallApi makes Wait throw AggregateException, which skips this.
            if (isExist)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        /// <summary>
        /// Runs after every test, pass or fail, so the browser opened in SetUp is closed.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
