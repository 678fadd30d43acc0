/*
 * Opens the portal's account settings page after sign-in and writes one result record with browser
 * metrics for the actions there. CorrectLoginCredential is marked Ignore; when it does run, it
 * signs in and calls DashBoardReady. DashBoardReady times everything from just before navigation
 * through the button wait, the click and two jQuery idle checks. It writes its record in a finally
 * block before passing or failing, but a button that never becomes usable throws before that block
 * is entered. SetUp and TearDown open and close the browser through the shared driverUtil.
 */
using System;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using NUnit.Framework;
using Selenium.Controller;
using Selenium.Helper;

namespace Selenium.V9DashboardWidget
{
    /// <summary>
    /// NUnit fixture for the account settings page. It signs in, clicks applyBtn, waits for the
    /// resulting requests, and logs the time. WebsiteName and WidgetName record it as "V8 User
    /// List".
    /// </summary>
    public class Velrator_Profile
    {
        /// <summary>
        /// Created in the constructor, so it exists before DashBoardReady logs through it.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        private IWebDriver? _webDriver;

        /// <summary>
        /// Shared helper that prepares the browser, supplies drivers and metrics, and closes the
        /// browser.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public Velrator_Profile()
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
            // Arrange

            var url = "https://v9.portal.example";
            // Driver for the sign-in address; the page must load before the title check below.
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            // Act
            _webDriver.Navigate().GoToUrl(url);

            // Assert
            Assert.True(_webDriver.Title.Contains("V9"));

            // action set username
            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@portal.example"); ;
            _webDriver.FindElement(By.Id("password")).SendKeys("PASSWORD_PLACEHOLDER");
            // Submit sends the login form with the username and password typed above.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Waits up to 60 seconds for a complete document with no kc-login element; a timeout
            // throws WebDriverTimeoutException, so DashBoardReady is not called.
            var result = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
            .Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (result)
            {
                DashBoardReady();
            }

        }

        public void DashBoardReady()
        {
            var startLoad = DateTime.Now;
            // MenuId and indexlist are fixed in the query string, so every run requests the same
            // settings view.
            var url = "https://v9.portal.example/Account/FFUserSettings?MenuId=1&indexlist=0";

            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);

            // Act
            _webDriver.Navigate().GoToUrl(url);

            // Waits up to 60 seconds for applyBtn to be displayed and enabled, and treats a
            // missing element as not ready; this wait sits outside the try below, so its timeout
            // leaves the method with no record written.
            var ElementToBeClickable2 = By.Id($"applyBtn");
            var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
            wait.Until(driver =>
            {
                try
                {
                    IWebElement element = driver.FindElement(ElementToBeClickable2);
                    return element.Displayed && element.Enabled;
                }
                catch (NoSuchElementException)
                {
                    return false;
                }
            });

            IWebElement submitButton = _webDriver.FindElement(By.Id("applyBtn"));
            // The idle checks below begin only after this click.
            submitButton.Click();


            var endTime = DateTime.Now;
            bool isSuccess = false;
            try
            {


                // Polls jQuery.active == 0, true once no jQuery ajax request is pending, for up to
                // 30 seconds; a timeout goes to the outer catch.
                var wait2 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                bool isJqueryLoaded = wait2.Until(driver =>
                {
                    // Custom jQuery load check
                    string script = "return jQuery.active == 0";
                    bool pageLoaded = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

                    try
                    {

                        return pageLoaded;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                if (isJqueryLoaded)
                {
                    try
                    {
                        // A second 30 second idle check that must pass before isSuccess is set;
                        // its timeout is caught just below.
                        var wait3 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait3.Until(driver =>
                        {
                            // Custom jQuery load check
                            string script = "return jQuery.active == 0";
                            bool pageLoaded = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

                            try
                            {

                                return pageLoaded;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        // Set only when both idle checks have returned.
                        isSuccess = true;
                    }
                    catch (WebDriverTimeoutException ex)
                    {
                        // Handle the timeout exception
                        Console.WriteLine("Element not found");
                    }
                }
                else
                {
                    Console.WriteLine("Page Not Ready");
                }

            }
            catch (WebDriverTimeoutException ex)
            {
                // Handle the timeout exception
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                //result
                var loadtime = DateTime.Now - startLoad;
                var loadtimeString = $"{loadtime.TotalSeconds:0.00}";
                // Duration covers navigation, the button wait, the click and both checks; for
                // example 4.127 seconds in total is stored as 4.13.
                driverUtil.PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                var myData = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "V8 User List",
                    MethodName = url,
                    TestResult = isSuccess,
                    Duration = Math.Round(loadtime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = driverUtil.PerformanceMetrics["LoadTime"],
                    TotalTransferredKB = driverUtil.PerformanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = driverUtil.PerformanceMetrics["TotalResourcesKB"],
                    WidgetName = "V8 User List"
                };

                // Always written, with the wait outcome in TestResult.
                pageTestResultLog.CreateLog(myData);
            }

            // Runs after finally, so the record already exists when the assertion ends the test by
            // throwing.
            if (isSuccess)
                Assert.Pass();
            else
                Assert.Fail();

        }
        /// <summary>
        /// Closes the browser after each test that ran, including one that threw.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
