/*
 * Runs an NUnit browser check that signs in to a web portal, opens the footfall overview page,
 * waits for its jQuery requests to settle, and records the outcome. SetUp starts the browser
 * through the shared SeleniumBase helper. The single test logs in and then calls DashBoardReady,
 * and TearDown closes the browser after each test. DashBoardReady times the waits, writes a page
 * result log with selected performance metrics, and sends five health-check records one after
 * another. Only then does it pass or fail the test, so a result is stored whether or not the page
 * became ready.
 */
using NUnit.Framework;
using OpenQA.Selenium;
using System;
using System.Collections.Generic;
using Selenium.Controller;
using Selenium.Databases;
using Selenium.Databases.PageTest;
using Selenium.Helper;
using SeleniumExtras.WaitHelpers;
using OpenQA.Selenium.Support.UI;

namespace Selenium.V9DashboardWidget
{
    public class CaldarixHK_AppFootfallOverview
    {
        PageTestResultLog pageTestResultLog;
        public CaldarixHK_AppFootfallOverview()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// Reassigned from getDriverAndSetUrl before each navigation, so it holds whatever driver
        /// the helper returned last.
        /// </summary>
        private IWebDriver _webDriver;
        /// <summary>
        /// Owns the browser: Init_Browser in SetUp must run before any getDriverAndSetUrl call,
        /// Close in TearDown ends the session, and the helper also supplies the performance
        /// metrics.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();

        /// <summary>
        /// NUnit runs this before every test in the class, so the browser exists before the test
        /// navigates.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// The only NUnit test here; DashBoardReady has no Test attribute and runs only through
        /// this method after sign-in.
        /// </summary>
        [Test]
        public void CorrectLoginCredential()
        {
            var url = "https://v9.fensatix.example";
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // Stops the test at once if the sign-in page title lacks the expected text, before any
            // credentials are typed.
            Assert.True(_webDriver.Title.Contains("V9"));

            // FindElement throws NoSuchElementException when a field is absent, which ends the
            // test before the dashboard is reached.
            _webDriver.FindElement(By.Id("username")).SendKeys("hk.tester@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("YOUR_PASSWORD");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Until polls for up to 60 seconds and throws WebDriverTimeoutException if the
            // condition never holds; that fails the test without calling DashBoardReady.
            var waits = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));


            // This wait checks that the document has loaded and the sign-in button is gone, not
            // that the URL changed.
            if (waits.Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0) == true)
            {
                // Called from inside the test, so DashBoardReady's Assert.Pass or Assert.Fail
                // decides this test's outcome.
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            var url = "https://v9.fensatix.example/v9/Apps/FootfallReporting/FootfallOverview?dashboardId=10180t";
            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            // The timer starts after GoToUrl returns, so Duration measures the jQuery waits rather
            // than the navigation.
            DateTime startTime = DateTime.Now;
            // Becomes true only after both waits finish; it is logged as TestResult and picks the
            // final assertion.
            bool UAT_Pass = false;

            try
            {
                // Polls jQuery.active for up to 60 seconds; a timeout throws
                // WebDriverTimeoutException, which the outer catch handles, leaving UAT_Pass
                // false.
                var isPageReadyIfNoElementsFoundInPage = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until((driver) =>
                {// wait for jQuery = 0, indicating all requests and responses are complete
                    String PageLoadScript = "return jQuery.active == 0";
                    Boolean IfJqueryRunning = (Boolean)((IJavaScriptExecutor)driver).ExecuteScript(PageLoadScript);
                    try
                    {
                        return IfJqueryRunning;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                if (isPageReadyIfNoElementsFoundInPage == true) // Proceed to access element
                {
                    try
                    {
                        // Repeats the same jQuery check under a separate 30-second limit whose
                        // timeout is caught just below.
                        var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until((driver) =>
                        {// wait for jQuery = 0, indicating all requests and responses are complete
                            String PageLoadScript = "return jQuery.active == 0";
                            Boolean IfJqueryRunning = (Boolean)((IJavaScriptExecutor)driver).ExecuteScript(PageLoadScript);
                            try
                            {
                                return IfJqueryRunning;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");
                        UAT_Pass = true;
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
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Example: if the waits took 12.3456 s, Duration is logged as 12.35.
                TimeSpan elapsed = DateTime.Now - startTime;
                string time = string.Format("{0:0.00}", elapsed.TotalSeconds);

                // The dictionary must contain LoadTime, TotalTransferredKB, TotalResourcesKB,
                // DOMContentLoadedTime and TotalRequests, or an indexer below throws
                // KeyNotFoundException before anything is logged.
                Dictionary<string, object> ResultMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = ResultMetrics;

                // TestResult carries UAT_Pass, so failed runs are logged as well; MethodName
                // repeats the page URL.
                var PageResultLog = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "[Caldarix HK] V9 Apps Footfall Overview",
                    MethodName = url,
                    TestResult = UAT_Pass,
                    Duration = Math.Round(elapsed.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = ResultMetrics["LoadTime"],
                    TotalTransferredKB = ResultMetrics["TotalTransferredKB"],
                    TotalResourcesKB = ResultMetrics["TotalResourcesKB"],
                    WidgetName = "[Caldarix HK] V9 Apps Footfall Overview"
                };

                

                pageTestResultLog.CreateLog(PageResultLog);

                // All five records share one Id and are told apart by HealthCheckType; each
                // CurrentValue is the metric's ToString text.
                var ServiceHealthCheckMetrics = new[]
                {
                            new ServiceHealthCheckLog()
                            {
                                Id = Guid.Parse("08dd150c-1a5a-4cbd-8186-2121ab6d79a4"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = "LoadTime",
                                CurrentValue = ResultMetrics["LoadTime"].ToString(),
                                TotalValue = "",
                            },
                            new ServiceHealthCheckLog()
                            {
                                Id = Guid.Parse("08dd150c-1a5a-4cbd-8186-2121ab6d79a4"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = "TotalTransferredKB",
                                CurrentValue = ResultMetrics["TotalTransferredKB"].ToString(),
                                TotalValue = "",
                            },
                            new ServiceHealthCheckLog()
                            {
                                Id = Guid.Parse("08dd150c-1a5a-4cbd-8186-2121ab6d79a4"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = "TotalResourcesKB",
                                CurrentValue = ResultMetrics["TotalResourcesKB"].ToString(),
                                TotalValue = ""
                            },
                            new ServiceHealthCheckLog()
                            {
                                Id = Guid.Parse("08dd150c-1a5a-4cbd-8186-2121ab6d79a4"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = "DOMContentLoadedTime",
                                CurrentValue = ResultMetrics["DOMContentLoadedTime"].ToString(),
                                TotalValue = ""
                            },
                            new ServiceHealthCheckLog()
                            {
                                Id = Guid.Parse("08dd150c-1a5a-4cbd-8186-2121ab6d79a4"),
                                CreatedUtcDateTime = DateTime.UtcNow,
                                HealthCheckType = "TotalRequests",
                                CurrentValue = ResultMetrics["TotalRequests"].ToString(),
                                TotalValue = ""
                            },
                        };
                foreach (var metric in ServiceHealthCheckMetrics)
                {
                    // Wait blocks on each call in turn, so records go out one at a time; a faulted
                    // call throws here and skips the remaining sends and the assertions.
                    Utility.CallApi(metric).Wait();
                }

            }

            // Assertions
            if (UAT_Pass == true)
            {
                // Assert.Pass and Assert.Fail both end the test by throwing, and both run only
                // after logging finishes.
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }


        /// <summary>
        /// NUnit runs this after every test, including failed ones, so the browser is closed on
        /// each path.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }

}
