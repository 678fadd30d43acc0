/*
 * Runs an ignored login test that, after leaving the login form, opens a report viewer page. It
 * treats that page as loaded once jQuery shows no active AJAX requests. A result entry with
 * duration, browser metrics and a pass flag is logged through PageTestResultLog, and the test then
 * passes or fails on that flag. driverUtil starts the browser in SetUp and closes it in TearDown,
 * and _webDriver links the login step to DashBoardReady.
 */
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using System;
using Selenium.Helper;
using OpenQA.Selenium.Support.Extensions;
using Selenium.Controller;

namespace Selenium.V9DashboardWidget
{
    public class SyvoVio_V9_Store_Footfall_Report_Weekly
    {
        /// <summary>
        /// The fixture's helper for opening the browser, navigating, reading performance metrics
        /// and closing.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Assigned during login and again for the report URL in DashBoardReady.
        /// </summary>
        private IWebDriver _webDriver;
        public SyvoVio_V9_Store_Footfall_Report_Weekly()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// NUnit does not run ignored tests, so DashBoardReady is not exercised unless Ignore is
        /// removed.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string InputUrl = "https://v9.fensatix.example";
            _webDriver = driverUtil.getDriverAndSetUrl(InputUrl);
            _webDriver.Navigate().GoToUrl(InputUrl);
            // The first check: the landing page title must contain "V9".
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("user.two@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Until either returns true or throws WebDriverTimeoutException after 60 seconds, so
            // the report is opened only once the page is complete and kc-login is gone.
            bool pageloaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (pageloaded)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Despite its name, this method loads a report viewer URL keyed by reportid. It applies
        /// the same AJAX-idle checks as a dashboard would get, then ends the test with an
        /// assertion.
        /// </summary>
        public void DashBoardReady()
        {
            String InputUrl = "https://v9.fensatix.example/v9/report/viewer?reportid=20082";
            Console.WriteLine(InputUrl);

            _webDriver = driverUtil.getDriverAndSetUrl(InputUrl);
            _webDriver.Navigate().GoToUrl(InputUrl);
            DateTime startElement = DateTime.Now;
            Boolean result = false;
            // Only timeouts are caught. A script error or other driver exception still reaches
            // finally, is logged with result false and then propagates.
            try
            {
                // The check waits for jQuery.active to drop to zero within 30 seconds. A timeout
                // is handled by the outer catch.
                bool pageIsReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string script = $"return jQuery.active == 0";
                    bool pageReady = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                    try
                    {
                        return pageReady;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });
                if (pageIsReady)
                {
                    try
                    {
                        // The check is run once more with a fresh 30 seconds, and result is set
                        // only after it passes.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string script = $"return jQuery.active == 0";
                            bool pageReady = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return pageReady;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");
                        result = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        // A timeout in the second wait leaves result false and is reported here.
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
                // Rounding to two places turns a 9.876 s wait into a Duration of 9.88.
                var timespan = DateTime.Now - startElement;
                // The metrics come after the waits and are stored on driverUtil before their three
                // keys are read into the entry.
                var metrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = metrics;

                // The TestResult field records result as the waits above left it.
                var PageResult = new
                {
                    DateTime = DateTime.Now,
                    Url = InputUrl,
                    WebsiteName = "[SyvoVio] V9 Store Footfall Report (Weekly)",
                    MethodName = InputUrl,
                    TestResult = result,
                    Duration = Math.Round(timespan.TotalSeconds, 2),
                    CompanyId = 19273,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    WidgetName = "[SyvoVio] V9 Store Footfall Report (Weekly)",
                };
                // Placing the log call in finally means an entry exists for every outcome before
                // the assertion.
                pageTestResultLog.CreateLog(PageResult);
            }

            // Both asserts throw, so the test result reported to NUnit equals the logged
            // TestResult.
            if (result == true)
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
            // Called after each test that got past SetUp, including one that failed an assertion.
            driverUtil.Close();
        }
    }
}
