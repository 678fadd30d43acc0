/*
 * Measures how fast a web portal's configuration pages and their tabs load, using Selenium under
 * NUnit, and writes one log row per tab through PageTestResultLog. Each class owns one
 * SeleniumBase helper: SetUp starts the browser on it, the test works through it, and TearDown
 * closes it. The only test, CorrectLoginCredential, is ignored, but when it runs it logs in, waits
 * for the dashboard redirect and then calls DashBoardReady. DashBoardReady opens a settings page,
 * waits for jQuery AJAX to settle, then clicks each further tab in turn, timing each step, reading
 * browser metrics and logging a row. Each step's pass flag is folded into allPassed, and the
 * method ends by asserting the combined result.
 */
namespace Selenium.V9DashboardWidget;

using System;
using System.Linq;
using OpenQA.Selenium;
using OpenQA.Selenium.Interactions;
using OpenQA.Selenium.Support.UI;
using Selenium.Helper;
using NUnit.Framework;
using System.Security.Policy;
using Selenium.Controller;


/// <summary>
/// Opens the area settings page and records load time and transfer sizes for its Area Info, Dataset
/// and Operating Hours tabs.
/// </summary>
public class Velrator_V9_Settings_Configuration_Area_Settings
{
    /// <summary>
    /// Set once in the constructor; DashBoardReady passes it one anonymous row per measured tab
    /// through CreateLog.
    /// </summary>
    private PageTestResultLog pageTestResultLog;

    /// <summary>
    /// Assigned from getDriverAndSetUrl in the test and assigned again in DashBoardReady, so every
    /// later wait, lookup and click uses the driver returned by the most recent call.
    /// </summary>
    private IWebDriver _webDriver;
    /// <summary>
    /// Created with the instance, so SetUp, the test, the metrics reads and TearDown all work on
    /// this one helper object.
    /// </summary>
    SeleniumBase driverUtil = new SeleniumBase();


    /// <summary>
    /// Only prepares the result log; the browser is started later by the SetUp method, not here.
    /// </summary>
    public Velrator_V9_Settings_Configuration_Area_Settings()
    {
        pageTestResultLog = new PageTestResultLog();

    }

    /// <summary>
    /// NUnit runs this before each test, so every test starts with a new browser.
    /// </summary>
    [SetUp]
    public void start_Browser()
    {
        // Starts the browser on driverUtil; the test's later calls to getDriverAndSetUrl and
        // GetPerformanceMetrics go to this same helper.
        driverUtil.Init_Browser();
    }

    /// <summary>
    /// While the Ignore attribute is present, NUnit reports this test as ignored and runs neither
    /// the login nor DashBoardReady.
    /// </summary>
    [Test]
    [Ignore("This test is currently being ignored.")]
    public void CorrectLoginCredential()
    {


        // Entry address of the portal; the login form with the ids used below is expected on the
        // page it leads to.
        string url = "https://v9.portal.example/v9/";

        // The driver is fetched from the helper for this URL and then navigated to it explicitly,
        // so the page is loaded before the title check.
        _webDriver = driverUtil.getDriverAndSetUrl(url);
        _webDriver.Navigate().GoToUrl(url);

        // Assert.True throws on failure, so when the title lacks "V9" the test stops before any
        // credentials are typed.
        Assert.True(_webDriver.Title.Contains("V9"));

        // These lookups have no wait, so each of the three ids must already be on the page;
        // FindElement throws NoSuchElementException at once if one is missing.
        _webDriver.FindElement(By.Id("username")).SendKeys("test.user@portal.example");
        _webDriver.FindElement(By.Id("password")).SendKeys("PASSWORD_PLACEHOLDER");
        // Submit on an element inside a form submits that form, which starts the login redirect
        // awaited below.
        _webDriver.FindElement(By.Id("kc-login")).Submit();

        // Login is taken as complete when the browser has been redirected to the dashboard viewer.
        var dashboardReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                            .Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

        // Until on a bool condition either returns true or throws, so this branch runs whenever
        // the redirect happened within 60 seconds.
        if (dashboardReady)
        {
            // DashBoardReady runs in the same test and browser after the redirect, so its
            // Assert.Pass or Assert.Fail becomes this test's outcome.
            DashBoardReady();
        }

    }

    /// <summary>
    /// Public but not marked as a test, so NUnit never runs it directly; it needs driverUtil
    /// already started, as after SetUp. It ends by throwing through Assert.Pass or Assert.Fail,
    /// unless an exception other than a wait timeout escapes the navigation or the first waits.
    /// </summary>
    public void DashBoardReady()
    {
        // The area is chosen by AreaId and AreaName in the query string; the name is URL-encoded.
        string url = "https://v9.portal.example/v9/Configuration/AreaSettings?AreaId=4216&AreaName=31157%20Chieti%20Main%20Entrance";
        // Echoes the target URL to the test output before navigating.
        Console.WriteLine(url);
        // _webDriver is replaced by whatever the helper returns for this URL, and the explicit
        // GoToUrl then loads the page.
        _webDriver = driverUtil.getDriverAndSetUrl(url);
        _webDriver.Navigate().GoToUrl(url);
        // PerfStart is taken after GoToUrl returns, so the logged time covers only the background
        // requests after the document load.
        var PerfStart = DateTime.Now;
        // pass holds the result of the step just measured and is overwritten for each tab;
        // allPassed keeps the running AND of every logged step.
        bool pass = false;
        bool allPassed = true;




        // The finally block runs whether or not the page waits succeed, so a timeout still
        // produces an Area Info row with pass false and the tab steps are still attempted.
        try
        {
            // Only WebDriverTimeoutException is caught here; any other exception from these waits
            // goes through the finally block, which still logs, and then leaves the method before
            // the asserts.
            try
            {

                // Until keeps polling while the script returns false and throws
                // WebDriverTimeoutException after 30 seconds, so isPageReady is only ever true
                // once the wait returns.
                bool isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    // jQuery.active counts the jQuery AJAX requests still in flight, so zero means
                    // the page's background calls have finished.
                    string javascript = "return jQuery.active == 0";
                    // The result is cast to bool, so the script has to return a boolean for the
                    // wait to go on polling.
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


                if (isPageReady)
                {
                    // Wait to load page
                    try
                    {
                        // A second wait with its own 30-second limit repeats the same jQuery
                        // check; pass becomes true only when this wait also returns.
                        var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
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
                        // Printed only after both jQuery waits have returned.
                        Console.WriteLine("Page Ready");
                        pass = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        // On this timeout pass stays false, so the Area Info row is logged as
                        // failed and allPassed turns false.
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
                // Reached when the first wait times out; pass keeps its initial false, and the
                // finally block still times and logs the page.
                Console.WriteLine("Element not found or a timeout occurred");
            }
        }
        finally
        {
            // Exceptions from the tab steps are caught inside the finally block, so the final
            // assert is still reached and the test fails instead of ending with the exception.
            try
            {
                // Covers the two jQuery waits, or the time until they timed out, measured from
                // PerfStart.
                var PerfElapsed = DateTime.Now - PerfStart;
                // For an elapsed time of 1234 ms this gives "1.23".
                string TimeTaken = string.Format("{0:0.00}", TimeSpan.FromMilliseconds(PerfElapsed.TotalMilliseconds).TotalSeconds);

                // Metrics are read only after the waits end, so they describe the page as it
                // stands at that moment; the same dictionary is also assigned to the helper's
                // PerformanceMetrics property.
                var metrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = metrics;

                // The keys LoadTime, TotalTransferredKB and TotalResourcesKB read below must be
                // present in the metrics returned by GetPerformanceMetrics.
                var columnValues = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "V9 Configuration_AreaSettings > Area Info Tab",
                    MethodName = url,
                    TestResult = pass,
                    Duration = Math.Round(PerfElapsed.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    WidgetName = "V9 Configuration_AreaSettings > Area Info Tab"
                };

                // The row is an anonymous object: its property names are the only labels it
                // carries, and Url and MethodName both hold the page URL.
                pageTestResultLog.CreateLog(columnValues);
                // Folds the Area Info result in before pass is reused; once any step is false,
                // allPassed stays false for the rest of the method.
                allPassed &= pass;

                //################# Tab2

                PerfStart = DateTime.Now;
                // The class test is an exact string match, so a tab whose class attribute holds
                // any extra class will not match this path.
                var Tab2 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Dataset']");
                // The tab must be both displayed and enabled before it is clicked; until then the
                // wait keeps polling for up to 60 seconds.
                var Tab2foo = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                             .Until(driver =>
                             {
                                 try
                                 {
                                     // FindElement throws NoSuchElementException while the tab is
                                     // absent; the catch turns that into false so the wait keeps
                                     // polling rather than failing.
                                     IWebElement ss_op_hours = driver.FindElement(Tab2);
                                     return ss_op_hours.Displayed && ss_op_hours.Enabled;
                                 }
                                 catch (NoSuchElementException)
                                 {
                                     return false;
                                 }
                             }
                             );
                // The tab is looked up again by the same path, and this element is the one that
                // gets clicked.
                IWebElement Tab_Datatset = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Dataset']"));

                // The click starts the Dataset tab's requests, which the jQuery wait below waits
                // out before the timing stops.
                Tab_Datatset.Click();

                try
                {
                    // After the click, waits for the tab's AJAX calls to finish before the timing
                    // is stopped.
                    var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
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
                    // pass is set afresh for this tab, so an earlier false survives only in
                    // allPassed.
                    pass = true;
                }
                catch (WebDriverTimeoutException)
                {
                    Console.WriteLine("Element not found");
                    // A timeout here fails only this tab's row; the code moves on to the next tab.
                    pass = false;
                }

                // The Dataset time runs from before the 60-second visibility wait to the end of
                // the jQuery wait, so the time spent waiting for the tab to appear is included.
                PerfElapsed = DateTime.Now - PerfStart;
                TimeTaken = string.Format("{0:0.00}", TimeSpan.FromMilliseconds(PerfElapsed.TotalMilliseconds).TotalSeconds);

                // The metrics are read again after each tab so the row reflects the browser state
                // after that tab loaded.
                var metricsTab2 = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = metricsTab2;

                // Duration is the elapsed seconds rounded to two places by Math.Round: an elapsed
                // time of 2.346 s gives 2.35.
                var columnValues1 = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "V9 Configuration_AreaSettings > Dataset Tab",
                    MethodName = url,
                    TestResult = pass,
                    Duration = Math.Round(PerfElapsed.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = metricsTab2["LoadTime"],
                    TotalTransferredKB = metricsTab2["TotalTransferredKB"],
                    TotalResourcesKB = metricsTab2["TotalResourcesKB"],
                    WidgetName = "V9 Configuration_AreaSettings > Dataset Tab"
                };

                // With every step completing, Area Info, Dataset and Operating Hours give three
                // rows for this page.
                pageTestResultLog.CreateLog(columnValues1);
                allPassed &= pass;
                //## Tab3

                PerfStart = DateTime.Now;

                // The Operating Hours step repeats the Dataset order: wait for the tab, click it,
                // wait for jQuery, read metrics, then log its own row.
                var Tab3 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Operating Hours']");
                // If this tab is not displayed and enabled within 60 seconds, the
                // WebDriverTimeoutException is not caught locally; it goes to the outer catch and
                // no Operating Hours row is written.
                var Tab3foo = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                             .Until(driver =>
                             {
                                 try
                                 {
                                     IWebElement ss_op_hours = driver.FindElement(Tab3);
                                     return ss_op_hours.Displayed && ss_op_hours.Enabled;
                                 }
                                 catch (NoSuchElementException)
                                 {
                                     return false;
                                 }
                             }
                             );
                // Tab_Operating_hours is found by the same path used in the wait just above.
                IWebElement Tab_Operating_hours = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Operating Hours']"));
                Tab_Operating_hours.Click();

                try
                {
                    var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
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
                    pass = true;
                }
                catch (WebDriverTimeoutException)
                {
                    Console.WriteLine("Element not found");
                    pass = false;
                }

                // Measured from the PerfStart taken just before the Operating Hours visibility
                // wait.
                PerfElapsed = DateTime.Now - PerfStart;
                TimeTaken = string.Format("{0:0.00}", TimeSpan.FromMilliseconds(PerfElapsed.TotalMilliseconds).TotalSeconds);

                var metricsTab3 = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = metricsTab3;

                var columnValues2 = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "V9 Configuration_AreaSettings > Operating Hours Tab",
                    MethodName = url,
                    TestResult = pass,
                    Duration = Math.Round(PerfElapsed.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = metricsTab3["LoadTime"],
                    TotalTransferredKB = metricsTab3["TotalTransferredKB"],
                    TotalResourcesKB = metricsTab3["TotalResourcesKB"],
                    WidgetName = "V9 Configuration_AreaSettings > Operating Hours Tab"
                };

                // Last row written for the area settings page.
                pageTestResultLog.CreateLog(columnValues2);
                allPassed &= pass;
            }
            catch (Exception ex)
            {
                // Any exception from the tab steps lands here, such as a tab wait timeout or a
                // failed lookup; rows already written remain, and later tabs get none.
                Console.WriteLine(ex);
                // Setting pass false here fails the test even when allPassed is still true.
                pass = false;
            }
            // Worked case: Area Info true, Dataset false, Operating Hours true leaves pass true
            // from the last step but allPassed false, so pass becomes false and the test fails.
            pass = pass && allPassed;
        }


        // At this point pass is true only if every step was true and no exception reached the
        // catch above.
        if (pass)
        {
            // Assert.Pass ends the test at once by throwing NUnit's success exception.
            Assert.Pass();
        }
        else
        {
            // Assert.Fail throws, so a failed run is reported as a test failure after whatever
            // rows could be written.
            Assert.Fail();
        }




    }
    /// <summary>
    /// Runs after each test, even a failed one, so the browser is closed between tests.
    /// </summary>
    [TearDown]
    public void close_Browser()
    {
        // Closes the browser through the same helper that SetUp started.
        driverUtil.Close();
    }
}


/// <summary>
/// Opens the company settings page and records load time and transfer sizes for its Settings,
/// Billing, Report Configuration, Email Server and Data tabs.
/// </summary>
public class Velrator_V9_Settings_Configuration_Company
{
    /// <summary>
    /// Set once in the constructor; receives up to five rows per run, one per company settings tab.
    /// </summary>
    private PageTestResultLog pageTestResultLog;

    /// <summary>
    /// Assigned in the test and again in DashBoardReady; every wait, lookup and click below uses
    /// the driver from the most recent assignment.
    /// </summary>
    private IWebDriver _webDriver;
    /// <summary>
    /// The one helper shared by SetUp, the test, the metrics reads and TearDown.
    /// </summary>
    SeleniumBase driverUtil = new SeleniumBase();


    public Velrator_V9_Settings_Configuration_Company()
    {
        pageTestResultLog = new PageTestResultLog();

    }

    /// <summary>
    /// NUnit runs this before each test, so every test starts with a new browser.
    /// </summary>
    [SetUp]
    public void start_Browser()
    {
        driverUtil.Init_Browser();
    }

    /// <summary>
    /// Ignored in the same way, so the company page is measured only when NUnit is allowed to run
    /// this test.
    /// </summary>
    [Test]
    [Ignore("This test is currently being ignored.")]
    public void CorrectLoginCredential()
    {


        // This login starts from the site root instead of the /v9/ path; the title check and
        // redirect condition that follow are unchanged.
        string url = "https://v9.portal.example/";

        _webDriver = driverUtil.getDriverAndSetUrl(url);
        _webDriver.Navigate().GoToUrl(url);

        Assert.True(_webDriver.Title.Contains("V9"));

        // No wait comes before these lookups, so the login form has to be present as soon as
        // navigation returns.
        _webDriver.FindElement(By.Id("username")).SendKeys("test.user@portal.example");
        _webDriver.FindElement(By.Id("password")).SendKeys("PASSWORD_PLACEHOLDER");
        _webDriver.FindElement(By.Id("kc-login")).Submit();

        // Login is taken as complete when the browser has been redirected to the dashboard viewer.
        var dashboardReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                            .Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

        if (dashboardReady)
        {
            // Runs the company page measurement in the same browser, so its final assert decides
            // this test's result.
            DashBoardReady();
        }

    }

    /// <summary>
    /// Measures the company settings page: one row for the tab open on arrival, then four tabs
    /// clicked in turn, each with its own timing and metrics. Ends with Assert.Pass or Assert.Fail
    /// from the combined result, unless an exception other than a timeout escapes the navigation or
    /// first waits.
    /// </summary>
    public void DashBoardReady()
    {
        // Takes no query parameters, unlike the area settings URL.
        string url = "https://v9.portal.example/v9/Configuration/CompanySettings";
        Console.WriteLine(url);
        _webDriver = driverUtil.getDriverAndSetUrl(url);
        _webDriver.Navigate().GoToUrl(url);
        // PerfStart is taken after GoToUrl returns, so the first row's time covers only the
        // background requests after the document load.
        var PerfStart = DateTime.Now;
        // Same flag scheme as the area page, with five steps folded into allPassed here.
        bool pass = false;
        bool allPassed = true;




        try
        {
            try
            {

                // Until keeps polling while no jQuery AJAX request is pending and throws
                // WebDriverTimeoutException after 30 seconds.
                bool isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string javascript = "return jQuery.active == 0";
                    // The cast requires a boolean from the script for the wait to keep polling.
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


                if (isPageReady)
                {
                    // Wait to load page
                    try
                    {
                        // Second jQuery wait with its own 30-second limit; pass is set true only
                        // when it also returns.
                        var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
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
                        pass = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        // pass stays false, so the Settings Tab row is logged as failed.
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
                // Reached when the first wait times out; the finally block still times and logs
                // the Settings tab with pass false.
                Console.WriteLine("Element not found or a timeout occurred");
            }
        }
        finally
        {
            // Catching here keeps a failure in any of the four clicked tabs from skipping the
            // final assert.
            try
            {
                var PerfElapsed = DateTime.Now - PerfStart;
                string TimeTaken = string.Format("{0:0.00}", TimeSpan.FromMilliseconds(PerfElapsed.TotalMilliseconds).TotalSeconds);

                var metrics = driverUtil.GetPerformanceMetrics();
                // Metrics are read after the initial waits and also assigned to the helper's
                // PerformanceMetrics property.
                driverUtil.PerformanceMetrics = metrics;

                // The Settings tab is open on arrival, so this first row is logged without a
                // click.
                var columnValues = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "V9 Configuration_CompanySettings > Settings Tab",
                    MethodName = url,
                    TestResult = pass,
                    Duration = Math.Round(PerfElapsed.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    WidgetName = "V9 Configuration_CompanySettings > Settings Tab"
                };

                pageTestResultLog.CreateLog(columnValues);
                // With five steps, one false among them leaves allPassed false from that point on.
                allPassed &= pass;

                //################# Tab2

                PerfStart = DateTime.Now;
                // The class test is an exact string match, so a tab whose class attribute holds
                // any extra class will not match this path.
                var Tab2 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Billing']");
                // The tab must be displayed and enabled before it is clicked; the wait retries for
                // up to 60 seconds.
                var Tab2foo = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                             .Until(driver =>
                             {
                                 try
                                 {
                                     // An absent element counts as not ready, so the wait polls
                                     // until Billing shows up or 60 seconds pass.
                                     IWebElement ss_op_hours = driver.FindElement(Tab2);
                                     return ss_op_hours.Displayed && ss_op_hours.Enabled;
                                 }
                                 catch (NoSuchElementException)
                                 {
                                     return false;
                                 }
                             }
                             );
                // Tab_Datatset holds the Billing tab here, found by the same path as the wait
                // above.
                IWebElement Tab_Datatset = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Billing']"));

                Tab_Datatset.Click();

                try
                {
                    var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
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
                    // pass reflects only the Billing step; earlier results are kept in allPassed.
                    pass = true;
                }
                catch (WebDriverTimeoutException)
                {
                    Console.WriteLine("Element not found");
                    pass = false;
                }

                // Billing time includes the wait for the tab to appear, the click and the jQuery
                // wait.
                PerfElapsed = DateTime.Now - PerfStart;
                TimeTaken = string.Format("{0:0.00}", TimeSpan.FromMilliseconds(PerfElapsed.TotalMilliseconds).TotalSeconds);

                var metricsTab2 = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = metricsTab2;

                // Duration example: an elapsed time of 0.004 s rounds to 0, so very fast steps are
                // logged as zero.
                var columnValues1 = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "V9 Configuration_CompanySettings > Billing Tab",
                    MethodName = url,
                    TestResult = pass,
                    Duration = Math.Round(PerfElapsed.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = metricsTab2["LoadTime"],
                    TotalTransferredKB = metricsTab2["TotalTransferredKB"],
                    TotalResourcesKB = metricsTab2["TotalResourcesKB"],
                    WidgetName = "V9 Configuration_CompanySettings > Billing Tab"
                };

                pageTestResultLog.CreateLog(columnValues1);
                allPassed &= pass;
                //## Tab3

                PerfStart = DateTime.Now;

                // Report Configuration follows the same order: visibility wait, click, jQuery
                // wait, metrics, row.
                var Tab3 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Report Configuration']");
                // A 60-second timeout here goes to the outer catch, so neither this tab nor the
                // two after it gets a row.
                var Tab3foo = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                             .Until(driver =>
                             {
                                 try
                                 {
                                     IWebElement ss_op_hours = driver.FindElement(Tab3);
                                     return ss_op_hours.Displayed && ss_op_hours.Enabled;
                                 }
                                 catch (NoSuchElementException)
                                 {
                                     return false;
                                 }
                             }
                             );
                // Tab_Operating_hours holds the Report Configuration tab here.
                IWebElement Tab_Operating_hours = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Report Configuration']"));
                Tab_Operating_hours.Click();

                try
                {
                    var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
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
                    pass = true;
                }
                catch (WebDriverTimeoutException)
                {
                    Console.WriteLine("Element not found");
                    pass = false;
                }

                // Measured from the PerfStart taken just before the Report Configuration
                // visibility wait.
                PerfElapsed = DateTime.Now - PerfStart;
                TimeTaken = string.Format("{0:0.00}", TimeSpan.FromMilliseconds(PerfElapsed.TotalMilliseconds).TotalSeconds);

                var metricsTab3 = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = metricsTab3;

                var columnValues2 = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "V9 Configuration_CompanySettings > Report Configuration Tab",
                    MethodName = url,
                    TestResult = pass,
                    Duration = Math.Round(PerfElapsed.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = metricsTab3["LoadTime"],
                    TotalTransferredKB = metricsTab3["TotalTransferredKB"],
                    TotalResourcesKB = metricsTab3["TotalResourcesKB"],
                    WidgetName = "V9 Configuration_CompanySettings > Report Configuration Tab"
                };

                pageTestResultLog.CreateLog(columnValues2);
                allPassed &= pass;

                //## Tab4
                PerfStart = DateTime.Now;

                // Email Server repeats the same sequence, with its own PerfStart, pass and row.
                var Tab4 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Email Server']");
                var Tab4foo = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                             .Until(driver =>
                             {
                                 try
                                 {
                                     IWebElement ss_op_hours = driver.FindElement(Tab4);
                                     return ss_op_hours.Displayed && ss_op_hours.Enabled;
                                 }
                                 catch (NoSuchElementException)
                                 {
                                     return false;
                                 }
                             }
                             );
                // Found by the path the wait above has just confirmed as displayed and enabled.
                IWebElement Tab_Email_Server = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Email Server']"));
                Tab_Email_Server.Click();

                try
                {
                    var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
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
                    pass = true;
                }
                catch (WebDriverTimeoutException)
                {
                    Console.WriteLine("Element not found");
                    pass = false;
                }

                // Measured from the PerfStart set just before the Email Server visibility wait.
                PerfElapsed = DateTime.Now - PerfStart;
                TimeTaken = string.Format("{0:0.00}", TimeSpan.FromMilliseconds(PerfElapsed.TotalMilliseconds).TotalSeconds);

                var metricsTab4 = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = metricsTab4;

                var columnValues3 = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "V9 Configuration_CompanySettings > Email Server Tab",
                    MethodName = url,
                    TestResult = pass,
                    Duration = Math.Round(PerfElapsed.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = metricsTab4["LoadTime"],
                    TotalTransferredKB = metricsTab4["TotalTransferredKB"],
                    TotalResourcesKB = metricsTab4["TotalResourcesKB"],
                    WidgetName = "V9 Configuration_CompanySettings > Email Server Tab"
                };

                pageTestResultLog.CreateLog(columnValues3);
                allPassed &= pass;

                //## Tab5
                PerfStart = DateTime.Now;

                // text() is compared for equality, so 'Data' does not match a tab labelled
                // 'Dataset'.
                var Tab5 = By.XPath("//div[@class='dx-item dx-tab']//span[text()='Data']");
                // The visibility wait for the Data tab; a timeout here skips only the Data row,
                // since the other rows are already written.
                var Tab5foo = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                             .Until(driver =>
                             {
                                 try
                                 {
                                     IWebElement ss_op_hours = driver.FindElement(Tab5);
                                     return ss_op_hours.Displayed && ss_op_hours.Enabled;
                                 }
                                 catch (NoSuchElementException)
                                 {
                                     return false;
                                 }
                             }
                             );
                // Found by the same exact-text path as the wait above.
                IWebElement Tab_Data = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Data']"));
                Tab_Data.Click();

                try
                {
                    var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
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
                    pass = true;
                }
                catch (WebDriverTimeoutException)
                {
                    Console.WriteLine("Element not found");
                    pass = false;
                }

                // Measured from the PerfStart set just before the Data visibility wait.
                PerfElapsed = DateTime.Now - PerfStart;
                TimeTaken = string.Format("{0:0.00}", TimeSpan.FromMilliseconds(PerfElapsed.TotalMilliseconds).TotalSeconds);

                var metricsTab5 = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = metricsTab5;

                var columnValues4 = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "V9 Configuration_CompanySettings > Data Tab",
                    MethodName = url,
                    TestResult = pass,
                    Duration = Math.Round(PerfElapsed.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = metricsTab5["LoadTime"],
                    TotalTransferredKB = metricsTab5["TotalTransferredKB"],
                    TotalResourcesKB = metricsTab5["TotalResourcesKB"],
                    WidgetName = "V9 Configuration_CompanySettings > Data Tab"
                };

                // Fifth and last row; when every step completes, five rows are written for this
                // page.
                pageTestResultLog.CreateLog(columnValues4);
                allPassed &= pass;
            }
            catch (Exception ex)
            {
                // A timeout waiting for one of the clicked tabs, or any other exception in this
                // block, ends the tab sequence; tabs after it get no row.
                Console.WriteLine(ex);
                pass = false;
            }
            // Example: all five steps true keeps pass true; a failure in Report Configuration
            // alone still turns pass false here.
            pass = pass && allPassed;
        }


        // Assert.Pass ends the test at once by throwing NUnit's success exception.
        if (pass)
        {
            Assert.Pass();
        }
        else
        {
            // Assert.Fail throws, reporting the run as failed after the rows that could be
            // written.
            Assert.Fail();
        }




    }
    /// <summary>
    /// Runs after each test, even a failed one, so the browser is closed between tests.
    /// </summary>
    [TearDown]
    public void close_Browser()
    {
        // Closes the browser through the same helper that SetUp started.
        driverUtil.Close();
    }


}
