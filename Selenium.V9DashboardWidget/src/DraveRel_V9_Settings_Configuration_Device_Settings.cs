/*
 * Measures how a dashboard device info page and five of its side tabs load in NUnit Selenium
 * tests, writing one timing and metrics record per view. NUnit calls start_Browser before each
 * test and close_Browser after it, so the SeleniumBase helper holds a browser only for the length
 * of one test. CorrectLoginCredential submits the login form, waits for the form to disappear,
 * then calls DashBoardReady. DashBoardReady opens the page, waits for jQuery Ajax to go idle, logs
 * the main view, then clicks the tabs in a fixed order and logs each one. Every view's pass flag
 * is folded into allPassed, which decides the final pass or fail assertion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenQA.Selenium;
using Selenium;
using Selenium.Helper;
using NUnit.Framework;
using OpenQA.Selenium.Interactions;
using Selenium.Controller;
using SeleniumExtras.WaitHelpers;
using System.Web;
using OpenQA.Selenium.Support.UI;
using Newtonsoft.Json;

namespace Selenium.V9DashboardWidget
{
    /// <summary>
    /// NUnit fixture whose helper, driver handle and result logger are shared by the setup, test
    /// and teardown methods.
    /// </summary>
    public class DraveRel_V9_Settings_Configuration_Device_Settings
    {
        /// <summary>
        /// Built in the constructor; DashBoardReady passes it one anonymous record per measured
        /// view through CreateLog.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Stays null until CorrectLoginCredential or DashBoardReady assigns it from the helper,
        /// and each of those methods assigns it before first use.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// Used by every method: start_Browser initializes it, the test methods get the driver and
        /// performance metrics from it, and close_Browser closes it.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();
        public DraveRel_V9_Settings_Configuration_Device_Settings()
        {
             pageTestResultLog = new PageTestResultLog();
        }
        /// <summary>
        /// Runs before each test, so the helper has a browser before getDriverAndSetUrl is called.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// The Ignore attribute makes NUnit report this test as ignored instead of running it; in
        /// this class DashBoardReady is reached only through this method.
        /// </summary>
        [Test, Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string urlLogin = "https://v9.dashboard.example/v9/";
            // The driver comes from the helper first, and the login page is then loaded; if the
            // title lacks V9, the assertion ends the test before any field is filled.
            _webDriver = driverUtil.getDriverAndSetUrl(urlLogin);
            _webDriver.Navigate().GoToUrl(urlLogin);
            Assert.True(_webDriver.Title.Contains("V9"));
            // Fields are found by element id; calling Submit on the login button submits the form
            // that contains it.
            _webDriver.FindElement(By.Id("username")).SendKeys("qa.user@mail.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Polls for up to 60 s until the document has finished loading and no element with the
            // login button id is left, which shows the login page has been left. Until throws
            // WebDriverTimeoutException on timeout, so isTrue is true whenever the call returns.
            bool isTrue = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                           .Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);


            if (isTrue) { DashBoardReady(); }

        }

        /// <summary>
        /// Opens the device info page and measures six views in turn: the initial page, then the
        /// Action Log, Settings, Bandwidth Limit, Data Integrity and Tickets &amp; Activity Log
        /// tabs. Each view gets its own timer, pass flag and log record, and the method ends in
        /// Assert.Pass or Assert.Fail.
        /// </summary>
        public void DashBoardReady()
        {

            // The same url goes into Url and MethodName of every record below, including the
            // records for the tab views.
            string url = "https://v9.dashboard.example/v9/Configuration/DeviceInfo?companySerial=15F010222826";
            Console.WriteLine(url);
            // The driver is fetched again here, so this method does not depend on an earlier
            // method having assigned _webDriver.
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            //URLLoadTimeInSeconds
            DateTime stime = DateTime.Now;
            // Pass flag of the view being measured; it turns true only after that view's settle
            // wait succeeds.
            bool isTrue = false;
            // Collects every view's flag with &=, so a single failed view makes the final result
            // false.
            bool allPassed = true;

            try
            {
                // jQuery.active counts the page's outstanding jQuery Ajax requests, so the
                // condition holds when no request is in flight. Until keeps polling for up to 30 s
                // and returns only once the lambda yields true; on timeout it throws
                // WebDriverTimeoutException, which the outer catch handles, leaving isTrue false.
                bool areElementsVisible = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30))
                      .Until(driver =>
                      {
                          string script1 = "return jQuery.active == 0";
                          bool result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script1);
                          try
                          {
                              return result;

                          }
                          catch (NoSuchElementException)
                          {
                              return false;
                          }
                      });

                // A second, identical idle check follows; its success is what marks the initial
                // view as passed.
                if (areElementsVisible)
                {
                    try
                    {
                        // This wait has its own 30 s budget, separate from the first wait. Its
                        // timeout is caught right here, so the flag stays false and control still
                        // reaches the finally block.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));

                        wait.Until(driver =>
                        {
                            string script1 = "return jQuery.active == 0";
                            bool result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script1);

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
                        isTrue = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        // Handle the timeout exception (element not found)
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
                // Handle the timeout exception (element not found or a timeout occurred)
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // The tab walk sits inside finally, so it runs even when the initial page wait
                // timed out. A failure anywhere in it drops into the catch below.
                try
                {
                    // Elapsed wall-clock time, for example 3.456 s becomes "3.46" here and 3.46 in
                    // Duration. The string format follows the current culture's decimal separator.
                    TimeSpan tspanTemp = (DateTime.Now) - stime;
                    string pageTotalSeconds = String.Format("{0:0.00}", tspanTemp.TotalSeconds);
                    // Metrics are read after the waits and stored on the helper. The dictionary
                    // must hold LoadTime, TotalTransferredKB and TotalResourcesKB: a missing key
                    // makes the indexer throw KeyNotFoundException, which sends control to the
                    // catch below and skips every tab.
                    Dictionary<string, object> pageTestResult2 = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = pageTestResult2;
                    // TestResult reports isTrue at this moment, which is only true if the second
                    // settle wait succeeded.
                    var logData32 = new
                    {
                        DateTime = DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 Configuration_DeviceSettings > Device Info Tab",
                        MethodName = url,
                        TestResult = isTrue,
                        Duration = Math.Round(tspanTemp.TotalSeconds, 2),
                        CompanyId = 17603,
                        LoadTime = pageTestResult2["LoadTime"],
                        TotalTransferredKB = pageTestResult2["TotalTransferredKB"],
                        TotalResourcesKB = pageTestResult2["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_DeviceSettings > Device Info Tab"
                    };
                    // One record per view; WebsiteName and WidgetName carry the same label.
                    pageTestResultLog.CreateLog(logData32);
                    // Folds in the initial view's result before isTrue is reused for the tabs.
                    allPassed &= isTrue;

                    // Each tab's timer starts before waiting for the tab to appear, so its
                    // Duration includes the visibility wait, the click and the settle wait.
                    DateTime timeTemp = DateTime.Now;
                    isTrue = false;

                    // Finds a tab by the exact text of its label span inside a DevExtreme tab
                    // item. The @class test compares the whole attribute value, so an item whose
                    // class attribute holds anything besides exactly "dx-item dx-tab" does not
                    // match.
                    By TabR = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Action Log']");
                    WebDriverWait waitR = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));

                    // Waits up to 60 s for the label to exist and be displayed and enabled. A
                    // timeout throws WebDriverTimeoutException, which is not caught here: it
                    // reaches the outer catch, so this tab and every later tab get no log record
                    // and the test fails.
                    waitR.Until(driver =>
                    {
                        try
                        {
                            IWebElement button = driver.FindElement(TabR);
                            return button.Displayed && button.Enabled;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }
                    });

                    // The element is looked up again with the same XPath rather than taken from
                    // the wait, then clicked. The idle wait after the click checks that jQuery
                    // requests are finished before the tab counts as passed.
                    IWebElement Tab6Live = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Action Log']"));
                    Tab6Live.Click();
                    try
                    {
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));

                        wait.Until(driver =>
                        {
                            string script1 = "return jQuery.active == 0";
                            bool result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script1);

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
                        // isTrue is reset before each tab, so each tab's TestResult reflects its
                        // own settle wait.
                        isTrue = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        // Handle the timeout exception (element not found)
                        Console.WriteLine("Element not found");
                    }
                    // Elapsed time since timeTemp, rounded to two decimals in the record; for
                    // example, 1.234 s covering the visibility wait, the click and the settle wait
                    // is logged as 1.23.
                    TimeSpan tspanTemp2 = (DateTime.Now) - timeTemp;
                    pageTotalSeconds = String.Format("{0:0.00}", tspanTemp2.TotalSeconds);
                    // Metrics are fetched again after each tab, so each record holds the values
                    // read at that point rather than those from the initial page.
                    Dictionary<string, object> pageTestResult1 = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = pageTestResult1;
                    var logData5 = new
                    {
                        DateTime = DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 Configuration_DeviceSettings > Right Side Bar Action Log Tab",
                        MethodName = url,
                        TestResult = isTrue,
                        Duration = Math.Round(tspanTemp2.TotalSeconds, 2),
                        CompanyId = 17603,
                        LoadTime = pageTestResult1["LoadTime"],
                        TotalTransferredKB = pageTestResult1["TotalTransferredKB"],
                        TotalResourcesKB = pageTestResult1["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_DeviceSettings > Right Side Bar Action Log Tab"
                    };
                    pageTestResultLog.CreateLog(logData5);
                    // The tab's result joins allPassed. The same steps (reset, visibility wait,
                    // click, settle wait, log) then repeat for the next label.
                    allPassed &= isTrue;
                    DateTime timeTemp1 = DateTime.Now;
                    isTrue = false;

                    // Settings is the second tab measured; its block matches the Action Log block
                    // apart from the label and record names.
                    By Tab2 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Settings']");
                    WebDriverWait Wait2 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));

                    Wait2.Until(driver =>
                    {
                        try
                        {
                            IWebElement button = driver.FindElement(Tab2);
                            return button.Displayed && button.Enabled;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }
                    });

                    IWebElement Tab2Live = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Settings']"));
                    Tab2Live.Click();

                    try
                    {
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));

                        wait.Until(driver =>
                        {
                            string script1 = "return jQuery.active == 0";
                            bool result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script1);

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
                        isTrue = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        // Handle the timeout exception (element not found)
                        Console.WriteLine("Element not found");
                    }
                    TimeSpan tspanTemp3 = (DateTime.Now) - timeTemp1;
                    pageTotalSeconds = String.Format("{0:0.00}", tspanTemp3.TotalSeconds);
                    Dictionary<string, object> pageTestResult3 = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = pageTestResult3;
                    var logData6 = new
                    {
                        DateTime = DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 Configuration_DeviceSettings > Settings Tab",
                        MethodName = url,
                        TestResult = isTrue,
                        Duration = Math.Round(tspanTemp3.TotalSeconds, 2),
                        CompanyId = 17603,
                        LoadTime = pageTestResult3["LoadTime"],
                        TotalTransferredKB = pageTestResult3["TotalTransferredKB"],
                        TotalResourcesKB = pageTestResult3["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_DeviceSettings > Settings Tab"
                    };
                    pageTestResultLog.CreateLog(logData6);
                    allPassed &= isTrue;
                    DateTime timeTemp2 = DateTime.Now;
                    isTrue = false;

                    // Bandwidth Limit is the third tab measured, using the same steps.
                    By Tab3 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Bandwidth Limit']");
                    WebDriverWait Wait3 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));

                    Wait3.Until(driver =>
                    {
                        try
                        {
                            IWebElement button = driver.FindElement(Tab3);
                            return button.Displayed && button.Enabled;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }
                    });

                    IWebElement Tab3Live = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Bandwidth Limit']"));
                    Tab3Live.Click();

                    try
                    {
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));

                        wait.Until(driver =>
                        {
                            string script1 = "return jQuery.active == 0";
                            bool result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script1);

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
                        isTrue = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        // Handle the timeout exception (element not found)
                        Console.WriteLine("Element not found");
                    }
                    TimeSpan tspanTemp4 = (DateTime.Now) - timeTemp2;
                    pageTotalSeconds = String.Format("{0:0.00}", tspanTemp4.TotalSeconds);
                    Dictionary<string, object> pageTestResult4 = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = pageTestResult4;
                    var logData7 = new
                    {
                        DateTime = DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 Configuration_DeviceSettings > Bandwidth Limit Tab",
                        MethodName = url,
                        TestResult = isTrue,
                        Duration = Math.Round(tspanTemp4.TotalSeconds, 2),
                        CompanyId = 17603,
                        LoadTime = pageTestResult4["LoadTime"],
                        TotalTransferredKB = pageTestResult4["TotalTransferredKB"],
                        TotalResourcesKB = pageTestResult4["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_DeviceSettings > Bandwidth Limit Tab"
                    };
                    pageTestResultLog.CreateLog(logData7);
                    allPassed &= isTrue;

                    DateTime timeTemp3 = DateTime.Now;
                    isTrue = false;

                    // Data Integrity is the fourth tab measured, using the same steps.
                    By Tab4 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Data Integrity']");
                    WebDriverWait Wait4 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));

                    Wait4.Until(driver =>
                    {
                        try
                        {
                            IWebElement button = driver.FindElement(Tab4);
                            return button.Displayed && button.Enabled;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }
                    });

                    IWebElement Tab4Live = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Data Integrity']"));
                    Tab4Live.Click();

                    try
                    {
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));

                        wait.Until(driver =>
                        {
                            string script1 = "return jQuery.active == 0";
                            bool result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script1);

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
                        isTrue = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        // Handle the timeout exception (element not found)
                        Console.WriteLine("Element not found");
                    }
                    TimeSpan tspanTemp5 = (DateTime.Now) - timeTemp3;
                    pageTotalSeconds = String.Format("{0:0.00}", tspanTemp5.TotalSeconds);
                    Dictionary<string, object> pageTestResult5 = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = pageTestResult5;
                    var logData8 = new
                    {
                        DateTime = DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 Configuration_DeviceSettings > Data Integrity Tab",
                        MethodName = url,
                        TestResult = isTrue,
                        Duration = Math.Round(tspanTemp5.TotalSeconds, 2),
                        CompanyId = 17603,
                        LoadTime = pageTestResult5["LoadTime"],
                        TotalTransferredKB = pageTestResult5["TotalTransferredKB"],
                        TotalResourcesKB = pageTestResult5["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_DeviceSettings > Data Integrity Tab"
                    };
                    pageTestResultLog.CreateLog(logData8);
                    allPassed &= isTrue;

                    DateTime timeTemp4 = DateTime.Now;
                    isTrue = false;

                    // The label contains an ampersand; XPath text() compares against the text
                    // node's decoded content, so the literal & matches the displayed character.
                    By Tab5 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Tickets & Activity Log']");
                    WebDriverWait Wait5 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));

                    Wait5.Until(driver =>
                    {
                        try
                        {
                            IWebElement button = driver.FindElement(Tab5);
                            return button.Displayed && button.Enabled;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }
                    });

                    IWebElement Tab5Live = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Tickets & Activity Log']"));
                    Tab5Live.Click();
                    try
                    {
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));

                        wait.Until(driver =>
                        {
                            string script1 = "return jQuery.active == 0";
                            bool result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script1);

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
                        isTrue = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        // Handle the timeout exception (element not found)
                        Console.WriteLine("Element not found");
                    }
                    TimeSpan tspanTemp6 = (DateTime.Now) - timeTemp4;
                    pageTotalSeconds = String.Format("{0:0.00}", tspanTemp6.TotalSeconds);
                    Dictionary<string, object> pageTestResult6 = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = pageTestResult6;
                    var logData9 = new
                    {
                        DateTime = DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 Configuration_DeviceSettings > Tickets & Activity Log",
                        MethodName = url,
                        TestResult = isTrue,
                        Duration = Math.Round(tspanTemp6.TotalSeconds, 2),
                        CompanyId = 17603,
                        LoadTime = pageTestResult6["LoadTime"],
                        TotalTransferredKB = pageTestResult6["TotalTransferredKB"],
                        TotalResourcesKB = pageTestResult6["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_DeviceSettings > Tickets & Activity Log"
                    };
                    pageTestResultLog.CreateLog(logData9);
                    // After this last tab, isTrue holds this tab's result and allPassed holds the
                    // results of all six views.
                    allPassed &= isTrue;
                }
                catch (Exception ex)
                {
                    // Any exception in the tab walk, including a visibility timeout, a missing
                    // metrics key or a failed click, ends the walk early; the remaining tabs are
                    // neither clicked nor logged.
                    Console.WriteLine(ex.Message);
                    // Forces failure, so a walk that stopped partway cannot pass.
                    isTrue = false;
                }
                // After a full walk this equals allPassed, because isTrue is already one of the
                // values folded into it; after the catch it is false.
                isTrue = isTrue && allPassed;
            }
            // Assert.Pass and Assert.Fail both end the test by throwing NUnit result exceptions,
            // so nothing after this line runs.
            if (isTrue == true) { Assert.Pass(); } else { Assert.Fail(); }

        }


        /// <summary>
        /// Runs after each test, including one that ended in Assert.Fail, so the helper's browser
        /// is closed whatever the outcome.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }

    }
}
