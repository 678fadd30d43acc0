/*
 * Signs in to the V9 dashboard and opens one area's settings page, then measures three stages in
 * turn: the page as first loaded, the Dataset tab and the Operating Hours tab. Each stage waits
 * until jQuery reports no AJAX requests in flight, then writes its own log entry with its own
 * duration, metrics and result. The stage results are combined through allPassed, so the test
 * passes only if every stage passed. Failures in the tab stages are caught, so the final pass or
 * fail always follows the combined result. NUnit's SetUp and TearDown open and close the browser
 * around the single test.
 */
using System;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Firefox;
using OpenQA.Selenium.Support.UI;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Selenium.Helper;
using Selenium.Controller;

namespace Selenium.V9DashboardWidget
{
    public class brinoriauser1_V9_Settings_Configuration_Area_Settings
    {
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Holds the browser for this class: it is created in start_Browser, returns the driver for
        /// navigation, supplies metrics after each stage and is closed in close_Browser.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        /// <summary>
        /// Assigned first at sign-in and again in DashBoardReady. All three stages drive this same
        /// instance.
        /// </summary>
        private IWebDriver _webDriver;
        public brinoriauser1_V9_Settings_Configuration_Area_Settings()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// NUnit calls this before each test so that driverUtil already has a browser when
        /// CorrectLoginCredential asks for a driver.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.dashboard.example/v9/";
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // A title without "V9" fails the test before any credentials are typed.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("qa.user@example.com");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            // The wait below gives sign-in up to 60 seconds. It needs a complete document and no
            // remaining kc-login element, so it is satisfied only once the page has left the
            // sign-in form. On timeout it throws instead of returning false, and DashBoardReady
            // does not run.
            _webDriver.FindElement(By.Id("kc-login")).Submit();



            // Wait for the page to load
            var complete = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                .Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            // Check if the page has finished loading
            if (complete)
            {
                // The page has finished loading, do something here
                DashBoardReady();
            }

        }

        /// <summary>
        /// Requires a signed-in browser. The three log entries share Url because the tabs
        /// switch inside the same page.
        /// </summary>
        public void DashBoardReady()
        {
            // The query string selects area 14262 and carries its name with the space URL-encoded
            // as %20. The page is reached by URL, so the sign-in session must already be present
            // in this browser.
            string url = "https://v9.dashboard.example/v9/Configuration/AreaSettings?AreaId=14262&AreaName=Sample%20area";
            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            DateTime startTime = DateTime.Now;
            // Wait for the AJAX request to complete
            bool isSuccess = false;
            // Starts true and is ANDed with isSuccess after each stage is logged, so a single
            // failed stage leaves it false for good.
            bool allPassed = true;
            try
            {
                // The script is true once jQuery.active, the number of open jQuery AJAX calls, is
                // 0. A 30-second timeout throws into the outer catch, leaving isSuccess false; the
                // tab stages in the finally block still run.
                bool isFound = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string jqueryActiveScript = "return jQuery.active == 0";
                    var isJQueryActive = (bool)((IJavaScriptExecutor)driver).ExecuteScript(jqueryActiveScript);
                    try
                    {
                        return isJQueryActive;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });


                if (isFound)
                {
                    try
                    {
                        // Repeats the same check for up to 30 seconds. Its own catch keeps a
                        // timeout here from reaching the outer catch, and isSuccess becomes true
                        // only if both waits return.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string jqueryActiveScript = "return jQuery.active == 0";
                            var isJQueryActive = (bool)((IJavaScriptExecutor)driver).ExecuteScript(jqueryActiveScript);
                            try
                            {
                                return isJQueryActive;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        isSuccess = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        Console.WriteLine("Element not found");
                    }

                }
                else
                {
                    // Element not found within the one timespan
                    Console.WriteLine("Page Not Ready");
                }
            }
            catch (WebDriverTimeoutException)
            {
                Console.WriteLine("Element not found or a timeout occurred");

            }
            finally
            {

                // Any exception from here on, including a tab that never appears within 60
                // seconds, skips every later tab and its log entry and lands in the catch.
                try
                {
                    // Calculate the performance
                    TimeSpan elapsedTime = DateTime.Now - startTime;
                    var getsecond = string.Format("{0:0.00}", elapsedTime.TotalSeconds);

                    // Get performance metrics
                    var performanceMetrics = driverUtil.GetPerformanceMetrics();
                    // Each stage fetches metrics afresh right after its own wait. That way each
                    // log entry's LoadTime and KB figures reflect the state after that stage.
                    driverUtil.PerformanceMetrics = performanceMetrics;

                    // This entry's Duration spans only the two initial AJAX waits. For example,
                    // 4.218 s is logged as 4.22.
                    var pageTestCreditReq = new
                    {
                        DateTime = DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 Configuration_AreaSettings > Area Info Tab",
                        MethodName = url,
                        TestResult = isSuccess,
                        Duration = Math.Round(elapsedTime.TotalSeconds, 2),
                        CompanyId = 19011,
                        LoadTime = performanceMetrics["LoadTime"],
                        TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                        TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_AreaSettings > Area Info Tab"
                    };
                    pageTestResultLog.CreateLog(pageTestCreditReq);
                    // Folds the first stage's result into allPassed before isSuccess is reused and
                    // overwritten by the Dataset stage.
                    allPassed &= isSuccess;

                    // ID DATASET 

                    var baseTime2 = DateTime.Now;

                    // The XPath matches only a div whose class attribute is exactly 'dx-item
                    // dx-tab' and a span whose text is exactly 'Dataset'. A tab whose class list
                    // holds any further class does not match.
                    var Tab2 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Dataset']");
                    // Wait until the Tab element is displayed
                    new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
                    {
                        try
                        {
                            // The tab counts as ready only when it is both displayed and enabled.
                            // A NoSuchElementException returns false, so polling continues while
                            // the tab is not yet in the page.
                            var element = driver.FindElement(Tab2);
                            return element.Displayed && element.Enabled;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }
                    });

                    // Click on the Tab element
                    var Tab2Element = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Dataset']"));
                    // The element is looked up again rather than taken from the wait, then
                    // clicked. The wait that follows checks that no jQuery AJAX requests remain
                    // after the click.
                    Tab2Element.Click();


                    try
                    {
                        // If this wait times out, isSuccess is set to false, so the Dataset
                        // TestResult is this step's own result.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string jqueryActiveScript = "return jQuery.active == 0";
                            var isJQueryActive = (bool)((IJavaScriptExecutor)driver).ExecuteScript(jqueryActiveScript);
                            try
                            {
                                return isJQueryActive;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        isSuccess = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        Console.WriteLine("Element not found");
                        isSuccess = false;
                    }


                    // Calculate the performance
                    var elapsedTime2 = DateTime.Now - baseTime2;
                    var getsecond2 = string.Format("{0:0.00}", elapsedTime2.TotalSeconds);

                    // Get performance metrics
                    var performanceMetrics2 = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = performanceMetrics2;

                    // baseTime2 was taken before the tab wait, so this Duration covers finding the
                    // tab, clicking it and the AJAX wait together.
                    var pageTestCreditReq2 = new
                    {
                        DateTime = DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 Configuration_AreaSettings > Dataset Tab",
                        MethodName = url,
                        TestResult = isSuccess,
                        Duration = Math.Round(elapsedTime2.TotalSeconds, 2),
                        CompanyId = 19011,
                        LoadTime = performanceMetrics2["LoadTime"],
                        TotalTransferredKB = performanceMetrics2["TotalTransferredKB"],
                        TotalResourcesKB = performanceMetrics2["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_AreaSettings > Dataset Tab"
                    };
                    pageTestResultLog.CreateLog(pageTestCreditReq2);
                    // Records the Dataset result. A timeout in the tab wait above would have
                    // skipped this line and every later stage.
                    allPassed &= isSuccess;


                    // ID OPERATING TIME 


                    var baseTime3 = DateTime.Now;

                    // Same exact-match rules as the Dataset tab, here for the span text 'Operating
                    // Hours'.
                    var Tab3 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Operating Hours']");
                    // Wait until the Tab element is displayed
                    new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
                    {
                        try
                        {
                            var element = driver.FindElement(Tab3);
                            // Requires the tab to be both visible and enabled before it is
                            // clicked. A missing element keeps the 60-second wait polling.
                            return element.Displayed && element.Enabled;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }
                    });


                    // Click on the Tab element
                    var Tab3Element = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Operating Hours']"));
                    // The Operating Hours tab is re-found and clicked, and the jQuery wait below
                    // then checks that no AJAX requests are still open.
                    Tab3Element.Click();

                    try
                    {
                        // On timeout, isSuccess is set to false for this entry's TestResult.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string jqueryActiveScript = "return jQuery.active == 0";
                            var isJQueryActive = (bool)((IJavaScriptExecutor)driver).ExecuteScript(jqueryActiveScript);
                            try
                            {
                                return isJQueryActive;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        isSuccess = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        Console.WriteLine("Element not found");
                        isSuccess = false;
                    }


                    // Calculate the performance
                    var elapsedTime3 = DateTime.Now - baseTime3;
                    var getsecond3 = string.Format("{0:0.00}", elapsedTime3.TotalSeconds);

                    // Get performance metrics
                    var performanceMetrics3 = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = performanceMetrics3;

                    // Duration is measured from baseTime3, taken before this tab's wait, so it
                    // includes locating the tab and the click as well as the AJAX wait.
                    var pageTestCreditReq3 = new
                    {
                        DateTime = DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 Configuration_AreaSettings > Operating Hours Tab",
                        MethodName = url,
                        TestResult = isSuccess,
                        Duration = Math.Round(elapsedTime3.TotalSeconds, 2),
                        CompanyId = 19011,
                        LoadTime = performanceMetrics3["LoadTime"],
                        TotalTransferredKB = performanceMetrics3["TotalTransferredKB"],
                        TotalResourcesKB = performanceMetrics3["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_AreaSettings > Operating Hours Tab"
                    };
                    pageTestResultLog.CreateLog(pageTestCreditReq3);
                    // After this line allPassed holds the AND of all three stage results.
                    allPassed &= isSuccess;
                }
                catch (Exception ex)
                {
                    // Prints the message of whatever was thrown, such as a tab wait timeout, a
                    // failed click or a metrics or log error. The run is then counted as failed,
                    // and entries for earlier stages have already been passed to CreateLog.
                    Console.WriteLine(ex.Message);
                    isSuccess = false;
                }
                // Combines the last stage with the earlier ones. For example, if Area Info passes,
                // Dataset times out and Operating Hours passes, allPassed is true & false & true =
                // false. isSuccess is true after the last stage, so the result is false and the
                // test fails.
                isSuccess = isSuccess && allPassed;
            }


            // Every exception from the tab stages is caught above, so this point is reached when a
            // tab fails and the test reports the combined result. Assert.Pass and Assert.Fail end
            // the test by throwing.
            if (isSuccess)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        /// <summary>
        /// NUnit runs this after the test whether it passed or failed, so the browser is closed on
        /// every outcome.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }


    }

}
