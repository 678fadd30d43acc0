/*
 * Signs in through a browser, loads the Sales Conversion data-import page, and waits for jQuery's
 * active AJAX count to reach zero. start_Browser and close_Browser bracket the single test through
 * NUnit's SetUp and TearDown. CorrectLoginCredential calls DashBoardReady once the viewer URL
 * shows, so the import page is opened in the already signed-in session. DashBoardReady then logs
 * timing and browser metrics as one result row and five health-check records before calling
 * Assert.Pass or Assert.Fail.
 */
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Selenium.Helper;
using System;
using Selenium.Controller;
using Selenium.Databases.PageTest;
using System.Net.Http.Headers;
using Microsoft.EntityFrameworkCore;
using Selenium.DBManager.DbContexts;

namespace Selenium.V9DashboardWidget
{
    public class VelraTor_Sales_Conversion_Data_Import
    {
        /// <summary>
        /// Created once per fixture instance in the constructor.
        /// </summary>
        PageTestResultLog pageTestResultLog;

        public VelraTor_Sales_Conversion_Data_Import()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        private IWebDriver _webDriver;

        /// <summary>
        /// Shared helper that starts and closes the browser and supplies the page metrics.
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
            string url = "https://v9.dashboard.example";
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            //Page Test: Login
            _webDriver.Navigate().GoToUrl(url);

            // Stops the test before typing credentials if the title lacks "V9".
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("tester@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            // Submit on an element inside a form submits that form.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // If the viewer path never appears within 60 seconds, Until throws and no metrics are
            // logged.
            bool pageTest = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            if (pageTest)
                DashBoardReady();
        }

        /// <summary>
        /// Only called from the test after a successful sign-in.
        /// </summary>
        public void DashBoardReady()
        {
            string url = "https://v9.dashboard.example/v9/Apps/SalesConversion/DataImport";
            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // Timing starts once navigation has returned, so Duration measures only the
            // idle-request waits.
            DateTime requestStartTime = DateTime.Now;
            var pageTest = false;

            try
            {
                // The lambda runs roughly every 500 ms until the script returns true; a 60-second
                // timeout jumps to the outer catch.
                var success = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
                {
                    var script = "return jQuery.active == 0";
                    var check = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                    try
                    {
                        return check;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });


                if (success)
                {
                    try
                    {
                        // The follow-up wait allows 30 seconds; pageTest becomes true only if this
                        // also returns.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            var script = "return jQuery.active == 0";
                            var check = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return check;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        pageTest = true;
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
                // For example, 7.891 s here is logged as a Duration of 7.89.
                var requestDuration = DateTime.Now - requestStartTime;
                var requestTime = string.Format("{0:0.00}", requestDuration.TotalSeconds);
                // Fetched after the waits, whatever their outcome, so the metrics describe the
                // page as it stood when they stopped.
                var perfMetrics = driverUtil.GetPerformanceMetrics();

                driverUtil.PerformanceMetrics = perfMetrics;

                // DateTime is local time, while the health records use DateTime.UtcNow.
                var logValue = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "[VelraTor] Sales Conversion Data Import",
                    MethodName = url,
                    TestResult = pageTest,
                    Duration = Math.Round(requestDuration.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = perfMetrics["LoadTime"],
                    TotalTransferredKB = perfMetrics["TotalTransferredKB"],
                    TotalResourcesKB = perfMetrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] Sales Conversion Data Import"
                };

                // The log row carries the wait outcome in TestResult.
                pageTestResultLog.CreateLog(logValue);
                // Five records, one per metric key, all with the same Id and an empty TotalValue.
                ServiceHealthCheckLog[] logValues = {
                        new ServiceHealthCheckLog {
                            Id = Guid.Parse("08ddda4d-a9df-4dd6-86e8-a946dbe901f9"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "LoadTime",
                            CurrentValue = perfMetrics["LoadTime"].ToString(),
                            TotalValue = ""
                        },
                        new ServiceHealthCheckLog {
                            Id = Guid.Parse("08ddda4d-a9df-4dd6-86e8-a946dbe901f9"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "TotalTransferredKB",
                            CurrentValue = perfMetrics["TotalTransferredKB"].ToString(),
                            TotalValue = ""
                        },
                        new ServiceHealthCheckLog {
                            Id = Guid.Parse("08ddda4d-a9df-4dd6-86e8-a946dbe901f9"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "TotalResourcesKB",
                            CurrentValue = perfMetrics["TotalResourcesKB"].ToString(),
                            TotalValue = ""
                        },
                        new ServiceHealthCheckLog {
                            Id = Guid.Parse("08ddda4d-a9df-4dd6-86e8-a946dbe901f9"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "DOMContentLoadedTime",
                            CurrentValue = perfMetrics["DOMContentLoadedTime"].ToString(),
                            TotalValue = ""
                        },
                        new ServiceHealthCheckLog {
                            Id = Guid.Parse("08ddda4d-a9df-4dd6-86e8-a946dbe901f9"),
                            CreatedUtcDateTime = DateTime.UtcNow,
                            HealthCheckType = "TotalRequests",
                            CurrentValue = perfMetrics["TotalRequests"].ToString(),
                            TotalValue = ""
                        }
                    };

                foreach(ServiceHealthCheckLog logValueEach in logValues)
                {
                    // Blocking Wait keeps the posts sequential; a faulted call throws and prevents
                    // the Assert below.
                    Utility.CallApi(logValueEach).Wait();
                }

            } 

            // Whichever assertion runs ends the test by throwing.
            if (pageTest)

                Assert.Pass();
            
            else

                Assert.Fail();
        }

        [TearDown]
        public void close_Browser()
        {
            // Closes the browser after each test, pass or fail.
            driverUtil.Close();
        }
    }
}
