/*
 * Signs in through a login form, opens an area settings page and visits three of its tabs, timing
 * each step and writing one result log entry per step. SetUp starts the browser through the shared
 * SeleniumBase helper before each test, and TearDown closes it afterwards. CorrectLoginCredential
 * drives the login and, once its wait returns, hands control to DashBoardReady, which works on the
 * same _webDriver. Each step's pass flag is folded into allPassed, and the method reaches
 * Assert.Pass only when every logged step passed.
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
    public class RetailDemo_V9_Settings_Configuration_Area_Settings
    {
        /// <summary>
        /// Receives one entry per page or tab step through CreateLog. It is created in the
        /// constructor, so it lives as long as the fixture instance.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Stays null until a test method takes a driver from the helper; both methods assign it
        /// before using it.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// The same helper instance serves SetUp, both test methods and TearDown, and it also
        /// supplies the performance metrics for each log entry.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public RetailDemo_V9_Settings_Configuration_Area_Settings()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// NUnit runs this before each test in the fixture and pairs it with close_Browser
        /// afterwards.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// The Ignore attribute makes NUnit skip this test and report it as ignored.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string URL = "https://v9.portal.example/v9/";
            // The driver is fetched from the helper with the login URL and is then navigated there
            // explicitly.
            _webDriver = driverUtil.getDriverAndSetUrl(URL);
            _webDriver.Navigate().GoToUrl(URL);
            // The title is checked before any field lookup, so a wrong landing page fails here
            // rather than at FindElement.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("retail.demo@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            // Submit sends the form that contains the login button.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Waits up to 60 seconds for a fully loaded document with no login button left, which
            // marks that sign-in has moved past the form. Until either returns true or throws
            // WebDriverTimeoutException, so on a timeout the test ends with that exception and
            // DashBoardReady is not called.
            bool pageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
            .Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (pageReady)
            {
                DashBoardReady();
            }
        }
        /// <summary>
        /// Opens the area settings page and logs three steps in order: the initial load, then the
        /// Dataset and Operating Hours tabs, with one CreateLog call each. A step passes when
        /// jQuery reports no active requests within 30 seconds. The tab walk sits in finally, so it
        /// runs even when the initial wait times out. Example: Area Info passes, Dataset times out
        /// and Operating Hours passes, so allPassed = true &amp; false &amp; true = false. result
        /// then ends false and Assert.Fail is raised, even though the last tab passed.
        /// </summary>
        public void DashBoardReady()
        {
            // The AreaId and AreaName query values pick which area's settings are opened. They are
            // also written to every log entry as Url and MethodName.
            string URL2 = "https://v9.portal.example/v9/Configuration/AreaSettings?AreaId=16963&AreaName=UAT_SpaceSense%20Main%20Entrance";
            Console.WriteLine(URL2);
            _webDriver = driverUtil.getDriverAndSetUrl(URL2);
            _webDriver.Navigate().GoToUrl(URL2);

            // Area Info timing starts after navigation returns, so Duration covers only the
            // jQuery settle waits, not the initial page request.
            DateTime TimeStart = DateTime.Now;
            bool result = false;
            bool allPassed = true;
            try
            {
                // Polls for up to 30 seconds until jQuery's count of running requests reaches
                // zero. A timeout here goes to the outer catch and leaves result false for the
                // Area Info entry.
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
                        // A second settle wait with its own 30 second budget. result becomes true
                        // only after this wait finishes. Its timeout is handled here, so control
                        // still reaches finally with result false.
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
                try
                {
                    // Calculate elapsed time
                    TimeSpan Time = DateTime.Now - TimeStart;
                    string formattedTime = String.Format("{0:0.00}", Time.TotalSeconds);

                    // Call GetPerformanceMetrics
                    Dictionary<string, object> metrics = driverUtil.GetPerformanceMetrics();
                    // The fetched metrics are also stored on the helper, and each later step
                    // replaces them.
                    driverUtil.PerformanceMetrics = metrics;
                    // An anonymous object is handed to CreateLog, with WebsiteName and WidgetName
                    // carrying the same step label. Duration is rounded to two places, so 3.456
                    // seconds becomes 3.46. A missing metric key throws KeyNotFoundException,
                    // which the catch below turns into a failed run with the remaining tabs
                    // unlogged.
                    var log = new
                    {
                        DateTime = DateTime.Now,
                        Url = URL2,
                        WebsiteName = "V9 Configuration_AreaSettings > Area Info Tab",
                        MethodName = URL2,
                        TestResult = result,
                        Duration = Math.Round(Time.TotalSeconds, 2),
                        CompanyId = 19425,
                        LoadTime = metrics["LoadTime"],
                        TotalTransferredKB = metrics["TotalTransferredKB"],
                        TotalResourcesKB = metrics["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_AreaSettings > Area Info Tab"
                    };
                    pageTestResultLog.CreateLog(log);
                    // allPassed keeps any failure, because each later tab overwrites result.
                    allPassed &= result;

                    // Each tab's clock starts before waiting for its header, so its Duration
                    // covers the wait for the header, the click and the jQuery settle.
                    DateTime TimeStart2 = DateTime.Now;
                    // XPath @class= compares the whole attribute value, so the div must carry
                    // exactly those two classes. The span text must also match exactly.
                    By Tab2 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Dataset']");
                    WebDriverWait wait2 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                    // Polls for up to 60 seconds until the header is displayed and enabled; a
                    // missing element just returns false so polling continues. A timeout here is
                    // not handled locally but by the catch at the end, so this tab gets no log
                    // entry and later tabs are skipped.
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

                    // The header is looked up again by the same XPath instead of reusing the
                    // element from the wait, then clicked to switch tabs.
                    IWebElement Tab2b = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Dataset']"));
                    Tab2b.Click();

                    try
                    {
                        WebDriverWait wait3 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        // A timeout here sets result to false explicitly, because it may still be
                        // true from the previous step.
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
                    var log2 = new
                    {
                        DateTime = DateTime.Now,
                        Url = URL2,
                        WebsiteName = "V9 Configuration_AreaSettings > Dataset Tab",
                        MethodName = URL2,
                        TestResult = result,
                        Duration = Math.Round(Time2.TotalSeconds, 2),
                        CompanyId = 19425,
                        LoadTime = metrics2["LoadTime"],
                        TotalTransferredKB = metrics2["TotalTransferredKB"],
                        TotalResourcesKB = metrics2["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_AreaSettings > Dataset Tab"
                    };
                    pageTestResultLog.CreateLog(log2);
                    allPassed &= result;


                    DateTime TimeStart3 = DateTime.Now;
                    // Operating Hours repeats the Dataset pattern: header wait, fresh lookup and
                    // click, settle wait, then a log entry.
                    By Tab3 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Operating Hours']");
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

                    IWebElement Tab3b = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Operating Hours']"));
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
                        WebsiteName = "V9 Configuration_AreaSettings > Operating Hours Tab",
                        MethodName = URL2,
                        TestResult = result,
                        Duration = Math.Round(Time3.TotalSeconds, 2),
                        CompanyId = 19425,
                        LoadTime = metrics3["LoadTime"],
                        TotalTransferredKB = metrics3["TotalTransferredKB"],
                        TotalResourcesKB = metrics3["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_AreaSettings > Operating Hours Tab"
                    };
                    pageTestResultLog.CreateLog(log3);
                    allPassed &= result;

                }
                catch (Exception ex)
                {
                    // Any failure inside the tab walk ends here, such as a header wait timeout or
                    // a missing metric key. Entries already written stay logged.
                    Console.WriteLine(ex.Message);
                    result = false;
                }
                // At this point result holds only the last step's outcome, so it is combined with
                // allPassed to require every logged step.
                result = result && allPassed;
            }
            if (result == true)
            {
                // Assert.Pass and Assert.Fail both end the test by throwing NUnit's result
                // exceptions.
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }
        /// <summary>
        /// Runs after each test whose SetUp succeeded, whatever the outcome, so the browser is
        /// closed in every such case.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }

    }
}
