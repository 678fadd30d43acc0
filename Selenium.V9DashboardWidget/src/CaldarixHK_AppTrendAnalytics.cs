/*
 * Drives a logged-in browser session to the trend analytics page and records whether its jQuery
 * requests go idle in time, along with browser performance figures. Before the test, start_Browser
 * asks the SeleniumBase helper to launch the browser. CorrectLoginCredential then fills in and
 * submits the login form and, when the form has cleared, calls DashBoardReady; close_Browser
 * closes the browser afterwards. DashBoardReady keeps its outcome in a local flag, stores a result
 * row and five health-check posts in its finally block, and only then asserts on that flag.
 */
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using SeleniumExtras.WaitHelpers;
using System;
using Selenium.Helper;
using Selenium.Controller;
using Selenium.Databases.PageTest;

namespace Selenium.V9DashboardWidget
{
    public class CaldarixHK_AppTrendAnalytics
    {
        /// <summary>
        /// Created in the constructor; only DashBoardReady uses it, to write the page result row.
        /// </summary>
        PageTestResultLog pageTestResultLog;

        private IWebDriver _webDriver;
        SeleniumBase driverUtil = new SeleniumBase();

        public CaldarixHK_AppTrendAnalytics()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// NUnit calls this before the test, so driverUtil has a browser ready when the test asks
        /// it for a driver.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            // call the method to init browser 
            driverUtil.Init_Browser();
        }

        [Test]
        public void CorrectLoginCredential()
        {
            // Arrange 
            var webAppURL = "https://v9.portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(webAppURL);
            // Go to webApp, 
            _webDriver.Navigate().GoToUrl(webAppURL);

            // Assert that the title is correct
            Assert.True(_webDriver.Title.Contains("V9"));
            // Enter Login Credential
            _webDriver.FindElement(By.Id("username")).SendKeys("qa.tester@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<test-account-password>");
            // Submit
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Waits up to 60 s for the page to finish loading with the kc-login button gone. On
            // timeout, Until throws WebDriverTimeoutException, failing the test without reaching
            // DashBoardReady.
            var pageLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            // A bool Until returns only after its condition yields true, so this branch runs
            // whenever the wait above returns.
            if(pageLoaded == true)
            {
                this.DashBoardReady();
            }

        }
        /// <summary>
        /// Called from the test rather than run by NUnit directly; it navigates straight to the
        /// trend analytics page using the helper that has just logged in.
        /// </summary>
        public void DashBoardReady()
        {
            // This one string is logged as both Url and MethodName.
            var webAppUrl = "https://v9.portal.example/v9/Apps/FootfallReporting/TrendAnalytics";
            Console.WriteLine(webAppUrl);
            _webDriver = driverUtil.getDriverAndSetUrl(webAppUrl);
            // Go to webApp, 
            _webDriver.Navigate().GoToUrl(webAppUrl);
            //Variables to manage page test details
            var startTime = DateTime.Now;
            // Set to true on one path only, after both waits succeed; every other path leaves it
            // false for the log and the assertion.
            bool pageTestResult = false;
            try
            {
                // Wait for the page to be ready
                bool isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
                {
                    // Reads jQuery's count of active Ajax requests in the page. The lambda is
                    // polled until it yields true or the 60 s limit passes.
                    string script = "return jQuery.active == 0";
                    bool isJqueryFinished = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                    try
                    {
                        return isJqueryFinished;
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
                        // Wait 30sec max for pending jQuery requests to finish
                        WebDriverWait waitElement = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        // Re-checks the idle condition with a fresh 30 s limit. A timeout here is
                        // handled by the inner catch, so the outer catch only sees the first
                        // wait's timeout.
                        waitElement.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            bool isJqueryFinished = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return isJqueryFinished;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");
                        pageTestResult = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        // If not finished within 30 seconds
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
                // Only WebDriverTimeoutException is handled here; other errors still run the
                // finally block and then propagate, skipping the assertion.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // The measured span starts after navigation. For example, 8.004 s becomes 8.00 in
                // Duration.
                var endTime = DateTime.Now;
                var takenTime = endTime - startTime;
                String processTime = string.Format("{0:0.00}", takenTime.TotalSeconds);

                //Fetch performance results from the browser
                var performaceResults = driverUtil.GetPerformanceMetrics();
                // The metrics object is kept on the helper too; the five keys read below must all
                // be present in it.
                driverUtil.PerformanceMetrics = performaceResults;

                //Save the performance test to DB
                var sampleData = new
                {
                    DateTime = DateTime.Now,
                    Url = webAppUrl,
                    WebsiteName = "[Retail HK] V9 Apps Trend Analytics",
                    MethodName = webAppUrl,
                    TestResult = pageTestResult,
                    Duration = Math.Round(takenTime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = performaceResults["LoadTime"],
                    TotalTransferredKB = performaceResults["TotalTransferredKB"],
                    TotalResourcesKB = performaceResults["TotalResourcesKB"],
                    WidgetName = "[Retail HK] V9 Apps Trend Analytics"
                };
                // As part of finally, this runs after the waits whatever their outcome, so failed
                // page checks also produce a row, with TestResult false.
                pageTestResultLog.CreateLog(sampleData);

                //Send health check values
                ServiceHealthCheckLog[] serviceHealthCheckLog = {
                    new ServiceHealthCheckLog
                    {
                        // Shared by all five entries in this class. The metric name in
                        // HealthCheckType tells them apart, and each value is sent as text.
                        Id =  Guid.Parse("08dd1513-f792-4fb3-8fe9-7ec823a9009b"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue = performaceResults["LoadTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id =  Guid.Parse("08dd1513-f792-4fb3-8fe9-7ec823a9009b"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = performaceResults["TotalTransferredKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id =  Guid.Parse("08dd1513-f792-4fb3-8fe9-7ec823a9009b"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = performaceResults["TotalResourcesKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id =  Guid.Parse("08dd1513-f792-4fb3-8fe9-7ec823a9009b"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = performaceResults["DOMContentLoadedTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id =  Guid.Parse("08dd1513-f792-4fb3-8fe9-7ec823a9009b"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = performaceResults["TotalRequests"].ToString(),
                        TotalValue = ""
                    },
                };

                foreach (ServiceHealthCheckLog serviceData in serviceHealthCheckLog)
                {
                    // Blocks on each call in turn, so the posts complete one after another before
                    // the assertion. A failing call throws from Wait and stops the loop.
                    Utility.CallApi(serviceData).Wait();
                }

            }

            // Placed after finally so the result is logged before NUnit is told. Assert.Pass ends
            // the test as passed by throwing, and Assert.Fail ends it as failed.
            if (pageTestResult)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }
        /// <summary>
        /// Closes the browser after the test, also when DashBoardReady has thrown.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
