/*
 * Two NUnit fixtures sign in to the V9 dashboard, open a configuration page, click through its
 * tabs in a fixed order and log how long each tab takes to settle. SetUp starts a browser through
 * the shared helper. The ignored sign-in test fills the sign-in form and then calls
 * DashBoardReady, which waits until jQuery reports no pending requests. It then clicks each tab by
 * its visible text and builds one anonymous record per tab from a success flag, a duration and the
 * helper's performance metrics. A running allPassed flag folds every tab's outcome into the final
 * Assert, and TearDown closes the browser through the helper.
 */
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Web;

namespace Selenium.V9DashboardWidget
{
    /// <summary>
    /// Measures the company settings page. It logs five tab records in the order Settings, Billing,
    /// Report Configuration, Email Server and Data, and each new instance gets its own helper and
    /// result log.
    /// </summary>
    public class Brinoriauser1_V9_Settings_Configuration_Company 
    {
        /// <summary>
        /// Receives one CreateLog call per tab, and is created once in the constructor, so every
        /// record from this instance goes through the same log object.
        /// </summary>
        private Controller.PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Null until a navigation step runs; CorrectLoginCredential and DashBoardReady each
        /// reassign it from the helper before using it.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// Owns the browser's lifecycle: Init_Browser in SetUp and Close in TearDown. It also hands
        /// out the driver and holds the most recently read metrics snapshot.
        /// </summary>
        private Helper.SeleniumBase driverUtil = new Helper.SeleniumBase();
    

        /// <summary>
        /// Only builds the result log; the browser is not started here but in SetUp, which NUnit
        /// runs before each test.
        /// </summary>
        public Brinoriauser1_V9_Settings_Configuration_Company() 
        {
            this.pageTestResultLog = new Controller.PageTestResultLog();
        }

        /// <summary>
        /// NUnit runs this before every test, so Init_Browser has been called before any
        /// getDriverAndSetUrl call below.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {

            driverUtil.Init_Browser();
        }

        /// <summary>
        /// While the Ignore attribute stays, NUnit skips this test and with it the DashBoardReady
        /// call at its end.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.dashboard.example/";

            // The helper supplies the driver for this URL, and GoToUrl then loads the page so the
            // title check below sees the sign-in page.
            _webDriver = driverUtil.getDriverAndSetUrl(url); 
            _webDriver.Navigate().GoToUrl(url);

            // Precondition: Assert.True throws when the title lacks "V9", ending the test before
            // any credentials are typed.
            Assert.True(_webDriver.Title.Contains("V9"));

            // Fields are located by id and filled with literal values; FindElement throws
            // NoSuchElementException if either id is absent, which fails the test.
            _webDriver.FindElement(By.Id("username")).SendKeys("testuser1@mail.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            // Submit on the button element submits its enclosing form rather than clicking the
            // button.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Sign-in counts as done when the document is fully loaded and the login button no
            // longer exists. Until either returns true or throws WebDriverTimeoutException after
            // 60 s, so reaching the if means the condition held.
            bool isPageLoaded = new OpenQA.Selenium.Support.UI.WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (isPageLoaded)
            {
                // Runs the tab walk after sign-in and inside this test, so its Assert.Pass or
                // Assert.Fail decides the test's outcome.
                DashBoardReady();
            }
        }

        /// <summary>
        /// Opens the company settings page, waits for background requests to go idle, then logs the
        /// Settings tab and clicks through four more tabs, logging each. All logging sits in the
        /// finally block, so tab records are written even when the initial waits time out. The
        /// method ends by asserting on the combined result, so it is meant to run inside an NUnit
        /// test.
        /// </summary>
        public void DashBoardReady()
        {

            // Page whose tabs are measured; the tab XPaths below must exist on it.
            string url = "https://v9.dashboard.example/v9/Configuration/CompanySettings";
            Console.WriteLine(@url);
            // The field is reassigned here so every later wait, FindElement and Click uses the
            // driver returned for this page.
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            // The clock starts after GoToUrl returns, so the first Duration covers only the
            // background-request waits, not the navigation.
            DateTime startDt = DateTime.Now;
            bool pageload_success = false;
            // Starts true, and each allPassed &= pageload_success after a tab is logged can only
            // turn it false. For example, Settings true and Billing false with the rest true
            // leaves it false, and the test fails.
            bool allPassed = true;

            // Only the initial waits are inside this try; their timeout is caught below, so the
            // finally block still logs every tab.
            try
            {
                // Polls the page script until jQuery reports zero active requests, for up to 30 s.
                // The cast to bool assumes the script returns a boolean.
                bool ajaxComplete = new OpenQA.Selenium.Support.UI.WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    var script = "return jQuery.active == 0";
                    var result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                    try
                    {
                        return result;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                // Until returns true only when the condition passes, and a timeout goes to the
                // outer catch instead of reaching this test.
                if (ajaxComplete)
                {

                    // A second idle wait on the same condition. A timeout is caught right here,
                    // and pageload_success stays false for the Settings record.
                    try
                    {
                        OpenQA.Selenium.Support.UI.WebDriverWait wait = new OpenQA.Selenium.Support.UI.WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            var script = "return jQuery.active == 0";
                            var result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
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
                        // Only this line and the matching ones after each tab wait set success
                        // before logging. A tab that times out sets it back to false.
                        pageload_success = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        // Success stays false and control continues to the finally block, where
                        // the Settings tab is still logged as failed.
                        Console.WriteLine("Element not found");
                    }

                }
                else
                {
                    // Reached only if Until returned false, and success stays false.
                    Console.WriteLine("Page Not Ready");
                }
            }
            catch (WebDriverTimeoutException)
            {
                // The first idle wait timed out, so success stays false. The finally block still
                // runs and logs the Settings tab, and the later tabs are still attempted.
                Console.WriteLine("Element not found or a timeout occurred");

            }
            finally
            {
                // Covers all five tab records. Any exception in here ends the walk, including a 60
                // s clickable-wait timeout, a failed click or a missing metrics key. The remaining
                // tabs are then not logged, and the test fails through the catch below.
                try
                {


                    // Seconds between the start mark and now. For example, 3.456 s is logged as
                    // Duration 3.46.
                    TimeSpan ts_endtime = DateTime.Now - startDt;
                    string endtime = string.Format("{0:0.00}", ts_endtime.TotalSeconds);
                    // The keys LoadTime, TotalTransferredKB and TotalResourcesKB are read below.
                    // If one is missing, the indexer throws and the catch at the end skips
                    // every later tab.
                    Dictionary<string, object> timings = driverUtil.GetPerformanceMetrics();

                    // Overwrites the helper's stored snapshot, so after the walk it holds only the
                    // last tab's metrics.
                    driverUtil.PerformanceMetrics = timings;

                    // TestResult records pageload_success as it is at this moment, not the final
                    // test outcome.
                    var testResult = new
                    {
                        DateTime = System.DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 Configuration_CompanySettings > Settings Tab",
                        MethodName = url,
                        TestResult = (pageload_success == true),
                        Duration = Math.Round(ts_endtime.TotalSeconds, 2),
                        CompanyId = 19011,
                        LoadTime = timings["LoadTime"],
                        TotalTransferredKB = timings["TotalTransferredKB"],
                        TotalResourcesKB = timings["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_CompanySettings > Settings Tab"
                    };
                    // Every record has the same members, so the log receives one shape for each
                    // tab. Only the tab name in WebsiteName and WidgetName, the result, the
                    // duration and the metrics differ between records.
                    pageTestResultLog.CreateLog(testResult);
                    // Folds this tab's outcome into allPassed before pageload_success is reused
                    // for the next tab.
                    allPassed &= pageload_success;

                    //CLick next page
                    DateTime loadStartDateTime = DateTime.Now;
                    // XPath @class= compares the whole attribute string. A tab div whose class is
                    // exactly "dx-item dx-tab" matches, but one with an added class such as a
                    // selected-state class does not, and its span then cannot be found.
                    string companyBillingTabXpath = "//div[@class='dx-item dx-tab']//span[text()='Billing']";
                    By Tab2 = By.XPath(companyBillingTabXpath);

                    // Waits up to 60 s until the Billing tab exists, is displayed and is enabled.
                    // NoSuchElementException keeps the polling going, but a final timeout is not
                    // caught locally and ends the walk through the outer catch.
                    var wait = new OpenQA.Selenium.Support.UI.WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                    wait.Until(driver =>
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

                    // Find the element using the XPath selector
                    var element2 = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Billing']"));
                    // Click the element
                    element2.Click();

                    try
                    {
                        // After the click, the tab is treated as loaded once no jQuery requests
                        // are pending. A timeout sets pageload_success back to false.
                        OpenQA.Selenium.Support.UI.WebDriverWait wait3 = new OpenQA.Selenium.Support.UI.WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        // Same idle condition as the initial waits. It runs after the click, so
                        // requests started by the tab switch must finish before success is set.
                        wait3.Until(driver =>
                        {
                            var script = "return jQuery.active == 0";
                            var result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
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
                        pageload_success = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        Console.WriteLine("Element not found");
                        // Resets the flag so a true left over from the Settings tab is not logged
                        // as this tab's result.
                        pageload_success = false;
                    }

                    // This tab's clock started before the wait for the tab to become clickable, so
                    // that wait is part of its Duration.
                    TimeSpan ts_endtime3 = DateTime.Now - loadStartDateTime;
                    string endtime3 = string.Format("{0:0.00}", ts_endtime3.TotalSeconds);
                    // Read after the idle wait, so the snapshot reflects the page after the
                    // Billing tab's requests. The same three keys must be present or the outer
                    // catch ends the walk.
                    Dictionary<string, object> timings3 = driverUtil.GetPerformanceMetrics();

                    driverUtil.PerformanceMetrics = timings3;
                    var testResult3 = new
                    {
                        DateTime = System.DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 Configuration_CompanySettings > Billing Tab",
                        MethodName = url,
                        TestResult = (pageload_success == true),
                        Duration = Math.Round(ts_endtime3.TotalSeconds, 2),
                        CompanyId = 19011,
                        LoadTime = timings3["LoadTime"],
                        TotalTransferredKB = timings3["TotalTransferredKB"],
                        TotalResourcesKB = timings3["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_CompanySettings > Billing Tab"
                    };
                    // Logs the Billing tab with its own duration, measured from loadStartDateTime.
                    pageTestResultLog.CreateLog(testResult3);
                    // A failed Billing tab keeps allPassed false even if every later tab succeeds.
                    allPassed &= pageload_success;

                    //CLick next page
                    DateTime loadStartDateTime4 = DateTime.Now;

                    // Same exact-class XPath rule as for Billing, here matching the tab whose span
                    // text is exactly 'Report Configuration'.
                    string reportConfigTabXpath = "//div[@class='dx-item dx-tab']//span[text()='Report Configuration']";
                    By Tab3 = By.XPath(reportConfigTabXpath);

                    // A 60 s timeout here skips the Report Configuration, Email Server and Data
                    // records.
                    var wait4 = new OpenQA.Selenium.Support.UI.WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                    wait4.Until(driver =>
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

                    // Find the element using the XPath selector
                    var element3 = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Report Configuration']"));
                    // Click the element
                    element3.Click();

                    // A timeout sets pageload_success to false in the catch below, and the tab is
                    // still logged.
                    try
                    {
                        OpenQA.Selenium.Support.UI.WebDriverWait wait3 = new OpenQA.Selenium.Support.UI.WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait3.Until(driver =>
                        {
                            var script = "return jQuery.active == 0";
                            var result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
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
                        pageload_success = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        Console.WriteLine("Element not found");
                        pageload_success = false;
                    }

                    // Covers the clickable wait, the click and the idle wait for this tab. For
                    // example, 1.2 s until clickable plus 2.3 s until idle gives Duration 3.5.
                    TimeSpan ts_endtime4 = DateTime.Now - loadStartDateTime4;
                    string endtime4 = string.Format("{0:0.00}", ts_endtime4.TotalSeconds);
                    // A missing key in this snapshot skips Email Server and Data.
                    Dictionary<string, object> timings4 = driverUtil.GetPerformanceMetrics();

                    driverUtil.PerformanceMetrics = timings4;
                    var testResult4 = new
                    {
                        DateTime = System.DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 Configuration_CompanySettings > Report Configuration Tab",
                        MethodName = url,
                        TestResult = (pageload_success == true),
                        Duration = Math.Round(ts_endtime4.TotalSeconds, 2),
                        CompanyId = 19011,
                        LoadTime = timings4["LoadTime"],
                        TotalTransferredKB = timings4["TotalTransferredKB"],
                        TotalResourcesKB = timings4["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_CompanySettings > Report Configuration Tab"
                    };
                    // Report Configuration record; its TestResult is the flag just set by this
                    // tab's idle wait.
                    pageTestResultLog.CreateLog(testResult4);
                    // Folds the Report Configuration outcome into allPassed.
                    allPassed &= pageload_success;


                    //CLick next page
                    DateTime loadStartDateTime5 = DateTime.Now;

                    // Email Server tab, matched by exact span text under the exact-class tab div.
                    string emailServerTabXpath = "//div[@class='dx-item dx-tab']//span[text()='Email Server']";
                    By Tab4 = By.XPath(emailServerTabXpath);

                    // A 60 s timeout here skips the Email Server and Data records.
                    var wait5 = new OpenQA.Selenium.Support.UI.WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                    wait5.Until(driver =>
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

                    // Find the element using the XPath selector
                    var element4 = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Email Server']"));
                    // Click the element
                    element4.Click();

                    // Same idle wait pattern; a timeout marks only this tab false before it is
                    // logged.
                    try
                    {
                        OpenQA.Selenium.Support.UI.WebDriverWait wait3 = new OpenQA.Selenium.Support.UI.WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait3.Until(driver =>
                        {
                            var script = "return jQuery.active == 0";
                            var result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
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
                        pageload_success = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        Console.WriteLine("Element not found");
                        pageload_success = false;
                    }

                    // Duration measured from loadStartDateTime5, which is taken before the
                    // clickable wait.
                    TimeSpan ts_endtime5 = DateTime.Now - loadStartDateTime5;
                    string endtime5 = string.Format("{0:0.00}", ts_endtime5.TotalSeconds);
                    Dictionary<string, object> timings5 = driverUtil.GetPerformanceMetrics();

                    driverUtil.PerformanceMetrics = timings5;
                    var testResult5 = new
                    {
                        DateTime = System.DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 Configuration_CompanySettings > Email Server Tab",
                        MethodName = url,
                        TestResult = (pageload_success == true),
                        Duration = Math.Round(ts_endtime5.TotalSeconds, 2),
                        CompanyId = 19011,
                        LoadTime = timings5["LoadTime"],
                        TotalTransferredKB = timings5["TotalTransferredKB"],
                        TotalResourcesKB = timings5["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_CompanySettings > Email Server Tab"
                    };
                    // Email Server record, logged with the helper's latest snapshot.
                    pageTestResultLog.CreateLog(testResult5);
                    // Folds the Email Server outcome into allPassed.
                    allPassed &= pageload_success;

                    //CLick next page
                    DateTime loadStartDateTime6 = DateTime.Now;

                    // Data is the last tab in the walk; after it the try block ends.
                    string dataTabXpath = "//div[@class='dx-item dx-tab']//span[text()='Data']";
                    By Tab5 = By.XPath(dataTabXpath);

                    // A 60 s timeout here skips only the Data record.
                    var wait6 = new OpenQA.Selenium.Support.UI.WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                    wait6.Until(driver =>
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

                    // Find the element using the XPath selector
                    var element5 = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Data']"));
                    // Click the element
                    element5.Click();

                    // A timeout here logs the Data tab as false.
                    try
                    {
                        OpenQA.Selenium.Support.UI.WebDriverWait wait3 = new OpenQA.Selenium.Support.UI.WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait3.Until(driver =>
                        {
                            var script = "return jQuery.active == 0";
                            var result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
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
                        pageload_success = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        Console.WriteLine("Element not found");
                        pageload_success = false;
                    }

                    // Duration of the Data tab, from loadStartDateTime6 to the end of its idle
                    // wait.
                    TimeSpan ts_endtime6 = DateTime.Now - loadStartDateTime6;
                    string endtime6 = string.Format("{0:0.00}", ts_endtime6.TotalSeconds);
                    Dictionary<string, object> timings6 = driverUtil.GetPerformanceMetrics();

                    driverUtil.PerformanceMetrics = timings6;
                    var testResult6 = new
                    {
                        DateTime = System.DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 Configuration_CompanySettings > Data Tab",
                        MethodName = url,
                        TestResult = (pageload_success == true),
                        Duration = Math.Round(ts_endtime6.TotalSeconds, 2),
                        CompanyId = 19011,
                        LoadTime = timings6["LoadTime"],
                        TotalTransferredKB = timings6["TotalTransferredKB"],
                        TotalResourcesKB = timings6["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_CompanySettings > Data Tab"
                    };
                    // Last record written by this method.
                    pageTestResultLog.CreateLog(testResult6);
                    // After this line allPassed is true only if all five logged tabs succeeded.
                    allPassed &= pageload_success;
                }

                catch (Exception ex)
                {
                    // Only the message is printed. The exception is swallowed, so the method
                    // continues to the final Assert instead of rethrowing.
                    Console.WriteLine(ex.Message);
                    // Forces a failed test whenever the walk was cut short, even if the tabs
                    // logged so far passed.
                    pageload_success = false;
                }
                // Combines the last step's flag with every logged tab. For example, a failed
                // Settings tab followed by four successful tabs gives true && false = false.
                pageload_success = pageload_success && allPassed;
            }
            // Passes only when pageload_success is still true here.
            if (pageload_success == true)
                Assert.Pass();
            else
                Assert.Fail();
        }

        /// <summary>
        /// NUnit runs this after each test, including a failed one, so the browser is closed even
        /// when Assert.Fail throws.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
          
            // Ends the helper's browser, so _webDriver must not be used after this.
            driverUtil.Close();

        }  
    }

    /// <summary>
    /// Measures the billing info page. It logs its initial Transaction view, then clicks the
    /// Settings tab and logs it, giving two records per run, and it has the same lifecycle and
    /// fields as the company settings fixture.
    /// </summary>
    public class brinoriauser1_V9_Settings_Configuration_Company_BillingInfo
    {
        /// <summary>
        /// Receives the two per-tab records through CreateLog.
        /// </summary>
        private Controller.PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Set from the helper by CorrectLoginCredential and again by DashBoardReady.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// Each instance starts and closes its own browser through this helper.
        /// </summary>
        private Helper.SeleniumBase driverUtil = new Helper.SeleniumBase();


        /// <summary>
        /// Builds the result log once per instance; the browser is started later in SetUp.
        /// </summary>
        public brinoriauser1_V9_Settings_Configuration_Company_BillingInfo()
        {
            this.pageTestResultLog = new Controller.PageTestResultLog();
        }

        /// <summary>
        /// Runs before each test so the helper has a browser before getDriverAndSetUrl is called.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {

            driverUtil.Init_Browser();
        }

        /// <summary>
        /// Skipped by NUnit while Ignore is present, and so is the DashBoardReady call it makes.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.dashboard.example/";

            // The helper supplies the driver, and GoToUrl loads the sign-in page explicitly.
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            // Fails the test before sign-in when the title lacks "V9".
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("testuser1@mail.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            // Submits the form that contains the login button.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Until returns true or throws after 60 s, so the call below runs only once the login
            // button is gone and the document is complete.
            bool isPageLoaded = new OpenQA.Selenium.Support.UI.WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (isPageLoaded)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Opens one billing record's page, waits for idle requests and logs the Transaction view.
        /// It then clicks the Settings tab and logs it too, and asserts on the combined result;
        /// both records are written from the finally block.
        /// </summary>
        public void DashBoardReady()
        {

            // The query string picks which billing record the page shows, and the Settings tab
            // XPath below must exist on that page.
            string url = "https://v9.dashboard.example/v9/Configuration/BillingInfo?financialEntityName=Sample%20Company&companyBillingId=724165f7-2bbb-4695-b01a-895ed35e3067";
            Console.WriteLine(@url);
            // Reassigns the field so the waits and clicks below use the driver for this page.
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            // Taken after GoToUrl returns, so the Transaction Duration covers only the idle waits.
            DateTime startDt = DateTime.Now;
            // Set to true once requests go idle, and logged as TestResult in both records below.
            bool pageload_success = false;
            // Starts true, and each logged tab can only turn it false, so both records must
            // succeed for the test to pass.
            bool allPassed = true;

            // A timeout in the initial waits is caught below, so both records are still attempted.
            try
            {
                // Polls jQuery.active == 0 for up to 30 s; a timeout goes to the outer catch.
                bool ajaxComplete = new OpenQA.Selenium.Support.UI.WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    var script = "return jQuery.active == 0";
                    var result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                    try
                    {
                        return result;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                // True whenever Until returned, since a failed wait throws instead.
                if (ajaxComplete)
                {

                    // The second idle wait's timeout is caught here and leaves the Transaction
                    // record false.
                    try
                    {
                        OpenQA.Selenium.Support.UI.WebDriverWait wait = new OpenQA.Selenium.Support.UI.WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            var script = "return jQuery.active == 0";
                            var result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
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
                        pageload_success = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        // Success stays false and the finally block still logs the Transaction
                        // record.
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
                // Initial wait timed out; both records are still attempted in finally.
                Console.WriteLine("Element not found or a timeout occurred");

            }
            finally
            {
                // Any exception inside this block ends the walk and fails the test through the
                // catch below.
                try
                {


                    TimeSpan ts_endtime = DateTime.Now - startDt;
                    string endtime = string.Format("{0:0.00}", ts_endtime.TotalSeconds);
                    // A missing metrics key throws here, and the Settings tab is then skipped by
                    // the catch.
                    Dictionary<string, object> timings = driverUtil.GetPerformanceMetrics();

                    // Stores this snapshot on the helper, and the Settings tab later overwrites
                    // it.
                    driverUtil.PerformanceMetrics = timings;

                    var testResult = new
                    {
                        DateTime = System.DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 Configuration_CompanySettings > Billing Info > Transaction Tab",
                        MethodName = url,
                        TestResult = (pageload_success == true),
                        Duration = Math.Round( ts_endtime.TotalSeconds,2),
                        CompanyId = 19011,
                        LoadTime = timings["LoadTime"],
                        TotalTransferredKB = timings["TotalTransferredKB"],
                        TotalResourcesKB = timings["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_CompanySettings > Billing Info > Transaction Tab"
                    };
                    // Logs the page's initial view under the Transaction tab name; no tab is
                    // clicked for it.
                    pageTestResultLog.CreateLog(testResult);
                    // A failed Transaction record keeps allPassed false even if Settings later
                    // succeeds.
                    allPassed &= pageload_success;

                    //CLick next page
                    DateTime loadStartDateTime = DateTime.Now;
                    // Exact-class XPath: it matches only a tab div whose class attribute is
                    // exactly "dx-item dx-tab" and whose span text is exactly 'Settings'.
                    string settingTabXpath = "//div[@class='dx-item dx-tab']//span[text()='Settings']";
                    By Tab2 = By.XPath(settingTabXpath);

                    // Up to 60 s for the Settings tab to be displayed and enabled; a timeout here
                    // skips the Settings record and fails the test.
                    var wait = new OpenQA.Selenium.Support.UI.WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                    wait.Until(driver =>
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

                    // Find the element using the XPath selector
                    var element2 = _webDriver.FindElement(By.XPath("//div[@class='dx-item dx-tab']//span[text()='Settings']"));
                    // Click the element
                    element2.Click();

                    try
                    {
                        // A timeout waiting for idle requests sets pageload_success back to false,
                        // and the tab is still logged.
                        OpenQA.Selenium.Support.UI.WebDriverWait wait3 = new OpenQA.Selenium.Support.UI.WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait3.Until(driver =>
                        {
                            var script = "return jQuery.active == 0";
                            var result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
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
                        // Set only after the tab's requests go idle following the click.
                        pageload_success = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        Console.WriteLine("Element not found");
                        pageload_success = false;
                    }

                    // Covers the clickable wait, the click and the idle wait for the Settings tab.
                    TimeSpan ts_endtime3 = DateTime.Now - loadStartDateTime;
                    string endtime3 = string.Format("{0:0.00}", ts_endtime3.TotalSeconds);
                    // Metrics after the Settings tab settles; a missing key ends the walk.
                    Dictionary<string, object> timings3 = driverUtil.GetPerformanceMetrics();

                    driverUtil.PerformanceMetrics = timings3;
                    var testResult3 = new
                    {
                        DateTime = System.DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 Configuration_CompanySettings > Billing Info > Settings Tab",
                        MethodName = url,
                        TestResult = (pageload_success == true),
                        Duration = Math.Round(ts_endtime3.TotalSeconds, 2),
                        CompanyId = 19011,
                        LoadTime = timings3["LoadTime"],
                        TotalTransferredKB = timings3["TotalTransferredKB"],
                        TotalResourcesKB = timings3["TotalResourcesKB"],
                        WidgetName = "V9 Configuration_CompanySettings > Billing Info > Settings Tab"
                    };
                    // Second and last record for this page.
                    pageTestResultLog.CreateLog(testResult3);
                    // After this line allPassed is true only if both records succeeded.
                    allPassed &= pageload_success;
                    
                }

                catch (Exception ex)
                {
                    // Prints the message and continues to the Assert instead of rethrowing.
                    Console.WriteLine(ex.Message);
                    pageload_success = false;
                }
                // True only when the catch was not hit and both logged records succeeded.
                pageload_success = pageload_success && allPassed;
            }
            // Assert.Pass and Assert.Fail both end the test by throwing NUnit's result exceptions,
            // and TearDown then runs.
            if (pageload_success == true)
                Assert.Pass();
            else
                Assert.Fail();
        }

        /// <summary>
        /// Runs after each test, whether it passed or failed.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {

            // Closes the helper's browser, ending the session opened in SetUp.
            driverUtil.Close();

        }
    }
}
