/*
 * Performs an ignored login test that, once the login form is gone, opens a dashboard and waits
 * for jQuery AJAX activity to stop. It then logs one result entry with the wait time, the browser
 * metrics and a pass flag, and asserts that same flag. SetUp and TearDown wrap each test with
 * driverUtil.Init_Browser and driverUtil.Close. DashBoardReady runs only as a call from
 * CorrectLoginCredential, with _webDriver shared between them.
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
    public class QuareRex_V9_Rush_Hours
    {
        /// <summary>
        /// Created together with the fixture, and used by SetUp, TearDown, login and the dashboard
        /// check alike.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        PageTestResultLog pageTestResultLog;
        /// <summary>
        /// The driver currently in use, first for the login page and then for the dashboard.
        /// </summary>
        private IWebDriver _webDriver;
        public QuareRex_V9_Rush_Hours()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// Ignore means NUnit records this test as ignored without running it.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string InputUrl = "https://v9.fensatix.example";
            _webDriver = driverUtil.getDriverAndSetUrl(InputUrl);
            _webDriver.Navigate().GoToUrl(InputUrl);
            // The test stops on the first assertion if the landing page title lacks "V9".
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("user.three@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Both readyState "complete" and the absence of kc-login must hold within 60 seconds.
            // Otherwise WebDriverWaitTimeoutException is thrown and DashBoardReady is never
            // called.
            bool pageloaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (pageloaded)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Called after a successful login wait, this method decides the test outcome by throwing
        /// through Assert.Pass or Assert.Fail.
        /// </summary>
        public void DashBoardReady()
        {
            String InputUrl = "https://v9.fensatix.example/v9/Report/DashboardViewer?dashboardId=20133";
            Console.WriteLine(InputUrl);

            _webDriver = driverUtil.getDriverAndSetUrl(InputUrl);
            _webDriver.Navigate().GoToUrl(InputUrl);
            DateTime startElement = DateTime.Now;
            Boolean result = false;
            // Only WebDriverTimeoutException is handled. Other exceptions pass through finally,
            // which logs result false, and then fail the test.
            try
            {
                // The check succeeds when jQuery.active, the number of open jQuery AJAX requests,
                // is zero. A 30-second timeout is handled by the outer catch.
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
                        // This wait repeats the idle check with a new 30-second allowance, and
                        // only its success sets result to true.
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
                        // The second wait timed out, so result keeps its initial false.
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
                // Duration rounds the span to two decimals, for example 21.987 s becomes 21.99.
                var timespan = DateTime.Now - startElement;
                // The metrics are taken after the waits, kept on driverUtil and read by key into
                // the entry.
                var metrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = metrics;

                // CompanyId 19354 matches the other QuareRex fixtures, so WebsiteName and
                // WidgetName are what separate their entries.
                var PageResult = new
                {
                    DateTime = DateTime.Now,
                    Url = InputUrl,
                    WebsiteName = "[QuareRex] V9 Rush Hours",
                    MethodName = InputUrl,
                    TestResult = result,
                    Duration = Math.Round(timespan.TotalSeconds, 2),
                    CompanyId = 19354,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    WidgetName = "[QuareRex] V9 Rush Hours",
                };
                // Being in finally, this logs one entry whether the waits succeeded, timed out or
                // threw.
                pageTestResultLog.CreateLog(PageResult);
            }

            // Each branch throws, so the test outcome is the logged TestResult.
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
            // TearDown runs after each test that completed SetUp, including failed ones.
            driverUtil.Close();
        }
    }
}
