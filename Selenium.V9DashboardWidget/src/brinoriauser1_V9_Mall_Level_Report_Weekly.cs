/*
 * Runs a browser check of the V9 weekly report. The test signs in, and DashBoardReady loads report
 * 19992 and waits until jQuery has no AJAX requests outstanding. It then logs the result, duration
 * and page metrics as one entry and turns the result into an NUnit pass or fail. The driverUtil
 * field carries the browser from SetUp through the test to TearDown.
 */
using System;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Firefox;
using OpenQA.Selenium.Support.UI;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Selenium.Helper;
using Selenium.Controller;

namespace Selenium.V9DashboardWidget
{
    public class brinoriauser1_V9_Mall_Level_Report_Weekly
    {
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Single holder of the browser for the whole test: started in start_Browser, closed in
        /// close_Browser, and asked for metrics after the waits.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        private IWebDriver _webDriver;
        public brinoriauser1_V9_Mall_Level_Report_Weekly()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// Runs before each test, so driverUtil has a browser before getDriverAndSetUrl is called.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.dashboard.example/";
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // This title check guards against typing credentials into an unexpected page.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("qa.user@example.com");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            // Submitting through the sign-in button sends its form. The 60-second wait below then
            // requires a complete document and the absence of any kc-login element, which means
            // the sign-in form has been left. On timeout it throws, and DashBoardReady is skipped.
            _webDriver.FindElement(By.Id("kc-login")).Submit();



            // Wait for the page to load
            var complete = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                .Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            // Check if the page has finished loading
            if (complete)
            {
                // The page has finished loading, do something here
                DashBoardReady();
            }

        }

        /// <summary>
        /// Only valid after a successful sign-in in the same browser. The clock starts after
        /// GoToUrl returns, so Duration covers only the AJAX wait.
        /// </summary>
        public void DashBoardReady()
        {
            // Opened straight by URL, so the session from the sign-in must already exist in this
            // browser. The same string fills both Url and MethodName in the log.
            string url = url = "https://v9.dashboard.example/v9/report/viewer?reportid=19992";
            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            DateTime startTime = DateTime.Now;
            // Wait for the AJAX request to complete
            bool isSuccess = false;
            try
            {
                // The script returns true once jQuery.active, the count of jQuery AJAX calls in
                // progress, reaches 0. WebDriverWait polls it and throws WebDriverTimeoutException
                // after 30 seconds, which the outer catch handles with isSuccess left false.
                bool isFound = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string jqueryActiveScript = "return jQuery.active == 0";
                    var isJQueryActive = (bool)((IJavaScriptExecutor)driver).ExecuteScript(jqueryActiveScript);
                    try
                    {
                        return isJQueryActive;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });


                if (isFound)
                {
                    try
                    {
                        // A second identical 30-second wait confirms the page stays quiet. Its
                        // timeout is caught locally, so isSuccess is set only when both waits
                        // return.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string jqueryActiveScript = "return jQuery.active == 0";
                            var isJQueryActive = (bool)((IJavaScriptExecutor)driver).ExecuteScript(jqueryActiveScript);
                            try
                            {
                                return isJQueryActive;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        isSuccess = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        Console.WriteLine("Element not found");
                    }

                }
                else
                {
                    // Element not found within the one timespan
                    Console.WriteLine("Page Not Ready");
                }
            }
            catch (WebDriverTimeoutException)
            {
                Console.WriteLine("Element not found or a timeout occurred");

            }
            finally
            {

                // Calculate the performance
                TimeSpan elapsedTime = DateTime.Now - startTime;
                var getsecond = string.Format("{0:0.00}", elapsedTime.TotalSeconds);

                // Get performance metrics
                var performanceMetrics = driverUtil.GetPerformanceMetrics();
                // The finally block runs on success and on timeout alike, so one log entry is
                // written per run, with TestResult holding the wait outcome.
                driverUtil.PerformanceMetrics = performanceMetrics;

                // Duration rounds elapsed seconds to two decimals; for example, 8.004 s becomes
                // 8.0. LoadTime and both KB figures are taken by key from performanceMetrics.
                var pageTestCreditReq = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "[BrinoRia] V9 Store Sales Report (Weekly)",
                    MethodName = url,
                    TestResult = isSuccess,
                    Duration = Math.Round(elapsedTime.TotalSeconds, 2),
                    CompanyId = 19011,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "[BrinoRia] V9 Store Sales Report (Weekly)"
                };
                // An exception from the metrics call or CreateLog propagates out of the finally
                // block, and neither assert below is reached.
                pageTestResultLog.CreateLog(pageTestCreditReq);
            }



            // NUnit's Pass and Fail both throw to end the test, so the reported outcome follows
            // isSuccess directly.
            if (isSuccess)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }

        }


        /// <summary>
        /// Called after the test even when Assert.Fail ended it, so the browser is closed on every
        /// outcome.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }


    }

}
