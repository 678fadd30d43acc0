/*
 * Verifies that a weekly report page settles its jQuery data requests and records one log entry
 * per run, with timing and page metrics. The driver helper starts the browser before each test and
 * closes it afterwards. The ignored login test signs in and then calls DashBoardReady.
 * DashBoardReady loads the report, runs two successive waits on jQuery's pending-request count,
 * and logs the outcome in a finally block before asserting on it.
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
    /// <summary>
    /// NUnit runs SetUp, the test and TearDown on the same instance, so these fields are shared
    /// across those calls.
    /// </summary>
    public class ELVABEX_V9_Mall_Level_Report_Weekly
    {
        PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        private SeleniumBase driverUtil = new SeleniumBase();

        public ELVABEX_V9_Mall_Level_Report_Weekly()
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
            var baseUrl = "https://v9.dashboard.example";
            _webDriver = driverUtil.getDriverAndSetUrl(baseUrl);
            _webDriver.Navigate().GoToUrl(baseUrl);
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("qa.user1@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Until returns only once the document is complete and the login button's id no longer
            // matches any element; after 60 seconds it throws WebDriverTimeoutException instead.
            bool pageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(
                d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (pageReady)
            {
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {

            var baseUrl = "https://v9.dashboard.example/v9/report/viewer?reportid=19988";
            Console.WriteLine(baseUrl);
            _webDriver = driverUtil.getDriverAndSetUrl(baseUrl);
            _webDriver.Navigate().GoToUrl(baseUrl);


            // The clock starts after navigation, so the logged Duration measures only the waits for
            // data requests.
            var sw = System.DateTime.Now;
            bool Pagestatus = false;



            try
            {
                // Evaluated repeatedly until jQuery reports zero active requests; a timeout after
                // 60 seconds skips straight to the outer catch, leaving Pagestatus false.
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
                        // The same idle check is repeated under a separate 30-second limit, and
                        // its timeout is handled by the inner catch.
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

                        // Pagestatus is set to true only here, after both waits have returned.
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
                // This block runs whether the waits succeed or time out, so every run is logged;
                // an exception other than a timeout still propagates, but only after this block.
                TimeSpan total = System.DateTime.Now - sw;
                String loadtime = String.Format("{0:0.00}", total.TotalSeconds);
                var metrics = driverUtil.GetPerformanceMetrics();

                driverUtil.PerformanceMetrics = metrics;

                // One entry covers the whole page; Duration is rounded to two decimals, so 12.3456
                // seconds becomes 12.35.
                var ndata = new
                {
                    DateTime = System.DateTime.Now,
                    Url = baseUrl,
                    WebsiteName = "[ELVABEX] V9 Mall Level Report (Weekly)",
                    MethodName = (baseUrl),
                    TestResult = Pagestatus,
                    Duration = Math.Round(total.TotalSeconds, 2),
                    CompanyId = 19110,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    WidgetName = "[ELVABEX] V9 Mall Level Report (Weekly)"
                };
                pageTestResultLog.CreateLog(ndata);
            }

            // Assert.Pass and Assert.Fail both throw to end the test, so the outcome follows
            // Pagestatus after logging is done.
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
        /// Runs after every test whose SetUp succeeded, including those ended by an assert.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
