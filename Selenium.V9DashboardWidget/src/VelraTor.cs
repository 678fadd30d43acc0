/*
 * Runs NUnit browser checks that sign into a web portal, open one page per fixture, and wait until
 * that page's jQuery has no requests in flight. In each fixture, SetUp starts a browser through
 * the fixture's own SeleniumBase, and the test method signs in. Once the sign-in is accepted, the
 * test calls DashBoardReady, and TearDown closes the browser. DashBoardReady times the waits and,
 * in its finally block, reads performance metrics from the helper, writes a page result record
 * through PageTestResultLog and, in three of the fixtures, posts five health-check entries one
 * after another. The test outcome comes only after that reporting, from Assert.Pass or Assert.Fail
 * on testResult.
 */
using System;
using NUnit.Framework;
using SeleniumExtras.WaitHelpers;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Firefox;
using OpenQA.Selenium.Support.UI;
using ExpectedConditions = SeleniumExtras.WaitHelpers.ExpectedConditions;
using Selenium.Helper;
using Selenium.Controller;
using Selenium.Databases;
using System.Net.Http;
using Selenium.Databases.PageTest;

namespace Selenium.V9DashboardWidget
{
    /// <summary>
    /// NUnit fixture for the staff result set page; one instance holds a browser helper and the
    /// driver it hands out, shared by SetUp, the test and TearDown.
    /// </summary>
    public class VelraTor_StaffResultSet
    { 
        /// <summary>
        /// Receives one record per DashBoardReady run, written in the finally block whether or not
        /// the page became ready.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        /// <summary>
        /// NUnit constructs the fixture before running SetUp, so the log object exists by the time
        /// DashBoardReady writes to it.
        /// </summary>
        public VelraTor_StaffResultSet()
        {
            pageTestResultLog = new Selenium.Controller.PageTestResultLog();
        }
        /// <summary>
        /// Assigned from getDriverAndSetUrl in both the test and DashBoardReady; the waits and the
        /// sign-in steps all use whatever driver was last assigned here.
        /// </summary>
        IWebDriver _webDriver;
        /// <summary>
        /// Created with the fixture, so Init_Browser, getDriverAndSetUrl, GetPerformanceMetrics and
        /// Close all act on this one helper instance.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();
        /// <summary>
        /// NUnit runs this before each test in the fixture, so a browser has been started before
        /// getDriverAndSetUrl is called.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }
        [Test]
        public void CorrectLoginCredential()
        {
            // Sign-in starts from the portal root; the title check below stops the test before any
            // typing if the wrong page loaded.
            string url_Homepage = "https://v9.portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(url_Homepage);
            _webDriver.Navigate().GoToUrl(url_Homepage);
            // Assert.True throws when the title lacks the text, ending the test here with a
            // failure.
            Assert.True(_webDriver.Title.Contains("V9"));
            // FindElement throws NoSuchElementException if an element with this id is absent,
            // which ends the test before the submit and the URL wait.
            _webDriver.FindElement(By.Id("username")).SendKeys("<username>");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            //click on the login button
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Polls the current URL for up to 60 seconds until it contains the dashboard viewer
            // path. On timeout Until throws WebDriverTimeoutException, which this method doesn't
            // catch, so the test errors and DashBoardReady is not reached.
            bool isContainV9DashboardView = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            if (isContainV9DashboardView)
            {
                // Runs the page check on the same helper and driver session that just completed
                // the sign-in.
                DashBoardReady();
            }
        }

        /// <summary>
        /// Opens the page under test, waits for jQuery to go idle, records timing and metrics, then
        /// ends the test with Assert.Pass or Assert.Fail. It has no Test attribute, so NUnit runs
        /// it only through CorrectLoginCredential.
        /// </summary>
        public void DashBoardReady()
        {
            // Absolute address of the page under test; the result record below stores it as both
            // Url and MethodName.
            string url_ = "https://v9.portal.example/v9/Apps/FootFallData/StaffResultSet";
            Console.WriteLine(url_);

            // Gets the driver from the helper for this address, then GoToUrl loads the page
            // directly instead of through the dashboard's own navigation.
            _webDriver = driverUtil.getDriverAndSetUrl(url_);

            _webDriver.Navigate().GoToUrl(url_);

            // The timer starts after GoToUrl returns, so Duration covers the jQuery waits below
            // and not the navigation call.
            DateTime startTime = DateTime.Now;
            // Stays false unless both jQuery waits finish; every timeout path leaves it false,
            // which leads to Assert.Fail below.
            bool testResult = false;

            // Only WebDriverTimeoutException is caught here; any other exception from the waits
            // still runs the finally block and then leaves the method without reaching the
            // asserts.
            try
            {
                // Wait until jQuery is loaded and finished making requests
                bool Ready = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
                {
                    // The script yields true when jQuery reports no active requests: with 0 active
                    // it is true, and with 2 active it is false.
                    string javascriptDetect = "return jQuery.active == 0";
                    // ExecuteScript returns the script result as object, hence the cast; while
                    // this returns false, Until keeps polling for up to 60 seconds.
                    bool isTrue = (bool)((IJavaScriptExecutor)driver).ExecuteScript(javascriptDetect);
                    try
                    {
                        return (isTrue);
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });
                // Ready holds the result of the first wait, true once jQuery was seen idle.
                if (Ready)
                {
                    try
                    {
                        // A second idle check with a 30-second limit. If the page started new
                        // jQuery requests after the first idle reading, this waits for those to
                        // finish as well.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string javascriptDetect = "return jQuery.active == 0";
                            bool isTrue = (bool)((IJavaScriptExecutor)driver).ExecuteScript(javascriptDetect);
                            try
                            {
                                return (isTrue);
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        // Reached only after both waits have seen zero active requests. For
                        // example, if the page is idle at 4 s and still idle on the second wait's
                        // first poll, Duration comes out near 4 seconds.
                        Console.WriteLine("Page Ready");
                        // This is the only assignment of true, so a passing test means both idle
                        // checks succeeded.
                        testResult = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        // A timeout of the second wait lands here; testResult stays false, and the
                        // finally block still reports metrics.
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
                // A timeout of the 60-second first wait lands here and also leaves testResult
                // false.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // The finally block runs on success, on timeout and on uncaught exceptions alike,
                // so every run that reached the try block writes a result record.
                TimeSpan timeTaken = DateTime.Now - startTime;
                string formattedTimeTaken = String.Format("{0:0.00}", timeTaken.TotalSeconds);

                // Metrics are read after the waits, from the page the browser now shows; the keys
                // used below are LoadTime, TotalTransferredKB, TotalResourcesKB,
                // DOMContentLoadedTime and TotalRequests.
                var PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                // Also stored on the helper, so other code holding driverUtil sees the metrics of
                // this latest run.
                driverUtil.PerformanceMetrics = PerformanceMetrics;
                // Duration is rounded to two decimals, so for example 12.3456 s is stored as
                // 12.35. WebsiteName and WidgetName identify this page in the result log.
                var PageTestResult = new { DateTime = DateTime.Now, Url = url_, WebsiteName = "[VelraTor] V9 Apps Staff Result Set", MethodName = url_, TestResult = testResult, Duration = Math.Round(timeTaken.TotalSeconds, 2), CompanyId = 17048, LoadTime = PerformanceMetrics["LoadTime"], TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"], TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"], WidgetName = "[VelraTor] V9 Apps Staff Result Set" };

                // This record carries three of the metrics; the health-check entries below carry
                // all five.
                pageTestResultLog.CreateLog(PageTestResult);

                // One entry per metric, all with a single fixed Id for this page. CurrentValue is
                // the metric's string form, and TotalValue is left empty.
                var LogEntries = new ServiceHealthCheckLog[]
                {
                    new ServiceHealthCheckLog{
                        // The same Id appears in all five entries, and HealthCheckType is what
                        // tells them apart; CreatedUtcDateTime is read separately for each entry.
                        Id = Guid.Parse("08ddda23-4f41-4f97-8d84-dcea9584232e"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue = PerformanceMetrics["LoadTime"].ToString(),
                        TotalValue = ""},
                    new ServiceHealthCheckLog{
                        Id = Guid.Parse("08ddda23-4f41-4f97-8d84-dcea9584232e"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = PerformanceMetrics["TotalTransferredKB"].ToString(),
                        TotalValue = ""},
                    new ServiceHealthCheckLog{
                        Id = Guid.Parse("08ddda23-4f41-4f97-8d84-dcea9584232e"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = PerformanceMetrics["TotalResourcesKB"].ToString(),
                        TotalValue = ""},
                    new ServiceHealthCheckLog{
                        Id = Guid.Parse("08ddda23-4f41-4f97-8d84-dcea9584232e"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = PerformanceMetrics["DOMContentLoadedTime"].ToString(),
                        TotalValue = ""},
                    new ServiceHealthCheckLog{
                        Id = Guid.Parse("08ddda23-4f41-4f97-8d84-dcea9584232e"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = PerformanceMetrics["TotalRequests"].ToString(),
                        TotalValue = ""}
                };

                // Entries are posted one at a time in array order, so LoadTime goes first and
                // TotalRequests last.
                foreach (var entry in LogEntries)
                {
                    // Wait blocks the test thread until the call finishes; if the task faults,
                    // Wait throws AggregateException, which leaves the finally block and skips the
                    // asserts.
                    Utility.CallApi(entry).Wait();
                }
            }

            // The outcome is decided only after reporting, so a failed page check still leaves its
            // log record and health-check entries.
            if (testResult)
            {
                // Assert.Pass ends the test at once as passed, by throwing NUnit's success
                // exception.
                Assert.Pass();
            }
            else
            {
                // Assert.Fail gives no message; the console lines above show which wait timed out.
                Assert.Fail();
            }
        }

        /// <summary>
        /// NUnit runs this after each test, including failed or errored ones, so the browser is
        /// closed either way.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            // Closes the browser started by Init_Browser through the same helper instance.
            driverUtil.Close();
        }
    }



    /// <summary>
    /// Fixture for the staff validation page; it follows the same sign-in, waits and reporting as
    /// the staff result set fixture, with its own address, labels and health-check Id.
    /// </summary>
    public class VelraTor_StaffValidation
    {   
        private PageTestResultLog pageTestResultLog;
        public VelraTor_StaffValidation()
        {
            pageTestResultLog = new Selenium.Controller.PageTestResultLog();
        }
        IWebDriver _webDriver;
        /// <summary>
        /// Each fixture has its own helper, so this fixture's browser and stored metrics are
        /// separate from the others'.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();
        [SetUp]
        public void start_Browser()
        {
            // Starts the browser before each test in this fixture.
            driverUtil.Init_Browser();
        }
        [Test]
        public void CorrectLoginCredential()
        {
            string url_Homepage = "https://v9.portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(url_Homepage);
            _webDriver.Navigate().GoToUrl(url_Homepage);
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("<username>");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            //click on the login button
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // The same 60-second URL check as in the first fixture: with no match in time, Until
            // throws out of the test before DashBoardReady is called.
            bool isContainV9DashboardView = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            if(isContainV9DashboardView)
            {
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            // Address of the page under test, written to the console before navigation.
            string url_ = "https://v9.portal.example/v9/Apps/FootfallData/StaffValidation";
            Console.WriteLine(url_);

            _webDriver = driverUtil.getDriverAndSetUrl(url_);
            _webDriver.Navigate().GoToUrl(url_);

            // As in the first fixture, timing starts only once the page has been loaded.
            DateTime startTime = DateTime.Now;
            bool testResult = false;

            try
            {
                // Wait until jQuery is loaded and finished making requests
                bool Ready = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
                {
                    string javascriptDetect = "return jQuery.active == 0";
                    // Each false result makes Until poll again; at WebDriverWait's default 500 ms
                    // interval, the 60-second limit allows about 120 polls.
                    bool isTrue = (bool)((IJavaScriptExecutor)driver).ExecuteScript(javascriptDetect);
                    try
                    {
                        return (isTrue);
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });
                if (Ready)
                {
                    try
                    {
                        // The second wait passes only when jQuery is idle again within 30 seconds;
                        // its timeout is caught just below, not by the outer catch.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string javascriptDetect = "return jQuery.active == 0";
                            bool isTrue = (bool)((IJavaScriptExecutor)driver).ExecuteScript(javascriptDetect);
                            try
                            {
                                return (isTrue);
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        // Set only after both idle checks have succeeded.
                        testResult = true;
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
                // A first-wait timeout leaves testResult false, which still leads to reporting and
                // then Assert.Fail.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Elapsed time from just after navigation until now; the record stores it rounded
                // to two decimals.
                TimeSpan timeTaken = DateTime.Now - startTime;
                string formattedTimeTaken = String.Format("{0:0.00}", timeTaken.TotalSeconds);

                var PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = PerformanceMetrics;

                // WebsiteName and WidgetName carry the same label for this page; CompanyId is the
                // same value used in the other fixtures.
                var PageTestResult = new { DateTime = DateTime.Now, Url = url_, WebsiteName = "[VelraTor] V9 Apps Staff Validation", MethodName = url_, TestResult = testResult, Duration = Math.Round(timeTaken.TotalSeconds, 2), CompanyId = 17048, LoadTime = PerformanceMetrics["LoadTime"], TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"], TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"], WidgetName = "[VelraTor] V9 Apps Staff Validation" };

                // Written before the health-check posts, so this record exists even if a later
                // post throws.
                pageTestResultLog.CreateLog(PageTestResult);


                // Five health-check entries for this page, each carrying this fixture's own Id.
                var LogEntries = new ServiceHealthCheckLog[]
                {
                    new ServiceHealthCheckLog{
                        Id = Guid.Parse("08dd1505-6f9c-4cd6-8cef-a46d2569ac83"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue = PerformanceMetrics["LoadTime"].ToString(),
                        TotalValue = ""},
                    new ServiceHealthCheckLog{
                        Id = Guid.Parse("08dd1505-6f9c-4cd6-8cef-a46d2569ac83"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = PerformanceMetrics["TotalTransferredKB"].ToString(),
                        TotalValue = ""},
                    new ServiceHealthCheckLog{
                        Id = Guid.Parse("08dd1505-6f9c-4cd6-8cef-a46d2569ac83"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = PerformanceMetrics["TotalResourcesKB"].ToString(),
                        TotalValue = ""},
                    new ServiceHealthCheckLog{
                        Id = Guid.Parse("08dd1505-6f9c-4cd6-8cef-a46d2569ac83"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = PerformanceMetrics["DOMContentLoadedTime"].ToString(),
                        TotalValue = ""},
                    new ServiceHealthCheckLog{
                        Id = Guid.Parse("08dd1505-6f9c-4cd6-8cef-a46d2569ac83"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = PerformanceMetrics["TotalRequests"].ToString(),
                        TotalValue = ""}
                };

                foreach (var entry in LogEntries)
                {
                    // Each post is awaited synchronously before the next one starts, in the same
                    // order as in the first fixture.
                    Utility.CallApi(entry).Wait();
                }
            }

            // As in the other fixtures, the pass or fail verdict comes after all reporting is
            // done.
            if (testResult)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        [TearDown]
        public void close_Browser()
        {
            // Runs after each test in this fixture to close its browser.
            driverUtil.Close();
        }
    }

    /// <summary>
    /// Fixture for the store location analysis page, following the same flow; its address sits
    /// under the dashboard path instead of the apps path.
    /// </summary>
    public class VelraTor_Store_Location_Analysis
    {
        private PageTestResultLog pageTestResultLog;
        public VelraTor_Store_Location_Analysis()
        {
            pageTestResultLog = new Selenium.Controller.PageTestResultLog();
        }
        IWebDriver _webDriver;
        /// <summary>
        /// This helper belongs to this fixture alone and supplies its driver and metrics.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }
        [Test]
        public void CorrectLoginCredential()
        {
            string url_Homepage = "https://v9.portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(url_Homepage);
            _webDriver.Navigate().GoToUrl(url_Homepage);
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("<username>");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            //click on the login button
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Until throws on timeout, so without the dashboard viewer URL within 60 seconds, the
            // test ends here with an error.
            bool isContainV9DashboardView = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            if (isContainV9DashboardView)
            {
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            // This dashboard page is loaded directly by address after the sign-in.
            string url_ = "https://v9.portal.example/v9/dashboard/StoreLocationAnalysis";
            Console.WriteLine(url_);

            _webDriver = driverUtil.getDriverAndSetUrl(url_);
            _webDriver.Navigate().GoToUrl(url_);

            // The timer starts after the page load, as in the two fixtures above.
            DateTime startTime = DateTime.Now;
            bool testResult = false;

            try
            {
                // Wait until jQuery is loaded and finished making requests
                bool Ready = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
                {
                    string javascriptDetect = "return jQuery.active == 0";
                    // A true result from this script ends the first wait; a false one keeps it
                    // polling for up to 60 seconds.
                    bool isTrue = (bool)((IJavaScriptExecutor)driver).ExecuteScript(javascriptDetect);
                    try
                    {
                        return (isTrue);
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });
                if (Ready)
                {
                    try
                    {
                        // A shorter second wait of 30 seconds confirms that no new jQuery requests
                        // are still running.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string javascriptDetect = "return jQuery.active == 0";
                            bool isTrue = (bool)((IJavaScriptExecutor)driver).ExecuteScript(javascriptDetect);
                            try
                            {
                                return (isTrue);
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        // Set only after both waits have seen jQuery idle.
                        testResult = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        // On a second-wait timeout, testResult stays false and reporting still
                        // follows in the finally block.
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
                TimeSpan timeTaken = DateTime.Now - startTime;
                string formattedTimeTaken = String.Format("{0:0.00}", timeTaken.TotalSeconds);

                // Metrics are taken after the waits, whichever way they ended.
                var PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = PerformanceMetrics;
                var PageTestResult = new { DateTime = DateTime.Now, Url = url_, WebsiteName = "[VelraTor] V9 Store Location Analysis", MethodName = url_, TestResult = testResult, Duration = Math.Round(timeTaken.TotalSeconds, 2), CompanyId = 17048, LoadTime = PerformanceMetrics["LoadTime"], TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"], TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"], WidgetName = "[VelraTor] V9 Store Location Analysis" };


                // Records the page label, duration and three metrics, whether the check passed or
                // failed.
                pageTestResultLog.CreateLog(PageTestResult);


                var LogEntries = new ServiceHealthCheckLog[]
                {
                    new ServiceHealthCheckLog{
                        // The Id is fixed for this page and repeated across all five metric
                        // entries.
                        Id = Guid.Parse("08ddda20-3a3e-4586-8aaf-da1a2951e5c9"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue = PerformanceMetrics["LoadTime"].ToString(),
                        TotalValue = ""},
                    new ServiceHealthCheckLog{
                        Id = Guid.Parse("08ddda20-3a3e-4586-8aaf-da1a2951e5c9"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = PerformanceMetrics["TotalTransferredKB"].ToString(),
                        TotalValue = ""},
                    new ServiceHealthCheckLog{
                        Id = Guid.Parse("08ddda20-3a3e-4586-8aaf-da1a2951e5c9"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = PerformanceMetrics["TotalResourcesKB"].ToString(),
                        TotalValue = ""},
                    new ServiceHealthCheckLog{
                        Id = Guid.Parse("08ddda20-3a3e-4586-8aaf-da1a2951e5c9"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = PerformanceMetrics["DOMContentLoadedTime"].ToString(),
                        TotalValue = ""},
                    new ServiceHealthCheckLog{
                        Id = Guid.Parse("08ddda20-3a3e-4586-8aaf-da1a2951e5c9"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = PerformanceMetrics["TotalRequests"].ToString(),
                        TotalValue = ""}
                };

                foreach (var entry in LogEntries)
                {
                    // Posted one by one and blocking; a failed post throws out of the method
                    // before the asserts.
                    Utility.CallApi(entry).Wait();
                }
            }

            // The verdict comes from testResult alone, after the reporting has finished.
            if (testResult)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        [TearDown]
        public void close_Browser()
        {
            // Closes this fixture's browser after each test.
            driverUtil.Close();
        }
    }

    /// <summary>
    /// Fixture for a knowledge center page. Its test is ignored, and it uses a different sign-in
    /// check. It also gives the first jQuery wait 30 seconds instead of 60, and it writes only the
    /// page result record, with no health-check entries.
    /// </summary>
    public class Velrator_Support_DownloadCentre
    {
        private PageTestResultLog pageTestResultLog;
        public Velrator_Support_DownloadCentre()
        {
            pageTestResultLog = new Selenium.Controller.PageTestResultLog();
        }
        IWebDriver _webDriver;
        private SeleniumBase driverUtil = new SeleniumBase();
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }
        /// <summary>
        /// The Ignore attribute below makes NUnit report this test as ignored without running it.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string url_Homepage = "https://v9.portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(url_Homepage);
            _webDriver.Navigate().GoToUrl(url_Homepage);
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("<username>");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            //click on the login button
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // This check treats login as done when the document finishes loading without the
            // sign-in button, not when the dashboard URL appears as in the other fixtures.
            bool Ready = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            // Until throws on timeout, so DashBoardReady runs only if the page loaded without the
            // sign-in button within 60 seconds. FindElements returns an empty list instead of
            // throwing, so the Count is 0 once the button is gone.
            if (Ready) { DashBoardReady(); }
        }

        public void DashBoardReady()
        {
            // Unlike the other checks, startTime is taken before navigation, so this page's
            // Duration also includes the GoToUrl load.
            DateTime startTime = DateTime.Now;

            // This address is outside the dashboard and apps paths and is logged under its own
            // WebsiteName and WidgetName label.
            string url_ = "https://v9.portal.example/FensaTix/KnowledgeCenter";
            Console.WriteLine(url_);

            // Gets the driver from the helper before loading the page, as in the other fixtures.
            _webDriver = driverUtil.getDriverAndSetUrl(url_);

            _webDriver.Navigate().GoToUrl(url_);

            DateTime Pagewstime = DateTime.Now;

            // Stays false unless both idle checks finish in time.
            bool testResult = false;

            try
            {
                // Wait until jQuery is loaded and finished making requests
                bool Ready = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string javascriptDetect = "return jQuery.active == 0";
                    // The same idle test as in the other fixtures, but this first wait is limited
                    // to 30 seconds.
                    bool isTrue = (bool)((IJavaScriptExecutor)driver).ExecuteScript(javascriptDetect);
                    try
                    {
                        return (isTrue);
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                if (Ready)
                {
                    try
                    {
                        // The second idle check, with the same 30-second limit as the first wait
                        // in this fixture.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string javascriptDetect = "return jQuery.active == 0";
                            bool isTrue = (bool)((IJavaScriptExecutor)driver).ExecuteScript(javascriptDetect);
                            try
                            {
                                return (isTrue);
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        // Set only once both waits have succeeded.
                        testResult = true;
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
                // A first-wait timeout leaves testResult false and still reaches the finally
                // block.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Because startTime was taken before navigation, a page that loads in 3 s and goes
                // idle 1 s later reports a Duration near 4 s, whereas the other fixtures would
                // report about 1 s.
                TimeSpan timeTaken = DateTime.Now - startTime;
                string formattedTimeTaken = String.Format("{0:0.00}", timeTaken.TotalSeconds);

                // Metrics are read from the browser after the waits and stored on the helper, as
                // in the other fixtures.
                var PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = PerformanceMetrics;

                var PageTestResult = new { DateTime = DateTime.Now, Url = url_, WebsiteName = "V8 Knowledge Center", MethodName = url_, TestResult = testResult, Duration = Math.Round(timeTaken.TotalSeconds, 2), CompanyId = 17048, LoadTime = PerformanceMetrics["LoadTime"], TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"], TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"], WidgetName = "V8 Knowledge Center" };

                // The page record is this fixture's only report; no ServiceHealthCheckLog entries
                // are built or posted.
                pageTestResultLog.CreateLog(PageTestResult);


            }

            // The verdict follows the single log write above.
            if (testResult)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        [TearDown]
        public void close_Browser()
        {
            // Closes the browser; for the ignored test, this is not reached through a test run.
            driverUtil.Close();
        }
    }

}
