/*
 * Drives a browser through sign-in and then a pivot grid dashboard, logging whether the page's
 * background jQuery requests settled within the waits, the elapsed time and transfer figures. Each
 * test gets a browser from start_Browser and has it closed by close_Browser. Because
 * CorrectLoginCredential is ignored, NUnit does not run it. When it does run, DashBoardReady logs
 * first and asserts last.
 */
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Helper;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Selenium.V9DashboardWidget
{
    public class Velrator_Analytics_Widget_PivotTableAnalytics
    {
        /* Log Objects */
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Filled in by the test methods, so it is null until a driver has been requested for a
        /// URL.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// Shared by setup, test body and teardown; Init_Browser comes first and Close comes last.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();

        public Velrator_Analytics_Widget_PivotTableAnalytics()
        {
            this.pageTestResultLog = new PageTestResultLog();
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
            var sUrl = "https://portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(sUrl);
            _webDriver.Navigate().GoToUrl(sUrl);
            // Checks the page title before any input, so a wrong page fails before credentials are
            // entered.
            Assert.True(_webDriver.Title.Contains("V9"));

            IWebElement username = _webDriver.FindElement(By.Id("username"));
            username.SendKeys("user.one@portal.example");

            IWebElement password = _webDriver.FindElement(By.Id("password"));
            password.SendKeys("<PASSWORD>");

            IWebElement login = _webDriver.FindElement(By.Id("kc-login"));
            login.Submit();

            WebDriverWait wait = new WebDriverWait(_webDriver, new TimeSpan(0, 0, 60));
            // Waits up to 60 seconds until the document is complete and the kc-login button is
            // gone. Only then is DashBoardReady called; otherwise Until throws a timeout.
            bool bValidatePage = wait.Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (bValidatePage == true)
            {
                //Call the method to test the page loading.
                DashBoardReady();
            }

        }


        /// <summary>
        /// Carries no Test attribute; here only CorrectLoginCredential calls it.
        /// </summary>
        public void DashBoardReady()
        {
            var sUrl = @"https://portal.example/v9/dashboard/pivotgrid";
            Console.WriteLine(sUrl);

            _webDriver = driverUtil.getDriverAndSetUrl(sUrl);
            _webDriver.Navigate().GoToUrl(sUrl);

            // Timing begins once GoToUrl has returned, so Duration measures the waits rather than
            // the navigation.
            DateTime startTime = DateTime.Now;

            bool bPageFullyLoad = false;

            try
            {
                // Create a flag to wait for the page to load
                bool jsReady = true;

                // Polls jQuery.active for up to 30 seconds. A timeout is handled by the outer
                // catch and leaves bPageFullyLoad false.
                jsReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string script = "return jQuery.active == 0";

                    // ExecuteScript returns object, and a JavaScript boolean arrives as bool. A
                    // script error, such as an undefined jQuery, is not caught here and escapes
                    // after the finally block runs.
                    bool isElementVisible = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                    try
                    {
                        return isElementVisible;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                if (jsReady)
                {
                    // Use WebDriverWait to wait for the element to be visible
                    // Try to find the element within a maximum of 30 seconds
                    try
                    {
                        // This second wait gets a fresh 30 seconds; if it times out, the inner
                        // catch leaves the flag false and the page is still logged.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";

                            bool isElementVisible = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return isElementVisible;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");
                        bPageFullyLoad = true;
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
                //Get the current performance data.
                TimeSpan timeSpan = DateTime.Now - startTime;
                // Same rounding as Duration, for example 0.456 seconds becomes "0.46".
                string strTimeTaken = String.Format("{0:0.00}", timeSpan.TotalSeconds);
                // Collected whatever the waits produced. Each of the three keys read below must
                // exist, or KeyNotFoundException ends the method without a log entry. Duration
                // keeps two decimals, for example 15.128 seconds becomes 15.13.
                Dictionary<string, object> performanceData = this.driverUtil.GetPerformanceMetrics();
                this.driverUtil.PerformanceMetrics = performanceData;

                // TestResult records the wait result as it stands here.
                this.pageTestResultLog.CreateLog(new
                {
                    DateTime = DateTime.Now,
                    Url = sUrl,
                    WebsiteName = "V9 Analytics Widget > Pivot Table Analytics",
                    MethodName = sUrl,
                    TestResult = bPageFullyLoad == true,
                    Duration = Math.Round(timeSpan.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = performanceData["LoadTime"],
                    TotalTransferredKB = performanceData["TotalTransferredKB"],
                    TotalResourcesKB = performanceData["TotalResourcesKB"],
                    WidgetName = "V9 Analytics Widget > Pivot Table Analytics"
                });
            }

            // The log entry already exists here; each assertion ends the test by throwing.
            if (bPageFullyLoad == true)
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
            // NUnit runs this after a failing test too, closing the browser from SetUp.
            driverUtil.Close();
        }
    }
}
