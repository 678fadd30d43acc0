/*
 * Signs in to the portal and times how long the job details page for one fixed incident takes to
 * load, logging the outcome through pageTestResultLog. Ignore keeps NUnit from running the test.
 * When it does run, SetUp prepares the browser and CorrectLoginCredential signs in, then hands off
 * to DashBoardReady. DashBoardReady waits for the page's jQuery requests to settle, writes one
 * record and then asserts, and TearDown closes the browser through the same driverUtil.
 */
using System;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using NUnit.Framework;
using Selenium.Controller;
using Selenium.Helper;

namespace Selenium.V9DashboardWidget
{
    public class Velrator_Data_Preparation_JobDetails
    {
        /// <summary>
        /// Created in the constructor, so it exists before DashBoardReady logs through it.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        private IWebDriver? _webDriver;

        /// <summary>
        /// Shared by SetUp, both methods and TearDown; it opens, serves and closes the browser.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public Velrator_Data_Preparation_JobDetails()
        {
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
            // Arrange

            var url = "https://v9.portal.example";
            // Gets the driver for the sign-in address before the page is loaded and its title
            // checked.
            _webDriver = driverUtil.getDriverAndSetUrl(url);

            // Act
            _webDriver.Navigate().GoToUrl(url);

            // Assert
            Assert.True(_webDriver.Title.Contains("V9"));

            // action set username
            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@portal.example"); ;
            _webDriver.FindElement(By.Id("password")).SendKeys("PASSWORD_PLACEHOLDER");
            // Submit sends the login form filled in on the two lines above.
            _webDriver.FindElement(By.Id("kc-login")).Submit();


            // Waits up to 60 seconds for a fully loaded document with no kc-login element left; a
            // timeout throws WebDriverTimeoutException and skips DashBoardReady.
            var result = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
            .Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (result)
            {
                DashBoardReady();
            }

        }

        /// <summary>
        /// Timing starts just before navigation and ends after both idle waits, so Duration
        /// includes the page request; for example 1.8 seconds of loading plus 0.64 seconds of
        /// waiting is stored as 2.44.
        /// </summary>
        public void DashBoardReady()
        {
            var startLoad = DateTime.Now;
            // The query string is fixed, so every run requests the same IncidentGuid.
            var url = "https://v9.portal.example/v9/rules/JobDetails?IncidentGuid=08dbfafc-1837-451c-8a8d-04dda408fd7f";

            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);

            // Act
            _webDriver.Navigate().GoToUrl(url);

            var endTime = DateTime.Now;
            bool isSuccess = false;
            try
            {

                // Polls jQuery.active == 0, which is true once no jQuery ajax request is pending,
                // for up to 30 seconds; a timeout lands in the outer catch.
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
                        // The repeated idle check must also pass within 30 seconds before the page
                        // counts as ready; its timeout is caught locally.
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
                        // Only set after both waits returned; any timeout leaves it false.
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
                // Metrics are read after the waits, even when they timed out, and stored on
                // driverUtil before the record copies three values from them.
                driverUtil.PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                var myData = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "V9 Data Preparation Job Details",
                    MethodName = url,
                    TestResult = isSuccess,
                    Duration = Math.Round(loadtime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = driverUtil.PerformanceMetrics["LoadTime"],
                    TotalTransferredKB = driverUtil.PerformanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = driverUtil.PerformanceMetrics["TotalResourcesKB"],
                    WidgetName = "V9 Data Preparation Job Details"
                };

                // Logged in finally, so a timed-out page still produces a record with its outcome
                // in TestResult.
                pageTestResultLog.CreateLog(myData);
            }

            // Runs after the finally block, so the record is written before Assert.Pass or
            // Assert.Fail ends the test by throwing.
            if (isSuccess)
                Assert.Pass();
            else
                Assert.Fail();

        }
        /// <summary>
        /// Closes the browser after each test that ran, including a failed one.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
