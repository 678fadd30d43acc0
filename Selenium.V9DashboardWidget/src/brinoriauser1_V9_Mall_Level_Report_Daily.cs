/*
 * Times how long one report viewer page takes to become idle after a login, as an NUnit test. The
 * test is marked Ignore, so NUnit skips it unless that attribute is removed. When it runs,
 * CorrectLoginCredential signs in at the site root and calls DashBoardReady. DashBoardReady opens
 * the report, waits twice for jQuery to have no active requests, writes one result log with
 * performance metrics and asserts the outcome. Unlike the dashboard tests, it sends no
 * health-check records.
 */
using Selenium.Controller;
using Selenium.Databases;
using Selenium.Helper;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using System;
using OpenQA.Selenium.DevTools;

namespace Selenium.V9DashboardWidget
{
    public class brinoriauser1_V9_Mall_Level_Report_Daily
    {
        /// <summary>
        /// Created in the constructor and used once per run to write the result log.
        /// </summary>
        PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Replaced with the helper's driver for each URL visited.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// Handles browser start and close and supplies the performance metrics for the log.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();
        public brinoriauser1_V9_Mall_Level_Report_Daily()
        {
            pageTestResultLog = new PageTestResultLog();
        }
        /// <summary>
        /// NUnit calls this before each test that is not ignored.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            //Initilize browsers

            driverUtil.Init_Browser();

        }
        /// <summary>
        /// With Ignore present, NUnit reports this test as skipped and none of its steps run.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {

            var _baseUrl = "https://v9.fensatix.example/";

            _webDriver = driverUtil.getDriverAndSetUrl(_baseUrl);
            // The later title and element lookups act on the page loaded by this navigation.
            _webDriver.Navigate().GoToUrl(_baseUrl);

            // The test stops here unless the title contains "V9".
            Assert.True(_webDriver.Title.Contains("V9"));



            _webDriver.FindElement(By.Id("username")).SendKeys("qauser1@example.com");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");

            // Submit on the button sends its surrounding login form.
            _webDriver.FindElement(By.Id("kc-login")).Submit();


            // Waits up to 60 seconds for a loaded document with no kc-login element. Until either
            // returns true or throws WebDriverTimeoutException, which fails the test without a log
            // entry.
            var pageLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
              .Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);


            // Reached only with true, so a finished sign-in always continues to the report.
            if (pageLoaded)
            {
                DashBoardReady();
            }




        }

        /// <summary>
        /// Opens the report, times the jQuery idle waits, logs the result and asserts with _val.
        /// </summary>
        public void DashBoardReady()
        {

            var _baseUrl = "https://v9.fensatix.example/v9/report/viewer?reportid=19996";
            Console.WriteLine(_baseUrl);

            _webDriver = driverUtil.getDriverAndSetUrl(_baseUrl);
            // startTime follows this call, so Duration counts only the waiting after navigation.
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
                        // Cast straight to bool. The wait repeats until jQuery has zero active
                        // requests or 30 seconds elapse.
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

                // A first-wait timeout goes to the outer catch, so only a returned wait reaches
                // this check.
                if (pageLoaded == true)
                {
                    try
                    {

                        // A second 30-second idle wait, so the report counts as ready only if
                        // requests started after the first quiet moment also finish.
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
                        // The sole place _val becomes true, which makes it the only path to
                        // Assert.Pass.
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
                // Two-decimal text of the elapsed seconds, for example 9.996 becomes "10.00".
                var result = String.Format("{0:0.00}", elapsedTime.TotalSeconds);

                // Collect the performance metrics of the report
                var perforemanceMetrics = driverUtil.GetPerformanceMetrics();
                // Keeps the metrics on the helper. Only three of their keys feed the log below.
                driverUtil.PerformanceMetrics = perforemanceMetrics;

                // Runs in finally, so a timed-out load is still logged, with TestResult false.
                // Duration is rounded to two places.
                var logPerformanceMetrics = new { DateTime = DateTime.Now, Url = _baseUrl, WebsiteName = "[BrinoRia] V9 Store Sales Report (Daily)", MethodName = _baseUrl, TestResult = _val, Duration = Math.Round(elapsedTime.TotalSeconds, 2), CompanyId = 19011, LoadTime = perforemanceMetrics["LoadTime"], TotalTransferredKB = perforemanceMetrics["TotalTransferredKB"], TotalResourcesKB = perforemanceMetrics["TotalResourcesKB"], WidgetName = "[BrinoRia] V9 Store Sales Report (Daily)" };

                // Runs inside finally, so the log is written whether the waits succeeded or timed
                // out.
                pageTestResultLog.CreateLog(logPerformanceMetrics);

            }
            // Placed after finally, so the log is always written before Assert.Pass or Assert.Fail
            // ends the test.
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
        /// Closes the browser through the helper after each test that runs.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            // End Test ;
            driverUtil.Close();
        }

    }
}
