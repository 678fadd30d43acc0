/*
 * Confirms that the partner portal stage change request page becomes idle and reports its timing
 * to two places. NUnit calls start_Browser before the test and close_Browser after it, and both
 * work through one shared SeleniumBase helper. CorrectLoginCredential checks the title, submits
 * the login form, waits until the form is gone, and then runs DashBoardReady. DashBoardReady loads
 * the stage change URL and waits for jQuery to show no pending requests. Its finally block reads
 * metrics, logs one result object, and posts five ServiceHealthCheckLog records in turn, and only
 * after that does the assertion decide pass or fail.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Databases.PageTest;
using Selenium.Helper;
using Console = System.Console;

namespace Selenium.V9DashboardWidget
{
    public class PartnerPortal_Sales_Stage_Change_Request
    {
        /// <summary>
        /// Assigned in the constructor and used by DashBoardReady to record each run.
        /// </summary>
        PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Set from getDriverAndSetUrl in each method; after DashBoardReady starts it refers to the
        /// driver for the stage change URL.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// The same instance starts the browser in setup, closes it in teardown and supplies the
        /// performance metrics.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();
        public PartnerPortal_Sales_Stage_Change_Request()
        {
            this.pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// Runs before each test, so a browser exists before either method asks for a driver.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// Active test and the only caller of DashBoardReady, which has no [Test] attribute.
        /// </summary>
        [Test]
        public void CorrectLoginCredential()
        {
            var url = "https://partner.portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url); //enter partner portal url
            // An assertion failure here ends the test before the login form is used.
            Assert.True(_webDriver.Title.Contains("Partner"));
            _webDriver.FindElement(By.Id("username")).SendKeys("partner.user@portal.example"); //enter partner portal username
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>"); //enter partner portal password
            _webDriver.FindElement(By.Id("kc-login")).Submit(); //login
            // Waits up to 60 seconds for a complete document with no kc-login element left;
            // FindElements yields an empty collection rather than throwing, so its count can reach
            // zero.
            bool pageketReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d)
                .ExecuteScript("return document.readyState")
                .Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            // Until returns only once the condition is true; a timeout throws
            // WebDriverTimeoutException and the test ends without reaching this check.
            if (pageketReady)
            {
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            string url = "https://partner.portal.example/v2/Sales/StageChangeRequest";
            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // The clock starts after GoToUrl has returned, so Duration measures the readiness
            // waits and not the initial navigation.
            var startTime = DateTime.Now;
            // Stays false unless both readiness waits return; finally sees it on every path out of
            // the try block.
            bool isPass = false;
            try
            {

                // Holds once jQuery.active, the count of outstanding jQuery requests, reaches
                // zero. This first wait allows 60 seconds, and a timeout goes to the outer catch.
                bool isReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
                {
                    string script = "return jQuery.active == 0";
                    bool result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

                    try
                    {
                        return result;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                if (isReady)
                {
                    try
                    {
                        // Checks idleness again with a separate 30-second limit; the inner catch
                        // handles its timeout and leaves isPass false.
                        var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            bool result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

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
                        // The only assignment of true, reached after both waits succeed.
                        isPass = true;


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
                // Traced example: 2.4449 seconds after startTime gives Duration 2.44, since the
                // third decimal 4 rounds down.
                TimeSpan timeTaken = DateTime.Now - startTime;
                string totalSeconds = string.Format("{0:0.00}", timeTaken.TotalSeconds);
                // LoadTime, TotalTransferredKB, TotalResourcesKB, DOMContentLoadedTime and
                // TotalRequests must all be present; otherwise KeyNotFoundException is thrown in
                // finally and everything after it is skipped.
                Dictionary<string, object> PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                // Also kept on the helper, overwriting whatever an earlier run stored there.
                driverUtil.PerformanceMetrics = PerformanceMetrics;
                // Duration rounds to two decimals, for example 8.016 s becomes 8.02.
                // CompanyId is a fixed value.
                var ti = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "Partner Portal Stage Change Request",
                    MethodName = url,
                    TestResult = isPass,
                    Duration = Math.Round(timeTaken.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = PerformanceMetrics["LoadTime"],
                    TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"],
                    WidgetName = "Partner Portal Stage Change Request"
                };
                // Recorded before the API calls, so a failure while sending health records does
                // not lose this record.
                pageTestResultLog.CreateLog(ti);

                // The five records share one Id and differ in HealthCheckType and CurrentValue,
                // which is the metric converted with ToString. TotalValue is empty, and UtcNow is
                // read separately for each record. A null metric value would throw
                // NullReferenceException on ToString.
                var serviceHealthLogList = new[] {
                    new ServiceHealthCheckLog() {
                        Id = Guid.Parse("08dce77a-3bb1-4c20-8754-4aada6c63a44"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue = PerformanceMetrics["LoadTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog() {
                        Id = Guid.Parse("08dce77a-3bb1-4c20-8754-4aada6c63a44"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = PerformanceMetrics["TotalTransferredKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog() {
                        Id = Guid.Parse("08dce77a-3bb1-4c20-8754-4aada6c63a44"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = PerformanceMetrics["TotalResourcesKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog() {
                        Id = Guid.Parse("08dce77a-3bb1-4c20-8754-4aada6c63a44"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = PerformanceMetrics["DOMContentLoadedTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog() {
                        Id = Guid.Parse("08dce77a-3bb1-4c20-8754-4aada6c63a44"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = PerformanceMetrics["TotalRequests"].ToString(),
                        TotalValue = ""
                    }
                };

                // Sends each record in order and blocks until it finishes; a faulted call makes
                // Wait throw AggregateException, so the rest are not sent and the assertion is
                // skipped.
                foreach (var item in serviceHealthLogList)
                {
                    Utility.CallApi(item).Wait();
                }
            }
            // Each branch throws an NUnit result exception, once the log and the health records
            // have been handled.
            if (isPass)
                Assert.Pass();
            else
                Assert.Fail();
        }

        /// <summary>
        /// Closes the browser after every test, including one ended by an assertion or an
        /// exception.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
