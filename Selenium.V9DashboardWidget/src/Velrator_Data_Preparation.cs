/*
 * Signs in to the portal and times how long the data preparation page takes to load, recording the
 * result through pageTestResultLog. The test carries Ignore, so NUnit skips it. When it does run,
 * SetUp prepares the browser through the shared driverUtil, and CorrectLoginCredential signs in
 * and then calls DashBoardReady. DashBoardReady waits for the page's jQuery requests, logs in its
 * finally block and only then passes or fails, and TearDown closes the browser.
 */
using System;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using NUnit.Framework;
using Selenium.Controller;
using Selenium.Helper;

namespace Selenium.V9DashboardWidget
{
    public class Velrator_Data_Preparation
    {
        /// <summary>
        /// Created in the constructor, so it exists before DashBoardReady writes to it.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        private IWebDriver? _webDriver;

        /// <summary>
        /// Owns the browser for this fixture: Init_Browser in SetUp, the driver lookups and metrics
        /// during the test, and Close in TearDown.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public Velrator_Data_Preparation()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// The Ignore attribute below makes NUnit report the test as skipped, so neither SetUp nor
        /// the sign-in runs.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            // Arrange

            var url = "https://v9.portal.example";
            // Gets the driver for the sign-in address; the title check below needs this page
            // loaded first.
            _webDriver = driverUtil.getDriverAndSetUrl(url);

            // Act
            _webDriver.Navigate().GoToUrl(url);

            // Assert
            Assert.True(_webDriver.Title.Contains("V9"));

            // action set username
            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@portal.example"); ;
            _webDriver.FindElement(By.Id("password")).SendKeys("PASSWORD_PLACEHOLDER");
            // Submit posts the login form with the credentials typed above.
            _webDriver.FindElement(By.Id("kc-login")).Submit();


            // Sign-in counts as done when the document has finished loading and no kc-login
            // element is left on it; this polls for up to 60 seconds and throws
            // WebDriverTimeoutException if that never happens, so DashBoardReady is then not
            // called.
            var result = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
            .Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (result)
            {
                DashBoardReady();
            }

        }

        /// <summary>
        /// Opens the page and records the outcome. The timer starts before navigation, so Duration
        /// includes the page request itself as well as the background-request wait.
        /// </summary>
        public void DashBoardReady()
        {
            var startLoad = DateTime.Now;
            var url = "https://v9.portal.example/v9/Rules/DataPreparation";

            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);

            // Act
            _webDriver.Navigate().GoToUrl(url);

            var endTime = DateTime.Now;
            bool isSuccess = false;
            try
            {

                // jQuery.active == 0 holds once no jQuery ajax request is pending; the check is
                // polled for up to 30 seconds, and a timeout lands in the outer catch with
                // isSuccess still false.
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
                        // A second 30 second idle check; passing it is what sets isSuccess, and
                        // its own timeout is caught just below instead of in the outer catch.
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
                        // Reached only when both waits have returned.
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
                // Metrics are fetched after the waits, on success or timeout alike, and stored on
                // driverUtil before three of its values are copied into the record.
                driverUtil.PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                // Duration is rounded to two decimals, so 12.3456 seconds is stored as 12.35.
                var myData = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "V9 Data Preparation",
                    MethodName = url,
                    TestResult = isSuccess,
                    Duration = Math.Round(loadtime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = driverUtil.PerformanceMetrics["LoadTime"],
                    TotalTransferredKB = driverUtil.PerformanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = driverUtil.PerformanceMetrics["TotalResourcesKB"],
                    WidgetName = "V9 Data Preparation"
                };

                // The record is written whether the waits succeeded or timed out. TestResult
                // carries the outcome.
                pageTestResultLog.CreateLog(myData);
            }

            // Runs after finally, so the record is already written when the assertion ends the
            // test by throwing.
            if (isSuccess)
                Assert.Pass();
            else
                Assert.Fail();

        }
        /// <summary>
        /// Closes the browser after each test that ran, including one that failed.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
