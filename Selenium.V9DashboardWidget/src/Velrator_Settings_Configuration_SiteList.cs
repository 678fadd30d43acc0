/*
 * NUnit fixture that loads the site list page under the /v9/ path, waits for jQuery requests to
 * finish, and logs duration and browser metrics. It then asserts the outcome. DashBoardReady holds
 * the check; CorrectLoginCredential logs in at the /v9/ root and calls it, but that [Test] is
 * marked Ignore, so NUnit skips it. start_Browser and close_Browser run before and after each test
 * and share driverUtil with both methods, which replace _webDriver for each URL they open.
 */
using System;
using NUnit.Framework;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Helper;
using OpenQA.Selenium;
using Microsoft.EntityFrameworkCore;

namespace Selenium.V9DashboardWidget
{
    public class Velrator_Settings_Configuration_SiteList
    {
        /// <summary>
        /// Built by the constructor and used only to write the per-run record in DashBoardReady's
        /// finally block.
        /// </summary>
        PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// Browser helper owned by this fixture; it is started in SetUp and closed in TearDown.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        public Velrator_Settings_Configuration_SiteList() {
            pageTestResultLog = new PageTestResultLog();
           
        }
        [SetUp]
        public void start_Browser()
        {
            //Initialize browser
            driverUtil.Init_Browser();
        }

        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string url = @"https://v9.dashboard.example/v9/";
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // Checks the landing page title before entering credentials; a miss fails the test at
            // once.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Requires a complete document and no kc-login element in the same poll; after 60 s
            // Until throws, and nothing here catches it.
            bool dashboardReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d =>
               ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (dashboardReady)
            {
                DashBoardReady();
            }
        }
        /// <summary>
        /// Not a test on its own; it passes only if both jQuery waits succeed within 30 s each.
        /// </summary>
        public void DashBoardReady()
        {

            // Timing begins before the driver call and navigation, so Duration includes them.
            DateTime start = DateTime.Now;
            string url = @"https://v9.dashboard.example/v9/Configuration/SiteList";
            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // Left false by any timeout, and this is the value logged and asserted.
            bool pageActive = false;
            // Timeouts are caught, but any other exception runs finally, which logs it, and then
            // skips the asserts.
            try
            {
                // Polls until jQuery.active is zero, for at most 30 s; on timeout control moves to
                // the outer catch.
                bool isready = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string script = "return jQuery.active == 0";
                    // A non-boolean script result would fail this cast.
                    bool isReady = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                    try
                    {
                        return isReady;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });
                if (isready)
                {
                    try
                    {
                        // A second check with a fresh 30 s limit, so requests started after the
                        // first check must also end; its timeout is caught below.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            bool isReady = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return isReady;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }

                        });
                        Console.WriteLine("Page Ready");
                        pageActive = true;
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
                // Covers every path that reaches the catch blocks; for example, a first-wait
                // timeout after 4 s of navigation logs about 34 s.
                var duration = DateTime.Now - start;
                // Metrics are gathered once the waits finish and stored on the helper too.
                var performanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = performanceMetrics;
                // Duration is elapsed seconds rounded to two decimals, for example 2.004 gives 2.0.
                // The three metrics are read by key.
                var item = new
                {
                    DateTime = System.DateTime.Now,
                    Url = url,
                    WebsiteName = "V9 Settings Configuration SiteList",
                    MethodName = url,
                    TestResult = pageActive,
                    Duration = Math.Round(duration.TotalSeconds,2),
                    CompanyId = 17048,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "V9 Settings Configuration SiteList"
                };
                // Url and MethodName share the page URL, WebsiteName equals WidgetName, and
                // DateTime is taken later than start.
                pageTestResultLog.CreateLog(item);
            }
            // Asserting after logging keeps a record for both outcomes; Assert.Pass and
            // Assert.Fail each end the test.
            if (pageActive)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        //Close browser
        [TearDown]
        public void close_Browser()
        {
            //Close browser
            driverUtil.Close();
        }
    }
}
