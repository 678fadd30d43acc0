/*
 * Drives a browser through a dashboard for a monthly footfall report. It logs in, opens a fixed
 * dashboard id, picks a company in a select2 dropdown and presses Apply. It then waits until
 * jQuery reports no AJAX requests in flight. SetUp calls Init_Browser on the shared SeleniumBase
 * helper before each test, TearDown calls Close after it, and _webDriver is fetched from that
 * helper at each navigation. Elapsed time and the helper's per-request AJAX metrics go to
 * PageTestResultLog as one row per request, and the test then ends in an NUnit pass or fail.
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
    /// <summary>
    /// NUnit fixture that picks the VelraTor company on a dashboard, waits for its charts and logs
    /// one result row per captured AJAX request.
    /// </summary>
    public class VelraTor_CompanyFootfallMonthlyReport
    {
        /// <summary>
        /// Created once in the constructor; every result row from DashBoardReady goes through it.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Reassigned from driverUtil at each navigation, so later steps use whichever driver the
        /// helper returned for the latest URL.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// Shared helper that owns browser start and close and supplies the AJAX metrics read after
        /// the charts settle.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();


        public VelraTor_CompanyFootfallMonthlyReport()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// NUnit runs this before each test, so Init_Browser always precedes the first
        /// getDriverAndSetUrl call.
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
            _webDriver.Navigate().GoToUrl(targetURL);


            // Stops the test before any credentials are typed if the landing page title lacks V9.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username"))
                .SendKeys("support.desk@portal.example");
            _webDriver.FindElement(By.Id("password"))
                .SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Done when the document has fully loaded and the kc-login button is gone, which shows
            // the login form was left; Until returns only true, or throws
            // WebDriverTimeoutException after 60 seconds.
            bool pageLoad = new WebDriverWait(_webDriver, 
                TimeSpan.FromSeconds(60))
                .Until(d => 
                    ((IJavaScriptExecutor) d)
                    .ExecuteScript("return document.readyState")
                    .Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if(pageLoad)
            {
                // DashBoardReady is not a test of its own and runs only from here, after the login
                // wait.
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            // The timer starts before navigation, so Duration covers page load, company selection
            // and both idle waits.
            DateTime loadStartTime = DateTime.Now;

            var targetURL = "https://v9.portal.example/v9/dashboard/viewer?dashboardId=19820";
            System.Console.WriteLine(targetURL);

            _webDriver = driverUtil.getDriverAndSetUrl(targetURL);
            _webDriver.Navigate().GoToUrl(targetURL);

            // The company picker is the select2 box whose title reads meta; the wait polls until
            // it is both displayed and enabled.
            var ElementToBeClickable = By.XPath("//span[@class='select2-selection__rendered' and @title='meta']");

            WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
            wait.Until(driver => {
                try
                {
                    var elementToBeDisplayed = driver.FindElement(ElementToBeClickable);
                    return elementToBeDisplayed.Displayed && elementToBeDisplayed.Enabled;
                }
                catch (NoSuchElementException)
                {
                    // A missing element counts as not ready yet, so polling continues instead of
                    // the exception ending the wait.
                    return false;
                }
            });

            var ele = _webDriver.FindElement(By.XPath("//span[@class='select2-selection__rendered' and @title='meta']"));
            // The search field located next is only waited for after this click opens the
            // dropdown.
            ele.Click();
            var ElementToBeClickable4 = By.ClassName("select2-search__field");

            WebDriverWait wait1 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));

           

           // ElementIsVisible hands back the element it found, so inputField needs no second
           // lookup.
           IWebElement inputField = wait1.Until(SeleniumExtras.WaitHelpers.ExpectedConditions.ElementIsVisible(ElementToBeClickable4));

            


            // Set the value of the text input field
            inputField.SendKeys("VelraTor");

            // Typing filters the list; the wait accepts any li whose text contains the name, and
            // the click below takes the first match FindElement returns.
            var ElementToBeClickable1 = By.XPath("//li[contains(text(), 'VelraTor')]");
            WebDriverWait wait2 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
            wait2.Until(driver => {
                try
                {
                    var elementToBeDisplayed = driver.FindElement(ElementToBeClickable1);
                    return elementToBeDisplayed.Displayed && elementToBeDisplayed.Enabled;
                }
                catch (NoSuchElementException)
                {
                    return false;
                }
            });
            
            var eleXPath = _webDriver.FindElement(By.XPath("//li[contains(text(), 'VelraTor')]"));
            eleXPath.Click();


            var ElementToBeClickable2 = By.XPath("//div[@class='dx-button-content']/span[contains(text(), 'Apply')]");
            WebDriverWait wait3 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
            wait3.Until(driver => {
                try
                {
                    var elementToBeDisplayed = driver.FindElement(ElementToBeClickable2);
                    return elementToBeDisplayed.Displayed && elementToBeDisplayed.Enabled;
                }
                catch (NoSuchElementException)
                {
                    return false;
                }
            });

            // Located again after the wait rather than reusing the element the wait saw.
            var selectCompanyButton = _webDriver.FindElement(By.XPath("//div[@class='dx-button-content']/span[contains(text(), 'Apply')]"));
            selectCompanyButton.Click();

            DateTime loadFinishTime = DateTime.Now;
            // jQuery.active counts AJAX requests jQuery has in flight, so polling for 0 treats the
            // chart data requests as done; a timeout on this first wait is not caught and leaves
            // the method.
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
                    // Second idle check; here a timeout is caught and recorded as a failed run
                    // instead of ending the method.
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

                    // tileFound becomes TestResult on every log row and decides the final assert.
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

            // Example: start 10:00:00.000 and end 10:00:12.345 give TotalSeconds 12.345, logged as
            // Duration 12.35.
            var loadTime = DateTime.Now - loadStartTime;
            string timereport = System.String.Format("{0:0.00}", loadTime.TotalSeconds);


            var PerformanceMetrics = driverUtil.GetAjaxPerformanceMetrics();

            // Each metric is read by its Url, LoadTime, TotalTransferredKB, TotalResourcesKB and
            // WidgetName keys.
            foreach (var metric in PerformanceMetrics)
            {
                // One row per request: its own figures sit beside page-wide values, so every row
                // repeats the same TestResult, the rounded Duration and the fixed CompanyId.
                var log = new
                {
                    DateTime = System.DateTime.Now,
                    Url = targetURL,
                    WebsiteName = "Company Footfall Report (Monthly)",
                    MethodName = metric["Url"],
                    TestResult = tileFound,
                    Duration = Math.Round(loadTime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = metric["LoadTime"],
                    TotalTransferredKB = metric["TotalTransferredKB"],
                    TotalResourcesKB = metric["TotalResourcesKB"],
                    WidgetName = metric["WidgetName"]
                };
                // Rows are written before the assert, so they are kept even when the test fails;
                // an empty metric list writes none.
                pageTestResultLog.CreateLog(log);
            }




            if (tileFound)
            {
                // Assert.Pass and Assert.Fail both throw to end the test, so nothing after this
                // block runs.
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        /// <summary>
        /// NUnit runs this after each test, failed ones included, so Close also runs when an assert
        /// or a timeout has thrown.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }


    }
}
