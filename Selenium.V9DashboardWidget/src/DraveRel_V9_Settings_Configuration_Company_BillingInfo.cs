/*
 * Signs in through a login form, then times a billing page in the browser and logs a performance
 * record for each of two tabs. NUnit runs start_Browser before each test and close_Browser after
 * it. The one test is marked ignored; it signs in and, once the login form is gone, calls
 * DashBoardReady. DashBoardReady opens the page and waits for jQuery's pending request count to
 * reach zero, logs the first tab, then clicks the Settings tab, waits again and logs a second
 * record. One success flag, set by the waits and cleared by failures, decides at the end whether
 * the test passes or fails.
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
    /// One instance holds the driver and the helper that every method here shares: the helper
    /// starts the browser in setup, returns the driver, reads metrics and closes the browser in
    /// teardown.
    /// </summary>
    public class DraveRel_V9_Settings_Configuration_Company_BillingInfo
    {
        /// <summary>
        /// Receives each tab's record through CreateLog; it is set in the constructor, so it exists
        /// before any test method runs.
        /// </summary>
        PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Assigned from getDriverAndSetUrl before each use, both in the sign-in test and in
        /// DashBoardReady.
        /// </summary>
        private IWebDriver _webDriver;
        private SeleniumBase driverUtil = new SeleniumBase();

        //<summary>
        //Constructor
        //<summary>
        public DraveRel_V9_Settings_Configuration_Company_BillingInfo()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        //<summary>
        //1.start browser
        //<summary>
        [SetUp]
        public void start_Browser()
        {
            // Runs before each test, so the browser exists before the test asks the helper for a
            // driver.
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// The Ignore attribute makes NUnit skip this test, so DashBoardReady runs only when it is
        /// called.
        /// </summary>
        [Test, Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string url_login = "https://v9.portal.example/";
            _webDriver = driverUtil.getDriverAndSetUrl(url_login);
            _webDriver.Navigate().GoToUrl(url_login);
            // Stops the test here if the title lacks V9, before any credentials are typed.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("qa.tester@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("PASSWORD_PLACEHOLDER");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Polls for up to 60 seconds until the document reports complete and the login button
            // is gone; FindElements gives a count of zero instead of throwing when the button is
            // absent. On timeout, Until throws WebDriverTimeoutException, which this method does
            // not catch, so the test errors out.
            bool result = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (result)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// This is not a test itself; it is called from CorrectLoginCredential once the sign-in has
        /// finished.
        /// </summary>
        public void DashBoardReady()
        {
            // Both logged records carry these values through FullUrl, in Url and in MethodName.
            string querystring = "?financialEntityName=Northgate%20Plaza%20(Default)&companyBillingId=8a20b81a-f576-4753-bb18-c56d547adf50";
            string FullUrl = "https://v9.portal.example/v9/Configuration/BillingInfo" + querystring;
            Console.WriteLine(FullUrl);

            _webDriver = driverUtil.getDriverAndSetUrl(FullUrl);
            _webDriver.Navigate().GoToUrl(FullUrl);

            // The clock starts after GoToUrl returns, so the first tab's Duration covers only the
            // waits, not the navigation. Example: waits taking 3.456 s are logged as 3.46.
            var start_time_load = DateTime.Now;
            var _IsSuccess = false;

            // The script reads the page's jQuery.active counter, so it needs a jQuery global on
            // the page; zero means no jQuery AJAX request is pending.
            try
            {
                //Wait for jQuey Load
                bool isJQueryLoaded = (
                    new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30))
                        .Until(driver =>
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
                        }
                        )
                    );
                // The wait below checks the same counter again, so _IsSuccess becomes true only
                // after both checks see zero pending requests.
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
                        // This is the only place the first tab is marked successful; each timeout
                        // leaves the flag false.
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
            catch(WebDriverTimeoutException)
            {
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // The finally block runs whether or not the waits timed out, so the first record
                // is written even after a failed load, with TestResult false.
                try
                {
                    TimeSpan duration_time_load = DateTime.Now - start_time_load;
                    string runtime_load = String.Format("{0:0.00}", duration_time_load.TotalSeconds);

                    // The three keys read below must be in the returned dictionary. A missing key
                    // throws KeyNotFoundException, which the catch further down prints.
                    Dictionary<string, object> PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = PerformanceMetrics;
                    // The anonymous object's property names form the log record. WebsiteName and
                    // WidgetName carry the same tab label.
                    var paramerter_load = new
                    {
                        DateTime = DateTime.Now,
                        Url = FullUrl,
                        WebsiteName = "V9 Configuration_CompanySettings > Billing Info > Transaction Tab",
                        MethodName = FullUrl,
                        TestResult = _IsSuccess == true,
                        Duration = Math.Round(duration_time_load.TotalSeconds, 2),
                        CompanyId = 17603,
                        LoadTime = PerformanceMetrics["LoadTime"],
                        TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"],
                        TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_CompanySettings > Billing Info > Transaction Tab"
                    };
                    pageTestResultLog.CreateLog(paramerter_load);

                    // Timing restarts here, so the Settings record's Duration covers finding the
                    // tab, clicking it and waiting for it.
                    var startTab2 = DateTime.Now;
                    // @class= compares the whole attribute string, so the tab matches only while
                    // its class is exactly these two names, and the span text must be exactly
                    // Settings.
                    var Tab2 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Settings']");
                    var wait2 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                    // Polls for up to 60 seconds, returning false while the tab is missing so
                    // polling continues. A timeout throws to the catch at the end, so no Settings
                    // record is written and the test fails.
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
                    // The tab is looked up again just before the click rather than reusing the
                    // element found during the wait.
                    var Tab2Element = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Settings']"));
                    Tab2Element.Click();
                    // A timeout here marks the run as failed, and the Settings tab metrics are
                    // still recorded.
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
                    }
                    catch (WebDriverTimeoutException)
                    {
                        _IsSuccess = false;
                        Console.WriteLine("Element not found");
                    }

                    TimeSpan durationTab2 = DateTime.Now - startTab2;
                    string runtimeTab2 = String.Format("{0:0.00}", durationTab2.TotalSeconds);
                    Dictionary<string, object> PerformanceMetricsTab2 = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = PerformanceMetricsTab2;
                    // _IsSuccess is not cleared before this tab, so this record shows true only if
                    // the first tab and the Settings tab both finished their waits.
                    var paramertertab2 = new
                    {
                        DateTime = DateTime.Now,
                        Url = FullUrl,
                        WebsiteName = "V9 Configuration_CompanySettings > Billing Info > Settings Tab",
                        MethodName = FullUrl,
                        TestResult = _IsSuccess == true,
                        Duration = Math.Round(durationTab2.TotalSeconds, 2),
                        CompanyId = 17603,
                        LoadTime = PerformanceMetricsTab2["LoadTime"],
                        TotalTransferredKB = PerformanceMetricsTab2["TotalTransferredKB"],
                        TotalResourcesKB = PerformanceMetricsTab2["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_CompanySettings > Billing Info > Settings Tab"
                    };
                    pageTestResultLog.CreateLog(paramertertab2);

                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    // Anything thrown while driving or logging the Settings tab ends here and
                    // fails the test, for example the tab never appearing.
                    _IsSuccess = false;
                }
            }
            // This is reached only when no exception other than a timeout escaped the first try;
            // the flag decides the NUnit outcome.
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
            // Runs after each test, even when an assertion or exception ended it.
            driverUtil.Close();
        }
    }
}
