/*
 * Times a contact-management configuration page and three of its tabs in turn: Admin, Technical
 * and Data. It writes one PageTestResultLog record for each. NUnit opens the browser in
 * start_Browser and closes it in close_Browser. In between, CorrectLoginCredential logs in, waits
 * for the dashboard URL and calls DashBoardReady. DashBoardReady loads the page, waits for jQuery
 * to go idle and logs the Admin record. It then clicks Technical and Data in that order, waits and
 * logs after each. A single passResult flag runs through all the steps: once a step sets it to
 * false, no later step sets it back to true, and it decides the final assert.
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
    /// NUnit builds this fixture once and keeps its fields for setup, test and teardown.
    /// </summary>
    public class Velrator_V9_Settings_Configuration_ContactManagement
    {
        /// <summary>
        /// Receives up to three records from one run. Each record is written only after the steps
        /// before it have finished.
        /// </summary>
        PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Opens and closes the browser and supplies metrics snapshots; its PerformanceMetrics
        /// property ends up holding the last snapshot taken.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        /// <summary>
        /// Assigned from getDriverAndSetUrl in each method and then used for every later step.
        /// </summary>
        IWebDriver _webDriver;

        public Velrator_V9_Settings_Configuration_ContactManagement()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// Runs before each test, so the browser exists before the first getDriverAndSetUrl call.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// While Ignore is present, NUnit skips this test and none of its steps run.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]

        public void CorrectLoginCredential()
        {
            var pageUrl = "https://v9.portal.example/v9/";

            _webDriver = driverUtil.getDriverAndSetUrl(pageUrl);
            _webDriver.Navigate().GoToUrl(pageUrl);

            // Fails the test before login if the page title lacks "V9".
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("YOUR_PASSWORD");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Returns true once the URL contains the dashboard path. If that does not happen
            // within 60 seconds, it throws WebDriverTimeoutException, which is not caught here, so
            // DashBoardReady is never called.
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
            var pageUrl = "https://v9.portal.example/v9/Configuration/ContactManagement";


            Console.WriteLine(pageUrl);
            _webDriver = driverUtil.getDriverAndSetUrl(pageUrl);
            _webDriver.Navigate().GoToUrl(pageUrl);

            // The timer starts after GoToUrl returns, so Duration covers only the AJAX settling.
            var loadpagetimestart = DateTime.Now;
            Boolean passResult = false;

            try
            {
                // Polls jQuery.active, the number of jQuery requests in progress, until it is 0.
                // After 30 seconds without reaching 0, Until throws WebDriverTimeoutException, the
                // outer catch prints a message and passResult stays false.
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
                        // Repeats the idle check with a new 30-second limit, so a request that
                        // starts right after the first wait must also finish before passResult
                        // becomes true.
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
                // Runs however the waits ended. This try keeps failures in the tab steps from
                // escaping the finally block, and sends them to the catch that sets passResult to
                // false.
                try
                {
                    // Elapsed time for the page. For example, 4.005 seconds formats to "4.01"
                    // here, and Duration comes from Math.Round on the same number.
                    var loadpageFinished = DateTime.Now - loadpagetimestart;
                    var seconds = String.Format("{0:0.00}", loadpageFinished.TotalSeconds);

                    // Metrics are read after the page waits; the record takes the LoadTime,
                    // TotalTransferredKB and TotalResourcesKB entries from this snapshot.
                    var PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = PerformanceMetrics;

                    // Each record's TestResult is passResult as the waits before it left it.
                    var logRecord = new
                    {
                        DateTime = DateTime.Now,
                        Url = pageUrl,
                        WebsiteName = "V9 Configuration_ContactManagement > Admin Tab",
                        MethodName = pageUrl,
                        TestResult = passResult,
                        Duration = Math.Round(loadpageFinished.TotalSeconds,2),
                        CompanyId = 17048,
                        LoadTime = PerformanceMetrics["LoadTime"],
                        TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"],
                        TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_ContactManagement > Admin Tab"
                    };

                    // The Admin record is written before any tab is clicked, so it survives a
                    // failure on a later tab.
                    pageTestResultLog.CreateLog(logRecord);


                    // Technical Tab Section


                    var loadpageTechnicaltimestart = DateTime.Now;

                    // Matches a span whose text is exactly "Technical" inside a div whose class
                    // attribute is exactly "dx-item dx-tab"; any extra class on that div prevents
                    // a match.
                    var Tab2 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Technical']");

                    // Waits up to 60 seconds for the tab to be shown and enabled. A timeout throws
                    // to the outer catch, which skips both the Technical and the Data records.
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

                    // The tab is looked up again after the wait, and the element found now is the
                    // one clicked.
                    IWebElement element2 = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Technical']"));
                    element2.Click();

                    try
                    {
                        // A timeout here marks the run as failed, and the Technical record is
                        // still written.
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

                    // Measured after the wait finishes or times out, so a timeout adds roughly 30
                    // seconds to this Duration.
                    var loadpageTechnicalFinished = DateTime.Now - loadpageTechnicaltimestart;
                    var Technicalseconds = String.Format("{0:0.00}", loadpageTechnicalFinished.TotalSeconds);

                    // A new snapshot is taken after the Technical click and replaces the previous
                    // one on driverUtil.
                    var PerformanceMetricsTechnical = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = PerformanceMetricsTechnical;

                    // TestResult carries forward earlier outcomes. If the page waits passed but
                    // the Technical wait timed out, this record shows false.
                    var logRecordTechnical = new
                    {
                        DateTime = DateTime.Now,
                        Url = pageUrl,
                        WebsiteName = "V9 Configuration_ContactManagement > Technical Tab",
                        MethodName = pageUrl,
                        TestResult = passResult,
                        Duration = Math.Round(loadpageTechnicalFinished.TotalSeconds, 2),
                        CompanyId = 17048,
                        LoadTime = PerformanceMetricsTechnical["LoadTime"],
                        TotalTransferredKB = PerformanceMetricsTechnical["TotalTransferredKB"],
                        TotalResourcesKB = PerformanceMetricsTechnical["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_ContactManagement > Technical Tab"
                    };

                    pageTestResultLog.CreateLog(logRecordTechnical);


                    // Data Tab Section


                    var loadpageDatatimestart = DateTime.Now;

                    // Same exact-class rule as the Technical locator, with the span text "Data".
                    var Tab3 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Data']");

                    // A timeout here sends control to the outer catch, so the Technical record is
                    // already written but the Data record is not.
                    var TabReady3 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                                        .Until(driver =>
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

                    // The Data tab is fetched again after the wait and then clicked.
                    IWebElement element3 = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Data']"));
                    element3.Click();

                    try
                    {
                        // A timeout here marks the run as failed, and the Data record is still
                        // written.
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

                    // For example, 1.5 seconds of waiting gives "1.50" here and 1.5 for Duration.
                    var loadpageDataFinished = DateTime.Now - loadpageDatatimestart;
                    var Dataseconds = String.Format("{0:0.00}", loadpageDataFinished.TotalSeconds);

                    // This snapshot reflects the browser after the Data tab click.
                    var PerformanceMetricsData = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = PerformanceMetricsData;

                    // Because passResult is never set back to true, a Technical timeout also marks
                    // this record false, even if the Data tab settles in time.
                    var logRecordData = new
                    {
                        DateTime = DateTime.Now,
                        Url = pageUrl,
                        WebsiteName = "V9 Configuration_ContactManagement > Data Tab",
                        MethodName = pageUrl,
                        TestResult = passResult,
                        Duration = Math.Round(loadpageDataFinished.TotalSeconds, 2),
                        CompanyId = 17048,
                        LoadTime = PerformanceMetricsData["LoadTime"],
                        TotalTransferredKB = PerformanceMetricsData["TotalTransferredKB"],
                        TotalResourcesKB = PerformanceMetricsData["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_ContactManagement > Data Tab"
                    };

                    pageTestResultLog.CreateLog(logRecordData);

                }



                catch (Exception ex)
                {
                    // Any exception from the tab steps is printed here, and records not yet
                    // written are left out.
                    Console.WriteLine(ex.Message);
                    // Forces a failed test even if earlier records were written with TestResult
                    // true.
                    passResult = false;
                }

            }



            // Assert.Pass and Assert.Fail end the test by throwing NUnit's result exceptions. An
            // exception other than WebDriverTimeoutException from the first try block continues
            // past the finally block, so these lines are not reached.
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
        /// Runs after each test, pass or fail, and closes the browser opened in start_Browser.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
