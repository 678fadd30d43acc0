/*
 * Runs an NUnit browser check that logs into the V9 dashboard, opens the Footfall Data result-set
 * page for one dashboard id and records its readiness and load metrics. start_Browser and
 * close_Browser bracket the test through the shared driverUtil helper. CorrectLoginCredential
 * submits the login form and, once the form is gone, hands over to DashBoardReady. That method
 * waits twice for jQuery to go idle and sets PageReady only if both waits succeed. Its finally
 * block writes a result log and sends five health-check entries one by one, and PageReady then
 * sets the test outcome.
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
    public class CaldarixHK_FootfallDataAppResultSet
    {
        /// <summary>
        /// Built in the constructor and used only when DashBoardReady logs its result.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Setup, the test and teardown all rely on this one helper for the browser and its
        /// metrics.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();
        public CaldarixHK_FootfallDataAppResultSet()
        {
            pageTestResultLog = new PageTestResultLog();
        }
        /// <summary>
        /// Replaced by the driver that driverUtil returns on each navigation.
        /// </summary>
        private IWebDriver _webDriver;
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// A wrong page title or a login that never leaves the form stops the test before the page
        /// check runs.
        /// </summary>
        [Test]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.dashboard.example";
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            // Confirms that the landing page is the V9 login screen before typing.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("qa.retail@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<RETAIL_PASSWORD>");

            // Submitting through the button posts the login form that contains it.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Waits up to 60 seconds for a fully loaded document with no kc-login element left. On
            // timeout Until throws instead of returning false.
            bool pageIsReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                .Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (pageIsReady)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Uses the session that CorrectLoginCredential has just logged in; NUnit does not run this
        /// method by itself.
        /// </summary>
        public void DashBoardReady()
        {
            string selectedServerURL = "https://v9.dashboard.example";

            // The dashboardId query value is part of the measured URL and is logged unchanged as
            // both Url and MethodName.
            string url = selectedServerURL + "/v9/Apps/Footfalldata/ResultSet?dashboardId=20723";
            Console.WriteLine(url);

            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            // Starts after GoToUrl returns, so the first navigation is not in Duration.
            DateTime start = DateTime.Now;

            // False until both idle checks pass; it is logged as TestResult and chooses the assert
            // at the end.
            bool PageReady = false;

            try
            {

                // Polls for up to 60 seconds until jQuery.active is 0, meaning no AJAX request is
                // pending. The page must define jQuery for the bool cast to work.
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
                        // Re-checks the idle state with a 30-second limit, so late requests must
                        // also finish before the page is called ready.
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
                        // The second wait timed out; PageReady stays false and the logging still
                        // runs.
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
                // Catches a timeout of the first wait; the result is still logged and the test
                // fails afterwards.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {


                // Rounded below to two decimals, so 8.004 seconds becomes 8.0.
                TimeSpan elapsed = DateTime.Now - start;
                string duration = string.Format("{0:0.00}", elapsed.TotalSeconds);

                // Read whatever the wait outcome was, and kept on driverUtil too.
                var metrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = metrics;

                pageTestResultLog.CreateLog(new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "[Retailer HK] V9 Apps Footfall Data Result Set",
                    MethodName = url,
                    TestResult = PageReady,
                    Duration = Math.Round(elapsed.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    WidgetName = "[Retailer HK] V9 Apps Footfall Data Result Set"
                });



                // Five entries with the same fixed Id, one per HealthCheckType, each holding the
                // metric as a string with an empty TotalValue.
                List<ServiceHealthCheckLog> logs = new List<ServiceHealthCheckLog> {
                new ServiceHealthCheckLog { Id= Guid.Parse("08dd1504-fb7d-4d7c-88d9-38c54ebd768e"),CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "LoadTime", CurrentValue = metrics["LoadTime"].ToString(),TotalValue = "" },
                new ServiceHealthCheckLog { Id= Guid.Parse("08dd1504-fb7d-4d7c-88d9-38c54ebd768e"),CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "TotalTransferredKB", CurrentValue = metrics["TotalTransferredKB"].ToString(),TotalValue = "" },
                new ServiceHealthCheckLog { Id= Guid.Parse("08dd1504-fb7d-4d7c-88d9-38c54ebd768e"),CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "TotalResourcesKB", CurrentValue = metrics["TotalResourcesKB"].ToString(),TotalValue = "" },
                new ServiceHealthCheckLog { Id= Guid.Parse("08dd1504-fb7d-4d7c-88d9-38c54ebd768e"),CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "DOMContentLoadedTime", CurrentValue = metrics["DOMContentLoadedTime"].ToString(),TotalValue = "" },
                new ServiceHealthCheckLog { Id= Guid.Parse("08dd1504-fb7d-4d7c-88d9-38c54ebd768e"),CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "TotalRequests", CurrentValue = metrics["TotalRequests"].ToString(),TotalValue = "" }
            };




                foreach (var logEntry in logs)
                {
                    // Sent synchronously in order. An exception from Wait escapes the finally
                    // block and skips the asserts.
                    Utility.CallApi(logEntry).Wait();
                }



            }

            // Both asserts throw to end the test. Non-timeout exceptions from the waits bypass
            // this after finally has run.
            if (PageReady)
                Assert.Pass();
            else
                Assert.Fail();
        }

        /// <summary>
        /// Closes the browser after every test, including failures.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
