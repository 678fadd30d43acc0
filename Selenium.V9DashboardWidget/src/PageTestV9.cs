/*
 * Holds three NUnit fixtures that follow one flow and differ only in the page they open and the
 * names they log. Two open report viewers with different dashboardId values, and one opens a
 * dashboard page with no id. In each fixture, SetUp and TearDown open and close the fixture's
 * SeleniumBase browser around the test. The test logs in, waits for the login form to vanish, and
 * calls DashBoardReady. DashBoardReady polls jQuery's active-request count twice, logs timing and
 * transfer sizes through PageTestResultLog in its finally block, then passes or fails. All three
 * tests carry Ignore, so NUnit skips them.
 */
using System;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Selenium.Helper;
using Selenium.Controller;

namespace Selenium.V9DashboardWidget
{
    public class DraveRel_V9_Area_Area_Group_Level_Report_Monthly
    {
        /// <summary>
        /// NUnit reuses the fixture instance, so this one helper is shared by setup, the test and
        /// teardown of the monthly fixture.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;

        public DraveRel_V9_Area_Area_Group_Level_Report_Monthly()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            // Must run before the test, because CorrectLoginCredential obtains its driver from the
            // browser opened here.
            driverUtil.Init_Browser();
        }

        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.portal.example";

            _webDriver = driverUtil.getDriverAndSetUrl(url);

            _webDriver.Navigate().GoToUrl(url);
            // A title without "V9" fails the test before the username field is touched.
            Assert.True(_webDriver.Title.Contains("V9"));


            _webDriver.FindElement(By.Id("username")).SendKeys("qa.tester@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            // Submitting the form holding kc-login starts the login round trip that the wait below
            // watches for.
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            IJavaScriptExecutor js = (IJavaScriptExecutor)_webDriver;

            // Succeeds once readyState is "complete" and the kc-login element no longer exists. A
            // 60 s timeout throws, so DashBoardReady is never reached on a stuck login.
            bool IsPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until((d) =>
            {
                return js.ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0;
            });
            if (IsPageReady == true)
            {
                DashBoardReady(); // Only calls the next test method if the first test succeeds

            }

        }

        /// <summary>
        /// Called from the login test rather than run by NUnit directly; ends by throwing through
        /// Assert.Pass or Assert.Fail.
        /// </summary>
        public void DashBoardReady()
        {
            DateTime start = DateTime.Now;
            string url = "https://v9.portal.example/v9/Report/DashboardViewer?dashboardId=19895";
            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);

            // Navigates explicitly after getDriverAndSetUrl; startTime is read only after this
            // call returns.
            _webDriver.Navigate().GoToUrl(url);
            // Start high-precision timing
            DateTime startTime = DateTime.Now;
            // Set to true only when both waits below complete; its value at that point is written
            // to the log as TestResult.
            bool isDashBoardReady = false;
            try
            {
                // Wait for AJAX calls to complete
                bool ajaxCompleted = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string script = "return jQuery.active == 0";
                    // Casts the script's object result to bool; the lambda returns true once
                    // jQuery reports zero active requests, and Until retries it for up to 30 s.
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

                // Check if AJAX calls are completed
                if (ajaxCompleted)
                {
                    try
                    {
                        // A second 30 s poll of the same jQuery condition. Its timeout is handled
                        // by the inner catch, leaving isDashBoardReady false.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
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
                        isDashBoardReady = true;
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
                // A timeout in the first wait lands here, and the finally block still runs, so a
                // failing entry is logged.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {   // End high-precision timing
                // Measured from after navigation to now. If both waits together took 4.5 s,
                // loadTime is 4.5 s and Duration logs 4.5.
                var loadTime = DateTime.Now - startTime;
                string roundLoadTime = String.Format("{0:0.00}", loadTime.TotalSeconds);
                // Retrieve performance metrics using GetPerformanceMetrics()
                var performanceMetrics = driverUtil.GetPerformanceMetrics();

                // Keeps a copy of the metrics reference on driverUtil in addition to logging the
                // three fields below.
                driverUtil.PerformanceMetrics = performanceMetrics;

                // Url and MethodName carry the same string, and TestResult is whatever
                // isDashBoardReady held when the waits ended.
                var test_log = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "[DraveRel] V9 Area/Area Group Level Report (Monthly)",
                    MethodName = url,
                    TestResult = isDashBoardReady,
                    Duration = Math.Round(loadTime.TotalSeconds, 2),
                    CompanyId = 17603,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],       // Transferred KB!
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "[DraveRel] V9 Area/Area Group Level Report (Monthly)"
                };

                pageTestResultLog.CreateLog(test_log);

            }

            // Runs only after the log entry is written, so passing and failing runs both leave an
            // entry.
            if (isDashBoardReady)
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
            // Closes the browser after each test whether it passed or failed.
            driverUtil.Close();
        }
    }
}

namespace Selenium.V9DashboardWidget
{
    public class DraveRel_V9_Area_Area_Group_Level_Report_Weekly
    {
        /// <summary>
        /// One SeleniumBase per fixture instance, shared by start_Browser, the weekly test and
        /// close_Browser.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;

        public DraveRel_V9_Area_Area_Group_Level_Report_Weekly()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            // Opens the browser before each test, so the later calls to driverUtil find it ready.
            driverUtil.Init_Browser();
        }

        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.portal.example";

            _webDriver = driverUtil.getDriverAndSetUrl(url);

            _webDriver.Navigate().GoToUrl(url);
            // Checks the landing page title before logging in, and ends the test on a mismatch.
            Assert.True(_webDriver.Title.Contains("V9"));


            _webDriver.FindElement(By.Id("username")).SendKeys("qa.tester@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            IJavaScriptExecutor js = (IJavaScriptExecutor)_webDriver;

            // Waits up to 60 s for the page to finish loading with no kc-login element left. On
            // timeout the exception ends the test without running DashBoardReady.
            bool IsPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until((d) =>
            {
                return js.ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0;
            });
            if (IsPageReady == true)
            {
                DashBoardReady(); // Only calls the next test method if the first test succeeds

            }

        }

        /// <summary>
        /// Reached only from CorrectLoginCredential, which has already logged in within the same
        /// test, before TearDown closes the browser.
        /// </summary>
        public void DashBoardReady()
        {
            DateTime start = DateTime.Now;
            string url = "https://v9.portal.example/v9/Report/DashboardViewer?dashboardId=19896";
            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);

            // Navigation happens before startTime is read, so the recorded duration excludes the
            // GoToUrl call itself.
            _webDriver.Navigate().GoToUrl(url);
            // Start high-precision timing
            DateTime startTime = DateTime.Now;
            // Starts false, so any timeout leaves the entry and the assertion marked as failed.
            bool isDashBoardReady = false;
            try
            {
                // Wait for AJAX calls to complete
                bool ajaxCompleted = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string script = "return jQuery.active == 0";
                    // The script checks jQuery's in-flight request counter. Until keeps calling
                    // the lambda until it returns true or 30 s elapse, then throws
                    // WebDriverTimeoutException.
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

                // Check if AJAX calls are completed
                if (ajaxCompleted)
                {
                    try
                    {
                        // Repeats the jQuery check with its own 30 s limit. Only when it returns
                        // does the code mark the page ready.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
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
                        isDashBoardReady = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        // A timeout in the second wait is absorbed here, so control still reaches
                        // the finally block with isDashBoardReady false.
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
                // Catches a timeout from the first wait; the run is then logged as a failure, with
                // a duration near 30 s.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {   // End high-precision timing
                // The log entry is built here, so it is written on both the success and timeout
                // paths. A 30 s timeout yields a Duration of about 30.0.
                var loadTime = DateTime.Now - startTime;
                string roundLoadTime = String.Format("{0:0.00}", loadTime.TotalSeconds);
                // Retrieve performance metrics using GetPerformanceMetrics()
                var performanceMetrics = driverUtil.GetPerformanceMetrics();

                driverUtil.PerformanceMetrics = performanceMetrics;

                // WebsiteName and WidgetName must change together, because they identify the weekly
                // row among rows that share the same CompanyId.
                var test_log = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "[DraveRel] V9 Area/Area Group Level Report (Weekly)",
                    MethodName = url,
                    TestResult = isDashBoardReady,
                    Duration = Math.Round(loadTime.TotalSeconds, 2),
                    CompanyId = 17603,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],       // Transferred KB!
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "[DraveRel] V9 Area/Area Group Level Report (Weekly)"
                };

                // Writes the anonymous object through PageTestResultLog before the assertion below
                // can throw.
                pageTestResultLog.CreateLog(test_log);

            }

            // Decides the test result only from isDashBoardReady, after logging is done.
            if (isDashBoardReady)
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
            // Runs after each test and shuts the browser that start_Browser opened.
            driverUtil.Close();
        }
    }
}


namespace Selenium.V9DashboardWidget
{
    public class DraveRel_V9_dashboard_AllDashboards
    {
        /// <summary>
        /// Shared by every step of this fixture because NUnit keeps one fixture instance.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;

        public DraveRel_V9_dashboard_AllDashboards()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            // Creates the browser before the test so getDriverAndSetUrl has one to work with.
            driverUtil.Init_Browser();
        }

        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.portal.example/";

            _webDriver = driverUtil.getDriverAndSetUrl(url);

            _webDriver.Navigate().GoToUrl(url);
            // Stops the test early if the landing page title lacks "V9".
            Assert.True(_webDriver.Title.Contains("V9"));


            _webDriver.FindElement(By.Id("username")).SendKeys("qa.tester@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            IJavaScriptExecutor js = (IJavaScriptExecutor)_webDriver;

            // Treats the login as finished once loading is complete and the kc-login button has
            // disappeared, and gives up with an exception after 60 s.
            bool IsPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until((d) =>
            {
                return js.ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0;
            });
            if (IsPageReady == true)
            {
                DashBoardReady(); // Only calls the next test method if the first test succeeds

            }

        }

        /// <summary>
        /// Same wait-log-assert sequence as the report fixtures, applied to the dashboard list
        /// page.
        /// </summary>
        public void DashBoardReady()
        {
            // This page takes no dashboardId, so every run records the same Url.
            string url = "https://v9.portal.example/v9/dashboard/v9Dashboard";
            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);

            // Timing begins only after this navigation returns.
            _webDriver.Navigate().GoToUrl(url);
            // Start high-precision timing
            DateTime startTime = DateTime.Now;
            // Flips to true only after the second jQuery wait returns; otherwise the entry records
            // a failure.
            bool isDashBoardReady = false;
            try
            {
                // Wait for AJAX calls to complete
                bool ajaxCompleted = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string script = "return jQuery.active == 0";
                    // A true result means jQuery reports no pending requests. Until polls this for
                    // up to 30 s before throwing.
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

                // Check if AJAX calls are completed
                if (ajaxCompleted)
                {
                    try
                    {
                        // Second 30 s poll of the same condition; on success it prints "Page
                        // Ready" and sets the flag.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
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
                        isDashBoardReady = true;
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
                // Handles a first-wait timeout; the flag stays false and logging still follows.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {   // End high-precision timing
                // Covers success and timeout alike: the span runs from after navigation to this
                // point, rounded to two decimals for Duration, e.g. 7.891 s becomes 7.89.
                var loadTime = DateTime.Now - startTime;
                string roundLoadTime = String.Format("{0:0.00}", loadTime.TotalSeconds);
                // Retrieve performance metrics using GetPerformanceMetrics()
                var performanceMetrics = driverUtil.GetPerformanceMetrics();

                driverUtil.PerformanceMetrics = performanceMetrics;

                // Both names hold the same label. Url and MethodName hold the same page address.
                var test_log = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "V9 All Dashboard",
                    MethodName = url,
                    TestResult = isDashBoardReady,
                    Duration = Math.Round(loadTime.TotalSeconds, 2),
                    CompanyId = 17603,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],       // Transferred KB!
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "V9 All Dashboard"
                };

                pageTestResultLog.CreateLog(test_log);

            }

            if (isDashBoardReady)
            {
                // Assertion comes last so the log entry is already written when NUnit records the
                // result.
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
            // Closes the browser after each test, whatever its outcome.
            driverUtil.Close();
        }
    }
}
