/*
 * Loads a fixed weekly footfall dashboard after an ignored login test, waits until jQuery reports
 * no AJAX requests in flight, then logs one PageTestResultLog row per request metric from the
 * SeleniumBase helper. Unlike the monthly fixture, no company is picked here, and the page is only
 * loaded and watched. SetUp and TearDown bracket each test with Init_Browser and Close on the
 * shared helper, and _webDriver is refetched from that helper at each navigation.
 */
using System;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Selenium.Helper;
using System.Linq;
using Selenium.Controller;

namespace Selenium.V9DashboardWidget
{
    public class VelraTor_CompanyFootfallWeeklyReport
    {
        /// <summary>
        /// Created in the constructor; every result row from DashBoardReady goes through it.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// Shared helper that owns the browser and supplies the AJAX metrics read after the idle
        /// waits.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();


        public VelraTor_CompanyFootfallWeeklyReport()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// Runs before each test, so the helper's browser exists before getDriverAndSetUrl is
        /// called.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /*Test Task 001*/
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            /*Log in into website*/
            var targetURL = "https://v9.portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(targetURL);
            // The helper is given the URL first, then the returned driver loads it.
            _webDriver.Navigate().GoToUrl(targetURL);


            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username"))
                .SendKeys("report.viewer@portal.example");
            _webDriver.FindElement(By.Id("password"))
                .SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Waits until the document has loaded and the kc-login button has disappeared; after
            // 60 seconds Until throws rather than returning false.
            bool pageLoad = new WebDriverWait(_webDriver, 
                TimeSpan.FromSeconds(60))
                .Until(d => 
                    ((IJavaScriptExecutor) d)
                    .ExecuteScript("return document.readyState")
                    .Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if(pageLoad)
            {
                // The only path into the dashboard checks, so they start after the login wait.
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {

            // Same viewer page as the monthly fixture, with a different dashboard id and no
            // company selection afterwards.
            var targetURL = "https://v9.portal.example/v9/dashboard/viewer?dashboardId=19811";
            System.Console.WriteLine(targetURL);

            _webDriver = driverUtil.getDriverAndSetUrl(targetURL);
            _webDriver.Navigate().GoToUrl(targetURL);


            // The timer starts after navigation returns, so the initial page load is left out of
            // Duration.
            DateTime loadStartTime = DateTime.Now;
            
            // Polls jQuery.active until no jQuery AJAX request is pending; a
            // WebDriverTimeoutException from this first wait is not caught and ends the method.
            bool chartLoad = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                .Until(driver => {

                    string elementToBeDisplayed = "return jQuery.active == 0";
                    bool isPageReady = (bool)((IJavaScriptExecutor)driver).ExecuteScript(elementToBeDisplayed);

                    try
                    {
                        return isPageReady;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                }
            );


            bool tileFound = false;

            if (chartLoad)
            {
                try
                {
                    // A second idle check whose timeout is caught and turned into a failed result.
                    WebDriverWait wait4 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                    wait4.Until(driver => {

                        string elementToBeDisplayed = "return jQuery.active == 0";
                        bool isPageReady = (bool)((IJavaScriptExecutor)driver).ExecuteScript(elementToBeDisplayed);

                        try
                        {
                            return isPageReady;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }
                    }
                );
                    System.Console.WriteLine("Page Ready");

                    // tileFound feeds TestResult on every row and the final assert.
                    tileFound = true;
                }
                catch (WebDriverTimeoutException)
                {
                    System.Console.WriteLine("Element not found");
                    tileFound = false;
                }
            }
            else
            {
                System.Console.WriteLine("Page Not Ready");
                tileFound = false;
            }

            // Example: 3.456 seconds elapsed is logged as Duration 3.46 by the Math.Round call
            // below.
            var loadTime = DateTime.Now - loadStartTime;
            string timereport = System.String.Format("{0:0.00}", loadTime.TotalSeconds);


            var PerformanceMetrics = driverUtil.GetAjaxPerformanceMetrics();

            // Each captured request becomes its own row, all carrying the same TestResult and
            // Duration for this page.
            foreach (var metric in PerformanceMetrics)
            {
                var log = new
                {
                    DateTime = System.DateTime.Now,
                    Url = targetURL,
                    WebsiteName = "V9 VelraTor Company Footfall Report (Weekly)",
                    MethodName = metric["Url"],
                    TestResult = tileFound,
                    Duration = Math.Round(loadTime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = metric["LoadTime"],
                    TotalTransferredKB = metric["TotalTransferredKB"],
                    TotalResourcesKB = metric["TotalResourcesKB"],
                    WidgetName = metric["WidgetName"]
                };
                // Written before the assert, so rows survive a failed run; an empty metric list
                // writes none.
                pageTestResultLog.CreateLog(log);
            }




            if (tileFound)
            {
                // Pass and Fail both throw, which ends the test here.
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        /// <summary>
        /// Runs after every test, failed ones too, so the browser is closed even after a thrown
        /// timeout.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }


    }
}
