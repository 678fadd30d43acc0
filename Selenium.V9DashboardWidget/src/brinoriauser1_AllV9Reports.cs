/*
 * Checks that the all-reports page finishes its jQuery requests, then records the timing and the
 * page performance figures. NUnit opens a browser through driverUtil in start_Browser before the
 * test and closes it in close_Browser afterwards. The ignored CorrectLoginCredential test logs in,
 * waits until the login form is gone and then calls DashBoardReady, which is not itself a test.
 * DashBoardReady shares the _webDriver field with the login step, always logs a result in its
 * finally block and ends by passing or failing the test on the outcome of its waits.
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
    public class brinoriauser1_AllV9Reports {
        PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Both CorrectLoginCredential and DashBoardReady assign this field from driverUtil, so it
        /// always holds the driver for the most recent address.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// Handles the browser lifecycle through Init_Browser and Close, and provides the
        /// performance metrics logged after the waits.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();

        public brinoriauser1_AllV9Reports()
        {
            // One log object per fixture instance, written once per DashBoardReady call.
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
            string _url = "https://v9.dashboard.example/";
            _webDriver = driverUtil.getDriverAndSetUrl(_url);
            _webDriver.Navigate().GoToUrl(_url);
            // Confirms that the V9 login page loaded before the credentials are typed. If it did
            // not, the assertion stops the test at this point.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("office.user@mail.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Wait until the entire page is loaded
            bool pageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            // The wait above is satisfied only when document.readyState is complete and no
            // kc-login element remains. FindElements gives an empty list rather than an exception
            // once the form is gone. A 60 s timeout throws instead of producing false.
            if (pageReady)
            {
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            string targetUrl = "https://v9.dashboard.example/v9/dashboard/v9Report";
            Console.WriteLine(targetUrl);

            _webDriver = driverUtil.getDriverAndSetUrl(targetUrl);
            _webDriver.Navigate().GoToUrl(targetUrl);

            // The clock starts after navigation returns, so Duration measures only the readiness
            // waits.
            DateTime startTime = DateTime.Now;

            // Only the path through both successful waits sets this to true. It becomes TestResult
            // in the log and decides the assertion at the end.
            bool resultStatus = false;
            try
            {
                // Wait for JavaScript AJAX calls to complete
                bool ajaxCallsCompleted = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    var jQueryActive = "return jQuery.active == 0";
                    // The page must provide jQuery for this script to yield a bool. The wait keeps
                    // polling until jQuery.active is zero, for at most 30 s.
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
                        // This repeats the check with a fresh 30 s limit, giving up to roughly 60
                        // s of waiting in all. A timeout here is caught locally, logs a message
                        // and keeps resultStatus false.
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
                // This runs whether the waits succeeded or timed out, so every run that reaches
                // the try leaves a log record.
                TimeSpan elapsedTime = DateTime.Now - startTime;
                string elapsedTimeInSeconds = string.Format("{0:0.00}", elapsedTime.TotalSeconds);
                // Retrieve performance metrics
                Dictionary<string, object> performanceMetrics = new Dictionary<string, object>();
                // The dictionary must contain LoadTime, TotalTransferredKB and TotalResourcesKB. A
                // missing key makes the indexer throw KeyNotFoundException before CreateLog is
                // reached.
                performanceMetrics = driverUtil.GetPerformanceMetrics();
                // The metrics also go onto driverUtil's PerformanceMetrics property.
                driverUtil.PerformanceMetrics = performanceMetrics;
                // WebsiteName and WidgetName share one label, so keep them in step. Duration is
                // rounded to two decimals, for example 3.456 becomes 3.46.
                var mydata = new
                {
                    DateTime = DateTime.Now,
                    Url = targetUrl,
                    WebsiteName = "V9 All Reports",
                    MethodName = targetUrl,
                    TestResult = resultStatus,
                    Duration = Math.Round(elapsedTime.TotalSeconds, 2),
                    CompanyId = 19011,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "V9 All Reports"
                };

                // Url and MethodName in the record carry the same address, and CompanyId is a
                // fixed value for this page.
                pageTestResultLog.CreateLog(mydata);
            }
            // Logging has finished before these assertions run, so a failed test still leaves its
            // entry. Assert.Pass ends the test by throwing NUnit's success exception, and
            // Assert.Fail marks it failed.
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
            // Runs after every test in this fixture whatever its result, so the browser opened in
            // setup is released.
            driverUtil.Close();
        }
    }
}
