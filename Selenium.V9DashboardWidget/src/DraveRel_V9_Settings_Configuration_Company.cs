/*
 * Logs into the portal and then measures five tabs of one settings page in a fixed order: the
 * default tab, Billing, Report Configuration, Email Server and Data. Setup and teardown start and
 * close the browser through the SeleniumBase helper. The ignored test logs in and calls
 * DashBoardReady once the login form has gone. For each tab, DashBoardReady waits until its label
 * is shown, clicks it, waits for jQuery to report no active requests, and writes one log record
 * with duration, result and the helper's performance figures. The test passes only when every
 * tab's flag was true and no step threw.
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
    /// The fields are shared by setup, the test, DashBoardReady and teardown, so the driver set in
    /// one method is the one the others use.
    /// </summary>
    public class DraveRel_V9_Settings_Configuration_Company
    {
        /// <summary>
        /// Collects the per-tab records through CreateLog, five in a run where nothing throws.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Reassigned in DashBoardReady from getDriverAndSetUrl. Every wait, lookup and click in
        /// that method goes through it.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// Browser helper: started in setup, closed in teardown, and asked for performance figures
        /// after each tab.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();


        public DraveRel_V9_Settings_Configuration_Company()
        {
            // Created once in the constructor, so every record from this instance goes through the
            // same log object.
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// NUnit calls this before each test, so a browser exists before getDriverAndSetUrl runs.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// The Ignore attribute makes NUnit skip this test, so the body runs only if that attribute
        /// is removed.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.portal.example/";
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // The title check fails the test before any credentials are typed.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("qa.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            // Submitting through the login button sends its enclosing form.
            _webDriver.FindElement(By.Id("kc-login")).Submit();



            // Up to 60 seconds. The condition needs a complete document and zero elements with the
            // login button's id, so it stays false while the login page is still shown.
            // FindElements returns an empty list instead of throwing. On timeout Until throws and
            // DashBoardReady is not reached.
            Boolean isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (isPageReady)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Runs the page and all five tab checks, writes a record per tab, and asserts on the
        /// combined result. The tabs are handled inside finally, so they are attempted even when
        /// the first page wait times out.
        /// </summary>
        public void DashBoardReady()
        {
            string url = "https://v9.portal.example/v9/Configuration/CompanySettings";
            Console.WriteLine(url);
            // Navigation is issued explicitly after the helper returns the driver, and the waits
            // below assume this page is loading.
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // Holds the result of the tab being measured. Each later tab's wait sets it true on
            // success and false on timeout before the record is built.
            Boolean hasPageLoaded = false;
            // A running AND of all tab results, so a single failure survives to the final
            // assertion even if later tabs pass.
            bool allPassed = true;


            // Covers navigation plus both idle waits for the first tab's Duration.
            DateTime startTime100 = DateTime.Now;
            // Only timeouts are caught here. Other exceptions pass through after finally has run,
            // and the assertions at the end are then skipped.
            try
            {
                // Polls for up to 30 seconds until jQuery reports no active requests. The cast
                // needs the script to return a boolean, which requires jQuery on the page.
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
                        // Repeats the same idle check with its own 30-second limit. The default
                        // tab counts as loaded only once this second check also passes.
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
                        // The flag keeps its initial false, so the default tab is logged as
                        // failed.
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
                // Reached when the first idle wait times out. The flag is still false, and finally
                // continues with logging and the remaining tabs.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // The single catch below covers all five tabs. An exception at any point, such as
                // a tab label that never becomes visible, ends the sequence and leaves the later
                // tabs without a record.
                try
                {
                    // The elapsed time since the timer set before the first wait, taken even after
                    // a timeout. Example: 3.456 seconds is logged with Duration 3.46.
                    TimeSpan timeTaken100 = DateTime.Now - startTime100;
                    string timeTakenStr = string.Format("{0:0.00}", timeTaken100.TotalSeconds);

                    // Read after the wait has ended, whether it passed or not. Each indexer below
                    // throws KeyNotFoundException if the dictionary lacks that key, and the catch
                    // at the end of this block handles it.
                    Dictionary<string, object> performanceMetrics = driverUtil.GetPerformanceMetrics();
                    // Also stored on the helper, where each later tab overwrites it.
                    driverUtil.PerformanceMetrics = performanceMetrics;
                    // Record for the default tab. The WebsiteName and WidgetName text
                    // identifies which tab an entry belongs to.
                    var result = new
                    {
                        DateTime = DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 Configuration_CompanySettings > Settings Tab",
                        MethodName = url,
                        TestResult = hasPageLoaded,
                        Duration = Math.Round(timeTaken100.TotalSeconds, 2),
                        CompanyId = 17603,
                        LoadTime = performanceMetrics["LoadTime"],
                        TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                        TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_CompanySettings > Settings Tab"
                    };

                    pageTestResultLog.CreateLog(result);
                    // Added after the record is written, so the record keeps the tab's own result
                    // and allPassed keeps the overall one.
                    allPassed &= hasPageLoaded;

                    // Billing timing starts before its label wait, so Duration includes finding
                    // and clicking the tab as well as the idle wait.
                    DateTime startTime101 = DateTime.Now;
                    // Needs an exact match on the span text and on the whole class attribute of
                    // the enclosing div. A different class list on the div would leave the wait
                    // polling until its 60 seconds run out.
                    By Tab2 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Billing']");
                    var waitForTab2 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                    // Polls until the tab is present, displayed and enabled. A missing element
                    // returns false, so polling goes on. After 60 seconds the timeout exception
                    // goes to the catch at the end of this block, and no later tab is tried.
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

                    // The tab is looked up again for the click instead of reusing the element
                    // found during the wait.
                    _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Billing']")).Click();
                    try
                    {
                        // Starts right after the click and waits up to 30 seconds for jQuery to
                        // have no active requests. That result decides the tab's flag.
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

                        // The flag is set again for each tab and cleared when its wait times out,
                        // so a log entry's TestResult is that tab's own result.
                        Console.WriteLine("Page Ready");
                        hasPageLoaded = true;

                    }
                    catch (WebDriverTimeoutException)
                    {
                        Console.WriteLine("Element not found");
                        hasPageLoaded = false;
                    }

                    // Measured after the try, so a timed-out tab is logged with at least the
                    // 30-second wait in its Duration.
                    TimeSpan timeTaken101 = DateTime.Now - startTime101;
                    string timeTakenStr101 = string.Format("{0:0.00}", timeTaken101.TotalSeconds);

                    // Fresh figures for this tab instead of the first tab's dictionary.
                    Dictionary<string, object> performanceMetrics101 = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = performanceMetrics101;
                    var result101 = new
                    {
                        DateTime = DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 Configuration_CompanySettings > Billing Tab",
                        MethodName = url,
                        TestResult = hasPageLoaded,
                        Duration = Math.Round(timeTaken101.TotalSeconds, 2),
                        CompanyId = 17603,
                        LoadTime = performanceMetrics101["LoadTime"],
                        TotalTransferredKB = performanceMetrics101["TotalTransferredKB"],
                        TotalResourcesKB = performanceMetrics101["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_CompanySettings > Billing Tab"
                    };

                    pageTestResultLog.CreateLog(result101);
                    // A failed Billing tab keeps allPassed false for the rest of the run.
                    allPassed &= hasPageLoaded;



                    // Report Configuration follows the same order: start the timer, wait for the
                    // label, click, wait for idle, then log.
                    DateTime startTime102 = DateTime.Now;
                    By Tab3 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Report Configuration']");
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

                    // The idle wait below begins right after this click, so its 30 seconds count
                    // from here.
                    _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Report Configuration']")).Click();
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
                        // The success flag for Report Configuration. A timeout instead clears it
                        // in the catch below.
                        hasPageLoaded = true;

                    }
                    catch (WebDriverTimeoutException)
                    {
                        Console.WriteLine("Element not found");
                        hasPageLoaded = false;
                    }

                    // Duration covers this tab's label wait, click and idle wait.
                    TimeSpan timeTaken102 = DateTime.Now - startTime102;
                    string timeTakenStr102 = string.Format("{0:0.00}", timeTaken102.TotalSeconds);

                    Dictionary<string, object> performanceMetrics102 = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = performanceMetrics102;
                    var result102 = new
                    {
                        DateTime = DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 Configuration_CompanySettings > Report Configuration Tab",
                        MethodName = url,
                        TestResult = hasPageLoaded,
                        Duration = Math.Round(timeTaken102.TotalSeconds, 2),
                        CompanyId = 17603,
                        LoadTime = performanceMetrics102["LoadTime"],
                        TotalTransferredKB = performanceMetrics102["TotalTransferredKB"],
                        TotalResourcesKB = performanceMetrics102["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_CompanySettings > Report Configuration Tab"
                    };

                    pageTestResultLog.CreateLog(result102);
                    allPassed &= hasPageLoaded;

                    // The Email Server tab is fourth in the sequence and is reached only if no
                    // earlier step threw.
                    DateTime startTime103 = DateTime.Now;
                    By Tab4 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Email Server']");
                    var waitForTab4 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                    waitForTab4.Until(driver =>
                    {
                        try
                        {
                            IWebElement element = driver.FindElement(Tab4);
                            return element.Displayed && element.Enabled;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }
                    });

                    _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Email Server']")).Click();
                    try
                    {
                        var waitFeaturedExperience1 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));

                        waitFeaturedExperience1.Until(driver =>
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
                        hasPageLoaded = false;
                    }

                    // Example: 30.42 seconds elapsed after a timed-out idle wait gives Duration
                    // 30.42 with TestResult false.
                    TimeSpan timeTaken103 = DateTime.Now - startTime103;
                    string timeTakenStr103 = string.Format("{0:0.00}", timeTaken103.TotalSeconds);

                    Dictionary<string, object> performanceMetrics103 = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = performanceMetrics103;
                    var result103 = new
                    {
                        DateTime = DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 Configuration_CompanySettings > Email Server Tab",
                        MethodName = url,
                        TestResult = hasPageLoaded,
                        Duration = Math.Round(timeTaken103.TotalSeconds, 2),
                        CompanyId = 17603,
                        LoadTime = performanceMetrics103["LoadTime"],
                        TotalTransferredKB = performanceMetrics103["TotalTransferredKB"],
                        TotalResourcesKB = performanceMetrics103["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_CompanySettings > Email Server Tab"
                    };

                    pageTestResultLog.CreateLog(result103);
                    // After four tabs, allPassed is true only if each of them passed.
                    allPassed &= hasPageLoaded;

                    // Data is the last tab, and its timer likewise starts before the label wait.
                    DateTime startTime104 = DateTime.Now;
                    // The text match is exact, so this selects the label reading Data and not
                    // longer labels that merely contain it, such as Dataset.
                    By Tab5 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Data']");
                    var waitForTab5 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                    waitForTab5.Until(driver =>
                    {
                        try
                        {
                            IWebElement element = driver.FindElement(Tab5);
                            return element.Displayed && element.Enabled;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }
                    });

                    _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Data']")).Click();
                    try
                    {
                        var waitFeaturedExperience2 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));

                        waitFeaturedExperience2.Until(driver =>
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
                        hasPageLoaded = false;
                    }

                    // Covers the Data tab alone, because startTime104 is taken after the previous
                    // record was written.
                    TimeSpan timeTaken104 = DateTime.Now - startTime104;
                    string timeTakenStr104 = string.Format("{0:0.00}", timeTaken104.TotalSeconds);

                    Dictionary<string, object> performanceMetrics104 = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = performanceMetrics104;
                    var result104 = new
                    {
                        DateTime = DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 Configuration_CompanySettings > Data Tab",
                        MethodName = url,
                        TestResult = hasPageLoaded,
                        Duration = Math.Round(timeTaken104.TotalSeconds, 2),
                        CompanyId = 17603,
                        LoadTime = performanceMetrics104["LoadTime"],
                        TotalTransferredKB = performanceMetrics104["TotalTransferredKB"],
                        TotalResourcesKB = performanceMetrics104["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_CompanySettings > Data Tab"
                    };

                    // The last record of a run where nothing threw, making five records in total.
                    pageTestResultLog.CreateLog(result104);
                    // From here allPassed reflects all five tabs.
                    allPassed &= hasPageLoaded;
                }
                catch (Exception ex)
                {
                    // Prints the message and marks the run failed. Tabs handled before the failing
                    // step already have their records.
                    Console.WriteLine(ex.Message);
                    hasPageLoaded = false;
                }
                // True only when the last tab passed and allPassed is still true. Since allPassed
                // includes the last tab too, this equals every logged tab passing with no
                // exception. Example: results true, true, false, true, true give false.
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
        /// Closes the browser after each test whose setup succeeded, whatever the test's outcome.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
