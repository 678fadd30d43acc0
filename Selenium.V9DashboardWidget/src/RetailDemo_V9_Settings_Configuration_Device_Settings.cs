/*
 * Drives a browser through the device configuration page and records how long each view takes to
 * settle. The test fills in the login form, waits until the login page is gone and the document is
 * complete, then calls DashBoardReady, which opens the device page and visits six views in a fixed
 * order: the default Device Info view, then five tab headers that it clicks one after another. For
 * each view it waits for jQuery to report no active requests, measures the elapsed time, reads
 * performance metrics from the shared SeleniumBase helper and writes one entry through
 * PageTestResultLog. The result flag holds the outcome of the latest wait, while allPassed folds
 * in every entry's outcome, and the two are combined before the final assertion. SetUp and
 * TearDown bracket each test with Init_Browser and Close on the same helper instance.
 */
using Selenium.Controller;
using static Selenium.Helper.SeleniumBase;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Net.Http;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using SeleniumExtras.WaitHelpers;
using Selenium.Helper;
using System.Web;

namespace Selenium.V9DashboardWidget
{
    /// <summary>
    /// Selenium test that signs in and then walks the device configuration tabs in a fixed order,
    /// writing one timing and metrics log entry per tab.
    /// </summary>
    public  class RetailDemo_V9_Settings_Configuration_Device_Settings
    {
        /// <summary>
        /// Created once in the constructor and reused for every entry, so all six entries of one
        /// run go through the same writer.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Replaced each time getDriverAndSetUrl is called, so it holds whichever driver the most
        /// recent call returned.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// One helper per fixture instance, shared by SetUp, the test, DashBoardReady and TearDown.
        /// Its PerformanceMetrics property is overwritten with the newest dictionary after each
        /// view.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        /// <summary>
        /// The constructor only builds the log writer. The browser is not started here but in the
        /// SetUp method.
        /// </summary>
        public RetailDemo_V9_Settings_Configuration_Device_Settings()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// NUnit runs this before each test, so every test gets a new browser from driverUtil.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            // The test and DashBoardReady later get their driver from this same helper through
            // getDriverAndSetUrl, so this call comes first in each test's run.
            driverUtil.Init_Browser();
        }
       
        /// <summary>
        /// NUnit reports this test as ignored without running its body, so the login and every tab
        /// step below run only once the Ignore attribute is removed.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            // DashBoardReady later opens a page on the same host and relies on the session that
            // this login creates, so the two addresses must point at the same site.
            string url = "https://v9.dashboard.example/v9/";
            // The driver is fetched with the login URL and then navigated again on the next
            // statement, so the page load is explicitly requested here.
            _webDriver = driverUtil.getDriverAndSetUrl(url);


            _webDriver.Navigate().GoToUrl(url);
            // Fails fast if the login page did not load, before any keys are sent into fields that
            // may not exist.
            Assert.True(_webDriver.Title.Contains("V9"));
            // The ids username, password and kc-login must match the login form. If any is
            // missing, FindElement throws NoSuchElementException and the test stops here before
            // any entry is logged.
            _webDriver.FindElement(By.Id("username")).SendKeys("demo.user@mail.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            // Submit sends the form that contains the kc-login element. The wait below then treats
            // that element's disappearance, together with a complete readyState, as the sign that
            // the login page has been left.
            _webDriver.FindElement(By.Id("kc-login")).Submit();


            // Waits up to 60 seconds for the post-login page to report readyState "complete".
            // Until throws on timeout rather than returning false, so the else path is never
            // reached.
            bool results = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d =>
                ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (results == true)
            {
                // DashBoardReady ends with Assert.Pass or Assert.Fail, both of which throw to end
                // the test, so nothing after this call runs.
                DashBoardReady();
            }


        }
        /// <summary>
        /// Opens the device page, then clicks through the Action Log, Settings, Bandwidth Limit,
        /// Data Integrity and Tickets &amp; Activity Log tabs. Each tab's timing starts before its
        /// tab is looked for, so the logged duration includes the wait for the tab to appear.
        /// </summary>
        public void DashBoardReady()
        {
            //--------Device Info------------//
            string url = "https://v9.dashboard.example/v9/Configuration/DeviceInfo?companySerial=15F010249411";
            // Prints the target address so the console output shows which page each run's entries
            // belong to.
            Console.WriteLine(url);
            // The returned driver replaces _webDriver, and the explicit navigation on the next
            // line requests the device page with the session from the login still in place.
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // The clock starts after GoToUrl returns, so the initial document load is not counted
            // in the duration for the first tab.
            DateTime start_time = DateTime.Now;


            // Starts false, so if the first jQuery wait times out, the Device Info entry is logged
            // with TestResult false.
            bool result = false;
            // Starts true and changes only through &=, so one false entry keeps it false for the
            // rest of the run. For example, the outcomes true, false, true, true, true, true leave
            // it false.
            bool allPassed = true;
            try
            {
                
                //Wait until all the api load finish

                bool pageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    // The script returns whether jQuery's count of active AJAX requests is zero,
                    // and the cast on the next line expects a boolean back.
                    string javascript = "return jQuery.active == 0";
                    // This result is a local of the lambda, separate from the method's result
                    // flag. Only the assignments outside the lambdas change the logged outcome.
                    bool result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(javascript);

                    try
                    {
                        return result;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }

                });
                // Until returns only true or throws, so this branch always runs when execution
                // reaches it.
                if (pageReady)
                {
                    try
                    {
                        // A second quiet check after the first one catches requests that start
                        // right after the first idle moment.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string javascript = "return jQuery.active == 0";
                            bool result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(javascript);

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
                        // Reached only when both idle checks succeed, which makes this the only
                        // path that marks Device Info as passed.
                        result = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        // A timeout on the second check leaves result false, so the Device Info
                        // entry is logged as failed while the tab steps still run.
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
                // Only the first wait's timeout lands here. result stays false, and the finally
                // block below still logs the entry and continues with the tabs.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Everything after the first log entry runs inside finally. It therefore runs even
                // when the first page timed out, and any failure in it is printed by the catch
                // below.
                try
                {


                    // A worked example: if the clock started at 10:00:00.000 and it is now
                    // 10:00:03.456, TotalSeconds is 3.456, and the Duration field below rounds it
                    // to 3.46.
                    TimeSpan elapsedTimeSpan = DateTime.Now - start_time;
                    string elapsedSecondsString = string.Format("{0:0.00}", elapsedTimeSpan.TotalSeconds);

                    // Metrics come from the browser's current state, so each tab's entry reflects
                    // everything loaded up to the time it is read, not only that tab.
                    Dictionary<string, object> metrics = driverUtil.GetPerformanceMetrics();

                    // Stores this view's dictionary on the helper. Each later view overwrites it,
                    // so the property ends up holding the last tab's metrics.
                    driverUtil.PerformanceMetrics = metrics;
                    // This anonymous object sets the fields of each log entry. Every tab reuses
                    // the same Url and MethodName, so tabs are told apart only by WebsiteName and
                    // WidgetName.
                    var resultValue = new
                    {
                        DateTime = DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 Configuration_DeviceSettings > Device Info Tab",
                        MethodName = url,
                        TestResult = result,
                        Duration = Math.Round(elapsedTimeSpan.TotalSeconds, 2),
                        CompanyId = 19425,
                        LoadTime = metrics["LoadTime"],
                        TotalTransferredKB = metrics["TotalTransferredKB"],
                        TotalResourcesKB = metrics["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_DeviceSettings > Device Info Tab",
                    };
                    // Each entry is written before the next tab begins, so an exception in a later
                    // tab leaves the entries already written in place.
                    pageTestResultLog.CreateLog(resultValue);
                    // Records this view's outcome before result is reused by the next tab.
                    allPassed &= result;
                    //---------------Right Side Action Log-----------------//
                    DateTime start_time_2 = DateTime.Now;
                    // DevExtreme tab headers are matched by their exact visible text, so renaming
                    // a tab in the UI breaks this locator.
                    By TabR = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Action Log']");
                    // Allows up to 60 seconds for the tab header to appear, twice the 30 seconds
                    // given to the AJAX wait that follows the click.
                    WebDriverWait wait2 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                    // Waits up to 60 seconds for the tab header to be shown and enabled before
                    // clicking it. NoSuchElementException is turned into false so polling goes on
                    // while the tabs are still rendering.
                    wait2.Until(driver =>
                    {
                        try
                        {
                            IWebElement focusElement = driver.FindElement(TabR);
                            return focusElement.Displayed && focusElement.Enabled;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }
                    });
                    // The element is looked up again rather than reusing the one found during the
                    // wait, which avoids holding a stale reference.
                    IWebElement findTabR = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Action Log']"));
                    // The timer for this tab is already running, so the time taken by the click
                    // itself counts toward this tab's duration.
                    findTabR.Click();
                    
                    try
                    {
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string javascript = "return jQuery.active == 0";
                            bool result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(javascript);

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
                        // result is shared across all tabs, so a later tab that loads can set it
                        // to true even after an earlier tab timed out.
                        result = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        Console.WriteLine("Element not found");
                        // Resets the shared flag so this entry shows the timeout, even if the
                        // previous view had passed.
                        result = false;
                    }
                    // The duration for this tab covers waiting for the tab, the click, and the
                    // wait for AJAX to go quiet.
                    TimeSpan elapsedTimeSpan_3 = DateTime.Now - start_time_2;
                    string elapsedSecondsString_3 = string.Format("{0:0.00}", elapsedTimeSpan_3.TotalSeconds);

                    // Read after this tab's AJAX wait, so the figures include whatever the click
                    // caused to load.
                    Dictionary<string, object> metrics_3 = driverUtil.GetPerformanceMetrics();

                    driverUtil.PerformanceMetrics = metrics_3;
                    var resultValue_3 = new
                    {
                        DateTime = DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 Configuration_DeviceSettings > Right Side Bar Action Log Tab",
                        MethodName = url,
                        TestResult = result,
                        Duration = Math.Round(elapsedTimeSpan_3.TotalSeconds, 2),
                        CompanyId = 19425,
                        LoadTime = metrics_3["LoadTime"],
                        TotalTransferredKB = metrics_3["TotalTransferredKB"],
                        TotalResourcesKB = metrics_3["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_DeviceSettings > Right Side Bar Action Log Tab",
                    };
                    // Logged under the Action Log label, with the same Url and MethodName as every
                    // other entry.
                    pageTestResultLog.CreateLog(resultValue_3);
                    // Records the Action Log outcome before result is reused by the Settings tab.
                    allPassed &= result;

                    //---------------Settings Tab-----------------//
                    DateTime start_time_4 = DateTime.Now;
                    // FindElement returns the first match in document order, so if several tab
                    // headers read Settings, the first one is clicked.
                    By Tab2 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Settings']");
                    WebDriverWait wait4 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                    wait4.Until(driver =>
                    {
                        try
                        {
                            IWebElement focusElement = driver.FindElement(Tab2);
                            return focusElement.Displayed && focusElement.Enabled;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }
                    });
                    IWebElement findTab2 = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Settings']"));
                    // The click comes only after the 60-second wait has seen the header as
                    // displayed and enabled.
                    findTab2.Click();
                    
                    try
                    {
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string javascript = "return jQuery.active == 0";
                            bool result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(javascript);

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
                        result = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        Console.WriteLine("Element not found");
                        // Logged as false for the Settings entry alone. allPassed keeps the
                        // failure after result is reused.
                        result = false;
                    }
                    TimeSpan elapsedTimeSpan_4 = DateTime.Now - start_time_4;
                    string elapsedSecondsString_4 = string.Format("{0:0.00}", elapsedTimeSpan_4.TotalSeconds);

                    Dictionary<string, object> metrics_4 = driverUtil.GetPerformanceMetrics();

                    // Overwrites the Action Log metrics stored on the helper.
                    driverUtil.PerformanceMetrics = metrics_4;
                    var resultValue_4 = new
                    {
                        DateTime = DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 Configuration_DeviceSettings > Settings Tab",
                        MethodName = url,
                        TestResult = result,
                        Duration = Math.Round(elapsedTimeSpan_4.TotalSeconds, 2),
                        CompanyId = 19425,
                        LoadTime = metrics_4["LoadTime"],
                        TotalTransferredKB = metrics_4["TotalTransferredKB"],
                        TotalResourcesKB = metrics_4["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_DeviceSettings > Settings Tab",
                    };
                    pageTestResultLog.CreateLog(resultValue_4);
                    // Records the Settings outcome before result is reused by the Bandwidth Limit
                    // tab.
                    allPassed &= result;

                    //-----------Bandwidth limit----------------//
                    DateTime start_time_6 = DateTime.Now;

                    // Same three-step pattern as the earlier tabs: wait for the header to be
                    // displayed and enabled, click it, then wait for jQuery to go idle.
                    By Tab3 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Bandwidth Limit']");
                    WebDriverWait wait6 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                    wait6.Until(driver =>
                    {
                        try
                        {
                            IWebElement focusElement = driver.FindElement(Tab3);
                            return focusElement.Displayed && focusElement.Enabled;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }
                    });

                    IWebElement findTab3 = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Bandwidth Limit']"));
                    findTab3.Click();
                    
                    try
                    {
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string javascript = "return jQuery.active == 0";
                            bool result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(javascript);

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
                        // Marks Bandwidth Limit as passed only if its own AJAX wait finished
                        // within 30 seconds.
                        result = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        Console.WriteLine("Element not found");
                        result = false;
                    }
                    TimeSpan elapsedTimeSpan_5 = DateTime.Now - start_time_6;
                    string elapsedSecondsString_5 = string.Format("{0:0.00}", elapsedTimeSpan_5.TotalSeconds);

                    Dictionary<string, object> metrics_5 = driverUtil.GetPerformanceMetrics();

                    driverUtil.PerformanceMetrics = metrics_5;
                    var resultValue_5 = new
                    {

                        DateTime = DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 Configuration_DeviceSettings > Bandwidth Limit Tab",
                        MethodName = url,
                        TestResult = result,
                        Duration = Math.Round(elapsedTimeSpan_5.TotalSeconds, 2),
                        CompanyId = 19425,
                        LoadTime = metrics_5["LoadTime"],
                        TotalTransferredKB = metrics_5["TotalTransferredKB"],
                        TotalResourcesKB = metrics_5["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_DeviceSettings > Bandwidth Limit Tab",
                    };
                    pageTestResultLog.CreateLog(resultValue_5);
                    // Records the Bandwidth Limit outcome before result is reused by the Data
                    // Integrity tab.
                    allPassed &= result;

                    //-----------Data Integrity----------------//

                    DateTime start_time_8 = DateTime.Now;

                    // The header must match the text Data Integrity exactly, including the space
                    // and capital letters.
                    By Tab4 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Data Integrity']");
                    WebDriverWait wait8 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                    wait8.Until(driver =>
                    {
                        try
                        {
                            IWebElement focusElement = driver.FindElement(Tab4);
                            return focusElement.Displayed && focusElement.Enabled;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }
                    });

                    IWebElement findTab4 = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Data Integrity']"));
                    findTab4.Click();

                    try
                    {
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string javascript = "return jQuery.active == 0";
                            bool result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(javascript);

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
                        // Marks Data Integrity as passed only if its own AJAX wait finished within
                        // 30 seconds.
                        result = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        Console.WriteLine("Element not found");
                        result = false;
                    }
                    TimeSpan elapsedTimeSpan_6 = DateTime.Now - start_time_8;
                    string elapsedSecondsString_6 = string.Format("{0:0.00}", elapsedTimeSpan_6.TotalSeconds);

                    Dictionary<string, object> metrics_6 = driverUtil.GetPerformanceMetrics();

                    driverUtil.PerformanceMetrics = metrics_6;
                    var resultValue_6 = new
                    {
                        DateTime = DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 Configuration_DeviceSettings > Data Integrity Tab",
                        MethodName = url,
                        TestResult = result,
                        Duration = Math.Round(elapsedTimeSpan_6.TotalSeconds, 2),
                        CompanyId = 19425,
                        LoadTime = metrics_6["LoadTime"],
                        TotalTransferredKB = metrics_6["TotalTransferredKB"],
                        TotalResourcesKB = metrics_6["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_DeviceSettings > Data Integrity Tab",
                    };
                    pageTestResultLog.CreateLog(resultValue_6);
                    // Records the Data Integrity outcome before result is reused by the last tab.
                    allPassed &= result;

                    //-----------Tickets & Activity Log----------------//
                    DateTime start_time_9ti = DateTime.Now;

                    // The ampersand is matched as the literal character in the rendered text.
                    // Unlike the other entries, the labels written below for this tab do not end
                    // in the word Tab.
                    By Tab5 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Tickets & Activity Log']");
                    WebDriverWait wait9ti = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                    wait9ti.Until(driver =>
                    {
                        try
                        {
                            IWebElement focusElement = driver.FindElement(Tab5);
                            return focusElement.Displayed && focusElement.Enabled;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }
                    });
                    IWebElement findTab5 = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Tickets & Activity Log']"));
                    findTab5.Click();

                    try
                    {
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string javascript = "return jQuery.active == 0";
                            bool result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(javascript);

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
                        result = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        Console.WriteLine("Element not found");
                        result = false;
                    }
                    TimeSpan elapsedTimeSpan9 = DateTime.Now - start_time_9ti;
                    string elapsedSecondsString9 = string.Format("{0:0.00}", elapsedTimeSpan9.TotalSeconds);

                    Dictionary<string, object> metrics9 = driverUtil.GetPerformanceMetrics();

                    driverUtil.PerformanceMetrics = metrics9;
                    var resultValue9 = new
                    {

                        DateTime = DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 Configuration_DeviceSettings > Tickets & Activity Log",
                        MethodName = url,
                        TestResult = result,
                        Duration = Math.Round(elapsedTimeSpan9.TotalSeconds, 2),
                        CompanyId = 19425,
                        LoadTime = metrics9["LoadTime"],
                        TotalTransferredKB = metrics9["TotalTransferredKB"],
                        TotalResourcesKB = metrics9["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_DeviceSettings > Tickets & Activity Log",
                    };
                    // The last entry of the run. The metrics written here reflect everything
                    // loaded since the device page was opened.
                    pageTestResultLog.CreateLog(resultValue9);
                    // After this line, allPassed is true only if all six entries were logged as
                    // passed.
                    allPassed &= result;

                }
                catch (Exception ex)
                {
                    // Any exception from the tab steps lands here: a header that never appears
                    // within 60 seconds, a missing metrics key or a failed click. The remaining
                    // tabs are skipped, and when the exception comes before that tab's CreateLog,
                    // no entry is written for that tab.
                    Console.WriteLine(ex.Message);
                    // Forces a failed result, so an exception in any tab fails the test even if
                    // the entries logged so far were true.
                    result = false;
                }
                // Combines the latest outcome with the running one. For example, if Device Info
                // failed and every tab then loaded, result is true but allPassed is false, so this
                // line yields false.
                result = result && allPassed;
            }
            // Assert.Pass and Assert.Fail both end the test by throwing, and NUnit then runs the
            // TearDown method.
            if (result == true)
            { Assert.Pass(); }             
            else Assert.Fail();
        }
        
        /// <summary>
        /// Runs after each test, including failed ones, so the browser is closed even when an
        /// assertion throws.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            // Closes the browser on the same helper that SetUp started, so each test begins and
            // ends with its own browser session.
            driverUtil.Close();
        }
    }
}
