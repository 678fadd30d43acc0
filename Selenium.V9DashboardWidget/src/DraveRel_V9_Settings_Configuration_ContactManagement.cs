/*
 * Signs in through a login form, then times a contact management page and logs one performance
 * record for each of three tabs. NUnit calls start_Browser before each test and close_Browser
 * after it. The ignored test signs in and then calls DashBoardReady. DashBoardReady opens the page
 * and waits for jQuery's pending request count to reach zero, logs the first tab, then for the
 * Technical and Data tabs clicks the tab, waits again and logs. Each tab starts with the success
 * flag cleared, and allPassed gathers every tab's result, so the test passes only when all three
 * tabs and their logging succeed.
 */
using System;
using System.Collections.Generic;
using Selenium.Helper;
using Selenium.Controller;
using OpenQA.Selenium;
using NUnit.Framework;
using OpenQA.Selenium.Support.UI;

namespace Selenium.V9DashboardWidget
{
    /// <summary>
    /// Each instance shares one driver field and one helper across setup, the test, DashBoardReady
    /// and teardown.
    /// </summary>
    public class DraveRel_V9_Settings_Configuration_ContactManagement
    {
        PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// The helper is created with the instance; the browser setup, the driver, the metrics
        /// reads and the teardown all go through it.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();

        //<summary>
        //Constructor
        //<summary>
        public DraveRel_V9_Settings_Configuration_ContactManagement()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        //<summary>
        //1.start browser
        //<summary>
        [SetUp]
        public void start_Browser()
        {
            // Runs before each test so the helper has a browser ready when the test requests a
            // driver.
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// NUnit skips this test because of the Ignore attribute, so DashBoardReady runs only when
        /// something calls it.
        /// </summary>
        [Test, Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string url_login = "https://v9.portal.example/v9/";
            _webDriver = driverUtil.getDriverAndSetUrl(url_login);
            _webDriver.Navigate().GoToUrl(url_login);
            // A title without V9 fails the test before any field is filled.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("qa.tester@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("PASSWORD_PLACEHOLDER");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Polls for up to 60 seconds for a complete document with no login button left;
            // FindElements returns an empty list when the button is gone. A timeout throws
            // WebDriverTimeoutException out of the test rather than returning false.
            bool result = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (result)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Called only after sign-in; it opens the page, walks through three tabs and ends the test
        /// with Assert.Pass or Assert.Fail.
        /// </summary>
        public void DashBoardReady()
        {
            string querystring = "";
            string FullUrl = "https://v9.portal.example/v9/Configuration/ContactManagement" + querystring;
            Console.WriteLine(FullUrl);

            _webDriver = driverUtil.getDriverAndSetUrl(FullUrl);
            _webDriver.Navigate().GoToUrl(FullUrl);

            // Timing begins after navigation returns, so the first tab's Duration measures only
            // the jQuery waits.
            var start_time_load = DateTime.Now;
            var _IsSuccess = false;
            // allPassed starts true and is only ever combined with &=, so once any tab fails it
            // stays false.
            bool allPassed = true;

            // A timeout in either jQuery wait is caught here or in the inner catch, which leaves
            // _IsSuccess false; the finally block still logs the first tab.
            try
            {
                //Wait for jQuey Load
                bool isJQueryLoaded = (
                    new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30))
                        .Until(driver =>
                        {
                            // jQuery.active counts pending jQuery AJAX requests; the script
                            // depends on jQuery being loaded on the page.
                            string Script = "return jQuery.active == 0";
                            var IsAjaxFinished = (bool)((IJavaScriptExecutor)driver).ExecuteScript(Script);
                            try
                            {
                                return IsAjaxFinished;
                            }
                            catch (NoSuchElementException)
                            { // thrown when searched element is not found
                                return false;
                            }
                        }
                        )
                    );
                if (isJQueryLoaded)
                {
                    try
                    {
                        var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));

                        wait.Until(driver =>
                        {
                            string Script = "return jQuery.active == 0";
                            var IsAjaxFinished = (bool)((IJavaScriptExecutor)driver).ExecuteScript(Script);
                            try
                            {
                                return IsAjaxFinished;
                            }
                            catch (NoSuchElementException)
                            { // thrown when searched element is not found
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");
                        // The Admin tab counts as loaded only after both waits have seen zero
                        // pending requests.
                        _IsSuccess = true;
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
                try
                {
                    TimeSpan duration_time_load = DateTime.Now - start_time_load;
                    string runtime_load = String.Format("{0:0.00}", duration_time_load.TotalSeconds);

                    // Each GetPerformanceMetrics result is also stored on the helper; the three
                    // keys read below must be present, or the lookup throws into the catch at the
                    // end.
                    Dictionary<string, object> PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = PerformanceMetrics;
                    // WebsiteName and WidgetName carry the same label, so they name the tab in
                    // the log.
                    var paramerter_load = new
                    {
                        DateTime = DateTime.Now,
                        Url = FullUrl,
                        WebsiteName = "V9 Configuration_ContactManagement > Admin Tab",
                        MethodName = FullUrl,
                        TestResult = _IsSuccess == true,
                        Duration = Math.Round(duration_time_load.TotalSeconds, 2),
                        CompanyId = 17603,
                        LoadTime = PerformanceMetrics["LoadTime"],
                        TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"],
                        TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_ContactManagement > Admin Tab"
                    };
                    pageTestResultLog.CreateLog(paramerter_load);
                    // This folds the Admin result into allPassed before the flag is cleared for
                    // the next tab.
                    allPassed &= _IsSuccess;

                    // Clearing the flag keeps one tab's success from carrying over into the next
                    // tab's record.
                    _IsSuccess = false;
                    var startTab2 = DateTime.Now;
                    // The XPath needs a div whose class attribute is exactly 'dx-item dx-tab'
                    // holding a span whose text is exactly Technical.
                    var Tab2 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Technical']");
                    var wait2 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                    // Waits up to 60 seconds for the tab to be shown and enabled; if it never
                    // appears, the timeout skips both remaining records and the catch fails the
                    // test.
                    wait2.Until(driver =>
                    {
                        try
                        {
                            var tab = driver.FindElement(Tab2);
                            return tab.Displayed && tab.Enabled;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }
                    });
                    // The element is found again right before the click instead of reusing the one
                    // seen during the wait.
                    var Tab2Element = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Technical']"));
                    Tab2Element.Click();
                    try
                    {
                        var wait1 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait1.Until(driver =>
                        {
                            string Script = "return jQuery.active == 0";
                            var IsAjaxFinished = (bool)((IJavaScriptExecutor)driver).ExecuteScript(Script);
                            try
                            {
                                return IsAjaxFinished;
                            }
                            catch (NoSuchElementException)
                            { // thrown when searched element is not found
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        // The flag is reset at the start of each tab, so each record shows only
                        // whether that tab's own drain check completed.
                        _IsSuccess = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        Console.WriteLine("Element not found");
                    }

                    // Each tab gets its own start time, so Duration spans that tab's find, click
                    // and wait. Example: 2.004 s is logged as 2.
                    TimeSpan durationTab2 = DateTime.Now - startTab2;
                    string runtimeTab2 = String.Format("{0:0.00}", durationTab2.TotalSeconds);
                    Dictionary<string, object> PerformanceMetricsTab2 = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = PerformanceMetricsTab2;
                    var paramertertab2 = new
                    {
                        DateTime = DateTime.Now,
                        Url = FullUrl,
                        WebsiteName = "V9 Configuration_ContactManagement > Technical Tab",
                        MethodName = FullUrl,
                        TestResult = _IsSuccess == true,
                        Duration = Math.Round(durationTab2.TotalSeconds, 2),
                        CompanyId = 17603,
                        LoadTime = PerformanceMetricsTab2["LoadTime"],
                        TotalTransferredKB = PerformanceMetricsTab2["TotalTransferredKB"],
                        TotalResourcesKB = PerformanceMetricsTab2["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_ContactManagement > Technical Tab"
                    };
                    pageTestResultLog.CreateLog(paramertertab2);
                    // The Technical result is added to allPassed after its record is logged.
                    allPassed &= _IsSuccess;

                    // The flag is cleared again, so the Data record reflects only the Data tab's
                    // wait.
                    _IsSuccess = false;
                    var startTab3 = DateTime.Now;
                    // Same exact class and text rule as the Technical tab, with the span text
                    // Data.
                    var Tab3 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Data']");
                    var wait3 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                    // A 60-second timeout here skips the Data record; the first two records are
                    // already logged.
                    wait3.Until(driver =>
                    {
                        try
                        {
                            var tab = driver.FindElement(Tab3);
                            return tab.Displayed && tab.Enabled;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }
                    });
                    var Tab3Element = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Data']"));
                    Tab3Element.Click();
                    try
                    {
                        var wait1 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait1.Until(driver =>
                        {
                            string Script = "return jQuery.active == 0";
                            var IsAjaxFinished = (bool)((IJavaScriptExecutor)driver).ExecuteScript(Script);
                            try
                            {
                                return IsAjaxFinished;
                            }
                            catch (NoSuchElementException)
                            { // thrown when searched element is not found
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        _IsSuccess = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        Console.WriteLine("Element not found");
                    }

                    // Measured from startTab3, after the Technical tab's record was written.
                    TimeSpan durationTab3 = DateTime.Now - startTab3;
                    string runtimeTab3 = String.Format("{0:0.00}", durationTab3.TotalSeconds);
                    Dictionary<string, object> PerformanceMetricsTab3 = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = PerformanceMetricsTab3;
                    // The record has the same property names as the other two and differs only in
                    // its labels, its timing and its metrics.
                    var Tab3paramertertab2 = new
                    {
                        DateTime = DateTime.Now,
                        Url = FullUrl,
                        WebsiteName = "V9 Configuration_ContactManagement > Data Tab",
                        MethodName = FullUrl,
                        TestResult = _IsSuccess == true,
                        Duration = Math.Round(durationTab3.TotalSeconds, 2),
                        CompanyId = 17603,
                        LoadTime = PerformanceMetricsTab3["LoadTime"],
                        TotalTransferredKB = PerformanceMetricsTab3["TotalTransferredKB"],
                        TotalResourcesKB = PerformanceMetricsTab3["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_ContactManagement > Data Tab"
                    };
                    pageTestResultLog.CreateLog(Tab3paramertertab2);
                    // After this, allPassed holds the results of all three tabs.
                    allPassed &= _IsSuccess;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    // Any exception while driving or logging the tabs clears the flag, so the
                    // combined result below is false.
                    _IsSuccess = false;
                }
                // This step combines the last tab's flag with the earlier ones. Example: Admin
                // true, Technical false, Data true gives allPassed false, so the test fails even
                // though the Data tab loaded.
                _IsSuccess = _IsSuccess && allPassed;
            }
            // This is reached only when no exception other than a timeout escaped the first try.
            if (_IsSuccess)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        //<summary>
        //3.close browser
        //<summary>
        [TearDown]
        public void close_Browser()
        {
            // Runs after every test that ran, even when an assertion or exception ended it.
            driverUtil.Close();
        }
    }
}
