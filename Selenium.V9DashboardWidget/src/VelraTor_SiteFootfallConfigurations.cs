/*
 * Checks one portal page from an NUnit fixture: the test signs in and waits for the dashboard
 * viewer URL, then DashBoardReady opens the footfall configurations page and waits for jQuery to
 * report no pending AJAX requests. The waits decide isPASS, and a finally block records the
 * elapsed time and the performance metrics taken from driverUtil, first through pageTestResultLog
 * and then as five health-check entries posted in turn. NUnit calls start_Browser before the test
 * and close_Browser after it, bracketing every driver call made here.
 */
using System;
using System.Collections.Generic;
using OpenQA.Selenium;
using NUnit.Framework;
using OpenQA.Selenium.Support.UI;
using Selenium.Helper;
using Selenium.Controller;
using Selenium.Databases.PageTest;


namespace Selenium.V9DashboardWidget
{
    public class VelraTor_SiteFootfallConfigurations
    {
        PageTestResultLog pageTestResultLog;
        IWebDriver _webDriver;
        SeleniumBase driverUtil = new SeleniumBase();

        public VelraTor_SiteFootfallConfigurations()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        [Test()]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(url);

            _webDriver.Navigate().GoToUrl(url);

            Assert.True(_webDriver.Title.Contains("V9"));


            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("YOUR_PASSWORD");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Wait until the dashboard viewer is opened
            var isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                    .Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            // WebDriverWait.Until with a bool condition returns only once the condition is true;
            // after 60 seconds it throws WebDriverTimeoutException, which nothing here catches, so
            // a failed sign-in ends the test as an error before DashBoardReady runs.
            if (isPageReady) { DashBoardReady(); }
        }

        /// <summary>
        /// Carries no [Test] attribute, so NUnit never runs it on its own; it is reached only from
        /// CorrectLoginCredential once the viewer URL has appeared.
        /// </summary>
        public void DashBoardReady()
        {
            string url = @"https://v9.portal.example/v9/Apps/FootfallData/SiteFootfallConfigurations";
            System.Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);

            // Navigation returns before the timer starts, so Duration covers only the jQuery
            // waits and not the request.
            _webDriver.Navigate().GoToUrl(url);

            DateTime startLoadTime = DateTime.Now;

            // Becomes true only when both jQuery waits complete without a timeout; every other
            // path leaves it false, which fails the test at the end.
            bool isPASS = false;

            try
            {
                // Wait until the jquery state is 0
                bool isjQueryReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
                {
                    // jQuery.active is jQuery's count of AJAX requests still in flight, so this is
                    // true once none are pending; Until keeps calling the lambda until it returns
                    // true or 60 seconds pass.
                    var result = (bool)((IJavaScriptExecutor)driver)
                       .ExecuteScript("return jQuery.active == 0");

                    try
                    {
                        return result;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                if (isjQueryReady)
                {
                    try
                    {
                        // The same condition is checked again with its own 30-second limit, so
                        // requests started after the first check must also finish before isPASS is
                        // set.
                        var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));

                        wait.Until(driver =>
                        {
                            var result = (bool)((IJavaScriptExecutor)driver)
                                .ExecuteScript("return jQuery.active == 0");

                            try
                            {
                                return result;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        System.Console.WriteLine("Page Ready");
                        isPASS = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        System.Console.WriteLine("Element not found");
                    }
                }
                else
                {
                    System.Console.WriteLine("Page Not Ready");
                }
            }
            catch (WebDriverTimeoutException)
            {
                // Reached when the first wait times out; isPASS is still false, and the finally
                // block below logs the run before the test fails.
                System.Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Example: waits ending 4.567 seconds after startLoadTime give Duration =
                // Math.Round(4.567, 2) = 4.57 in the log.
                TimeSpan elapsedTime = DateTime.Now - startLoadTime;
                string result2 = string.Format("{0:0.00}", elapsedTime.TotalSeconds);

                // The metrics are read only after the waits, and the same dictionary is stored
                // back on driverUtil.PerformanceMetrics. Each key indexed below must be present; a
                // missing one throws KeyNotFoundException from inside finally, which stops the
                // remaining logging and skips the final assert.
                Dictionary<string, object> performanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = performanceMetrics;

                var CommandType = "[VelraTor] V9 Apps Site Footfall Configurations";
                // TestResult is logged here as the waits left isPASS.
                pageTestResultLog.CreateLog(new {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = CommandType,
                    MethodName = url,
                    TestResult = isPASS,
                    Duration = Math.Round(elapsedTime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = CommandType,
                });

                // The five entries share one Id and differ only by HealthCheckType, each carrying
                // one metric turned into a string; each takes its own DateTime.UtcNow stamp,
                // unlike the local DateTime.Now in the log above.
                var Monitors = new List<ServiceHealthCheckLog>{
                    // Page load time
                    new ServiceHealthCheckLog{
                                Id = Guid.Parse("08dd1502-16d4-4aea-86c8-7e5bf286419f"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = @"LoadTime" ,
                                CurrentValue = performanceMetrics["LoadTime"].ToString(),
                                TotalValue = @""
                    },
                    new ServiceHealthCheckLog{
                                Id = Guid.Parse("08dd1502-16d4-4aea-86c8-7e5bf286419f"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = @"TotalTransferredKB" ,
                                CurrentValue = performanceMetrics["TotalTransferredKB"].ToString(),
                                TotalValue = @""
                    },
                    new ServiceHealthCheckLog{
                                Id = Guid.Parse("08dd1502-16d4-4aea-86c8-7e5bf286419f"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = @"TotalResourcesKB" ,
                                CurrentValue = performanceMetrics["TotalResourcesKB"].ToString(),
                                TotalValue = @""
                    },
                    new ServiceHealthCheckLog{
                                Id = Guid.Parse("08dd1502-16d4-4aea-86c8-7e5bf286419f"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = @"DOMContentLoadedTime" ,
                                CurrentValue = performanceMetrics["DOMContentLoadedTime"].ToString(),
                                TotalValue = @""
                    },
                    new ServiceHealthCheckLog{
                                Id = Guid.Parse("08dd1502-16d4-4aea-86c8-7e5bf286419f"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = @"TotalRequests" ,
                                CurrentValue = performanceMetrics["TotalRequests"].ToString(),
                                TotalValue = @""
                    }
                };

                foreach (var monitor in Monitors){
                        // Wait blocks on each post, so entries go out one at a time in list order;
                        // a failed call rethrows from Wait as an AggregateException, ending the
                        // loop and skipping the assert.
                        Selenium.Helper.Utility.CallApi(monitor).Wait();
                }
            }

            // Assert the result

            if (isPASS) { Assert.Pass(); } else { Assert.Fail(); };
        }

        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }

    }
}
