/*
 * Signs in through a login form, opens one dashboard and times how long it takes to settle, as an
 * NUnit test. The shared SeleniumBase helper starts the browser in SetUp, supplies the driver for
 * each URL and closes the browser in TearDown. CorrectLoginCredential signs in and then calls
 * DashBoardReady. DashBoardReady waits for jQuery to report no active requests, writes a result
 * log with browser performance metrics, posts five health-check records and only then passes or
 * fails the test.
 */
using Selenium.Controller;
using Selenium.Databases;
using Selenium.Databases.PageTest;
using Selenium.Helper;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using System;
using OpenQA.Selenium.DevTools;

namespace Selenium.V9DashboardWidget
{
    public class brinoriauser1_V9_Footfall_Overview
    {
        /// <summary>
        /// Created once in the constructor and reused by DashBoardReady to write the timing record.
        /// </summary>
        PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Replaced by each getDriverAndSetUrl call, so it always refers to the driver the helper
        /// returned most recently.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// Holds the browser for the fixture: Init_Browser runs before each test and Close runs
        /// after it. It also supplies the performance metrics read in DashBoardReady.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();
        public brinoriauser1_V9_Footfall_Overview()
        {
            pageTestResultLog = new PageTestResultLog();
        }
        /// <summary>
        /// NUnit runs this before each test, so every test starts in a newly initialised browser.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            //Initilize browsers

            driverUtil.Init_Browser();

        }
        [Test]
        public void CorrectLoginCredential()
        {

            var _baseUrl = "https://v9.fensatix.example/v9/dashboard/Viewer?dashboardId=10180t";

            _webDriver = driverUtil.getDriverAndSetUrl(_baseUrl);
            // The page is requested again after the helper returns the driver, and the title check
            // below runs on the page this navigation lands on.
            _webDriver.Navigate().GoToUrl(_baseUrl);

            // A title without "V9" fails the test here, before any credentials are typed.
            Assert.True(_webDriver.Title.Contains("V9"));



            _webDriver.FindElement(By.Id("username")).SendKeys("qauser1@example.com");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");

            // Submit on an element inside a form sends that form, the same as pressing the login
            // button.
            _webDriver.FindElement(By.Id("kc-login")).Submit();


            // Polls for up to 60 seconds until the document has finished loading and no element
            // with id kc-login remains, which shows the browser has left the sign-in page. Until
            // throws WebDriverTimeoutException on timeout, and that fails the test before any log
            // is written.
            var temppageLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
              .Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);


            // Until returns only once the condition is true, so DashBoardReady runs whenever the
            // sign-in wait completes.
            if (temppageLoaded)
            {
                DashBoardReady();
            }



        }

        /// <summary>
        /// Called from CorrectLoginCredential after sign-in. It makes the final assertion itself,
        /// so the test's pass or fail comes from this method.
        /// </summary>
        public void DashBoardReady()
        {


            var _baseUrl = "https://v9.fensatix.example/v9/dashboard/Viewer?dashboardId=10180t";
            Console.WriteLine(_baseUrl);

            _webDriver = driverUtil.getDriverAndSetUrl(_baseUrl);
            // startTime is taken after this navigation returns, so the logged duration covers the
            // jQuery waits and not the initial page request.
            _webDriver.Navigate().GoToUrl(_baseUrl);
            // Record the start time before waiting for elements

            DateTime startTime = DateTime.Now;
            // Stays false unless the inner wait completes, and is written to the log as TestResult.
            bool _val = false;
            try
            {
                // Wait until an element is displayed or a 30-second timeout is reached
                bool pageLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30))
                    .Until(driver =>
                    {
                        string script = $"return jQuery.active == 0";
                        // The script result is cast straight to bool, so the wait keeps polling
                        // while jQuery has requests in flight and ends once none are active.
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

                // A timeout in the first wait jumps straight to the outer catch, so this branch
                // runs only after jQuery has been idle once.
                if (pageLoaded == true)
                {
                    try
                    {

                        // This is a second idle check with its own 30-second budget, so a
                        // dashboard that starts new requests after the first idle moment must fall
                        // quiet again. A timeout here is caught below and leaves _val false.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string script = $"return jQuery.active == 0";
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
                        // Reached only when both waits returned, so this is the one place where
                        // the outcome becomes a pass.
                        _val = true;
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
                // Handle the timeout exception here
                // This block will execute if the element is not displayed within 30 seconds
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Record the end time after the element is displayed or the timeout is reached
                DateTime endTime = DateTime.Now;

                // Calculate the time difference
                TimeSpan elapsedTime = endTime - startTime;
                // Formats the elapsed seconds as text with two decimals, for example 7.5 seconds
                // becomes "7.50".
                var result = String.Format("{0:0.00}", elapsedTime.TotalSeconds);

                // Collect the performance metrics of the dashboard
                var perforemanceMetrics = driverUtil.GetPerformanceMetrics();
                // The helper keeps this run's metrics, and the same dictionary feeds the log and
                // health checks below.
                driverUtil.PerformanceMetrics = perforemanceMetrics;

                // Runs in finally, so a timed-out load is still logged, with TestResult false.
                // Duration is rounded to two places, for example 4.128 becomes 4.13.
                var logPerformanceMetrics = new { DateTime = DateTime.Now, Url = _baseUrl, WebsiteName = "[BrinoRia] V9 Footfall Overview", MethodName = _baseUrl, TestResult = _val, Duration = Math.Round(elapsedTime.TotalSeconds, 2), CompanyId = 19011, LoadTime = perforemanceMetrics["LoadTime"], TotalTransferredKB = perforemanceMetrics["TotalTransferredKB"], TotalResourcesKB = perforemanceMetrics["TotalResourcesKB"], WidgetName = "[BrinoRia] V9 Footfall Overview" };

                // Written before any health-check call, so a failure while posting those records
                // cannot prevent this log.
                pageTestResultLog.CreateLog(logPerformanceMetrics);

                
                    // Builds five records, one per metric, which all share one Id so they group
                    // under a single check for this dashboard. The key names must match those
                    // produced by GetPerformanceMetrics. CurrentValue holds the metric as text and
                    // TotalValue stays empty.
                    var serviceHealthCheckLogs = new ServiceHealthCheckLog[5];
                    string testGuid = "08dcfa3c-47d5-473e-8364-8cd9ada6db9e";
                    serviceHealthCheckLogs[0] = new ServiceHealthCheckLog { Id = Guid.Parse(testGuid), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "LoadTime", CurrentValue = perforemanceMetrics["LoadTime"].ToString(),TotalValue ="" };
                    serviceHealthCheckLogs[1] = new ServiceHealthCheckLog { Id = Guid.Parse(testGuid), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "TotalTransferredKB", CurrentValue = perforemanceMetrics["TotalTransferredKB"].ToString(), TotalValue = "" };
                    serviceHealthCheckLogs[2] = new ServiceHealthCheckLog { Id = Guid.Parse(testGuid), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "TotalResourcesKB", CurrentValue = perforemanceMetrics["TotalResourcesKB"].ToString(), TotalValue = "" };
                    serviceHealthCheckLogs[3] = new ServiceHealthCheckLog { Id = Guid.Parse(testGuid), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "DOMContentLoadedTime", CurrentValue = perforemanceMetrics["DOMContentLoadedTime"].ToString(), TotalValue = "" };
                    serviceHealthCheckLogs[4] = new ServiceHealthCheckLog { Id = Guid.Parse(testGuid), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "TotalRequests", CurrentValue = perforemanceMetrics["TotalRequests"].ToString(), TotalValue = "" };
                
               

                // Posted one at a time in array order, with each Wait blocking until its call
                // finishes. A failed call throws an AggregateException out of finally, which skips
                // the asserts below.
                foreach (var serviceHealthCheckLog in serviceHealthCheckLogs)
                {
                    Utility.CallApi(serviceHealthCheckLog).Wait();
                }







            }
            // The asserts come after finally, so logging and posting happen whatever the waits
            // did. Assert.Pass and Assert.Fail both end the test by throwing.
            if (_val)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        /// <summary>
        /// NUnit runs this after each test, even a failed one, so the browser is closed either way.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            // End Test ;
            driverUtil.Close();
        }

    }
}
