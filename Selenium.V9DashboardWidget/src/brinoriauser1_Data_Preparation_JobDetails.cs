/*
 * Signs in and measures how long the JobDetails page, opened for one fixed IncidentGuid in its
 * query string, takes until jQuery reports no active requests. NUnit surrounds the test with
 * start_Browser and close_Browser. CorrectLoginCredential waits for the login form to disappear
 * and then calls DashBoardReady. DashBoardReady runs two 30-second jQuery waits, logs the timing
 * and performance metrics through PageTestResultLog, and asserts pass or fail from the waits'
 * outcome. The Ignore attribute keeps NUnit from running it.
 */
using System;
using System.Linq;
using Selenium.Controller;
using Selenium.Helper;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using SeleniumExtras.WaitHelpers;
using System.Security.Principal;

namespace Selenium.V9DashboardWidget
{
    public class brinoriauser1_Data_Preparation_JobDetails
    {
        /// <summary>
        /// Created in the constructor; its only use is the CreateLog call in DashBoardReady's
        /// finally block.
        /// </summary>
        PageTestResultLog pageTestResultLog;
        private OpenQA.Selenium.IWebDriver _webDriver;
        private SeleniumBase driverUtil = new SeleniumBase();
        public brinoriauser1_Data_Preparation_JobDetails()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// DashBoardReady has no Test attribute, so this method is the only way it runs, and only
        /// after the sign-in wait returns.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            String loginLink = "https://v9.portal.example/";
            _webDriver = driverUtil.getDriverAndSetUrl(loginLink);
            _webDriver.Navigate().GoToUrl(loginLink);
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(OpenQA.Selenium.By.Id("username")).SendKeys("qauser1@mail.example");
            _webDriver.FindElement(OpenQA.Selenium.By.Id("password")).SendKeys("<password>");
            // Submitting begins a wait of up to 60 seconds, which requires readyState to be
            // complete and no kc-login element to be present. A timeout throws, so the job details
            // page is never loaded.
            _webDriver.FindElement(OpenQA.Selenium.By.Id("kc-login")).Submit();

            // Wait until the DOM is fully loaded , "document.readyState" is JavaScript ,
            bool IsPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (IsPageReady == true)
            {
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            string pageUrl = "https://v9.portal.example/v9/rules/JobDetails?IncidentGuid=08dbc875-a886-45c1-85ce-ab5967380c63";
            Console.WriteLine(pageUrl);

            _webDriver = driverUtil.getDriverAndSetUrl(pageUrl);
            _webDriver.Navigate().GoToUrl(pageUrl);
            // Timing starts once GoToUrl returns, so Duration spans only the two jQuery waits.
            DateTime startPage = DateTime.Now;
            bool isSuccessfulLoad = false;

            try
            {
                // Polls until jQuery.active equals 0, and after 30 seconds throws
                // WebDriverTimeoutException to the outer catch. Exceptions from the script itself,
                // such as a missing jQuery, are a different type and propagate after the finally
                // block logs.
                bool IsPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string scriptInner = "return jQuery.active == 0";
                    var result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(scriptInner);
                    try
                    {
                        return result;
                    }
                    catch (OpenQA.Selenium.NoSuchElementException)
                    {
                        return false;
                    }
                });
                if (IsPageReady)
                {
                    try
                    {
                        // A second 30-second wait on the same condition; only when it also returns
                        // is the load marked successful.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            var result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return result;
                            }
                            catch (OpenQA.Selenium.NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");

                        isSuccessfulLoad = true;
                    }
                    catch (OpenQA.Selenium.WebDriverTimeoutException)
                    {
                        Console.WriteLine("Element not found");
                    }
                }
                else
                {
                    Console.WriteLine("Page Not Ready");
                }
            }
            catch (OpenQA.Selenium.WebDriverTimeoutException)
            {
                // Catches a first-wait timeout; the inner catch covers the second wait, and both
                // leave the logged result false.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Calculate the elapsed time
                TimeSpan elapsedPageTime = DateTime.Now - startPage;
                var totalLoadTimeInMilliseconds = string.Format("{0:0.00}", elapsedPageTime.TotalSeconds);

                // Get the performance metrics: 
                var performanceMetrics = driverUtil.GetPerformanceMetrics();
                // The metrics are gathered after the waits and stored on driverUtil, and three of
                // them are looked up by key below.
                driverUtil.PerformanceMetrics = performanceMetrics;
                // Duration rounds the elapsed seconds to two places, so 9.996 becomes 10.00.
                // DateTime reflects the moment of logging, not startPage.
                var pageInfo = new
                {
                    DateTime = DateTime.Now, // Current Date
                    Url = pageUrl, // Get the current URL
                    WebsiteName = "V9 Data Preparation Job Details", // Get the page title
                    MethodName = pageUrl, // Get the file/directory path
                    TestResult = isSuccessfulLoad, // Whether the function has loaded successfully
                    Duration = Math.Round(elapsedPageTime.TotalSeconds, 2), // Load Time(seconds)
                    CompanyId = 19011, // KB
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"], // Total transferred resources (KB)
                    WidgetName = "V9 Data Preparation Job Details"
                };

                // Placing this in finally ensures timed-out attempts are logged before the
                // assertion ends the test.
                pageTestResultLog.CreateLog(pageInfo);
            }

            // Both assertions end the test by throwing, so the verdict always follows
            // isSuccessfulLoad.
            if (isSuccessfulLoad)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }

        }

        /// <summary>
        /// NUnit calls this after the test, even on failure, once start_Browser has completed.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
