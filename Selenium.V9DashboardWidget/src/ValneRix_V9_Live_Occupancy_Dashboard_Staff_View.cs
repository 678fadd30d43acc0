/*
 * Signs in to the V9 portal and opens a Viewer dashboard by numeric dashboardId, then times how
 * long it takes for jQuery Ajax traffic to cease. The result is recorded as a single row of
 * whole-page metrics. NUnit runs start_Browser before and close_Browser after each test, both on
 * the class's one driverUtil helper. CorrectLoginCredential submits the sign-in form and waits for
 * a loaded page without the login button, then calls DashBoardReady to wait, log and assert. The
 * test is marked Ignore, so NUnit does not run it.
 */
using System;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using NUnit.Framework;
using SeleniumExtras.WaitHelpers;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Helper;

namespace Selenium.V9DashboardWidget
{
    /// <summary>
    /// Holds per-instance state: the log writer, the current driver, and the helper that manages
    /// the browser.
    /// </summary>
    public class ValneRix_V9_Live_Occupancy_Dashboard_Staff_View
    {
        private PageTestResultLog pageTestResultLog = null;
        private IWebDriver _webDriver;
        SeleniumBase driverUtil = new SeleniumBase();

        public ValneRix_V9_Live_Occupancy_Dashboard_Staff_View() //constructor
        {
            // Created with the fixture instance so DashBoardReady always has a writer to log
            // through.
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            // Runs before each test so the helper's browser exists before a driver is requested.
            driverUtil.Init_Browser();
        }

        [Test, Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.portal.example/";

            // Get Webdriver
            _webDriver = driverUtil.getDriverAndSetUrl(url);

            // Opens url in driver
            _webDriver.Navigate().GoToUrl(url);
            // Assert.True throws if the title lacks V9, so the credentials are never typed into an
            // unexpected page.
            Assert.True(_webDriver.Title.Contains("V9"));

            //Credentials
            _webDriver.FindElement(By.Id("username")).SendKeys("qa.user1@portal.example");
            // The inputs and the kc-login button are found by id. A missing id makes FindElement
            // throw NoSuchElementException.
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");

            //Click Sign-In button
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Waits for the document after submit and for the sign-in button to be gone, so a
            // login page shown again does not pass.
            bool isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState")
                .Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            // Until either returns true or throws on the 60-second timeout, so reaching this check
            // means both conditions held.
            if (isPageReady)
            {
                // The test's outcome is set inside DashBoardReady.
                DashBoardReady();
            }
        }


        public void DashBoardReady()
        {
            // The numeric dashboardId picks which Viewer dashboard is measured, and this string is
            // logged as both Url and MethodName.
            string dashboardURL = "https://v9.portal.example/v9/dashboard/Viewer?dashboardId=19978";
            Console.WriteLine(dashboardURL);

            // Get Webdriver
            _webDriver = driverUtil.getDriverAndSetUrl(dashboardURL);

            // Opens url in driver
            _webDriver.Navigate().GoToUrl(dashboardURL);

            //Start Stopwatch
            DateTime startTime = DateTime.Now;
            // Set true only after both waits.
            bool finalResult = false;
            // Both waits here allow 30 seconds each. A timeout in the first is caught by the outer
            // catch and one in the second by the inner catch, with finalResult left false either
            // way.
            try
            {
                //Wait for Page load
                var anyResult = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string script = "return jQuery.active == 0";
                    // True once jQuery reports no open Ajax requests. A script error, such as
                    // jQuery being undefined, is not a timeout: it escapes after the finally
                    // block, so no assertion runs.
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

                if (anyResult)
                {
                    try
                    {
                        // Run after the first check succeeds, so at most about 60 seconds of
                        // waiting are timed in total.
                        var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)); // Wait for 30 seconds
                        wait.Until(driver =>
                        {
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
                        // The only place finalResult becomes true, which makes the test pass.
                        finalResult = true;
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
                //Elapsed time
                TimeSpan duration = DateTime.Now - startTime;
                // Two-decimal text of the elapsed seconds, for example 31.204 gives "31.20".
                string count_Sec = string.Format("{0:0.00}", duration.TotalSeconds);

                // Whole-page figures read by name, so one row is logged per run.
                var performanceMetrics = driverUtil.GetPerformanceMetrics();

                // Keeps the same figures on the helper too.
                driverUtil.PerformanceMetrics = performanceMetrics;
                // CompanyId is the fixed value 18767, not measured; MethodName repeats the
                // dashboard URL.
                object createLog = new
                {
                    DateTime = DateTime.Now,
                    Url = dashboardURL,
                    WebsiteName = "[ValneRix] Live Occupancy Dashboard (Staff View)",
                    MethodName = dashboardURL,
                    TestResult = finalResult,
                    Duration = Math.Round(duration.TotalSeconds, 2),
                    CompanyId = 18767,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "[ValneRix] Live Occupancy Dashboard (Staff View)"
                };
                // Runs even after a timeout, so rows with TestResult false are stored as well.
                pageTestResultLog.CreateLog(createLog);
            }

            // Pass or fail follows finalResult alone, and the logged metrics have no effect on it.
            if (finalResult)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        /// <summary>
        /// Runs after every test, including failed ones, to close the browser.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            //Close Browser
            driverUtil.Close();
        }
    }
}
