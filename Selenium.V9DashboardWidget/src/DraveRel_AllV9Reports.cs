/*
 * Checks that the reports page of the dashboard finishes loading and records how long that takes.
 * NUnit calls start_Browser before the test and close_Browser after it. CorrectLoginCredential
 * submits the login form, waits for the form to go away, and then hands off to DashBoardReady.
 * DashBoardReady opens the reports URL and polls until jQuery has no requests in flight. Its
 * finally block then collects browser metrics and passes one result object to PageTestResultLog,
 * so a record is written before the pass or fail assertion runs.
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
using Selenium.Helper;
using Console = System.Console;

namespace Selenium.V9DashboardWidget
{
    public class DraveRel_AllV9Reports
    {
        /// <summary>
        /// Created in the constructor and given one anonymous result object per DashBoardReady run.
        /// </summary>
        PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// Bracketed by Init_Browser in setup and Close in teardown, and also the source of the
        /// performance metrics read in finally.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();
        public DraveRel_AllV9Reports()
        {
            this.pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// NUnit reports this test as ignored and does not run it, and DashBoardReady has no [Test]
        /// attribute, so the page check is never started by NUnit.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            var url = "https://analytics.dashboard.example/";
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url); //enter V9 url
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("dashboard.user@dashboard.example"); //enter V9 username
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>"); //enter V9 password
            _webDriver.FindElement(By.Id("kc-login")).Submit(); //login
            // Polls for up to 60 seconds until the document is complete and no element with id
            // kc-login remains; FindElements returns an empty collection instead of throwing when
            // nothing matches.
            bool pageketReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d)
                .ExecuteScript("return document.readyState")
                .Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            // Until returns only once its condition is true and throws WebDriverTimeoutException
            // on timeout, so a stuck login ends as that exception.
            if (pageketReady)
            {
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            string url = "https://analytics.dashboard.example/v9/dashboard/v9Report";
            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // The clock starts after navigation has returned, so the logged Duration covers the
            // readiness waits only.
            var startTime = DateTime.Now;
            // Set to true only after the second wait completes; finally sees this value on every
            // exit path, even one that neither catch handles.
            bool isPass = false;
            try
            {

                // jQuery.active counts jQuery requests still pending, so the condition holds once
                // it reaches zero; a 30-second timeout throws into the outer catch.
                bool isReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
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
                        // Repeats the idle check in a fresh 30-second window; a timeout here is
                        // caught by the inner catch and leaves isPass false.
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
                // Traced example: a start at 12:00:00.000 and this line at 12:00:07.314 gives
                // 7.314 seconds.
                TimeSpan timeTaken = DateTime.Now - startTime;
                string totalSeconds = string.Format("{0:0.00}", timeTaken.TotalSeconds);
                // The indexers below need LoadTime, TotalTransferredKB and TotalResourcesKB; a
                // missing key throws KeyNotFoundException inside finally and skips CreateLog.
                Dictionary<string, object> PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = PerformanceMetrics;
                // Duration is rounded to two decimals, for example 3.456 s becomes 3.46.
                // CompanyId is a fixed value.
                var response = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "V9 All Reports",
                    MethodName = url,
                    TestResult = isPass,
                    Duration = Math.Round(timeTaken.TotalSeconds, 2),
                    CompanyId = 17603,
                    LoadTime = PerformanceMetrics["LoadTime"],
                    TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"],
                    WidgetName = "V9 All Reports"
                };
                // Runs before the assertion, so passing and failing runs are both logged.
                pageTestResultLog.CreateLog(response);
            }
            // Assert.Pass and Assert.Fail both end the method by throwing NUnit result exceptions.
            if (isPass)
                Assert.Pass();
            else
                Assert.Fail();
        }

        /// <summary>
        /// Runs after each test, even when an assertion has thrown, and closes the browser opened
        /// in setup.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
