/*
 * Signs in to the portal and measures how long the tuning progress page takes to settle, logging
 * the timing and browser metrics through pageTestResultLog. The test carries Ignore, so NUnit
 * skips it. When it does run, SetUp prepares the browser, CorrectLoginCredential signs in and
 * calls DashBoardReady, and TearDown closes the browser. DashBoardReady writes its record in a
 * finally block and only then passes or fails the test.
 */
using System;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using NUnit.Framework;
using Selenium.Controller;
using Selenium.Helper;

namespace Selenium.V9DashboardWidget
{
    public class Velrator_Maintenance_TuningProgress
    {
        /// <summary>
        /// Created in the constructor, so it exists before DashBoardReady writes its record.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        private IWebDriver? _webDriver;

        /// <summary>
        /// Shared browser helper: Init_Browser in SetUp, driver lookups and metrics in the test,
        /// Close in TearDown.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public Velrator_Maintenance_TuningProgress()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// Ignore below makes NUnit skip the test, so SetUp and the sign-in do not run either.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            // Arrange

            var url = "https://v9.portal.example";
            // Driver for the sign-in address; the title check below needs this page loaded.
            _webDriver = driverUtil.getDriverAndSetUrl(url);

            // Act
            _webDriver.Navigate().GoToUrl(url);

            // Assert
            Assert.True(_webDriver.Title.Contains("V9"));

            // action set username
            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@portal.example"); ;
            _webDriver.FindElement(By.Id("password")).SendKeys("PASSWORD_PLACEHOLDER");
            // Submit sends the login form with the credentials typed above.
            _webDriver.FindElement(By.Id("kc-login")).Submit();


            // Sign-in is taken as finished once the document is complete and kc-login is no longer
            // present; after 60 seconds Until throws WebDriverTimeoutException and DashBoardReady
            // is never called.
            var result = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
            .Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (result)
            {
                DashBoardReady();
            }

        }

        /// <summary>
        /// Duration starts before navigation, so it includes the page request and both idle waits.
        /// </summary>
        public void DashBoardReady()
        {
            var startLoad = DateTime.Now;
            var url = "https://v9.portal.example/v9/workspace/tuningprogress";

            Console.WriteLine(url);
            // Reassigns _webDriver from driverUtil for the tuning progress address before
            // navigating.
            _webDriver = driverUtil.getDriverAndSetUrl(url);

            // Act
            _webDriver.Navigate().GoToUrl(url);

            var endTime = DateTime.Now;
            bool isSuccess = false;
            try
            {

                // True once jQuery.active reports no pending jQuery ajax requests; polled for up
                // to 30 seconds, with a timeout going to the outer catch.
                var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                bool isJqueryLoaded = wait.Until(driver =>
                {
                    // Custom jQuery load check
                    string script = "return jQuery.active == 0";
                    bool pageLoaded = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

                    try
                    {

                        return pageLoaded;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                if (isJqueryLoaded)
                {
                    try
                    {
                        // A second idle check, also limited to 30 seconds; its timeout is caught
                        // just below and leaves isSuccess false.
                        var wait2 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait2.Until(driver =>
                        {
                            // Custom jQuery load check
                            string script = "return jQuery.active == 0";
                            bool pageLoaded = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

                            try
                            {

                                return pageLoaded;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        // Only reached when both waits returned, so this is the single place
                        // success is recorded.
                        isSuccess = true;
                    }
                    catch (WebDriverTimeoutException ex)
                    {
                        // Handle the timeout exception
                        Console.WriteLine("Element not found");
                    }
                }
                else
                {
                    Console.WriteLine("Page Not Ready");
                }

            }
            catch (WebDriverTimeoutException ex)
            {
                // Handle the timeout exception
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                //result
                var loadtime = DateTime.Now - startLoad;
                var loadtimeString = $"{loadtime.TotalSeconds:0.00}";
                // Metrics are fetched after the waits on every path and kept on driverUtil for the
                // record below.
                driverUtil.PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                // Duration is kept to two decimals, so 7.891 seconds becomes 7.89.
                var myData = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "V9 Tuning Progress",
                    MethodName = url,
                    TestResult = isSuccess,
                    Duration = Math.Round(loadtime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = driverUtil.PerformanceMetrics["LoadTime"],
                    TotalTransferredKB = driverUtil.PerformanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = driverUtil.PerformanceMetrics["TotalResourcesKB"],
                    WidgetName = "V9 Tuning Progress"
                };

                // Written in finally, so a timed-out page is still logged with TestResult false.
                pageTestResultLog.CreateLog(myData);
            }

            // Runs after the record is written; Assert.Pass and Assert.Fail both end the test by
            // throwing.
            if (isSuccess)
                Assert.Pass();
            else
                Assert.Fail();

        }
        /// <summary>
        /// Closes the browser after each test that ran, also when it failed.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
