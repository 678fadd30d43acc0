/*
 * Measures whether the entity comparison page finishes its jQuery requests in time and logs the
 * result with timing and page performance figures. NUnit runs start_Browser to open a browser
 * through driverUtil before the test and close_Browser to close it afterwards. The ignored
 * CorrectLoginCredential test logs in on the form, waits for the login page to be replaced and
 * then calls DashBoardReady, which runs only through that call. DashBoardReady performs two jQuery
 * waits, always logs in its finally block and finally passes or fails the test.
 */
using System;
using Selenium.Helper;
using Selenium.Controller;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using NUnit.Framework;
using System.Collections.Generic;

namespace Selenium.V9DashboardWidget
{
    public class brinoriauser1_Analytics_Widget_EntityComparison {
        PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Both CorrectLoginCredential and DashBoardReady overwrite this field with the driver
        /// driverUtil returns, so later calls use the driver for the latest address.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// Manages the browser through Init_Browser and Close, and supplies the metrics logged at
        /// the end of DashBoardReady.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();

        public brinoriauser1_Analytics_Widget_EntityComparison()
        {
            // Created once per fixture instance, and written once per DashBoardReady run.
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string _url = "https://v9.dashboard.example";
            _webDriver = driverUtil.getDriverAndSetUrl(_url);
            _webDriver.Navigate().GoToUrl(_url);
            // The title check runs before the credentials are entered, so the test halts here if
            // the V9 login page is not showing.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("office.user@mail.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Wait until the entire page is loaded
            bool pageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            // The wait above succeeds only when the document is complete and no kc-login element
            // is left. FindElements yields an empty list rather than throwing, so zero means the
            // form is gone. After 60 s, Until throws instead of returning false.
            if (pageReady)
            {
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            string targetUrl = "https://v9.dashboard.example/v9/dashboard/entitycomparison";
            Console.WriteLine(targetUrl);

            _webDriver = driverUtil.getDriverAndSetUrl(targetUrl);
            _webDriver.Navigate().GoToUrl(targetUrl);

            // Timing begins once GoToUrl has returned, so Duration reflects the waits and not the
            // initial load.
            DateTime startTime = DateTime.Now;

            // Set to true only when both waits succeed. It is logged as TestResult and decides
            // which assertion runs.
            bool resultStatus = false;
            try
            {
                // Wait for JavaScript AJAX calls to complete
                bool ajaxCallsCompleted = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    var jQueryActive = "return jQuery.active == 0";
                    // The page has to define jQuery for this script to return a bool. The wait
                    // polls until jQuery.active reaches zero, for up to 30 s.
                    bool ajaxCallsCompleted = (bool)((IJavaScriptExecutor)driver).ExecuteScript(jQueryActive);
                    try
                    {
                        return ajaxCallsCompleted;
                    }
                    catch (OpenQA.Selenium.NoSuchElementException)
                    {
                        return false;
                    }
                });

                if (ajaxCallsCompleted)
                {
                    try
                    {
                        // The same condition is checked again with another 30 s limit, so the
                        // waiting can total about 60 s. A timeout here is caught just below and
                        // resultStatus stays false.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            var jQueryActive = "return jQuery.active == 0";
                            bool ajaxCallsCompleted = (bool)((IJavaScriptExecutor)driver).ExecuteScript(jQueryActive);
                            try
                            {
                                return ajaxCallsCompleted;
                            }
                            catch (OpenQA.Selenium.NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        resultStatus = true;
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
                // The finally block runs after success or after either caught timeout, so each run
                // that enters the try is logged.
                TimeSpan elapsedTime = DateTime.Now - startTime;
                string elapsedTimeInSeconds = string.Format("{0:0.00}", elapsedTime.TotalSeconds);
                // Retrieve performance metrics
                Dictionary<string, object> performanceMetrics = new Dictionary<string, object>();
                // The returned dictionary must hold LoadTime, TotalTransferredKB and
                // TotalResourcesKB. Otherwise the indexer throws KeyNotFoundException and no
                // record is created.
                performanceMetrics = driverUtil.GetPerformanceMetrics();
                // The metrics are also assigned to driverUtil's PerformanceMetrics property.
                driverUtil.PerformanceMetrics = performanceMetrics;
                // WebsiteName and WidgetName hold the same label, so keep them matched. Duration is
                // rounded to two places, for example 5.678 becomes 5.68.
                var mydata = new
                {
                    DateTime = DateTime.Now,
                    Url = targetUrl,
                    WebsiteName = "V9 Analytics Widget > Entity Comparison",
                    MethodName = targetUrl,
                    TestResult = resultStatus,
                    Duration = Math.Round(elapsedTime.TotalSeconds, 2),
                    CompanyId = 19011,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "V9 Analytics Widget > Entity Comparison"
                };

                // The record gives the comparison page address as both Url and MethodName, with a
                // fixed CompanyId.
                pageTestResultLog.CreateLog(mydata);
            }
            // This check follows logging, so a failing run is recorded before the test fails.
            // Assert.Pass ends the test by throwing NUnit's success exception, and Assert.Fail
            // marks it failed.
            if (resultStatus)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        //Helps in Closing the browser
        [TearDown]
        public void close_Browser()
        {
            // NUnit calls this after each test regardless of outcome, which closes the browser
            // opened in start_Browser.
            driverUtil.Close();
        }
    }
}
