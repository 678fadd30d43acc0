/*
 * Signs in through a browser form, then measures how long an hourly analytics page takes until
 * jQuery reports no AJAX requests in flight, and reports the result as an NUnit test. Setup starts
 * the browser and teardown closes it; between them, CorrectLoginCredential submits credentials and
 * calls DashBoardReady once the address reaches the viewer path. DashBoardReady runs a 60-second
 * and then a 30-second readiness poll. In its finally block it stores one page result record and
 * posts five per-metric health-check entries. It passes or fails the test only after those writes
 * complete.
 */
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using SeleniumExtras.WaitHelpers;
using System;
using System.Collections.Generic;
using Selenium.Helper;
using Selenium.Controller;
using Selenium.Databases.PageTest;

namespace Selenium.V9DashboardWidget
{
    public class VelraTor_V9_Hourly_Data_Analytics
    {
        /// <summary>
        /// Built in the constructor. Its single use is the CreateLog call in DashBoardReady's
        /// finally block.
        /// </summary>
        private PageTestResultLog pageTestResultLog;

        public VelraTor_V9_Hourly_Data_Analytics()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        private IWebDriver _webDriver;
        /// <summary>
        /// The single browser helper for the fixture. Setup, both navigations, the metrics read and
        /// teardown all go through it.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();

        /// <summary>
        /// NUnit calls this before the test, so the browser exists before CorrectLoginCredential
        /// asks for a driver.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// NUnit's entry point for this fixture. The page timing in DashBoardReady happens only
        /// through this method, after the sign-in steps succeed.
        /// </summary>
        [Test]
        public void CorrectLoginCredential()
        {
            var URL = "https://v9.analytics.example";

            _webDriver = driverUtil.getDriverAndSetUrl(URL);


            _webDriver.Navigate().GoToUrl(URL);


            // A title without the expected text fails the test at once, and no credentials are
            // entered.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("helpdesk.user@analytics.example");

            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");

            // The sign-in element's Submit posts its surrounding form.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Until returns true once the address contains the viewer path, compared
            // case-sensitively. After 60 seconds without that, it throws
            // WebDriverTimeoutException, which propagates out of the test uncaught.
            bool res = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d =>
            {
                return d.Url.Contains("/v9/dashboard/Viewer");
            });

            if (res)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// IsLoadSuccess decides the result. Only the path where both polls return sets it true.
        /// Any timeout leaves it false, yet the finally block still logs metrics before the closing
        /// assertion.
        /// </summary>
        public void DashBoardReady()
        {



            var URL = "https://v9.analytics.example/v9/Dashboard/HourlyDataAnalytics";

            System.Console.WriteLine(URL);

            // Asks the helper for a driver for this page's URL, replacing the sign-in reference,
            // and then navigates to it.
            _webDriver = driverUtil.getDriverAndSetUrl(URL);

            _webDriver.Navigate().GoToUrl(URL);


            // Timing starts after navigation returns, so only the two polls that follow count
            // toward Duration.
            var timeNow = DateTime.Now;

            var IsLoadSuccess = false;

            try
            {

                // Polls for up to 60 seconds until jQuery.active is zero, meaning no AJAX requests
                // are pending. The script's result is cast directly to bool, so jQuery has to be
                // present on the page.
                bool pageReadyResult = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
                {

                    var jsScript = "return jQuery.active == 0";

                    bool result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(jsScript);

                    try
                    {
                        return result;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                if (pageReadyResult)
                {

                    try
                    {

                        // Checks the same condition again with up to 30 seconds, only after the
                        // first poll has succeeded. A timeout here is caught locally, leaving
                        // IsLoadSuccess false.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            bool res = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

                            try
                            {
                                return res;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });


                        System.Console.WriteLine("Page Ready");

                        // Reached only when both polls returned in time.
                        IsLoadSuccess = true;

                    }
                    catch (WebDriverTimeoutException)
                    {
                        // Catches only the timeout of the 30-second poll. The method then
                        // continues to the finally block with a failed result.
                        System.Console.WriteLine("Element not found");
                    }

                }
                else
                {
                    System.Console.WriteLine("Page Not Ready");
                }

            }
            catch (WebDriverTimeoutException)
            {
                // This catch handles a timeout of the first 60-second poll. Any other exception
                // passes through after the finally block has run.
                System.Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Example: 12.3449 seconds becomes a Duration of 12.34 after rounding to two
                // places.
                var timeTaken = DateTime.Now - timeNow;

                string formattedTotalSeconds = timeTaken.TotalSeconds.ToString("0.00");


                // The five keys read below must all be present and non-null. A missing key or a
                // null value throws inside finally, which skips the remaining logging and the
                // assertion.
                Dictionary<string, object> performaceMetrics = driverUtil.GetPerformanceMetrics();


                driverUtil.PerformanceMetrics = performaceMetrics;



                // WebsiteName and WidgetName hold the same display string, and MethodName repeats
                // the page URL.
                var pageTestResult = new
                {
                    DateTime = DateTime.Now,
                    Url = URL,
                    WebsiteName = "[VelraTor] V9 Hourly Data Analytics",
                    MethodName = URL,
                    TestResult = IsLoadSuccess,
                    Duration = Math.Round(timeTaken.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = performaceMetrics["LoadTime"],
                    TotalTransferredKB = performaceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performaceMetrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 Hourly Data Analytics"
                };

                // Stored first, so the page result survives even if a health-check post below
                // throws.
                pageTestResultLog.CreateLog(pageTestResult);

                // One health-check entry per metric, all under the same Id and told apart by
                // HealthCheckType. The timestamp is taken again for each entry as it is built.
                ServiceHealthCheckLog[] logItems = new[]
                {
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcfe42-e1fc-4a3d-85f2-245c561905fc"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue = performaceMetrics["LoadTime"].ToString(),
                        TotalValue = ""
                    },
                     new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcfe42-e1fc-4a3d-85f2-245c561905fc"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = performaceMetrics["TotalTransferredKB"].ToString(),
                        TotalValue = ""
                    },
                     new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcfe42-e1fc-4a3d-85f2-245c561905fc"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = performaceMetrics["TotalResourcesKB"].ToString(),
                        TotalValue = ""
                    },
                     new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcfe42-e1fc-4a3d-85f2-245c561905fc"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = performaceMetrics["DOMContentLoadedTime"].ToString(),
                        TotalValue = ""
                    },
                     new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcfe42-e1fc-4a3d-85f2-245c561905fc"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = performaceMetrics["TotalRequests"].ToString(),
                        TotalValue = ""
                    },

                };


                foreach (var logItem in logItems)
                {
                    // Blocks on each post in turn, so they complete in array order. If one throws,
                    // the rest are skipped and the assertion is never reached.
                    Utility.CallApi(logItem).Wait();
                }
            }

            // Both NUnit assertions end the test by throwing, which makes this the final outcome
            // of CorrectLoginCredential.
            if (IsLoadSuccess)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        /// <summary>
        /// Runs after the test regardless of outcome, closing the browser through the shared
        /// helper.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
