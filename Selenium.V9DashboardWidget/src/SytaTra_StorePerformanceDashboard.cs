/*
 * Checks that a store performance dashboard, once a location is chosen in its selector, finishes
 * its data requests, and logs timing for each Ajax call. As with the other widget tests, the
 * helper starts and closes the browser around each test, and the ignored login test calls
 * DashBoardReady. DashBoardReady opens the dashboard, opens the select2 dropdown, types a location
 * name into its search box, clicks the matching list item and then the Apply button. It then polls
 * jQuery's pending-request count twice. Its finally block writes one log entry per Ajax metric
 * from the helper before the test passes or fails on the shared status flag.
 */
using OpenQA.Selenium;
using OpenQA.Selenium.Interactions;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Helper;
using System;
using System.Linq;
using NUnit.Framework;
using SeleniumExtras.WaitHelpers;

namespace Selenium.V9DashboardWidget
{
    public class SytaTra_StorePerformanceDashboard
    {
        PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        private SeleniumBase driverUtil = new SeleniumBase();

        public SytaTra_StorePerformanceDashboard()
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

            _webDriver.FindElement(By.Id("username")).SendKeys("support@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            bool pageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(
                d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (pageReady)
            {
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            // Unlike the other tests, the clock starts before navigation, so Duration includes page
            // load, the location selection, and the data waits.
            var sw = System.DateTime.Now;
            var baseUrl = "https://v9.dashboard.example/v9/dashboard?dashboardId=19930";
            Console.WriteLine(baseUrl);
            _webDriver = driverUtil.getDriverAndSetUrl(baseUrl);
            _webDriver.Navigate().GoToUrl(baseUrl);


            // This locates the select2 box whose title is 'meta'; the wait below polls it until it
            // is both displayed and enabled, and treats a missing element as not ready yet.
            By ElementToBeClickable = By.XPath("//span[@class='select2-selection__rendered' and @title='meta']");

            // Wait for the element to be both visible and enabled
            WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
            // This wait and the other selection waits lie outside the try below, so a timeout here
            // ends the method before any log entry is written.
            wait.Until(driver =>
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

            // The element is found again with the same XPath, because the element found inside the
            // wait lambda is local to it.
            IWebElement element2 = _webDriver.FindElement(By.XPath("//span[@class='select2-selection__rendered' and @title='meta']"));
            // Clicking the rendered box opens the dropdown, which holds the search field that the
            // next wait looks for.
            element2.Click();


            By search = By.ClassName("select2-search__field");
            WebDriverWait wait2 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
            // ElementIsVisible returns the element itself once it is displayed, so it can be typed
            // into directly.
            IWebElement element = wait2.Until(ExpectedConditions.ElementIsVisible(search));

            element.SendKeys("Elnelia Outdoors");

            // Matches a list item whose text contains the typed name; if several match,
            // FindElement takes the first one in document order.
            By ElementToBeClickable1 = By.XPath("//li[contains(text(), 'Elnelia Outdoors')]");
            // Wait for the element to be both visible and enabled
            WebDriverWait wait3 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
            wait3.Until(driver =>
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


            IWebElement element3 = _webDriver.FindElement(By.XPath("//li[contains(text(), 'Elnelia Outdoors')]"));
            // Selects the location; the selector's choice still has to be confirmed with Apply.
            element3.Click();



            //Click the Apply button in Location Selector

            By ElementToBeClickable2 = By.XPath("//div[@class='dx-button-content']/span[contains(text(), 'Apply')]");
            // Wait for the element to be both visible and enabled
            WebDriverWait wait4 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
            // Waits up to 60 seconds for the Apply button to be displayed and enabled.
            wait4.Until(driver =>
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


            IWebElement SelectApply = _webDriver.FindElement(By.XPath("//div[@class='dx-button-content']/span[contains(text(), 'Apply')]"));
            // The jQuery waits begin right after this click, so they cover the requests still
            // pending once the selection is applied.
            SelectApply.Click();


            var demapayment = System.DateTime.Now;
            bool Pagestatus = false;

            try
            {
                // The first idle check allows 30 seconds; a timeout goes to the outer catch and
                // leaves Pagestatus false.
                bool pageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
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
                        // A second idle check with its own 30-second limit; its timeout is caught
                        // by the inner handler.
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

                        // Pagestatus is set to true only after both waits return.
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
                // The elapsed time includes navigation and selection, so 20 seconds of page load
                // and clicks plus 5 seconds of waiting logs a Duration of 25.
                TimeSpan total = System.DateTime.Now - sw;
                String loadtime = String.Format("{0:0.00}", total.TotalSeconds);


                // Unlike the single-page tests, this returns a collection of per-request entries,
                // each read by key for Url, LoadTime, the two size fields and WidgetName.
                var ajaxMetrics = driverUtil.GetAjaxPerformanceMetrics();

                // Writes one log entry per collected request; if the collection is empty, the run
                // logs nothing, though the test still passes or fails on Pagestatus.
                foreach (var metrics in ajaxMetrics)
                {
                    // MethodName and WidgetName come from each request's metrics, while Url,
                    // TestResult, Duration and the company id are the same for every entry of one
                    // run.
                    var ndata = new
                    {
                        DateTime = System.DateTime.Now,
                        Url = baseUrl,
                        WebsiteName = "Store Performance Dashboard",
                        MethodName = metrics["Url"],
                        TestResult = Pagestatus,
                        Duration = Math.Round(total.TotalSeconds, 2),
                        CompanyId = 19278,
                        LoadTime = metrics["LoadTime"],
                        TotalTransferredKB = metrics["TotalTransferredKB"],
                        TotalResourcesKB = metrics["TotalResourcesKB"],
                        WidgetName = metrics["WidgetName"]
                    };
                    pageTestResultLog.CreateLog(ndata);
                }
            }

            // The asserts come after logging; each throws to end the test.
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
        /// NUnit runs this after each test whose SetUp succeeded, including a test ended by a
        /// timeout in the selection waits.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
