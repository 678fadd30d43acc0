/*
 * Logs in to the portal and then checks, as an NUnit test, that the Data Preparation jobs page
 * completes its jQuery requests. SetUp and TearDown open and close the browser through the
 * SeleniumBase helper. The one test calls DashBoardReady after the login form disappears.
 * DashBoardReady measures a two-stage wait for zero active jQuery requests and reports a result
 * row plus five performance records in a finally block. It then turns the success flag into an
 * NUnit pass or fail.
 */
using NUnit.Framework;
using System;
using System.Dynamic;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using SeleniumExtras.WaitHelpers;
using System.Collections.Generic;
using Selenium.Controller;
using Selenium.Helper;
using Selenium.Databases.PageTest;

namespace Selenium.V9DashboardWidget
{
    public class CaldarixHK_DataPreparationJobs
    {
        PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// Controls the browser's lifetime across SetUp and TearDown, and provides the driver and
        /// the performance metrics used by the report.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public CaldarixHK_DataPreparationJobs()
        {
            pageTestResultLog = new PageTestResultLog();
        }


        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser(); //Call the Browser
        }

        /// <summary>
        /// The only Test-marked method here; it invokes DashBoardReady itself once the login wait
        /// succeeds.
        /// </summary>
        [Test]
        public void CorrectLoginCredential() // This function is call first and if it is successful it will call the DashBoardReady() method.
        {
            string weburl = "https://v9.portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(weburl);
            _webDriver.Navigate().GoToUrl(weburl);
            // If the title does not contain V9, this assertion fails the test before the login
            // form is filled, and nothing is logged.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("qa.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Polls for up to 60 seconds until the page is fully loaded and no kc-login element is
            // left. A timeout throws WebDriverTimeoutException out of the test, so the jobs page
            // is never checked or logged.
            bool isPageWorking = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if(isPageWorking == true)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Opens the jobs page without logging in, so it must follow CorrectLoginCredential in the
        /// same browser session.
        /// </summary>
        public void DashBoardReady() //This function is to check whether the dashboard is ready or not
        {
           string weburl = "https://v9.portal.example/v9/Apps/DataPreparation/Jobs";
            Console.WriteLine(weburl);
            _webDriver = driverUtil.getDriverAndSetUrl(weburl);
            _webDriver.Navigate().GoToUrl(weburl);

            // The clock starts after GoToUrl returns, so Duration only covers the wait for
            // background jQuery requests.
            DateTime startDatetime = DateTime.Now;
            // Starts false and is set only when both waits succeed; it is logged as TestResult and
            // drives the final assertion.
            bool flag = false;
            try
            {
                // Waits up to 60 seconds for jQuery.active == 0, that is, no pending jQuery AJAX
                // request. The bool cast means the page must load jQuery for the script to return
                // a usable value.
                WebDriverWait waiting = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                bool pageReady = waiting.Until(driver =>
                {
                    string jsCheck = "return jQuery.active == 0";
                    bool executeScriptResult = (bool)((IJavaScriptExecutor)driver)
                        .ExecuteScript(jsCheck);

                    try
                    {
                        return executeScriptResult;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                if (pageReady)
                {
                    try
                    {
                        // Repeats the idle check for up to 30 more seconds to cover requests that
                        // begin just after the first zero reading. A timeout leaves flag false.
                        WebDriverWait secondaryWaiting = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));

                        secondaryWaiting.Until(driver =>
                        {
                            string elementCheck = "return jQuery.active == 0";
                            bool executeScriptResult = (bool)((IJavaScriptExecutor)driver)
                                .ExecuteScript(elementCheck);

                            try
                            {
                                return executeScriptResult;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");
                        flag = true;   // 仅在确认页面和元素都加载好时，设置为true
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
                // The first stage's 60-second timeout ends up here; flag is still false, and the
                // finally block reports the run anyway.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // This finally block reports after success, after a caught timeout or during an
                // uncaught exception, before the outcome is asserted.
                DateTime endDateTime = DateTime.Now;
                TimeSpan duration = endDateTime - startDatetime;
                string formattedSeconds = string.Format("{0:0.00}", duration.TotalSeconds);
                // All five keys read below must be in this dictionary; a missing one throws
                // KeyNotFoundException from finally, and the test errors.
                Dictionary<string, object> performanceMetricsData = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = performanceMetricsData;
                
                // Url and MethodName both receive the page URL, TestResult receives flag, and the
                // same label is used for WebsiteName and WidgetName.
                var data = new
                {
                    DateTime = DateTime.Now,
                    Url = weburl,
                    WebsiteName = "[Retail Client] V9 Apps Data Preparation Jobs",
                    MethodName = weburl,
                    TestResult = flag,
                    Duration = Math.Round(duration.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = performanceMetricsData["LoadTime"],
                    TotalTransferredKB = performanceMetricsData["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetricsData["TotalResourcesKB"],
                    WidgetName = "[Retail Client] V9 Apps Data Preparation Jobs"
                };
                // Duration is rounded to two decimals, for example 3.1 s stays 3.1.
                pageTestResultLog.CreateLog(data);
                // Five records, one per metric, each holding the metric's ToString text; they
                // share the jobs page's Id and are told apart by HealthCheckType.
                var performanceRecords = new List<ServiceHealthCheckLog>
                {
                new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dd1508-5118-4ff5-81e2-6b132fe18b97"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue = performanceMetricsData["LoadTime"].ToString(),
                        TotalValue = ""
                    },

                     new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dd1508-5118-4ff5-81e2-6b132fe18b97"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = performanceMetricsData["TotalTransferredKB"].ToString(),
                        TotalValue = ""
                    },
                     new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dd1508-5118-4ff5-81e2-6b132fe18b97"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = performanceMetricsData["TotalResourcesKB"].ToString(),
                        TotalValue = ""
                    },
                     new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dd1508-5118-4ff5-81e2-6b132fe18b97"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = performanceMetricsData["DOMContentLoadedTime"].ToString(),
                        TotalValue = ""
                    },

                     new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dd1508-5118-4ff5-81e2-6b132fe18b97"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = performanceMetricsData["TotalRequests"].ToString(),
                        TotalValue = ""
                    }
                };

                // Posts each record in order and blocks until its call finishes. A failure
                // surfaces as AggregateException from Wait, skipping the remaining posts and the
                // assertions.
                foreach (var record in performanceRecords)
                {
                    var task = Utility.CallApi(record);
                    task.Wait();
                }
            }

            // Asserting only after finally means the report is sent whatever the result;
            // Assert.Pass ends the test right away as passed.
            if (flag == true)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }

        }

        /// <summary>
        /// Closes the browser after every test run, whether it passed or failed.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close(); //Close the Browser
        }
    }

}
