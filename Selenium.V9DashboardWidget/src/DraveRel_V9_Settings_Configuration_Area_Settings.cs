/*
 * Drives a browser through a login form and then through three tabs of one configuration page,
 * timing each tab and writing one log record per tab. The NUnit fixture starts the browser through
 * the SeleniumBase helper before each test and closes it afterwards. The test logs in, waits until
 * the login button is gone, and calls DashBoardReady. DashBoardReady navigates and waits for
 * jQuery to report no active requests, then clicks each tab in turn and repeats that wait. Each
 * tab's pass flag is folded into allPassed, and the method passes only when every tab passed.
 */
using System;
using System.Collections.Generic;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Support.Extensions;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Helper;

namespace Selenium.V9DashboardWidget

{
    /// <summary>
    /// The fields hold state shared by setup, the test, DashBoardReady and teardown.
    /// </summary>
    public class DraveRel_V9_Settings_Configuration_Area_Settings
    {
        /// <summary>
        /// Receives one CreateLog call per tab from DashBoardReady.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Assigned from getDriverAndSetUrl in the test and again in DashBoardReady. Every lookup,
        /// click and wait in DashBoardReady goes through it.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// Owns the browser: Init_Browser runs in setup and Close in teardown. It also supplies the
        /// performance figures read after each tab.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();


        public DraveRel_V9_Settings_Configuration_Area_Settings()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// NUnit calls this before each test, so a browser exists before getDriverAndSetUrl is
        /// used.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// The Ignore attribute makes NUnit report this test as skipped without running the body.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.portal.example/v9/";
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // Fails the test at once if the page title lacks the text, before any field is filled.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("qa.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            // Submit sends the form that encloses the login button, which moves the browser off
            // the login page.
            _webDriver.FindElement(By.Id("kc-login")).Submit();



            // Polls for up to 60 seconds until the document is complete and no element with the
            // login button's id remains. FindElements returns an empty list instead of throwing,
            // so a count of 0 means the form has gone. On timeout Until throws
            // WebDriverTimeoutException out of the test.
            Boolean isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (isPageReady)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Tabs after the first are handled inside the finally block, so they are still attempted
        /// when the first page wait times out.
        /// </summary>
        public void DashBoardReady()
        {
            string url = "https://v9.portal.example/v9/Configuration/AreaSettings?AreaId=13655&AreaName=Gate4F";
            Console.WriteLine(url);
            // The driver returned by the helper replaces _webDriver before navigation, and all
            // later waits use this instance.
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // Holds the pass flag of the tab currently being measured. It is reused for each tab
            // and copied into that tab's log record.
            Boolean hasPageLoaded = false;
            // Starts true and is ANDed with every tab's flag, so one failed tab keeps it false.
            // Example: tabs true, false, true give false.
            bool allPassed = true;


            // Timing starts after navigation is requested, so the first logged Duration covers
            // both waits below.
            DateTime startTime100 = DateTime.Now;
            // Only timeouts are caught here. Any other exception still runs the finally block and
            // then leaves the method before the assertions.
            try
            {
                // Waits up to 30 seconds for jQuery.active to be 0. The cast needs the script to
                // return a boolean, which requires jQuery to be present on the page.
                bool isPageFeCommandsReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30))
                    .Until(driver =>
                    {
                        var script = "return jQuery.active == 0";

                        bool script_loaded = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);


                        try
                        {

                            if (script_loaded == true)
                            {
                                return script_loaded;
                            }
                            return script_loaded;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }
                    });

                // Until returns only after its condition yields true. A timeout arrives instead as
                // WebDriverTimeoutException in the outer catch.
                if (isPageFeCommandsReady)
                {
                    try
                    {
                        // A second idle check with its own 30-second limit. The first tab counts
                        // as loaded only when this check also succeeds.
                        var waitTableBody = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));

                        waitTableBody.Until(driver =>
                        {
                            var script = "return jQuery.active == 0";

                            bool script_loaded = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);


                            try
                            {

                                if (script_loaded == true)
                                {
                                    return script_loaded;
                                }
                                return script_loaded;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");
                        hasPageLoaded = true;

                    }
                    catch (WebDriverTimeoutException)
                    {
                        // The flag keeps its initial false, and both the log record and allPassed
                        // carry that.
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
                // Reached when the first idle wait times out, with hasPageLoaded still false.
                // Execution then continues into finally for the logging and the other tabs.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // The catch below covers every tab. An exception here, such as a tab label that
                // never appears or a missing metrics key, skips the remaining tabs and their
                // records.
                try
                {
                    // Measured in the finally block so a timed-out load is still logged with its
                    // elapsed time. Example: 4.567 s gives Duration 4.57.
                    TimeSpan timeTaken100 = DateTime.Now - startTime100;
                    string timeTakenStr = string.Format("{0:0.00}", timeTaken100.TotalSeconds);

                    // Read after the wait has ended, whether it passed or timed out. Each indexer
                    // below throws KeyNotFoundException if the dictionary lacks that key.
                    Dictionary<string, object> performanceMetrics = driverUtil.GetPerformanceMetrics();
                    // Also stored on the helper, where each later tab overwrites it.
                    driverUtil.PerformanceMetrics = performanceMetrics;
                    // One log record per tab. Url and MethodName both hold the requested address,
                    // and CompanyId is the same fixed figure for every tab.
                    var result = new
                    {
                        DateTime = DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 Configuration_AreaSettings > Area Info Tab",
                        MethodName = url,
                        TestResult = hasPageLoaded,
                        Duration = Math.Round(timeTaken100.TotalSeconds, 2),
                        CompanyId = 17603,
                        LoadTime = performanceMetrics["LoadTime"],
                        TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                        TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_AreaSettings > Area Info Tab"
                    };

                    pageTestResultLog.CreateLog(result);
                    // Applied after the record is written, so the log shows the tab's own result
                    // while allPassed keeps the overall one.
                    allPassed &= hasPageLoaded;

                    // Timing for the Dataset tab starts before waiting for its header, so the wait
                    // is counted in its Duration.
                    DateTime startTime101 = DateTime.Now;
                    // Matches a span whose text is exactly Dataset inside a div whose whole class
                    // attribute is exactly the given pair. If the div carried any extra class,
                    // there would be no match.
                    By Tab2 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Dataset']");
                    var waitForTab2 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                    // Polls up to 60 seconds until the tab is present, displayed and enabled. A
                    // missing element returns false, so polling continues. A timeout throws to the
                    // catch at the end of this block.
                    waitForTab2.Until(driver =>
                    {
                        try
                        {
                            IWebElement element = driver.FindElement(Tab2);
                            return element.Displayed && element.Enabled;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }
                    });

                    // Looks the tab up again for the click instead of reusing the element found
                    // during the wait.
                    _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Dataset']")).Click();
                    // Cleared before the wait, so this tab's record cannot inherit the previous
                    // tab's true.
                    hasPageLoaded = false;
                    try
                    {
                        // The same 30-second jQuery idle wait as for the first tab, started right
                        // after the click.
                        var waitBarGraph = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));

                        waitBarGraph.Until(driver =>
                        {
                            var script = "return jQuery.active == 0";

                            bool script_loaded = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);


                            try
                            {

                                if (script_loaded == true)
                                {
                                    return script_loaded;
                                }
                                return script_loaded;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");
                        hasPageLoaded = true;

                    }
                    catch (WebDriverTimeoutException)
                    {
                        Console.WriteLine("Element not found");
                    }

                    // Example: if 7.891 seconds pass between this tab's timer and here, covering
                    // label wait, click and idle wait, the record shows 7.89.
                    TimeSpan timeTaken101 = DateTime.Now - startTime101;
                    string timeTakenStr101 = string.Format("{0:0.00}", timeTaken101.TotalSeconds);

                    // Fresh figures for this tab instead of the first tab's dictionary.
                    Dictionary<string, object> performanceMetrics101 = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = performanceMetrics101;
                    var result101 = new
                    {
                        DateTime = DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 Configuration_AreaSettings > Dataset Tab",
                        MethodName = url,
                        TestResult = hasPageLoaded,
                        Duration = Math.Round(timeTaken101.TotalSeconds, 2),
                        CompanyId = 17603,
                        LoadTime = performanceMetrics101["LoadTime"],
                        TotalTransferredKB = performanceMetrics101["TotalTransferredKB"],
                        TotalResourcesKB = performanceMetrics101["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_AreaSettings > Dataset Tab"
                    };

                    pageTestResultLog.CreateLog(result101);
                    allPassed &= hasPageLoaded;



                    // The Operating Hours tab follows the same order: start the timer, wait for
                    // the label, click, reset the flag, wait for idle, then log.
                    DateTime startTime102 = DateTime.Now;
                    By Tab3 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Operating Hours']");
                    var waitForTab3 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                    waitForTab3.Until(driver =>
                    {
                        try
                        {
                            IWebElement element = driver.FindElement(Tab3);
                            return element.Displayed && element.Enabled;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }
                    });

                    _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Operating Hours']")).Click();
                    // Reset so that a timeout in the wait below is logged as false.
                    hasPageLoaded = false;
                    try
                    {
                        var waitFeaturedExperience = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));

                        waitFeaturedExperience.Until(driver =>
                        {
                            var script = "return jQuery.active == 0";

                            bool script_loaded = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);


                            try
                            {

                                if (script_loaded == true)
                                {
                                    return script_loaded;
                                }
                                return script_loaded;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");
                        hasPageLoaded = true;

                    }
                    catch (WebDriverTimeoutException)
                    {
                        Console.WriteLine("Element not found");
                    }

                    // Measured after the try, so a timed-out tab is logged with at least the
                    // 30-second wait in its Duration.
                    TimeSpan timeTaken102 = DateTime.Now - startTime102;
                    string timeTakenStr102 = string.Format("{0:0.00}", timeTaken102.TotalSeconds);

                    Dictionary<string, object> performanceMetrics102 = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = performanceMetrics102;
                    var result102 = new
                    {
                        DateTime = DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 Configuration_AreaSettings > Operating Hours Tab",
                        MethodName = url,
                        TestResult = hasPageLoaded,
                        Duration = Math.Round(timeTaken102.TotalSeconds, 2),
                        CompanyId = 17603,
                        LoadTime = performanceMetrics102["LoadTime"],
                        TotalTransferredKB = performanceMetrics102["TotalTransferredKB"],
                        TotalResourcesKB = performanceMetrics102["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_AreaSettings > Operating Hours Tab"
                    };

                    pageTestResultLog.CreateLog(result102);
                    // This is the last tab, so from here allPassed reflects all three.
                    allPassed &= hasPageLoaded;
                }
                catch (Exception ex)
                {
                    // Prints the message and marks the run failed. Tabs after the step that threw
                    // get no record.
                    Console.WriteLine(ex.Message);
                    hasPageLoaded = false;
                }
                // True only when the last flag and allPassed are both true. Since allPassed
                // already includes every logged flag, this means all three tabs passed and nothing
                // threw.
                hasPageLoaded = hasPageLoaded && allPassed;

            }

            // Assert.Pass and Assert.Fail each throw NUnit's result exception, which ends the test
            // with that outcome.
            if (hasPageLoaded)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        /// <summary>
        /// Runs after each test whose setup succeeded, whether the test passed or failed.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
