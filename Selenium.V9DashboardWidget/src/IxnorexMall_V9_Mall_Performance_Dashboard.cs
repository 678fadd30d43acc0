/*
 * Tests that a mall performance dashboard page reaches a state with no pending jQuery requests,
 * and writes a log record with duration and helper metrics for each attempt. SetUp and TearDown
 * wrap each test with browser start and close through the driver helper. After the ignored login
 * test submits the form, it delegates to DashBoardReady. DashBoardReady waits twice on jQuery's
 * active-request count, both times with a 30-second limit. It then logs and asserts on whether
 * both waits succeeded.
 */
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Helper;
using System;
using System.Linq;
using NUnit.Framework;


namespace Selenium.V9DashboardWidget
{
    public class IxnorexMall_V9_Mall_Performance_Dashboard
    {
        PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        private SeleniumBase driverUtil = new SeleniumBase();

        public IxnorexMall_V9_Mall_Performance_Dashboard()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// Called by NUnit before each test, so Init_Browser runs before any driver is requested
        /// from the helper.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            var baseUrl = "https://v9.dashboard.example/";
            _webDriver = driverUtil.getDriverAndSetUrl(baseUrl);
            _webDriver.Navigate().GoToUrl(baseUrl);
            // Fails the test before credentials are typed if the page title does not contain the
            // expected text.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("qa.user2@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // The condition requires both a complete document and the absence of the login button;
            // a 60-second timeout throws rather than returning false.
            bool pageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(
                d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (pageReady)
            {
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {

            var baseUrl = "https://v9.dashboard.example/v9/dashboard/Viewer?dashboardId=318";
            Console.WriteLine(baseUrl);
            _webDriver = driverUtil.getDriverAndSetUrl(baseUrl);
            _webDriver.Navigate().GoToUrl(baseUrl);


            var sw = System.DateTime.Now;
            bool Pagestatus = false;

            try
            {
                // This first wait is limited to 30 seconds, half the limit used in the report
                // tests; its timeout lands in the outer catch.
                bool pageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    // Check if jQuery has completed loading data
                    string script = "return jQuery.active == 0";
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

                if (pageReady)
                {
                    try
                    {
                    
                        // Wait to ensure all widgets are loaded
                        WebDriverWait waitForAjax = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        // A repeat of the idle check with its own limit; its timeout is caught
                        // just below, so the outer message is not printed.
                        waitForAjax.Until(driver =>
                        {
                            // Check if jQuery has completed loading data
                            string script = "return jQuery.active == 0";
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

                        // Reached only when both Until calls have returned.
                        Pagestatus = true;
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
                // Reached when the first wait times out, with Pagestatus still false.
                Console.WriteLine("Element not found or a timeout occurred");

            }
            finally
            {
                // The log entry is written whether or not a wait timed out; TestResult records
                // which case occurred.
                TimeSpan total = System.DateTime.Now - sw;
                String loadtime = String.Format("{0:0.00}", total.TotalSeconds);
                // The LoadTime, TotalTransferredKB and TotalResourcesKB values are read from this
                // result by key for the log entry.
                var metrics = driverUtil.GetPerformanceMetrics();

                driverUtil.PerformanceMetrics = metrics;

                // Url and MethodName carry the same dashboard address, so each run produces one
                // record; Duration keeps two decimals, so 4.005 seconds is logged as about 4.0 or
                // 4.01.
                var ndata = new
                {
                    DateTime = System.DateTime.Now,
                    Url = baseUrl,
                    WebsiteName = "[IxnorexMall] V9 Mall Performance Dashboard",
                    MethodName = (baseUrl),
                    TestResult = Pagestatus,
                    Duration = Math.Round(total.TotalSeconds, 2),
                    CompanyId = 18998,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    WidgetName = "[IxnorexMall] V9 Mall Performance Dashboard"
                };
                pageTestResultLog.CreateLog(ndata);
            }

            // Both asserts throw, so nothing runs after this point, and the log entry already
            // exists.
            if (Pagestatus)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }


        /// <summary>
        /// NUnit runs this after each test whose SetUp succeeded, whatever the test's result.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
