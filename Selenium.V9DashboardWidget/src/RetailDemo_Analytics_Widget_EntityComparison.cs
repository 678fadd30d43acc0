/*
 * NUnit fixture that logs in to the V9 dashboard and checks that the entity comparison page
 * reaches a state with no open jQuery AJAX requests. Browser setup and teardown run around each
 * test through driverUtil, which also yields the IWebDriver and the performance metrics.
 * CorrectLoginCredential authenticates and then calls DashBoardReady. DashBoardReady times two
 * readiness waits, logs one result in the finally block, and asserts on isElementReady once the
 * log is written.
 */
using System;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Helper;
using NUnit.Framework;

namespace Selenium.V9DashboardWidget
{
    public class RetailDemo_Analytics_Widget_EntityComparison
    {
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// Readonly and created with the fixture, so the same helper serves start_Browser, the test
        /// methods and close_Browser.
        /// </summary>
        private readonly SeleniumBase driverUtil = new SeleniumBase();
        public RetailDemo_Analytics_Widget_EntityComparison()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            //initalize the Browser
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// NUnit does not run this test while it carries the Ignore attribute; DashBoardReady is
        /// reached only from here.
        /// </summary>
        [Test()]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            var url = "https://v9.dashboard.example";
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            Assert.True(_webDriver.Title.Contains("V9"));
            // Each field is looked up by id. If the login form is missing, FindElement throws
            // NoSuchElementException and the test fails here.
            _webDriver.FindElement(By.Id("username")).SendKeys("client.user@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
            // Until returns only after the document reports complete and the kc-login button has
            // disappeared. Otherwise it throws WebDriverTimeoutException after 60 s, failing the
            // test.
            var javaScriptFinished = wait.Until(d =>
                ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState")
                .Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            // You can verify the sidebar Widgets from here
            if (javaScriptFinished)
            {
                DashBoardReady();
            }

        }

        public void DashBoardReady()
        {
            //paste your wiget url
            var url = "https://v9.dashboard.example/v9/dashboard/entitycomparison";
            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            // Measured from after GoToUrl, so the logged Duration leaves out the navigation call
            // itself.
            DateTime start = DateTime.Now;
            var isElementReady = false;

            try
            {
                // Wait for the table to load
                WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                // The script reads jQuery.active, jQuery's count of AJAX requests still running,
                // and returns true when it is 0. Until polls it until true or throws
                // WebDriverTimeoutException after 30 s, caught by the outer handler.
                var downloadReady = wait.Until(driver =>
                {
                    string script = "return jQuery.active == 0";
                    var isComplete = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                    try
                    {
                        return isComplete;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                if (downloadReady)
                {
                    // Your code to run after the page is ready
                    try
                    {
                        // Repeats the idle check with a fresh 30 s limit. A timeout here is
                        // handled by the inner catch, so isElementReady stays false and the outer
                        // catch is not involved.
                        WebDriverWait wait1 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait1.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            bool isComplete = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return isComplete;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");
                        // Set only when both waits succeed. It becomes the logged TestResult.
                        isElementReady = true;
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
                // Handles a timeout from the first wait. Other exceptions are not caught, but the
                // finally block still runs before they leave the method.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // A wait of 5.678 seconds is rounded to 5.68 for Duration.
                TimeSpan totalTime = DateTime.Now - start;
                // Formats with two decimals in the current culture, so 12.3456 s becomes "12.35".
                string totalSeconds = string.Format("{0:0.00}", totalTime.TotalSeconds);

                //Retrieve the performance metrics for the page
                var performanceMetrics = driverUtil.GetPerformanceMetrics();

                // Assign the dictionary to the property
                driverUtil.PerformanceMetrics = performanceMetrics;

                //Create the result log
               var pageResult = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "V9 Analytics Widget > Entity Comparison",
                    MethodName = url,
                    TestResult = isElementReady,
                    Duration = Math.Round(totalTime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "V9 Analytics Widget > Entity Comparison",
                };
                
                // Create the result log
                   pageTestResultLog.CreateLog(pageResult);
                
                // Set after pageResult is built, so the TestResult already captured stays as it
                // was.
                isElementReady = pageResult.TestResult;
            }

            // Reached only after the finally block, so the result is already logged when
            // Assert.Pass or Assert.Fail throws to end the test.
            if (isElementReady)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }

        }

        [TearDown]
        public void close_Browser()
        {
            // Close the browser
            driverUtil.Close();
        }

    }
}
