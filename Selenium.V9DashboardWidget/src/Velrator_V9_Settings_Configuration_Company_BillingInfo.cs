/*
 * Measures how long a billing-information configuration page and then its Settings tab take to
 * settle, and writes one timing record for each through PageTestResultLog. NUnit runs
 * start_Browser before the test and close_Browser after it. CorrectLoginCredential fills in the
 * login form, waits for the dashboard URL and then calls DashBoardReady. DashBoardReady opens the
 * page, waits until jQuery reports no requests in flight and logs the first record. It then clicks
 * the Settings tab, waits again and logs a second record. The _webDriver field carries the browser
 * from one method to the next, and the local passResult decides whether the test ends with
 * Assert.Pass or Assert.Fail.
 */
using System;
using System.Linq;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using NUnit.Framework;
using Selenium.Helper;
using Selenium.Controller;

namespace Selenium.V9DashboardWidget
{
    /// <summary>
    /// NUnit builds this fixture and uses its fields across setup, test and teardown, so the log
    /// writer and browser helper are created with the instance.
    /// </summary>
    public class Velrator_V9_Settings_Configuration_Company_BillingInfo
    {
        /// <summary>
        /// Receives both timing records through CreateLog, the first for the page and the second
        /// for the Settings tab.
        /// </summary>
        PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Starts and closes the browser, hands out the driver and gathers performance metrics; its
        /// PerformanceMetrics property is overwritten with each new snapshot.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        /// <summary>
        /// Assigned from getDriverAndSetUrl in both methods and then used by every wait, lookup and
        /// click that follows.
        /// </summary>
        IWebDriver _webDriver;

        public Velrator_V9_Settings_Configuration_Company_BillingInfo()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// Runs before each test, so the browser exists before getDriverAndSetUrl is called.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// With Ignore in place, NUnit reports this test as skipped and none of its steps run.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]

        public void CorrectLoginCredential()
        {
            var pageUrl = "https://v9.portal.example/";

            _webDriver = driverUtil.getDriverAndSetUrl(pageUrl);
            _webDriver.Navigate().GoToUrl(pageUrl);

            // The test fails here, before any credentials are typed, if the page title does not
            // contain "V9".
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("YOUR_PASSWORD");
            // Submit on the login button element sends the form it belongs to.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Until keeps polling the URL and returns true once it contains the dashboard path.
            // After 60 seconds it throws WebDriverTimeoutException, which nothing here catches, so
            // DashBoardReady runs only after the login has reached the dashboard.
            var dashBoardReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                                    .Until(d =>
                                        d.Url.Contains("/v9/dashboard/Viewer")
                                    );

            if (dashBoardReady)
            {
                DashBoardReady();

            }
        }

        public void DashBoardReady()
        {
            // The query string selects the entity and billing record; its values are sent exactly
            // as written.
            var pageUrl = "https://v9.portal.example/v9/Configuration/BillingInfo?" +
                          "financialEntityName=Sample%20(Default)&" +
                          "companyBillingId=a3539b13-6f65-4569-9d1c-51875b19f3fe";

            Console.WriteLine(pageUrl);
            _webDriver = driverUtil.getDriverAndSetUrl(pageUrl);
            _webDriver.Navigate().GoToUrl(pageUrl);

            // The timer starts after GoToUrl returns, so the document load itself is outside
            // Duration; only the AJAX settling after it is counted.
            var loadpagetimestart = DateTime.Now;
            Boolean passResult = false;

            try
            {
                // Until calls the lambda repeatedly until it returns true. jQuery.active is
                // jQuery's count of requests in progress, so 0 means none are pending. If the
                // count is still above 0 after 30 seconds, Until throws WebDriverTimeoutException,
                // the outer catch handles it and passResult stays false.
                var WaitingLoading = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string script = "return jQuery.active == 0";
                    bool isAjaxCompleted = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                    try
                    {
                        return isAjaxCompleted;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                if (WaitingLoading)
                {
                    try
                    {
                        // A fresh 30-second wait repeats the same check, so a request that starts
                        // just after the first wait returns must also finish. A timeout here is
                        // caught just below and leaves passResult false.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));

                        wait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            bool isAjaxCompleted = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return isAjaxCompleted;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");
                        passResult = true;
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
                // Handle the exception if the element is not found or a timeout occurred
                Console.WriteLine("Element not found or a timeout occurred");
            }

            finally
            {
                // The finally block runs whether the waits passed, timed out or threw, so the
                // first record is always attempted. This inner try keeps any failure in the tab
                // steps or the logging from escaping the finally block.
                try
                {
                    // Elapsed time since loadpagetimestart. For example, 2.345 seconds formats to
                    // "2.35", and Math.Round gives 2.35 for Duration.
                    var loadpageFinished = DateTime.Now - loadpagetimestart;
                    var seconds = String.Format("{0:0.00}", loadpageFinished.TotalSeconds);

                    // The snapshot is taken after the waits, stored on driverUtil, and three of
                    // its keys are copied into the record.
                    var PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = PerformanceMetrics;

                    // TestResult uses passResult as the waits above left it.
                    var logRecord = new
                    {
                        DateTime = DateTime.Now,
                        Url = pageUrl,
                        WebsiteName = "V9 Configuration_CompanySettings > Billing Info > Transaction Tab",
                        MethodName = pageUrl,
                        TestResult = passResult,
                        Duration = Math.Round(loadpageFinished.TotalSeconds,2),
                        CompanyId = 17048,
                        LoadTime = PerformanceMetrics["LoadTime"],
                        TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"],
                        TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_CompanySettings > Billing Info > Transaction Tab"
                    };

                    // Written before the Settings tab is touched, so a later failure on the tab
                    // does not remove this record.
                    pageTestResultLog.CreateLog(logRecord);

                    // This timer starts before the wait for the tab, so the Settings Duration
                    // covers the tab appearing, the click and the AJAX settling.
                    var loadpageTransactionTabstart = DateTime.Now;

                    // The @class comparison matches only elements whose class attribute is exactly
                    // "dx-item dx-tab"; a tab carrying any extra class is not matched. The span
                    // text must also equal "Settings" exactly.
                    var Tab2 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Settings']");

                    // Waits up to 60 seconds for the tab to be displayed and enabled. A timeout
                    // throws into the catch at the end, which sets passResult to false and skips
                    // the Settings record.
                    var TabReady2 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                                        .Until(driver =>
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

                    // The tab is looked up again with the same XPath after the wait, and that
                    // fresh element is clicked.
                    IWebElement element2 = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Settings']"));
                    element2.Click();

                    try
                    {
                        // A timeout here is caught and marks the run as failed, and the Settings
                        // record is still written with whatever time passed.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));

                        wait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            bool isAjaxCompleted = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return isAjaxCompleted;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");
                    }
                    catch (WebDriverTimeoutException)
                    {
                        Console.WriteLine("Element not found");
                        passResult = false;
                    }

                    // Measured after the wait either finishes or times out, so a timeout adds
                    // about 30 seconds to this Duration.
                    var loadpageTransactionTabFinished = DateTime.Now - loadpageTransactionTabstart;
                    var Transactionseconds = String.Format("{0:0.00}", loadpageTransactionTabFinished.TotalSeconds);

                    // A second snapshot is taken after the click, so the Settings record carries
                    // metrics from after the tab switch.
                    var PerformanceMetricsTransaction = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = PerformanceMetricsTransaction;

                    // Second record for the same URL, told apart from the first by WebsiteName.
                    var logRecordTransactions = new
                    {
                        DateTime = DateTime.Now,
                        Url = pageUrl,
                        WebsiteName = "V9 Configuration_CompanySettings > Billing Info > Settings Tab",
                        MethodName = pageUrl,
                        TestResult = passResult,
                        Duration = Math.Round(loadpageTransactionTabFinished.TotalSeconds, 2),
                        CompanyId = 17048,
                        LoadTime = PerformanceMetricsTransaction["LoadTime"],
                        TotalTransferredKB = PerformanceMetricsTransaction["TotalTransferredKB"],
                        TotalResourcesKB = PerformanceMetricsTransaction["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_CompanySettings > Billing Info > Settings Tab"
                    };

                    pageTestResultLog.CreateLog(logRecordTransactions);

                }
                catch (Exception ex)
                {
                    // Any exception from logging or the tab steps is printed here.
                    Console.WriteLine(ex.Message);
                    // This overrides any earlier true, so a failure after the first record still
                    // fails the test.
                    passResult = false;
                }
            }



            // Assert.Pass and Assert.Fail both end the test by throwing NUnit's result exceptions.
            // If an exception other than WebDriverTimeoutException left the first try block, it
            // continues after the finally block, and these lines are not reached.
            if (passResult == true)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        /// <summary>
        /// Runs after each test, including a failed one, and closes the browser that start_Browser
        /// opened.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
