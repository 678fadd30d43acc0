/*
 * Drives a browser through a sign-in form and then times how long a dashboard page takes to
 * settle, reporting the outcome as an NUnit test. NUnit calls start_Browser before the test and
 * close_Browser after it. CorrectLoginCredential signs in and, once the address shows the viewer
 * path, hands off to DashBoardReady. DashBoardReady opens the dashboard and polls until no jQuery
 * AJAX requests are active. Whatever happened, it then writes one page result record and posts
 * five health-check entries built from the helper's performance metrics. The pass or fail verdict
 * comes only after all of that logging finishes.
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
    public class VelraTor_V9_Helpdesk_Dashboard_Custom
    {
        /// <summary>
        /// Created in the constructor and used only in DashBoardReady's finally block, where it
        /// stores the page result record.
        /// </summary>
        private PageTestResultLog pageTestResultLog;

        public VelraTor_V9_Helpdesk_Dashboard_Custom()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        private IWebDriver _webDriver;
        /// <summary>
        /// Shared by every method here: it starts the browser in setup, supplies the driver for
        /// each URL, returns the performance metrics and closes the browser in teardown.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// The only method NUnit runs as a test. DashBoardReady has no Test attribute and is
        /// reached only from here, so the dashboard timing always follows a sign-in.
        /// </summary>
        [Test]
        public void CorrectLoginCredential()
        {
            var URL = "https://v9.analytics.example";

            _webDriver = driverUtil.getDriverAndSetUrl(URL);


            _webDriver.Navigate().GoToUrl(URL);


            // Fails the test before any credentials are typed if the page title lacks the expected
            // text. The assertion throws, so nothing below it runs.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("helpdesk.user@analytics.example");

            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");

            // Submit sends the form that encloses the element instead of clicking it.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // With a bool condition, Until only ever returns true. If the address does not contain
            // the viewer path within 60 seconds, it throws WebDriverTimeoutException, which
            // nothing here catches, so the test ends there. The Contains match is case-sensitive.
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
        /// IsLoadSuccess carries the outcome. It starts false and becomes true only when both
        /// readiness waits finish in time, so every timeout path leaves it false. The finally block
        /// logs the result either way, and only then does the assertion at the end run.
        /// </summary>
        public void DashBoardReady()
        {



            var URL = "https://v9.analytics.example/v9/dashboard/viewer?dashboardId=14781i";

            System.Console.WriteLine(URL);

            // The driver is fetched again for the dashboard URL before navigating, which replaces
            // the reference held since sign-in.
            _webDriver = driverUtil.getDriverAndSetUrl(URL);

            _webDriver.Navigate().GoToUrl(URL);


            // The clock starts only after GoToUrl returns, so Duration covers just the readiness
            // waits below: at most about 90 seconds (60 plus 30) before they time out.
            var timeNow = DateTime.Now;

            var IsLoadSuccess = false;

            try
            {

                // Polls for up to 60 seconds until jQuery's count of active AJAX requests reaches
                // zero. The script result is cast straight to bool, so the page must define
                // jQuery.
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

                        // Runs a second poll of the same condition with a 30-second limit, only
                        // after the first poll succeeds. Its timeout is caught just below, so
                        // IsLoadSuccess stays false and the method carries on to the finally
                        // block.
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

                        // This is set only after both waits return, and it is the sole route to a
                        // passing test.
                        IsLoadSuccess = true;

                    }
                    catch (WebDriverTimeoutException)
                    {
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
                // Handles a timeout from the first 60-second wait. Other exception types are not
                // caught, but the finally block still logs before they leave the method.
                System.Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Taken before the metrics call, so gathering metrics and posting entries do not
                // count toward Duration. Example: a 4.567 second wait is logged as 4.57 after
                // rounding to two places.
                var timeTaken = DateTime.Now - timeNow;

                string formattedTotalSeconds = timeTaken.TotalSeconds.ToString("0.00");


                // The dictionary must hold all five keys read below with non-null values:
                // LoadTime, TotalTransferredKB, TotalResourcesKB, DOMContentLoadedTime and
                // TotalRequests. The indexer and ToString calls run inside finally, so an
                // exception there would replace any exception already in flight and skip the
                // assertion.
                Dictionary<string, object> performaceMetrics = driverUtil.GetPerformanceMetrics();

                driverUtil.PerformanceMetrics = performaceMetrics;



                // WebsiteName and WidgetName both carry the page's display name. MethodName repeats
                // the URL.
                var pageTestResult = new
                {
                    DateTime = DateTime.Now,
                    Url = URL,
                    WebsiteName = "[VelraTor] V9 Helpdesk Dashboard (Custom)",
                    MethodName = URL,
                    TestResult = IsLoadSuccess,
                    Duration = Math.Round(timeTaken.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = performaceMetrics["LoadTime"],
                    TotalTransferredKB = performaceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performaceMetrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 Helpdesk Dashboard (Custom)"
                };

                // Written before the health-check posts, so the page result is stored even if a
                // later post throws.
                pageTestResultLog.CreateLog(pageTestResult);


                // Five entries share one Id and differ only by HealthCheckType, one per metric,
                // each with the metric's string form as CurrentValue. CreatedUtcDateTime is read
                // separately as each entry is built.
                ServiceHealthCheckLog[] logItems = new[]
                {
                    new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcfc9c-0be6-4d70-885f-90f2eed3cbef"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue = performaceMetrics["LoadTime"].ToString(),
                        TotalValue = ""
                    },
                     new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcfc9c-0be6-4d70-885f-90f2eed3cbef"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = performaceMetrics["TotalTransferredKB"].ToString(),
                        TotalValue = ""
                    },
                     new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcfc9c-0be6-4d70-885f-90f2eed3cbef"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = performaceMetrics["TotalResourcesKB"].ToString(),
                        TotalValue = ""
                    },
                     new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcfc9c-0be6-4d70-885f-90f2eed3cbef"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = performaceMetrics["DOMContentLoadedTime"].ToString(),
                        TotalValue = ""
                    },
                     new ServiceHealthCheckLog
                    {
                        Id = Guid.Parse("08dcfc9c-0be6-4d70-885f-90f2eed3cbef"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = performaceMetrics["TotalRequests"].ToString(),
                        TotalValue = ""
                    },

                };


                foreach (var logItem in logItems)
                {
                    // Each post is waited on before the next starts, so entries go out in array
                    // order. A post that throws stops the loop, the remaining entries are not
                    // sent, and the assertion below is never reached.
                    Utility.CallApi(logItem).Wait();
                }
            }

            // Assert.Pass and Assert.Fail both end the test by throwing. This is therefore the
            // verdict for CorrectLoginCredential, which called this method.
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
        /// NUnit runs this after the test whatever its verdict, including after Assert.Pass,
        /// Assert.Fail or an uncaught timeout, so the browser is closed each time.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
