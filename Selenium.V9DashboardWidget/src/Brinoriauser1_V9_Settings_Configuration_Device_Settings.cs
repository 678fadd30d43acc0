/*
 * Signs in to the V9 portal, opens one device's configuration page and works through its tabs,
 * logging one timed result for each step. CorrectLoginCredential fills in the sign-in form, waits
 * for the form to disappear and then calls DashBoardReady, which reuses the shared _webDriver
 * field. DashBoardReady times the first page, then handles five tabs in turn: it waits for the
 * tab, clicks it, waits for jQuery requests to finish and writes a log entry with browser
 * performance metrics. The result of each step is folded into allPassed, and the method ends the
 * test with Assert.Pass or Assert.Fail. SetUp and TearDown open and close the browser around each
 * test.
 */
using System;
using Selenium.Helper;
using NUnit.Framework;
using OpenQA.Selenium;
using Selenium.Controller;
using OpenQA.Selenium.Support.UI;
using NUnit.Framework.Internal;
using SeleniumExtras.WaitHelpers;
using OpenQA.Selenium.Interactions;
using System.Collections.Generic;
using System.Linq;

namespace Selenium.V9DashboardWidget
{
    /// <summary>
    /// Holds one result logger and one browser helper, which the sign-in test and its
    /// DashBoardReady step share through the _webDriver field.
    /// </summary>
    public class Brinoriauser1_V9_Settings_Configuration_Device_Settings
    {
        /// <summary>
        /// Receives one anonymous record per step through CreateLog; it is created once in the
        /// constructor and used by every step of DashBoardReady.
        /// </summary>
        Selenium.Controller.PageTestResultLog pageTestResultLog;

        public Brinoriauser1_V9_Settings_Configuration_Device_Settings()
        {//constructor
            pageTestResultLog = new PageTestResultLog();
        }//contructor

        /// <summary>
        /// Reassigned from the helper at the start of both CorrectLoginCredential and
        /// DashBoardReady, so each method drives whatever driver the helper returns for its
        /// address.
        /// </summary>
        IWebDriver _webDriver;
        /// <summary>
        /// Owns the browser: Init_Browser runs in SetUp and Close in TearDown, and the helper also
        /// supplies the driver and the performance metrics read after each step.
        /// </summary>
        Selenium.Helper.SeleniumBase driverUtil = new Selenium.Helper.SeleniumBase();

        [SetUp]
        public void start_Browser()
        {
            // Runs before each test method in this class.
            driverUtil.Init_Browser();

        }//End of Setup

        /// <summary>
        /// With Ignore, NUnit reports this test as ignored and does not run it, and DashBoardReady
        /// carries no [Test] attribute of its own.
        /// </summary>
        [Test,Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            // The title check and the sign-in form both run against this base address.
            string _versionHost = "https://v9.portal.example/v9/";

            _webDriver = driverUtil.getDriverAndSetUrl(_versionHost);
            _webDriver.Navigate().GoToUrl(_versionHost);

            // Checked before signing in, so a page whose title lacks V9 fails the test here and
            // nothing else runs.
            Assert.True(_webDriver.Title.Contains("V9"));

            // The ids username, password and kc-login must all be on the sign-in page; FindElement
            // throws NoSuchElementException if any is missing, which ends the test.
            _webDriver.FindElement(By.Id("username")).SendKeys("qa.user1@example.com");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            // Submit sends the form that contains the kc-login element.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Sign-in counts as finished when the document has fully loaded and no kc-login
            // element is left; FindElements returns an empty list instead of throwing, so the
            // condition just keeps polling for up to 60 seconds.
            bool isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            // Until returns once the condition holds and throws WebDriverTimeoutException on a
            // timeout, so that timeout ends the test before DashBoardReady is reached.
            if (isPageReady)
            {
                DashBoardReady();
            }



        }//End

        /// <summary>
        /// Opens the device info page and times it, then times five tabs one after another, logging
        /// each step and failing the test if any step failed or the tab sequence threw.
        /// </summary>
        public void DashBoardReady()
        {
            // The companySerial query value selects the device whose page is tested, and every log
            // entry from this method reports this same address.
            string _webUrl = "https://v9.portal.example/v9/Configuration/DeviceInfo?companySerial=15F010248960";

            System.Console.WriteLine(_webUrl);

            _webDriver = driverUtil.getDriverAndSetUrl(_webUrl);

            _webDriver.Navigate().GoToUrl(_webUrl);

            // Taken after GoToUrl returns, so the first step's Duration covers the jQuery waits
            // that follow but not the navigation call itself.
            DateTime beforeStartPageLoad = DateTime.Now;

            // Holds the result of the current step: false until the first page goes idle, then set
            // again by each tab.
            bool Status = false;
            // A running AND of every step's Status; it starts true, so it stays true only while
            // each step passes.
            bool allPassed = true;

            try
            {

                // jQuery.active counts jQuery Ajax requests still in flight, so this polls until
                // that count is zero, for up to 30 seconds; the page must define jQuery for the
                // script to return a value.
                bool isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string script = "return jQuery.active == 0";
                    bool isTrue = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                    try
                    {
                        return isTrue;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                if (isPageReady)
                {

                    try
                    {
                        // The same idle check is repeated so that requests started just after the
                        // first idle moment are also waited out before TestResult is set.
                        var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            bool isTrue = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return isTrue;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");
                        // Reached only when both idle waits finish in time; this value becomes the
                        // first log entry's TestResult.
                        Status = true;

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
                // A timeout here leaves TestResult false, but the finally block below still runs
                // all the tab steps.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Any exception in the tab sequence lands in the catch below. That includes a
                // tab that never appears, a failed click, or a metrics key that is missing.
                try
                {
                    // Elapsed time is taken before the metrics are read, so fetching the metrics
                    // does not count toward Duration.
                    TimeSpan afterCompletePageLoad = DateTime.Now - beforeStartPageLoad;
                    string pageLoadTime = string.Format("{0:0.00}", afterCompletePageLoad.TotalSeconds);

                    // The entry below reads LoadTime, TotalTransferredKB and TotalResourcesKB
                    // through the dictionary indexer, so each step needs all three keys.
                    Dictionary<string, object> PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                    // The latest metrics are also stored on the helper and replaced at every step.
                    driverUtil.PerformanceMetrics = PerformanceMetrics;

                    // Duration is rounded to two places: 3.456 seconds is logged as
                    // 3.46. WebsiteName and WidgetName carry the same label, and that label is what
                    // tells the steps apart in the log.
                    var data = new
                    {
                        DateTime = DateTime.Now,
                        Url = _webUrl,
                        WebsiteName = "V9 Configuration_DeviceSettings > Device Info Tab",
                        MethodName = _webUrl,
                        TestResult = Status,
                        Duration = Math.Round(afterCompletePageLoad.TotalSeconds, 2),
                        CompanyId = 19011,
                        LoadTime = PerformanceMetrics["LoadTime"],
                        TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"],
                        TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_DeviceSettings > Device Info Tab",
                    };

                    pageTestResultLog.CreateLog(data);
                    // Folds the first page's result into allPassed before Status is reused by the
                    // tab steps.
                    allPassed &= Status;

                    // Each tab's timer starts before waiting for the tab itself, so its Duration
                    // includes the wait for the tab, the click and the idle wait.
                    DateTime beforeStartLeftPageLoad = DateTime.Now;

                    // Matches a span whose text is exactly Action Log inside a div whose class
                    // attribute equals 'dx-item dx-tab' as a whole string; a div with any extra
                    // class does not match.
                    By TabR = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Action Log']");

                    //--------------Waiting-------------------------------
                    var waitRecord = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                    // A tab that is not shown and enabled within 60 seconds throws
                    // WebDriverTimeoutException. Only the outer catch handles it, so every
                    // later tab is skipped.
                    waitRecord.Until(driver =>
                    {
                        try
                        {
                            var element = driver.FindElement(TabR);
                            // Polling stops only when the tab is both visible and enabled; a
                            // missing element just means another poll.
                            return element.Displayed && element.Enabled;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }
                    });
                    // The tab is looked up again with the same XPath after the wait and then
                    // clicked; the log records this step as the right side bar Action Log tab.
                    IWebElement showActionLogTab = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Action Log']"));
                    showActionLogTab.Click();

                    //WAIT UNTIL PAGE IS READY DEVICEINFO > ACTION LOG
                    try
                    {
                        var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        // After the click, this waits up to 30 seconds for the tab's requests to
                        // finish. On a timeout TestResult turns false and the code carries on to
                        // the next tab.
                        wait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            bool isTrue = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return isTrue;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");
                        // TestResult is set per step and cleared by a step's own timeout, so each
                        // entry shows that step's result.
                        Status = true;

                    }
                    catch (WebDriverTimeoutException)
                    {
                        Console.WriteLine("Element not found");
                        Status = false;
                    }

                    TimeSpan afterCompletePageLoadLeft = DateTime.Now - beforeStartLeftPageLoad;
                    string pageLoadTimeLeft = string.Format("{0:0.00}", afterCompletePageLoadLeft.TotalSeconds);

                    Dictionary<string, object> PerformanceMetricsLeft = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = PerformanceMetricsLeft;

                    // Url and MethodName stay the device page opened at the start, because
                    // clicking tabs does not call GoToUrl.
                    var data2 = new
                    {
                        DateTime = DateTime.Now,
                        Url = _webUrl,
                        WebsiteName = "V9 Configuration_DeviceSettings > Right Side Bar Action Log Tab",
                        MethodName = _webUrl,
                        TestResult = Status,
                        Duration = Math.Round(afterCompletePageLoadLeft.TotalSeconds, 2),
                        CompanyId = 19011,
                        LoadTime = PerformanceMetricsLeft["LoadTime"],
                        TotalTransferredKB = PerformanceMetricsLeft["TotalTransferredKB"],
                        TotalResourcesKB = PerformanceMetricsLeft["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_DeviceSettings > Right Side Bar Action Log Tab",
                    };

                    pageTestResultLog.CreateLog(data2);
                    // Example: if this tab's idle wait timed out, allPassed becomes false here and
                    // stays false even when every later tab passes.
                    allPassed &= Status;




                    // The Settings tab follows the same pattern: up to 60 seconds for the tab, a
                    // click, up to 30 seconds for idle, then a log entry.
                    DateTime beforeStartPage2Load = DateTime.Now;

                    By Tab2 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Settings']");

                    //--------------Waiting-------------------------------
                    var wait2 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                    // A timeout here is not caught locally, so control jumps to the outer catch
                    // and the Bandwidth Limit, Data Integrity and Tickets & Activity Log steps
                    // never run.
                    wait2.Until(driver =>
                    {
                        try
                        {
                            var element = driver.FindElement(Tab2);
                            return element.Displayed && element.Enabled;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }
                    });
                    IWebElement ConfigurationTab = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Settings']"));
                    ConfigurationTab.Click();

                    try
                    {
                        var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            bool isTrue = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return isTrue;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");
                        Status = true;

                    }
                    catch (WebDriverTimeoutException)
                    {
                        Console.WriteLine("Element not found");
                        Status = false;
                    }

                    TimeSpan afterCompletePage2Load = DateTime.Now - beforeStartPage2Load;
                    string page2LoadTime = string.Format("{0:0.00}", afterCompletePage2Load.TotalSeconds);

                    Dictionary<string, object> data3Load = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = data3Load;

                    var data3 = new
                    {
                        DateTime = DateTime.Now,
                        Url = _webUrl,
                        WebsiteName = "V9 Configuration_DeviceSettings > Settings Tab",
                        MethodName = _webUrl,
                        TestResult = Status,
                        Duration = Math.Round(afterCompletePage2Load.TotalSeconds, 2),
                        CompanyId = 19011,
                        LoadTime = data3Load["LoadTime"],
                        TotalTransferredKB = data3Load["TotalTransferredKB"],
                        TotalResourcesKB = data3Load["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_DeviceSettings > Settings Tab",
                    };

                    pageTestResultLog.CreateLog(data3);
                    // At this point allPassed covers the first page and the first two tabs.
                    allPassed &= Status;




                    // The Bandwidth Limit tab is handled the same way as the tabs before it.
                    DateTime beforeStartPage3Load = DateTime.Now;

                    By Tab3 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Bandwidth Limit']");

                    //--------------Waiting-------------------------------
                    var wait3 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                    wait3.Until(driver =>
                    {
                        try
                        {
                            var element = driver.FindElement(Tab3);
                            return element.Displayed && element.Enabled;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }
                    });
                    IWebElement BandwidthLimitTab = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Bandwidth Limit']"));
                    BandwidthLimitTab.Click();

                    try
                    {
                        var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            bool isTrue = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return isTrue;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");
                        Status = true;

                    }
                    catch (WebDriverTimeoutException)
                    {
                        Console.WriteLine("Element not found");
                        Status = false;
                    }

                    TimeSpan afterCompletePage3Load = DateTime.Now - beforeStartPage3Load;
                    string page3LoadTime = string.Format("{0:0.00}", afterCompletePage3Load.TotalSeconds);

                    Dictionary<string, object> data4Load = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = data4Load;

                    var data4 = new
                    {
                        DateTime = DateTime.Now,
                        Url = _webUrl,
                        WebsiteName = "V9 Configuration_DeviceSettings > Bandwidth Limit Tab",
                        MethodName = _webUrl,
                        TestResult = Status,
                        Duration = Math.Round(afterCompletePage3Load.TotalSeconds, 2),
                        CompanyId = 19011,
                        LoadTime = data4Load["LoadTime"],
                        TotalTransferredKB = data4Load["TotalTransferredKB"],
                        TotalResourcesKB = data4Load["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_DeviceSettings > Bandwidth Limit Tab",
                    };

                    pageTestResultLog.CreateLog(data4);
                    allPassed &= Status;



                    // The Data Integrity tab goes through the same wait, click, idle wait and log
                    // steps.
                    DateTime beforeStartPage4Load = DateTime.Now;

                    By Tab4 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Data Integrity']");

                    //--------------Waiting-------------------------------
                    var wait4 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                    wait4.Until(driver =>
                    {
                        try
                        {
                            var element = driver.FindElement(Tab4);
                            return element.Displayed && element.Enabled;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }
                    });
                    IWebElement DataIntegrityLimitTab = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Data Integrity']"));
                    DataIntegrityLimitTab.Click();

                    try
                    {
                        var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            bool isTrue = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return isTrue;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");
                        Status = true;

                    }
                    catch (WebDriverTimeoutException)
                    {
                        Console.WriteLine("Element not found");
                        Status = false;
                    }

                    TimeSpan afterCompletePage4Load = DateTime.Now - beforeStartPage4Load;
                    string page4LoadTime = string.Format("{0:0.00}", afterCompletePage4Load.TotalSeconds);

                    Dictionary<string, object> data5Load = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = data5Load;

                    var data5 = new
                    {
                        DateTime = DateTime.Now,
                        Url = _webUrl,
                        WebsiteName = "V9 Configuration_DeviceSettings > Data Integrity Tab",
                        MethodName = _webUrl,
                        TestResult = Status,
                        Duration = Math.Round(afterCompletePage4Load.TotalSeconds, 2),
                        CompanyId = 19011,
                        LoadTime = data5Load["LoadTime"],
                        TotalTransferredKB = data5Load["TotalTransferredKB"],
                        TotalResourcesKB = data5Load["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_DeviceSettings > Data Integrity Tab",
                    };

                    pageTestResultLog.CreateLog(data5);
                    allPassed &= Status;


                    DateTime beforeStartPage5Load = DateTime.Now;

                    // The XPath text must match the tab label exactly, including the ampersand and
                    // the spaces around it.
                    By Tab5 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Tickets & Activity Log']");

                    //--------------Waiting-------------------------------
                    var wait5 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                    // If this last tab never appears, the timeout skips only this step's log
                    // entry, but the run still ends as failed through the outer catch.
                    wait5.Until(driver =>
                    {
                        try
                        {
                            var element = driver.FindElement(Tab5);
                            return element.Displayed && element.Enabled;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }
                    });
                    IWebElement DataTicketActivityTab = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Tickets & Activity Log']"));
                    DataTicketActivityTab.Click();

                    try
                    {
                        var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            bool isTrue = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return isTrue;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");
                        Status = true;

                    }
                    catch (WebDriverTimeoutException)
                    {
                        Console.WriteLine("Element not found");
                        Status = false;
                    }

                    TimeSpan afterCompletePage5Load = DateTime.Now - beforeStartPage5Load;
                    string page5LoadTime = string.Format("{0:0.00}", afterCompletePage5Load.TotalSeconds);

                    Dictionary<string, object> data6Load = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = data6Load;

                    // Unlike the other tab entries, this label has no trailing Tab word.
                    var data6 = new
                    {
                        DateTime = DateTime.Now,
                        Url = _webUrl,
                        WebsiteName = "V9 Configuration_DeviceSettings > Tickets & Activity Log",
                        MethodName = _webUrl,
                        TestResult = Status,
                        Duration = Math.Round(afterCompletePage5Load.TotalSeconds, 2),
                        CompanyId = 19011,
                        LoadTime = data6Load["LoadTime"],
                        TotalTransferredKB = data6Load["TotalTransferredKB"],
                        TotalResourcesKB = data6Load["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_DeviceSettings > Tickets & Activity Log",
                    };

                    pageTestResultLog.CreateLog(data6);
                    // Last step; allPassed now covers the first page and all five tabs.
                    allPassed &= Status;

                }
                catch (Exception ex)
                {
                    // The message is printed and the run ends as failed; steps that finished
                    // before the exception have already been logged.
                    Console.WriteLine(ex.Message);
                    Status = false;
                }
                // The final result is true only when the last Status and every earlier step were
                // true. Example: first page true, Settings tab timed out, later tabs true gives
                // allPassed false, so Status becomes false and the test fails.
                Status = Status && allPassed;
            }

            // Both calls throw NUnit's result exceptions, which end the calling test with that
            // outcome.
            if (Status)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }

        }//End of DashBoardReady

        /// <summary>
        /// Runs after each test, whether it passed, failed or threw, so the browser opened in SetUp
        /// gets closed.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }//End of TearDown
    }
}
