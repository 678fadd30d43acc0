/*
 * Runs an NUnit browser check that signs in to the portal, opens one report viewer page and times
 * how long its jQuery requests take to settle. SetUp starts a browser through driverUtil, the test
 * logs in and then calls DashBoardReady, and TearDown closes the browser. DashBoardReady waits
 * twice for jQuery.active to reach 0, then in its finally block logs the elapsed time and page
 * metrics and posts five health-check entries. The test passes only when both waits finished in
 * time.
 */
using Microsoft.EntityFrameworkCore;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Firefox;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Support.UI;
using OpenQA.Selenium.Interactions;
using System.Timers;
using System;
using Selenium.Controller;
using Selenium.Databases.PageTest;
using Selenium.Helper;

namespace Selenium.V9DashboardWidget
{
    public class VelraTor_V9_Regional_Sales_Weekly_Reports
    {
        private PageTestResultLog pageTestResultLog;

        public VelraTor_V9_Regional_Sales_Weekly_Reports()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        private IWebDriver _webDriver;
        /// <summary>
        /// Owns the browser for each test: Init_Browser in SetUp, Close in TearDown, and it
        /// supplies the metrics read after the waits.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        [Test]
        public void CorrectLoginCredential()
        {
            var url = "https://v9.portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // Assert.True throws when the title lacks "V9", ending the test before any credentials
            // are typed.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");

            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Until returns only once the address contains the viewer path; after 60 seconds it
            // throws WebDriverTimeoutException instead, which nothing here catches, so the test
            // fails without reaching DashBoardReady.
            bool urlContainsViewer = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60.00)).Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            if (urlContainsViewer)
            {
                // DashBoardReady has no Test attribute, so NUnit never runs it by itself; it runs
                // only through this call, after login.
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            var url = "https://v9.portal.example/v9/report/viewer?reportid=10166t";
            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            // The clock starts after GoToUrl returns, so Duration covers only the jQuery waits
            // and not the initial navigation.
            DateTime startTime = DateTime.Now;
            bool hasSucceed = false;

            try
            {
                // TEST - Wait until jQuery.active is 0
                bool isJQueryReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60.00)).Until(driver =>
                {
                    // jQuery.active counts the AJAX requests jQuery still has open, so 0 means
                    // none are pending; WebDriverWait re-runs this lambda until it returns true or
                    // 60 seconds pass.
                    string script = "return jQuery.active == 0";
                    // The script's boolean result comes back as a .NET bool, hence the cast;
                    // without jQuery on the page the script raises an error instead.
                    bool jQueryActive = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

                    try
                    {
                        return jQueryActive;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                // Reaching here means the first wait saw no open requests; a timeout would have
                // thrown into the outer catch.
                if (isJQueryReady)
                {
                    try
                    {
                        // TEST - Wait again until jQuery.active is 0, at most 30 seconds
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30.00));
                        // jQuery.active must be 0 again within 30 seconds, so requests started
                        // after the first idle check must finish too; both waits together take at
                        // most about 90 seconds.
                        wait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            bool jQueryActive = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

                            try
                            {
                                return jQueryActive;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");

                        // Set only here, after both waits returned, so any timeout leaves it
                        // false.
                        hasSucceed = true;
                    }
                    catch (WebDriverTimeoutException ex)
                    {
                        // A timeout of the second wait ends here; the finally block still logs the
                        // failed run.
                        Console.WriteLine("Element not found");
                    }
                }
                else
                {
                    Console.WriteLine("Page Not Ready");
                }

            }
            catch (WebDriverTimeoutException ex)
            {
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // A first-wait timeout therefore records a Duration of about 60 seconds, a
                // second-wait timeout about 30 more.
                TimeSpan timeSpan = DateTime.Now - startTime;
                string totalSeconds = string.Format("{0:0.00}", timeSpan.TotalSeconds);

                // Fetched after the waits, whatever their outcome, and stored back on driverUtil.
                var list = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = list;

                // Duration is rounded to two places, e.g. 12.3456 seconds becomes 12.35;
                // TestResult records whether both waits completed.
                var pageTest = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "[VelraTor] V9 Regional Sales Weekly Reports",
                    MethodName = url,
                    TestResult = hasSucceed,
                    Duration = Math.Round(timeSpan.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = list["LoadTime"],
                    TotalTransferredKB = list["TotalTransferredKB"],
                    TotalResourcesKB = list["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 Regional Sales Weekly Reports"
                };

                // Sitting in the finally block, this writes one row for passing and failing runs
                // alike.
                pageTestResultLog.CreateLog(pageTest);

                // One entry per metric, five in all, sharing one Id and carrying the value as
                // text; DOMContentLoadedTime and TotalRequests go only here, not into the
                // page-test row.
                var healthCheckLogs = new[]
                {
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dce744-9a2d-4c9c-853e-89519f85ba38"),
                        CreatedUtcDateTime= DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue = list["LoadTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dce744-9a2d-4c9c-853e-89519f85ba38"),
                        CreatedUtcDateTime= DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = list["TotalTransferredKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dce744-9a2d-4c9c-853e-89519f85ba38"),
                        CreatedUtcDateTime= DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = list["TotalResourcesKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dce744-9a2d-4c9c-853e-89519f85ba38"),
                        CreatedUtcDateTime= DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = list["DOMContentLoadedTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dce744-9a2d-4c9c-853e-89519f85ba38"),
                        CreatedUtcDateTime= DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = list["TotalRequests"].ToString(),
                        TotalValue = ""
                    }
                };

                foreach(var healthCheckLog in healthCheckLogs)
                {
                    // Wait blocks on each call, so entries are posted one at a time in array
                    // order; a faulted call throws out of the finally block, skipping the
                    // remaining posts and the asserts below.
                    Utility.CallApi(healthCheckLog).Wait();
                }

                // TEST - PASS
            }

            // Assert.Pass and Assert.Fail end the test by throwing NUnit result exceptions, so the
            // outcome of CorrectLoginCredential is decided here.
            if (hasSucceed)
                Assert.Pass();
            else
                Assert.Fail();
        }

        /// <summary>
        /// NUnit runs this after each test, whether it passed, failed or threw.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
