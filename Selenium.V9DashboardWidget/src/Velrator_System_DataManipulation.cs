/*
 * Runs an NUnit browser check that logs in to the dashboard, opens the data manipulation page,
 * picks a site in its select2 dropdown and presses the preview button. It then waits for the
 * page's jQuery requests to settle. The SeleniumBase helper starts the browser in SetUp and closes
 * it in TearDown. CorrectLoginCredential logs in and calls DashBoardReady, which drives the form
 * and times the run. DashBoardReady logs the result with performance metrics before passing or
 * failing. NUnit skips the test because of its Ignore attribute.
 */
using System;
using Selenium.Controller;
using System.Linq;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Firefox;
using Selenium.Helper;
using OpenQA.Selenium.Support.UI;

namespace Selenium.V9DashboardWidget
{
    public class Velrator_System_DataManipulation
    {
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Shared between CorrectLoginCredential and DashBoardReady; each reassigns it from the
        /// helper before use.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// One helper instance owns the browser session, its metrics and its shutdown for this
        /// class.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public Velrator_System_DataManipulation()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        [Test, Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string URI = "https://v9.dashboard.example";
            _webDriver = driverUtil.getDriverAndSetUrl(URI);
            _webDriver.Navigate().GoToUrl(URI);
            // Fails the test on a wrong landing page before any credentials are typed.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Waits for up to 60 seconds until the document is complete and the login button has
            // gone; a timeout throws and ends the test here.
            var isLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (isLoaded)
            {
                DashBoardReady();
            }

        }
        /// <summary>
        /// Called from CorrectLoginCredential after login. Every step before the try block is a
        /// wait or a click that can throw, and a throw there ends the test with no result log
        /// written.
        /// </summary>
        public void DashBoardReady()
        {
            // Taken before navigation, so the logged duration also covers the site selection and
            // the preview click, not only the final jQuery waits.
            var testSDate = DateTime.Now;

            string URI = "https://v9.dashboard.example/FensaTix/DataManipulation";

            Console.WriteLine(URI);
            _webDriver = driverUtil.getDriverAndSetUrl(URI);
            _webDriver.Navigate().GoToUrl(URI);

            // Finds the closed select2 control by its placeholder title; once a site is chosen the
            // title changes, so this locator only matches the empty dropdown.
            By ElementToBeClickable = By.XPath("//span[@class='select2-selection__rendered' and @title=' - Select Site - ']");

            // Polls for up to 60 seconds until the control is displayed and enabled;
            // NoSuchElementException returns false so polling goes on while the element is still
            // absent.
            new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until((IWebDriver driver) =>
            {
                try
                {
                    IWebElement element = driver.FindElement(ElementToBeClickable);

                    return element.Displayed && element.Enabled;
                }

                catch (NoSuchElementException)
                {
                    return false;
                }

            });
            //Locating searchbox element and typing text
            IWebElement ElementToClick = _webDriver.FindElement(By.XPath("//span[@class='select2-selection__rendered' and @title=' - Select Site - ']"));
            // Clicking the rendered span opens the select2 dropdown, which creates the search
            // field waited for next.
            ElementToClick.Click();
            By searchBoxLocator = By.ClassName("select2-search__field");
            // ElementIsVisible returns the element itself once it is visible, so the typed text
            // goes to the live search field.
            IWebElement searchBox = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(SeleniumExtras.WaitHelpers.ExpectedConditions.ElementIsVisible(searchBoxLocator));

            searchBox.SendKeys("30070 Cinisello");

            // Matches a result option that also has the highlighted class, so the click goes to
            // the option select2 has highlighted for the typed text, not to an arbitrary list
            // item.
            By ElementToBeClickable1 = By.XPath("//li[contains(@class, 'select2-results__option') and contains(@class, 'select2-results__option--highlighted')]");

            new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until((IWebDriver driver) =>
            {
                try
                {
                    IWebElement element = driver.FindElement(ElementToBeClickable1);
                    return element.Displayed && element.Enabled;
                }

                catch (NoSuchElementException)
                {
                    return false;
                }

            });

            // Located again after the wait, because the wait's condition returns only true or
            // false and not the element.
            IWebElement ElementToClick1 = _webDriver.FindElement(By.XPath("//li[contains(@class, 'select2-results__option') and contains(@class, 'select2-results__option--highlighted')]"));
            ElementToClick1.Click();

            // The preview button must be displayed and enabled before clicking, as it may appear
            // or enable only after a site is chosen.
            By ElementToBeClickable2 = By.Id("previewBtn");

            new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until((IWebDriver driver) =>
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

            IWebElement ElementToClick2 = _webDriver.FindElement(By.Id("previewBtn"));
            // This click starts the work that the jQuery waits below watch; testStatus reflects
            // whether those requests finished.
            ElementToClick2.Click();



            var testEDate = DateTime.Now;
            bool testStatus = false;
            try
            {
                try
                {
                    // Until returns only when jQuery.active, the count of jQuery AJAX requests in
                    // flight, is zero; after 30 seconds it throws WebDriverTimeoutException,
                    // handled by the outer catch. If jQuery is undefined, the script throws an
                    // error no catch takes, so the run is logged but neither assertion runs.
                    var jqueryCompleted = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                    {
                        string executeScript = "return jQuery.active == 0";
                        var theResult = (bool)((IJavaScriptExecutor)driver).ExecuteScript(executeScript);
                        try
                        {
                            return theResult;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }
                    });
                    // Check if jQuery.active == 0
                    if (jqueryCompleted)
                    {
                        // jQuery has finished loading, now wait for it again
                        try
                        {
                            var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                            // A second, fresh 30-second wait: the page must read idle again, so a
                            // request started just after the first idle check is still awaited.
                            wait.Until(driver =>
                            {
                                string executeScript = "return jQuery.active == 0";
                                var theResult = (bool)((IJavaScriptExecutor)driver).ExecuteScript(executeScript);
                                try
                                {
                                    return theResult;
                                }
                                catch (NoSuchElementException)
                                {
                                    return false;
                                }
                            });
                            Console.WriteLine("Page Ready");
                            testStatus = true;
                        }
                        catch (WebDriverTimeoutException)
                        {
                            // The second wait timed out; testStatus stays false, so the run is
                            // logged and then failed.
                            Console.WriteLine("Element not found");
                        }
                    }
                    else
                    {
                        // jQuery hasn't finished loading yet
                        Console.WriteLine("Page Not Ready");
                    }
                }
                catch (WebDriverTimeoutException)
                {
                    // Handle timeout for jQuery
                    Console.WriteLine("Element not found or a timeout occurred");
                }
            }
            finally
            {
                var testETime = DateTime.Now - testSDate;
                string testTime = string.Format("{0:0.00}", testETime.TotalSeconds);
                // The metrics are kept on the helper as well, and three entries are copied into
                // the log record.
                var Dict = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = Dict;
                // Duration is rounded to two decimals, for example 8.005 seconds becomes
                // 8.01 or 8.0 depending on binary rounding.
                var testResult = new
                {
                    DateTime = DateTime.Now,
                    Url = URI,
                    WebsiteName = "Data Manipulation",
                    MethodName = URI,
                    TestResult = testStatus,
                    Duration = Math.Round(testETime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = Dict["LoadTime"],
                    TotalTransferredKB = Dict["TotalTransferredKB"],
                    TotalResourcesKB = Dict["TotalResourcesKB"],
                    WidgetName = "Data Manipulation"

                };
                // Written in the finally block, so a timed-out wait is recorded with TestResult
                // false.
                pageTestResultLog.CreateLog(testResult);
            }
            // The outcome is asserted only after logging; Assert.Pass and Assert.Fail both end the
            // method by throwing.
            if (testStatus)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }

        }

        /// <summary>
        /// Runs after each test that passed SetUp, failed or not, closing the browser the helper
        /// opened.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }

    }

}
