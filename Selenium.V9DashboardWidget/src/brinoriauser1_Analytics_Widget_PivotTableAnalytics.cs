/*
 * Checks that the pivotgrid dashboard page finishes its jQuery requests after sign-in and records
 * how long that took. NUnit calls start_Browser before the test and close_Browser after it.
 * CorrectLoginCredential signs in, waits for the login form to disappear, then calls
 * DashBoardReady. DashBoardReady opens the page, polls jQuery twice, logs timing and performance
 * metrics through PageTestResultLog, and ends with Assert.Pass or Assert.Fail. The Ignore
 * attribute makes NUnit skip the test as it stands.
 */
using System;
using System.Linq;
using Selenium.Controller;
using Selenium.Helper;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;

namespace Selenium.V9DashboardWidget
{
    public class brinoriauser1_Analytics_Widget_PivotTableAnalytics
    {
        PageTestResultLog pageTestResultLog;
        private OpenQA.Selenium.IWebDriver _webDriver;
        private SeleniumBase driverUtil = new SeleniumBase();
        public brinoriauser1_Analytics_Widget_PivotTableAnalytics()
        {
            pageTestResultLog = new PageTestResultLog();
        }
        
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// DashBoardReady has no Test attribute, so it runs only from here, and only after the
        /// sign-in wait succeeds.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            String loginLink = "https://v9.portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(loginLink);
            _webDriver.Navigate().GoToUrl(loginLink);
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(OpenQA.Selenium.By.Id("username")).SendKeys("qauser1@mail.example");
            _webDriver.FindElement(OpenQA.Selenium.By.Id("password")).SendKeys("<password>");
            // After the form is submitted, the wait below polls for up to 60 seconds until
            // document.readyState is complete and no kc-login element is left. On a timeout it
            // throws WebDriverTimeoutException, so the dashboard is never opened.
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
            string pageUrl = "https://v9.portal.example/v9/dashboard/pivotgrid";

            Console.WriteLine(pageUrl);

            _webDriver = driverUtil.getDriverAndSetUrl(pageUrl);
            _webDriver.Navigate().GoToUrl(pageUrl);
            // The clock starts after GoToUrl returns, so Duration measures the two jQuery waits,
            // at most about 60 seconds together, and not the navigation.
            DateTime startPage = DateTime.Now;
            bool isSuccessfulLoad = false;

            try
            {
                // Until keeps polling while jQuery.active is nonzero and throws
                // WebDriverTimeoutException after 30 seconds. A script error, such as a page with
                // no jQuery, raises a different exception and leaves the method once the finally
                // block has logged.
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
                        // Repeats the same idle check; isSuccessfulLoad becomes true only when
                        // both waits return.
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
                // Handles a timeout of the first wait; the second wait has its own catch, and both
                // paths leave isSuccessfulLoad false.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Calculate the elapsed time
                TimeSpan elapsedPageTime = DateTime.Now - startPage;
                var totalLoadTimeInMilliseconds = string.Format("{0:0.00}", elapsedPageTime.TotalSeconds);
                
                // Get the performance metrics: 
                var performanceMetrics = driverUtil.GetPerformanceMetrics();
                // Metrics are fetched after the waits and stored back on driverUtil, and three of
                // them are read by key into the log entry.
                driverUtil.PerformanceMetrics = performanceMetrics;
                // Duration rounds the elapsed seconds to two places, so 4.8372 becomes 4.84;
                // DateTime is read at logging time, later than startPage.
                var pageInfo = new
                {
                    DateTime = DateTime.Now, // Current Date
                    Url = pageUrl, // Get the current URL
                    WebsiteName = "V9 Analytics Widget > Pivot Table Analytics", // Get the page title
                    MethodName = pageUrl, // Get the file/directory path
                    TestResult = isSuccessfulLoad, // Whether the function has loaded successfully
                    Duration = Math.Round(elapsedPageTime.TotalSeconds, 2), // Load Time(seconds)
                    CompanyId = 19011, // KB
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"], // Total transferred resources (KB)
                    WidgetName = "V9 Analytics Widget > Pivot Table Analytics"
                };

                // Logging sits in finally, so a timed-out load is still recorded with TestResult
                // false before the assertion runs.
                pageTestResultLog.CreateLog(pageInfo);
            }

            // Both NUnit calls end the test by throwing, so code added after this branch would not
            // run.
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
        /// NUnit runs this after the test even when the test failed, provided start_Browser
        /// completed.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }

    }
}
