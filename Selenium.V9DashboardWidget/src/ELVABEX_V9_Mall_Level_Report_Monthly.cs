/*
 * Checks with NUnit and Selenium that one report viewer page finishes its data requests, and logs
 * a timed entry for each run. SetUp and TearDown start and close the browser through the shared
 * driver helper around each test. CorrectLoginCredential submits the login form, waits until the
 * login button is gone, then calls DashBoardReady. DashBoardReady polls jQuery's pending-request
 * count in two waits and sets a status flag only if both finish in time. Its finally block logs
 * that flag, the elapsed time and the helper's metrics, and the test then passes or fails on the
 * flag.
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
    public class ELVABEX_V9_Mall_Level_Report_Monthly
    {
        PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        private SeleniumBase driverUtil = new SeleniumBase();

        public ELVABEX_V9_Mall_Level_Report_Monthly()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// NUnit skips this test while the Ignore attribute is present; when it runs,
        /// DashBoardReady makes the pass or fail decision.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            var baseUrl = "https://v9.dashboard.example";
            _webDriver = driverUtil.getDriverAndSetUrl(baseUrl);
            _webDriver.Navigate().GoToUrl(baseUrl);
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("qa.user1@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Holds once the document has fully loaded and no element with the login button's id
            // is left, meaning the browser has moved past the login form; if that does not happen
            // within 60 seconds, Until throws WebDriverTimeoutException and the test ends.
            bool pageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(
                d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (pageReady)
            {
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {

            var baseUrl = "https://v9.dashboard.example/v9/report/viewer?reportid=19985";
            Console.WriteLine(baseUrl);
            _webDriver = driverUtil.getDriverAndSetUrl(baseUrl);
            _webDriver.Navigate().GoToUrl(baseUrl);


            // Duration is measured from this moment to the finally block; a gap of 7.4567 seconds
            // is logged as 7.46.
            var sw = System.DateTime.Now;
            bool Pagestatus = false;

            // Only WebDriverTimeoutException is caught; any other exception, such as one from
            // ExecuteScript, still passes through finally, so the entry is logged before it
            // propagates.
            try
            {
                // jQuery.active is jQuery's count of Ajax requests still in progress, so this
                // holds when none are pending; WebDriverWait re-evaluates it until then, or throws
                // WebDriverTimeoutException after 60 seconds.
                bool pageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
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
                        // Checks the same condition again with its own 30-second limit; a timeout
                        // here is caught by the inner handler, so only that handler's message is
                        // printed and Pagestatus stays false.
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
                Console.WriteLine("Element not found or a timeout occurred");

            }
            finally
            {

                // Runs after success or timeout alike, so a log entry is always written, with
                // TestResult recording whether both waits passed.
                TimeSpan total = System.DateTime.Now - sw;
                String loadtime = String.Format("{0:0.00}", total.TotalSeconds);
                var metrics = driverUtil.GetPerformanceMetrics();

                driverUtil.PerformanceMetrics = metrics;

                // Url and MethodName both hold the report address, so each run is logged as a
                // single entry for the whole page; the three metric fields are read from the
                // helper's result by key.
                var ndata = new
                {
                    DateTime = System.DateTime.Now,
                    Url = baseUrl,
                    WebsiteName = "[ELVABEX] V9 Mall Level Report (Monthly)",
                    MethodName = (baseUrl),
                    TestResult = Pagestatus,
                    Duration = Math.Round(total.TotalSeconds, 2),
                    CompanyId = 19110,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    WidgetName = "[ELVABEX] V9 Mall Level Report (Monthly)"
                };
                pageTestResultLog.CreateLog(ndata);
            }

            // Reached only after the entry is logged; Assert.Pass and Assert.Fail both end the
            // test by throwing, and NUnit records that as the outcome.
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
        /// NUnit calls this after each test whose SetUp succeeded, whether the test passed, failed
        /// or threw.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
