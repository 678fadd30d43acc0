/*
 * Signs in through a login form, opens the company settings page and walks its five tabs in order
 * (Settings, Billing, Report Configuration, Email Server, Data), writing one timed result entry
 * per tab through PageTestResultLog. The SeleniumBase helper is created with each fixture
 * instance, started by SetUp and closed by TearDown. It also hands out the _webDriver that both
 * methods share. CorrectLoginCredential waits for a fully loaded page without the login button
 * before it calls DashBoardReady. Each tab's outcome is folded into allPassed, and the run passes
 * only if every logged tab and the initial page load passed.
 */
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using NUnit.Framework.Interfaces;
using NUnit.Framework;
using System;
using System.Collections.Generic;
using SeleniumExtras.WaitHelpers;
using OpenQA.Selenium.Interactions;
using Selenium.Helper;
using Selenium.Controller;

namespace Selenium.V9DashboardWidget
{
    public class RetailDemo_V9_Settings_Configuration_Company
    {
        /// <summary>
        /// There is one logger per fixture instance, and every tab step adds its own entry, so a
        /// walk that reaches the Data tab writes five entries.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Stays null until a test method assigns it from the helper; DashBoardReady reassigns it
        /// for the company settings URL before use.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// Because this is a field initializer, the helper exists before the constructor body runs.
        /// The same instance serves SetUp, both methods, the metric lookups and TearDown.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public RetailDemo_V9_Settings_Configuration_Company()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// Starts the browser before each test. If this throws, NUnit reports the test as an error
        /// without running its body.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// The Ignore attribute stops NUnit from running this test; it is listed as ignored in the
        /// results.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string URL = "https://v9.portal.example/";
            // Fetches the driver for the site root and then navigates there explicitly.
            _webDriver = driverUtil.getDriverAndSetUrl(URL);
            _webDriver.Navigate().GoToUrl(URL);
            // The title check comes before the field lookups, so an unexpected landing page fails
            // here first.
            Assert.True(_webDriver.Title.Contains("V9"));

            // None of the three lookups uses an explicit wait; they rely on the page already being
            // loaded when the title check passes.
            _webDriver.FindElement(By.Id("username")).SendKeys("retail.demo@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            // Submitting through the login button sends its enclosing form.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Waits up to 60 seconds for a complete document with no login button left. On a
            // timeout, Until throws WebDriverTimeoutException instead of returning false, so the
            // test ends with that exception.
            bool pageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
            .Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (pageReady)
            {
                DashBoardReady();
            }
        }
        /// <summary>
        /// Opens company settings and runs five timed, logged steps: the page's own settle wait,
        /// then four tab clicks. Each step's flag is ANDed into allPassed, and pageResult keeps the
        /// initial page outcome before the tab steps overwrite result. Example: the initial wait
        /// times out, so result is false, and Billing, Report Configuration, Email Server and Data
        /// all pass. result is true after Data, but allPassed and pageResult are false, so the
        /// method ends in Assert.Fail.
        /// </summary>
        public void DashBoardReady()
        {
            string URL2 = "https://v9.portal.example/v9/Configuration/CompanySettings";
            Console.WriteLine(URL2);
            _webDriver = driverUtil.getDriverAndSetUrl(URL2);
            _webDriver.Navigate().GoToUrl(URL2);

            // The Settings tab timer starts after navigation returns, so the initial page request
            // is not counted in its Duration.
            DateTime TimeStart = DateTime.Now;
            // result always holds the outcome of the current step. It starts false, so an early
            // timeout is logged as a failure.
            bool result = false;
            bool allPassed = true;
            try
            {
                // jQuery.active is jQuery's count of running requests, so this polls for up to 30
                // seconds until it reaches zero. A timeout here jumps to the outer catch without
                // touching result.
                bool pageReadyx1 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30))
                    .Until(driver =>
                    {
                        IJavaScriptExecutor javaScriptExecutor = (IJavaScriptExecutor)driver;
                        bool pageLoaded = (bool)javaScriptExecutor.ExecuteScript("return jQuery.active == 0");
                        try
                        {
                            return pageLoaded;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }
                    });

                if (pageReadyx1)
                {
                    try
                    {
                        // Repeats the settle check with a fresh 30 second budget. This is the only
                        // place that sets result for the Settings step.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            IJavaScriptExecutor javaScriptExecutor = (IJavaScriptExecutor)driver;
                            bool pageLoaded = (bool)javaScriptExecutor.ExecuteScript("return jQuery.active == 0");
                            try
                            {
                                return pageLoaded;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        // Each later tab sets result again, and a timeout there sets it back to
                        // false.
                        result = true;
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
                // This snapshot is taken before the tab steps reuse result, so the initial page
                // outcome survives to the final check.
                bool pageResult = result;
                // This runs in finally, so the tab walk still happens after an initial timeout.
                // The first entry then logs TestResult false.
                try
                {
                    // Calculate elapsed time
                    TimeSpan Time = DateTime.Now - TimeStart;
                    string formattedTime = String.Format("{0:0.00}", Time.TotalSeconds);

                    // Call GetPerformanceMetrics
                    Dictionary<string, object> metrics = driverUtil.GetPerformanceMetrics();
                    // The fetched metrics are stored on the helper as well, and each later step
                    // overwrites them.
                    driverUtil.PerformanceMetrics = metrics;
                    // Url and MethodName both hold the page URL, while WebsiteName and WidgetName
                    // hold the step label. Duration is rounded to two decimals, so 12.347 seconds
                    // is logged as 12.35. A metric key missing from the dictionary throws
                    // KeyNotFoundException, which sends control to the catch at the end of this
                    // block.
                    var log = new
                    {
                        DateTime = DateTime.Now,
                        Url = URL2,
                        WebsiteName = "V9 Configuration_CompanySettings > Settings Tab",
                        MethodName = URL2,
                        TestResult = result,
                        Duration = Math.Round(Time.TotalSeconds, 2),
                        CompanyId = 19425,
                        LoadTime = metrics["LoadTime"],
                        TotalTransferredKB = metrics["TotalTransferredKB"],
                        TotalResourcesKB = metrics["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_CompanySettings > Settings Tab"
                    };
                    pageTestResultLog.CreateLog(log);
                    // From here on result is overwritten by each tab, so allPassed is what
                    // remembers an earlier failure.
                    allPassed &= result;

                    // Each tab's timer starts before waiting for its header, so the header wait,
                    // the click and the jQuery settle all count toward its Duration.
                    DateTime TimeStart2 = DateTime.Now;
                    // The @class test compares the whole attribute value, so a tab div with any
                    // extra class is not matched. The span text is also compared exactly.
                    By Tab2 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Billing']");
                    WebDriverWait wait2 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                    // Waits up to 60 seconds for the Billing header to be displayed and enabled,
                    // treating a missing element as not ready yet. A timeout here is not handled
                    // locally but goes to the catch at the end, so Billing and every later tab get
                    // no log entry.
                    wait2.Until(driver =>
                    {
                        try
                        {
                            var elementToBeDisplayed = driver.FindElement(Tab2);
                            return elementToBeDisplayed.Displayed && elementToBeDisplayed.Enabled;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }
                    });

                    // The header is found again by the same XPath instead of reusing the waited
                    // element, then clicked to open the tab.
                    IWebElement Tab2b = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Billing']"));
                    Tab2b.Click();

                    try
                    {
                        // A settle timeout marks only this tab as failed, and the walk moves on to
                        // the next header.
                        WebDriverWait wait3 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait3.Until(driver =>
                        {
                            IJavaScriptExecutor javaScriptExecutor = (IJavaScriptExecutor)driver;
                            bool pageLoaded = (bool)javaScriptExecutor.ExecuteScript("return jQuery.active == 0");
                            try
                            {
                                return pageLoaded;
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

                    // Calculate elapsed time
                    TimeSpan Time2 = DateTime.Now - TimeStart2;
                    string formattedTime2 = String.Format("{0:0.00}", Time2.TotalSeconds);

                    // Call GetPerformanceMetrics
                    Dictionary<string, object> metrics2 = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = metrics2;
                    // This entry is written even when the settle wait timed out, with TestResult
                    // false.
                    var log2 = new
                    {
                        DateTime = DateTime.Now,
                        Url = URL2,
                        WebsiteName = "V9 Configuration_CompanySettings > Billing Tab",
                        MethodName = URL2,
                        TestResult = result,
                        Duration = Math.Round(Time2.TotalSeconds, 2),
                        CompanyId = 19425,
                        LoadTime = metrics2["LoadTime"],
                        TotalTransferredKB = metrics2["TotalTransferredKB"],
                        TotalResourcesKB = metrics2["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_CompanySettings > Billing Tab"
                    };
                    pageTestResultLog.CreateLog(log2);
                    allPassed &= result;


                    DateTime TimeStart3 = DateTime.Now;
                    // Report Configuration repeats the Billing pattern: header wait, fresh lookup
                    // and click, settle wait, then a log entry.
                    By Tab3 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Report Configuration']");
                    WebDriverWait wait4 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                    wait4.Until(driver =>
                    {
                        try
                        {
                            var elementToBeDisplayed = driver.FindElement(Tab3);
                            return elementToBeDisplayed.Displayed && elementToBeDisplayed.Enabled;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }
                    });

                    IWebElement Tab3b = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Report Configuration']"));
                    Tab3b.Click();

                    try
                    {
                        WebDriverWait wait5 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait5.Until(driver =>
                        {
                            IJavaScriptExecutor javaScriptExecutor = (IJavaScriptExecutor)driver;
                            bool pageLoaded = (bool)javaScriptExecutor.ExecuteScript("return jQuery.active == 0");
                            try
                            {
                                return pageLoaded;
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

                    // Calculate elapsed time
                    TimeSpan Time3 = DateTime.Now - TimeStart3;
                    string formattedTime3 = String.Format("{0:0.00}", Time3.TotalSeconds);

                    // Call GetPerformanceMetrics
                    Dictionary<string, object> metrics3 = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = metrics3;
                    var log3 = new
                    {
                        DateTime = DateTime.Now,
                        Url = URL2,
                        WebsiteName = "V9 Configuration_CompanySettings > Report Configuration Tab",
                        MethodName = URL2,
                        TestResult = result,
                        Duration = Math.Round(Time3.TotalSeconds, 2),
                        CompanyId = 19425,
                        LoadTime = metrics3["LoadTime"],
                        TotalTransferredKB = metrics3["TotalTransferredKB"],
                        TotalResourcesKB = metrics3["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_CompanySettings > Report Configuration Tab"
                    };
                    pageTestResultLog.CreateLog(log3);
                    allPassed &= result;


                    DateTime TimeStart4 = DateTime.Now;
                    // Email Server follows the same steps. A header timeout here would also leave
                    // the Data tab unvisited and unlogged.
                    By Tab4 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Email Server']");
                    WebDriverWait wait6 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                    wait6.Until(driver =>
                    {
                        try
                        {
                            var elementToBeDisplayed = driver.FindElement(Tab4);
                            return elementToBeDisplayed.Displayed && elementToBeDisplayed.Enabled;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }
                    });

                    IWebElement Tab4b = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Email Server']"));
                    Tab4b.Click();

                    try
                    {
                        WebDriverWait wait7 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait7.Until(driver =>
                        {
                            IJavaScriptExecutor javaScriptExecutor = (IJavaScriptExecutor)driver;
                            bool pageLoaded = (bool)javaScriptExecutor.ExecuteScript("return jQuery.active == 0");
                            try
                            {
                                return pageLoaded;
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

                    // Calculate elapsed time
                    TimeSpan Time4 = DateTime.Now - TimeStart4;
                    string formattedTime4 = String.Format("{0:0.00}", Time4.TotalSeconds);

                    // Call GetPerformanceMetrics
                    Dictionary<string, object> metrics4 = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = metrics4;
                    var log4 = new
                    {
                        DateTime = DateTime.Now,
                        Url = URL2,
                        WebsiteName = "V9 Configuration_CompanySettings > Email Server Tab",
                        MethodName = URL2,
                        TestResult = result,
                        Duration = Math.Round(Time4.TotalSeconds, 2),
                        CompanyId = 19425,
                        LoadTime = metrics4["LoadTime"],
                        TotalTransferredKB = metrics4["TotalTransferredKB"],
                        TotalResourcesKB = metrics4["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_CompanySettings > Email Server Tab"
                    };
                    pageTestResultLog.CreateLog(log4);
                    allPassed &= result;


                    DateTime TimeStart5 = DateTime.Now;
                    // The exact text match means a longer header that merely starts with Data is
                    // not selected.
                    By Tab5 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Data']");
                    WebDriverWait wait8 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                    wait8.Until(driver =>
                    {
                        try
                        {
                            var elementToBeDisplayed = driver.FindElement(Tab5);
                            return elementToBeDisplayed.Displayed && elementToBeDisplayed.Enabled;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }
                    });

                    IWebElement Tab5b = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Data']"));
                    Tab5b.Click();

                    try
                    {
                        // This is the last settle wait, and its outcome is the value result
                        // carries out of the tab walk.
                        WebDriverWait wait9 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait9.Until(driver =>
                        {
                            IJavaScriptExecutor javaScriptExecutor = (IJavaScriptExecutor)driver;
                            bool pageLoaded = (bool)javaScriptExecutor.ExecuteScript("return jQuery.active == 0");
                            try
                            {
                                return pageLoaded;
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

                    // Calculate elapsed time
                    TimeSpan Time5 = DateTime.Now - TimeStart5;
                    string formattedTime5 = String.Format("{0:0.00}", Time5.TotalSeconds);

                    // Call GetPerformanceMetrics
                    Dictionary<string, object> metrics5 = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = metrics5;
                    var log5 = new
                    {
                        DateTime = DateTime.Now,
                        Url = URL2,
                        WebsiteName = "V9 Configuration_CompanySettings > Data Tab",
                        MethodName = URL2,
                        TestResult = result,
                        Duration = Math.Round(Time5.TotalSeconds, 2),
                        CompanyId = 19425,
                        LoadTime = metrics5["LoadTime"],
                        TotalTransferredKB = metrics5["TotalTransferredKB"],
                        TotalResourcesKB = metrics5["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_CompanySettings > Data Tab"
                    };
                    pageTestResultLog.CreateLog(log5);
                    allPassed &= result;
                }
                catch (Exception ex)
                {
                    // Any exception from the tab walk ends it here with result false, for example
                    // a header timeout, a failed click or a missing metric key. Entries already
                    // written stay in the log.
                    Console.WriteLine(ex.Message);
                    result = false;
                }
                // Combines the last tab's outcome with every earlier logged step.
                result = result && allPassed;
                // Also requires the initial page load to have passed.
                result = result && pageResult;
            }
            if (result == true)
            {
                // Assert.Pass and Assert.Fail both throw NUnit's result exceptions, which is how
                // the outcome is reported.
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }
        /// <summary>
        /// Closes the browser after each test whose SetUp succeeded, whatever the test's outcome.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }

    }
}
