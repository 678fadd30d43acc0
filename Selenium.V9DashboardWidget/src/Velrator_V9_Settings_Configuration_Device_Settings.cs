/*
 * Measures how long the device configuration page and five of its tabs take to settle in a
 * browser. It logs one timed result with page metrics for each step and fails the test if any step
 * fails. NUnit runs start_Browser before the test and close_Browser after it, both through the
 * shared driverUtil. CorrectLoginCredential signs in, waits for the dashboard URL, then calls
 * DashBoardReady, which reloads _webDriver from driverUtil for the device page. DashBoardReady
 * loads the Device Info view and waits for jQuery requests to drain. It then clicks the tabs in a
 * fixed order, repeating a wait, measure and log pattern and folding each step's result into
 * allPassed before the final Assert.
 */
using Newtonsoft.Json;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Selenium;
using System;
using System.Collections.Generic;
using System.Linq;
using Selenium.Controller;
using Selenium.Helper;


namespace Selenium.V9DashboardWidget
{
    /// <summary>
    /// NUnit treats this class as a fixture because it has [SetUp], [Test] and [TearDown] methods,
    /// so its fields are shared by those three calls.
    /// </summary>
    public class Velrator_V9_Settings_Configuration_Device_Settings
    {
        /// <summary>
        /// Receives every log entry through CreateLog, one call per measured step; it is set once
        /// in the constructor and never replaced.
        /// </summary>
        PageTestResultLog pageTestResultLog;

        public Velrator_V9_Settings_Configuration_Device_Settings()
        {
            // For Local Testing
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// Set from driverUtil.getDriverAndSetUrl in both CorrectLoginCredential and
        /// DashBoardReady; every later lookup, wait, click and script call goes through it.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// Created with the fixture, so Init_Browser, getDriverAndSetUrl, GetPerformanceMetrics and
        /// Close all act on this one instance, which also holds the latest PerformanceMetrics.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        /// <summary>
        /// Runs before each test, so the browser exists before CorrectLoginCredential asks
        /// driverUtil for a driver.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// With [Ignore], NUnit reports this test as ignored and runs neither it nor
        /// DashBoardReady, which is reached from here.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {

            string url = "https://v9.fensatix.example/v9/";
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            // Wait for DOM to finish loading
            _webDriver.Navigate().GoToUrl(url);
            // If the title check fails, Assert.True throws and the test stops before any
            // credentials are typed.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("qa.user@fensatix.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            // Submit on the login button submits the form that contains it.
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Until returns only once the URL contains the dashboard path; after 60 seconds it
            // throws WebDriverTimeoutException, which nothing here catches, so the test errors and
            // DashBoardReady is never called.
            bool bl= new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => d.Url.Contains("/v9/dashboard/Viewer"));
            if (bl)
            {
                DashBoardReady();
            }

        }



        /// <summary>
        /// Not marked [Test], so NUnit does not run it directly; it expects the browser to be
        /// signed in by the login steps above, and it ends with Assert.Pass or Assert.Fail.
        /// </summary>
        public void DashBoardReady()
        {

            string url = "https://v9.fensatix.example/v9/Configuration/DeviceInfo?companySerial=15F010222826";
            Console.WriteLine(url);
            // Replaces _webDriver with the driver driverUtil returns for the device page; all the
            // tab steps below use this reference.
            _webDriver = driverUtil.getDriverAndSetUrl(url);

            // Wait for DOM to finish loading
            _webDriver.Navigate().GoToUrl(url);

            // Load Time
            DateTime startTime = DateTime.Now;
            // The pass/fail flag of the current step. The waits set it, and together with every
            // logged step's result it decides the Assert at the end.
            bool isLoaded = false;
            // Starts true and is ANDed with each logged step's result, so one failed step keeps it
            // false for the rest of the method.
            bool allPassed = true;
            // Timing starts only after GoToUrl has returned. Duration therefore measures the time
            // spent waiting for background requests, not the initial navigation.
            try
            {
                // Wait until no jQuery requests are pending
                bool bl = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    // jQuery.active is jQuery's count of AJAX requests still in flight, so the
                    // comparison is true only when none are pending.
                    var script = $"return jQuery.active == 0";
                    // The lambda's own isLoaded holds the poll's answer; the method's flag of the
                    // same name is not touched here.
                    bool isLoaded = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

                    try
                    {
                        return isLoaded;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });
                // Until hands back the condition's true result, so this branch is taken whenever
                // the wait returns rather than throws.
                if (bl)
                {
                    try
                    {
                        // Runs the same idle check again; if the requests are still idle, it
                        // returns on the first poll.
                        var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            var script = $"return jQuery.active == 0";
                            bool isLoaded = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

                            try
                            {
                                return isLoaded;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        // This is where the Device Info step is marked passed; both timeout paths
                        // below leave the flag at its initial false.
                        isLoaded = true;

                    }
                    catch (WebDriverTimeoutException)
                    {
                        // Only logs; isLoaded stays false, and the Device Info entry in the
                        // finally block records the failure.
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
                // A timeout of the first wait lands here, and the finally block still logs the
                // step and goes on to the tabs.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Everything in this try is caught by the catch(Exception) below. A missing tab, a
                // timed-out visibility wait or a missing metrics key ends the remaining steps and
                // turns the run into a failure instead of an error.
                try
                {
                    // DateTime.Now is local wall-clock time. A clock change during the run shifts
                    // the result; for example, a 3.2 s wait is logged as Duration 3.2.
                    TimeSpan elapsedTime = DateTime.Now - startTime;

                    // Format the elapsed time to display as seconds
                    string fr_time = $"{elapsedTime.TotalSeconds:0.00}";

                    //Calucate Size 
                    Dictionary<string, object> metrics = driverUtil.GetPerformanceMetrics();
                    // Overwrites driverUtil's stored metrics with this step's values; each later
                    // step does the same, so it holds the last tab's numbers at the end.
                    driverUtil.PerformanceMetrics = metrics;


                    // One anonymous object per step: Duration is elapsed seconds rounded to two
                    // places, and LoadTime and the two KB figures are read from the metrics
                    // dictionary by key, which throws if a key is absent.
                    var tempLogData = new
                    {
                        DateTime = DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 Configuration_DeviceSettings > Device Info Tab",
                        MethodName = url,
                        TestResult = isLoaded,
                        Duration = Math.Round(elapsedTime.TotalSeconds, 2),
                        CompanyId = 17048,
                        LoadTime = metrics["LoadTime"],
                        TotalTransferredKB = metrics["TotalTransferredKB"],
                        TotalResourcesKB = metrics["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_DeviceSettings > Device Info Tab",
                    };

                    pageTestResultLog.CreateLog(tempLogData);
                    // Carries the Device Info result into allPassed before isLoaded is reused for
                    // the tabs.
                    allPassed &= isLoaded;



                    // Each tab's timer starts before the tab is looked for, so the 60-second
                    // visibility wait counts toward that tab's Duration.
                    DateTime startTime_2 = DateTime.Now;

                    // Find the tab element to wait for it to be visible
                    By TabR = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Action Log']");
                    // Polls up to 60 seconds for the tab; on timeout it throws
                    // WebDriverTimeoutException, and the outer catch then skips this tab's log
                    // entry and every later tab.
                    var wait2 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                    wait2.Until(driver =>
                    {
                        try
                        {
                            // @class= in the XPath compares the whole class attribute, so a tab
                            // whose class list gains another class no longer matches and the wait
                            // keeps polling.
                            IWebElement element = driver.FindElement(TabR);


                            // Requires the tab to be both shown and enabled, so a rendered but
                            // disabled tab keeps the wait polling.
                            return element.Displayed && element.Enabled;
                        }
                        catch (NoSuchElementException)
                        {
                            // Returning false while the tab is not yet in the DOM lets the wait
                            // keep polling instead of stopping on the first miss.
                            return false;
                        }
                    });
                    // Looks the tab up again with the same XPath text as TabR; if one string is
                    // changed, the other must be changed with it.
                    IWebElement clickableElement = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Action Log']"));
                    // The click switches the view in place; the jQuery wait that follows measures
                    // the requests it starts.
                    clickableElement.Click();


                    //Page 2

                    try
                    {
                        // Waits up to 30 seconds for the requests started by the click to finish;
                        // a timeout is caught just below, not by the outer catch.
                        var wait_2 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait_2.Until(driver =>
                        {
                            var script = $"return jQuery.active == 0";
                            bool isLoaded = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

                            try
                            {
                                return isLoaded;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        // A timeout below sets isLoaded to false, so TestResult in this entry is
                        // this tab's own result.
                        isLoaded = true;

                    }
                    catch (WebDriverTimeoutException)
                    {
                        Console.WriteLine("Element not found");
                        // Resets the flag for this tab, so a pass carried over from the previous
                        // step cannot mark this one passed.
                        isLoaded = false;
                    }


                    // The interval runs from startTime_2, so it includes the visibility wait, the
                    // click and the jQuery wait.
                    TimeSpan elapsedTime2 = DateTime.Now - startTime_2;

                    // Format the elapsed time to display as seconds
                    string fr_time2 = $"{elapsedTime2.TotalSeconds:0.00}";

                    //Calucate Size 
                    Dictionary<string, object> metrics2 = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = metrics2;


                    // Url and MethodName still hold the Device Info address, because the tabs
                    // change the view without a new navigation.
                    var tempLogData2 = new
                    {
                        DateTime = DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 Configuration_DeviceSettings > Right Side Bar Action Log Tab",
                        MethodName = url,
                        TestResult = isLoaded,
                        Duration = Math.Round(elapsedTime2.TotalSeconds, 2),
                        CompanyId = 17048,
                        LoadTime = metrics2["LoadTime"],
                        TotalTransferredKB = metrics2["TotalTransferredKB"],
                        TotalResourcesKB = metrics2["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_DeviceSettings > Right Side Bar Action Log Tab",
                    };

                    pageTestResultLog.CreateLog(tempLogData2);
                    // For example, if Device Info passes and Action Log times out, allPassed
                    // becomes false here; later tabs may set isLoaded true again, but the final
                    // AND still fails the test.
                    allPassed &= isLoaded;

                    //Page2

                    DateTime startTime_3 = DateTime.Now;

                    // Find the tab element to wait for it to be visible
                    By Tab2 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Settings']");
                    // Settings is looked for only after the Action Log entry has been logged, so
                    // the tabs are measured one after another, never overlapping.
                    var wait3 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                    wait3.Until(driver =>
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
                    IWebElement clickableElement2 = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Settings']"));
                    clickableElement2.Click();


                    //Page 3

                    try
                    {
                        // Same 30-second idle check as the other tabs; the catch below sets this
                        // tab's own result.
                        var wait_3 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait_3.Until(driver =>
                        {
                            var script = $"return jQuery.active == 0";
                            bool isLoaded = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

                            try
                            {
                                return isLoaded;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        isLoaded = true;

                    }
                    catch (WebDriverTimeoutException)
                    {
                        Console.WriteLine("Element not found");
                        isLoaded = false;
                    }

                    //Log
                    TimeSpan elapsedTime3 = DateTime.Now - startTime_3;

                    // Format the elapsed time to display as seconds
                    string fr_time3 = $"{elapsedTime3.TotalSeconds:0.00}";

                    //Calucate Size 
                    Dictionary<string, object> metrics3 = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = metrics3;


                    // Logged under the Settings names; Url and MethodName are the same device page
                    // address as for every other entry.
                    var tempLogData3 = new
                    {
                        DateTime = DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 Configuration_DeviceSettings > Settings Tab",
                        MethodName = url,
                        TestResult = isLoaded,
                        Duration = Math.Round(elapsedTime3.TotalSeconds, 2),
                        CompanyId = 17048,
                        LoadTime = metrics3["LoadTime"],
                        TotalTransferredKB = metrics3["TotalTransferredKB"],
                        TotalResourcesKB = metrics3["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_DeviceSettings > Settings Tab",
                    };

                    pageTestResultLog.CreateLog(tempLogData3);
                    allPassed &= isLoaded;

                    //Page3

                    DateTime startTime_4 = DateTime.Now;

                    // Find the tab element to wait for it to be visible
                    By Tab3 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Bandwidth Limit']");
                    // Bandwidth Limit follows the same pattern: up to 60 seconds to appear, then a
                    // click and a 30-second idle wait.
                    var wait4 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                    wait4.Until(driver =>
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
                    IWebElement clickableElement3 = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Bandwidth Limit']"));
                    clickableElement3.Click();


                    //Page 4

                    try
                    {
                        var wait_4 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait_4.Until(driver =>
                        {
                            var script = $"return jQuery.active == 0";
                            bool isLoaded = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

                            try
                            {
                                return isLoaded;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        isLoaded = true;

                    }
                    catch (WebDriverTimeoutException)
                    {
                        Console.WriteLine("Element not found");
                        isLoaded = false;
                    }

                    //Log
                    TimeSpan elapsedTime4 = DateTime.Now - startTime_4;

                    // Format the elapsed time to display as seconds
                    string fr_time4 = $"{elapsedTime4.TotalSeconds:0.00}";

                    //Calucate Size 
                    Dictionary<string, object> metrics4 = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = metrics4;


                    // Each entry reads a fresh metrics dictionary, so its sizes reflect the page
                    // after this tab's requests, not only this tab's own requests.
                    var tempLogData4 = new
                    {
                        DateTime = DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 Configuration_DeviceSettings > Bandwidth Limit Tab",
                        MethodName = url,
                        TestResult = isLoaded,
                        Duration = Math.Round(elapsedTime4.TotalSeconds, 2),
                        CompanyId = 17048,
                        LoadTime = metrics4["LoadTime"],
                        TotalTransferredKB = metrics4["TotalTransferredKB"],
                        TotalResourcesKB = metrics4["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_DeviceSettings > Bandwidth Limit Tab",
                    };

                    pageTestResultLog.CreateLog(tempLogData4);
                    allPassed &= isLoaded;

                    //Page4

                    DateTime startTime_5 = DateTime.Now;

                    // Find the tab element to wait for it to be visible
                    By Tab4 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Data Integrity']");
                    // Data Integrity is the fifth step; a timeout here still leaves the first four
                    // entries logged.
                    var wait5 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                    wait5.Until(driver =>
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
                    IWebElement clickableElement4 = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Data Integrity']"));
                    clickableElement4.Click();


                    //Page 5

                    try
                    {
                        var wait_5 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait_5.Until(driver =>
                        {
                            var script = $"return jQuery.active == 0";
                            bool isLoaded = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

                            try
                            {
                                return isLoaded;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        isLoaded = true;

                    }
                    catch (WebDriverTimeoutException)
                    {
                        Console.WriteLine("Element not found");
                        isLoaded = false;
                    }

                    //Log
                    TimeSpan elapsedTime5 = DateTime.Now - startTime_5;

                    // Format the elapsed time to display as seconds
                    string fr_time5 = $"{elapsedTime5.TotalSeconds:0.00}";

                    //Calucate Size 
                    Dictionary<string, object> metrics5 = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = metrics5;


                    var tempLogData5 = new
                    {
                        DateTime = DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 Configuration_DeviceSettings > Data Integrity Tab",
                        MethodName = url,
                        TestResult = isLoaded,
                        Duration = Math.Round(elapsedTime5.TotalSeconds, 2),
                        CompanyId = 17048,
                        LoadTime = metrics5["LoadTime"],
                        TotalTransferredKB = metrics5["TotalTransferredKB"],
                        TotalResourcesKB = metrics5["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_DeviceSettings > Data Integrity Tab",
                    };

                    // CreateLog runs before allPassed is updated, so the entry is written even
                    // when this tab is the one that fails the run.
                    pageTestResultLog.CreateLog(tempLogData5);
                    allPassed &= isLoaded;

                    //Page5

                    DateTime startTime_6 = DateTime.Now;

                    // Find the tab element to wait for it to be visible
                    By Tab5 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Tickets & Activity Log']");
                    // The text() match must equal the whole label, ampersand included, for the tab
                    // to be found.
                    var wait6 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                    wait6.Until(driver =>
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
                    IWebElement clickableElement5 = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Tickets & Activity Log']"));
                    clickableElement5.Click();


                    //Page 6

                    try
                    {
                        var wait_6 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait_6.Until(driver =>
                        {
                            var script = $"return jQuery.active == 0";
                            bool isLoaded = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

                            try
                            {
                                return isLoaded;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        isLoaded = true;

                    }
                    catch (WebDriverTimeoutException)
                    {
                        Console.WriteLine("Element not found");
                        isLoaded = false;
                    }

                    //Log
                    TimeSpan elapsedTime6 = DateTime.Now - startTime_6;

                    // Format the elapsed time to display as seconds
                    string fr_time6 = $"{elapsedTime6.TotalSeconds:0.00}";

                    //Calucate Size 
                    Dictionary<string, object> metrics6 = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = metrics6;


                    // The names in this entry have no trailing Tab, unlike the other entries, so
                    // anything matching on those strings sees them as written here.
                    var tempLogData6 = new
                    {
                        DateTime = DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 Configuration_DeviceSettings > Tickets & Activity Log",
                        MethodName = url,
                        TestResult = isLoaded,
                        Duration = Math.Round(elapsedTime6.TotalSeconds, 2),
                        CompanyId = 17048,
                        LoadTime = metrics6["LoadTime"],
                        TotalTransferredKB = metrics6["TotalTransferredKB"],
                        TotalResourcesKB = metrics6["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_DeviceSettings > Tickets & Activity Log",
                    };

                    pageTestResultLog.CreateLog(tempLogData6);
                    // This is the last step, so allPassed now holds the combined result of all six
                    // entries.
                    allPassed &= isLoaded;

                }
                catch (Exception ex)
                {
                    // Any failure from the tab steps lands here. The steps after the failing one
                    // are neither logged nor added to allPassed, and only the message is printed.
                    Console.WriteLine(ex.Message);
                    // Forces a failure even if allPassed is still true, because the step that
                    // threw was never ANDed in.
                    isLoaded = false;
                }
                // Combines the last step's flag with every earlier one; for example, true && false
                // gives false when any earlier entry failed.
                isLoaded = isLoaded && allPassed;
            }
            // The Assert runs only when the outer try ended normally or through a caught timeout;
            // any other exception from the waits propagates after the finally block and skips it.
            if (isLoaded)
            {
                // Assert.Pass throws NUnit's success exception, so the test ends here as passed.
                Assert.Pass();
            }
            else
            {
                // Fails with no message; the console lines and log entries show which step failed.
                Assert.Fail();

            }
        }




        /// <summary>
        /// Runs after the test whether it passed, failed or threw, so the browser from
        /// start_Browser is closed each time.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
