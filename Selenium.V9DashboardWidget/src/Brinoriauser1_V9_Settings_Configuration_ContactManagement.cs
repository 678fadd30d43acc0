/*
 * Runs an NUnit browser test that signs in to the V9 portal, opens the contact management
 * configuration page and measures how long its Admin, Technical and Data tabs take to settle. A
 * SeleniumBase helper owns the browser: SetUp calls its Init_Browser, each step fetches the driver
 * from it, and TearDown closes it. After login, DashBoardReady waits until jQuery reports no
 * active requests and writes one timing and metrics record per tab through PageTestResultLog. The
 * three tab results are combined into one flag that decides whether the test passes or fails.
 */
using System;
using System.Linq;

using Selenium.Helper;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using NUnit.Framework;
using SeleniumExtras.WaitHelpers;
using Selenium.Controller;
using OpenQA.Selenium.Chrome;
using System.Net.Mail;
using System.Linq.Expressions;

namespace Selenium.V9DashboardWidget
{
    /// <summary>
    /// NUnit creates an instance and runs SetUp, each Test and TearDown on it, so the fields below
    /// carry state between those calls within a run.
    /// </summary>
    public class Brinoriauser1_V9_Settings_Configuration_ContactManagement
    {

        /// <summary>
        /// Created once in the constructor and reused for all three tab records written by
        /// DashBoardReady.
        /// </summary>
        private PageTestResultLog pageTestResultLog;

        /// <summary>
        /// Null until a test step asks driverUtil for a driver; both CorrectLoginCredential and
        /// DashBoardReady reassign it from getDriverAndSetUrl before use.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// SetUp calls Init_Browser on this helper and TearDown calls Close on it, so every test
        /// step between those two has to go through it.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();

        public Brinoriauser1_V9_Settings_Configuration_ContactManagement()
        {
            pageTestResultLog = new PageTestResultLog();
        }


        /// <summary>
        /// Runs before each test, so the helper has its browser before CorrectLoginCredential asks
        /// it for a driver.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            //Create a browser and get the web driver instance
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// Marked with Ignore, so NUnit reports this test as skipped and runs neither it nor the
        /// DashBoardReady steps it leads to.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            String domain = "https://v9.portal.example/v9/";

            _webDriver = driverUtil.getDriverAndSetUrl(domain);

            //Invoke the website
            _webDriver.Navigate().GoToUrl(domain);

            // Verify that the title contains our desired text
            Assert.True(_webDriver.Title.Contains("V9"));

            //Perform some actions
            var Email = _webDriver.FindElement(By.Id("username"));
            Email.SendKeys("testuser1@mail.example");

            var Password = _webDriver.FindElement(By.Id("password"));
            Password.SendKeys("<password>");

            // The wait below treats the disappearance of this button's id as the sign that the
            // login page has gone.
            var LoginButton = _webDriver.FindElement(By.Id("kc-login"));
            LoginButton.Submit();

            // Until returns only once the document reports complete and no element with the login
            // button id remains; if 60 seconds pass first it throws WebDriverTimeoutException,
            // which is not caught here and fails the test before the dashboard step.
            var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(
                    d => (bool)((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            // Until returns only a true result, so reaching this line means the login wait
            // succeeded.
            if (wait)
            {

                DashBoardReady();

            }
        }

        /// <summary>
        /// Not a test itself; it is called from CorrectLoginCredential after login and ends the
        /// test with Assert.Pass or Assert.Fail.
        /// </summary>
        public void DashBoardReady()
        {

            // This URL is also logged as both Url and MethodName for all three tabs.
            String domain = "https://v9.portal.example/v9/Configuration/ContactManagement";

            Console.WriteLine(domain);

            _webDriver = driverUtil.getDriverAndSetUrl(domain);

            //Invoke the website
            _webDriver.Navigate().GoToUrl(domain);

            // The clock starts after GoToUrl has returned, so Duration for the first tab
            // covers only the jQuery waits that follow, not the navigation itself.
            DateTime startTime = DateTime.Now;

            // pageReady is written into each record and finally decides Pass or Fail; allPassed
            // accumulates every tab's result, so one failing tab fails the test even if a later
            // tab succeeds.
            bool pageReady = false;
            bool allPassed = true;
            try
            {

                // Polls for up to 30 seconds until jQuery reports zero active requests; a timeout
                // jumps to the outer catch, so the Admin tab is logged as not ready.
                var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                var isPageReady = wait.Until(driver =>
                {
                    var script = "return jQuery.active == 0";
                    bool pageReady = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                    try
                    {
                        return pageReady;
                    }
                    catch (NoSuchElementException ignored)
                    {
                        return false;
                    }

                });
                // A second 30-second wait on the same condition must also succeed before the Admin
                // tab is marked ready.
                if (isPageReady)
                {

                    try
                    {

                        var pageLoadDetectionWait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        pageLoadDetectionWait.Until(driver =>
                        {
                            var script = "return jQuery.active == 0";
                            bool pageReady = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return pageReady;
                            }
                            catch (NoSuchElementException ignored)
                            {
                                return false;
                            }

                        });
                        Console.WriteLine("Page Ready");
                        pageReady = true;
                    }
                    catch (WebDriverTimeoutException e)
                    {
                        Console.WriteLine("Element not found");
                    }
                }
                else
                {
                    Console.WriteLine("Page Not Ready");
                }
            }
            catch (WebDriverTimeoutException e)
            {
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // The Admin record is written in finally, so it is logged even when the first
                // waits time out; the Technical and Data steps share this inner try, so an
                // exception there skips the remaining tabs.
                try
                {
                    TimeSpan Duration = DateTime.Now - startTime;

                    string formattedDuration = string.Format("{0:0.00}", Duration.TotalSeconds);

                    // Metrics are read after the waits and stored back on the helper; the record
                    // then reads LoadTime, TotalTransferredKB and TotalResourcesKB from them by
                    // key.
                    var PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = PerformanceMetrics;

                    // TestResult records pageReady as it stands at this point. Duration is rounded
                    // to two places, so 12.3456 seconds is logged as 12.35. CompanyId is the same
                    // constant for every tab.
                    var ResultObject = new
                    {
                        DateTime = DateTime.Now,
                        Url = domain,
                        WebsiteName = "V9 Configuration_ContactManagement > Admin Tab",
                        MethodName = domain,
                        TestResult = pageReady,
                        Duration = Math.Round(Duration.TotalSeconds, 2),
                        CompanyId = 19011,
                        LoadTime = PerformanceMetrics["LoadTime"],
                        TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"],
                        TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_ContactManagement > Admin Tab"

                    };

                    pageTestResultLog.CreateLog(ResultObject);
                    // Folding the result in here keeps allPassed false for a failed Admin tab even
                    // after pageReady is reset for the next tab.
                    allPassed &= pageReady;

                    // Timing for the Technical tab starts before waiting for the tab to appear, so
                    // its Duration includes that wait as well as the click and the AJAX
                    // settle.
                    DateTime newstartTime = DateTime.Now;


                    // The class test is an exact string match, so only an element whose class
                    // attribute is exactly dx-item dx-tab and that holds a span reading Technical
                    // is found.
                    By Tab2 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Technical']");

                    // Waits up to 60 seconds for the tab to be displayed and enabled, treating a
                    // missing element as not yet ready; a timeout is caught by the catch at the
                    // end of finally, so neither the Technical nor the Data record is written.
                    var wait1 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                    wait1.Until(driver =>
                    {
                        try
                        {

                            var element = driver.FindElement(Tab2);
                            return (element.Displayed && element.Enabled);
                        }
                        catch (NoSuchElementException ignored)
                        {
                            return false;
                        }

                    });

                    var V9ConfigurationLink = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Technical']"));
                    // The click starts the tab's loading, which the following jQuery wait
                    // measures.
                    V9ConfigurationLink.Click();

                    pageReady = false;
                    try
                    {

                        // Unlike the Admin wait, a timeout here is caught locally, so the
                        // Technical record is still logged with TestResult false and the run
                        // continues to the Data tab.
                        var wait2 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        var isPageReady2 = wait2.Until(driver =>
                        {
                            var script = "return jQuery.active == 0";
                            bool pageReady = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return pageReady;
                            }
                            catch (NoSuchElementException ignored)
                            {
                                return false;
                            }

                        });

                        Console.WriteLine("Page Ready");
                        // This sets the shared pageReady flag, which is cleared before this tab's
                        // wait, so the Technical record reports only this tab's result.
                        pageReady = true;
                    }
                    catch (WebDriverTimeoutException e)
                    {
                        Console.WriteLine("Element not found");
                    }

                    // Covers the tab visibility wait, the click and the request wait; for example
                    // 2.5 seconds waiting for the tab plus 4 seconds of requests logs 6.5.
                    TimeSpan Duration2 = DateTime.Now - newstartTime;

                    string formattedDuration2 = string.Format("{0:0.00}", Duration2.TotalSeconds);

                    var PerformanceMetrics2 = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = PerformanceMetrics2;

                    // Only WebsiteName, WidgetName, TestResult, Duration and the metric values
                    // differ from the Admin record.
                    var ResultObject2 = new
                    {
                        DateTime = DateTime.Now,
                        Url = domain,
                        WebsiteName = "V9 Configuration_ContactManagement > Technical Tab",
                        MethodName = domain,
                        TestResult = pageReady,
                        Duration = Math.Round(Duration2.TotalSeconds, 2),
                        CompanyId = 19011,
                        LoadTime = PerformanceMetrics2["LoadTime"],
                        TotalTransferredKB = PerformanceMetrics2["TotalTransferredKB"],
                        TotalResourcesKB = PerformanceMetrics2["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_ContactManagement > Technical Tab"

                    };

                    pageTestResultLog.CreateLog(ResultObject2);
                    // From here allPassed is true only if both the Admin and Technical tabs were
                    // ready.
                    allPassed &= pageReady;

                    // The Data timer starts before its visibility wait, so it is measured the same
                    // way as the Technical tab.
                    DateTime newstartTime2 = DateTime.Now;


                    // Same exact class match as the Technical tab, this time for the span reading
                    // Data.
                    By Tab3 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Data']");

                    var wait3 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                    wait3.Until(driver =>
                    {
                        try
                        {

                            var element = driver.FindElement(Tab3);
                            return (element.Displayed && element.Enabled);
                        }
                        catch (NoSuchElementException ignored)
                        {
                            return false;
                        }

                    });

                    var V9ConfigurationLink1 = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Data']"));
                    V9ConfigurationLink1.Click();

                    // Cleared so the Data record cannot inherit a true result from the Technical
                    // tab.
                    pageReady = false;
                    try
                    {

                        // A timeout is caught locally as for the Technical tab, so the Data record
                        // is still written, with TestResult false.
                        var wait4 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        var isPageReady3 = wait4.Until(driver =>
                        {
                            var script = "return jQuery.active == 0";
                            bool pageReady = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return pageReady;
                            }
                            catch (NoSuchElementException ignored)
                            {
                                return false;
                            }

                        });

                        Console.WriteLine("Page Ready");
                        pageReady = true;
                    }
                    catch (WebDriverTimeoutException e)
                    {
                        Console.WriteLine("Element not found");
                    }

                    TimeSpan Duration3 = DateTime.Now - newstartTime2;

                    string formattedDuration3 = string.Format("{0:0.00}", Duration3.TotalSeconds);

                    var PerformanceMetrics3 = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = PerformanceMetrics3;

                    var ResultObject3 = new
                    {
                        DateTime = DateTime.Now,
                        Url = domain,
                        WebsiteName = "V9 Configuration_ContactManagement > Data Tab",
                        MethodName = domain,
                        TestResult = pageReady,
                        Duration = Math.Round(Duration3.TotalSeconds, 2),
                        CompanyId = 19011,
                        LoadTime = PerformanceMetrics3["LoadTime"],
                        TotalTransferredKB = PerformanceMetrics3["TotalTransferredKB"],
                        TotalResourcesKB = PerformanceMetrics3["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_ContactManagement > Data Tab"

                    };

                    // Last record; after the next line allPassed reflects all three tabs.
                    pageTestResultLog.CreateLog(ResultObject3);
                    allPassed &= pageReady;


                }

                catch (Exception ex)
                {
                    // Any exception after the Admin record, such as a tab that never appears, is
                    // printed and forces a failing result, while records already logged stay
                    // logged.
                    Console.WriteLine(ex.Message);
                    pageReady = false;
                }
                // Combines the last flag with the running result: Admin false, Technical true and
                // Data true leave pageReady true but allPassed false, so the test fails.
                pageReady = pageReady && allPassed;

            }


            // A timeout before the Admin record also reaches here with pageReady false;
            // Assert.Pass and Assert.Fail both end the test by throwing NUnit's result exceptions.
            if (pageReady)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        /// <summary>
        /// Runs after each test that runs, including one ending in Assert.Fail, so the helper's
        /// browser is closed either way.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {

            driverUtil.Close();
        }


    }
}
