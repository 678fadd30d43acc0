/*
 * Runs on every NUnit run (it is not ignored). It logs in to the V9 portal, opens the
 * Configuration AreaList page and waits for its jQuery requests to finish. It then records the
 * outcome twice. First, an anonymous result goes to PageTestResultLog. Then five
 * ServiceHealthCheckLog entries, one per performance metric, are sent through Utility.CallApi, one
 * after another. start_Browser and close_Browser wrap the test through NUnit.
 * CorrectLoginCredential leads into DashBoardReady, and DashBoardReady decides pass or fail only
 * after all logging in its finally block has finished.
 */
using Selenium.Controller;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using System;

namespace Selenium.V9DashboardWidget
{
    public class brinoriauser1_V9_Areas
    {
        /// <summary>
        /// Created in the constructor and used once in DashBoardReady's finally block.
        /// </summary>
        private Selenium.Controller.PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        private Selenium.Helper.SeleniumBase driverUtil = new Selenium.Helper.SeleniumBase();
        public brinoriauser1_V9_Areas()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {

            // NUnit calls this before the test so that driverUtil has a browser to hand out.
            driverUtil.Init_Browser();

        }

        /// <summary>
        /// This test has no Ignore attribute, so NUnit executes it and the health checks below are
        /// sent.
        /// </summary>
        [Test]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.portal.example/";
            this._webDriver = driverUtil.getDriverAndSetUrl(url);
            this._webDriver.Navigate().GoToUrl(url);

            // Fails early if the landing page title does not contain V9.
            Assert.True(this._webDriver.Title.Contains("V9"));

            this._webDriver.FindElement(By.Id("username")).SendKeys("testuser1@mail.example");
            this._webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            this._webDriver.FindElement(By.Id("kc-login")).Submit();

            // Waits up to 60 s for a complete document with no kc-login element left. A timeout
            // throws WebDriverTimeoutException, which fails the test before DashBoardReady.
            bool pageReady = (new WebDriverWait(this._webDriver, TimeSpan.FromSeconds(60))).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (pageReady)
            {
                DashBoardReady();
            }

        }

        public void DashBoardReady()
        {
            // This is the same AreaList URL as the Settings AreaList test. Only the logged
            // WebsiteName and WidgetName differ.
            string url = "https://v9.portal.example/v9/Configuration/AreaList";
            Console.WriteLine(url);
            this._webDriver = driverUtil.getDriverAndSetUrl(url);
            this._webDriver.Navigate().GoToUrl(url);
            // Start time for Duration. It is taken after GoToUrl returns.
            DateTime temp = DateTime.Now;
            bool IsPageReady = false;
            try
            {
                // Polls for up to 30 s until jQuery.active is zero on the page. This requires
                // jQuery to be present there.
                bool elementExists = (new WebDriverWait(this._webDriver, TimeSpan.FromSeconds(30)))
                    .Until(driver =>
                    {
                        string query = "return jQuery.active == 0";
                        bool _query = (bool)((IJavaScriptExecutor)driver).ExecuteScript(query);
                        try
                        {
                            return _query;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }
                    });

                if (elementExists)
                {
                    try
                    {
                        // A second jQuery check with a new 30 s limit. IsPageReady becomes true
                        // only if this one returns too.
                        WebDriverWait wait = new WebDriverWait(this._webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string query = "return jQuery.active == 0";
                            bool _query = (bool)((IJavaScriptExecutor)driver).ExecuteScript(query);
                            try
                            {
                                return _query;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");
                        IsPageReady = true;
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
                // A timeout in the first wait arrives here and leaves IsPageReady false.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Runs after success and after timeout. For example, 8.126 s gives Duration 8.13.
                TimeSpan diff1 = DateTime.Now - temp;
                string resultanTime = string.Format("{0:0.00}", diff1.TotalSeconds);
            // Check Performance
            this.driverUtil.PerformanceMetrics = this.driverUtil.GetPerformanceMetrics();

            var results = new
            {
                DateTime = DateTime.Now,
                Url = url,
                WebsiteName = "[Contoso Hub] V9 Areas",
                MethodName = url,
                TestResult = IsPageReady,
                Duration = Math.Round(diff1.TotalSeconds, 2),
                CompanyId = 19011,
                LoadTime = this.driverUtil.PerformanceMetrics["LoadTime"],
                TotalTransferredKB = this.driverUtil.PerformanceMetrics["TotalTransferredKB"],
                TotalResourcesKB = this.driverUtil.PerformanceMetrics["TotalResourcesKB"],
                WidgetName = "[Contoso Hub] V9 Areas"
            };
            // CreateLog runs before the health-check calls, so the page result is already recorded
            // if a later API call throws.
            pageTestResultLog.CreateLog(results);


            //Logging
            var serviceHealthCheckLogs = new[]
{
    new Selenium.Databases.PageTest.ServiceHealthCheckLog()
    {
        // All five entries reuse this Id and differ only in HealthCheckType and in which
        // PerformanceMetrics value they carry as text. DOMContentLoadedTime and TotalRequests are
        // sent only here, not in the CreateLog entry.
        Id = Guid.Parse("08dcfa3f-2447-45a4-84a8-0b25405c3577"),
        CreatedUtcDateTime = DateTime.UtcNow,
        HealthCheckType = "LoadTime",
        CurrentValue = this.driverUtil.PerformanceMetrics["LoadTime"].ToString(),
        TotalValue = ""
    },
    new Selenium.Databases.PageTest.ServiceHealthCheckLog()
    {
        Id = Guid.Parse("08dcfa3f-2447-45a4-84a8-0b25405c3577"),
        CreatedUtcDateTime = DateTime.UtcNow,
        HealthCheckType = "TotalTransferredKB",
        CurrentValue = this.driverUtil.PerformanceMetrics["TotalTransferredKB"].ToString(),
        TotalValue = ""
    },
    new Selenium.Databases.PageTest.ServiceHealthCheckLog()
    {
        Id = Guid.Parse("08dcfa3f-2447-45a4-84a8-0b25405c3577"),
        CreatedUtcDateTime = DateTime.UtcNow,
        HealthCheckType = "TotalResourcesKB",
        CurrentValue = this.driverUtil.PerformanceMetrics["TotalResourcesKB"].ToString(),
        TotalValue = ""
    },
    new Selenium.Databases.PageTest.ServiceHealthCheckLog()
    {
        Id = Guid.Parse("08dcfa3f-2447-45a4-84a8-0b25405c3577"),
        CreatedUtcDateTime = DateTime.UtcNow,
        HealthCheckType = "DOMContentLoadedTime",
        CurrentValue = this.driverUtil.PerformanceMetrics["DOMContentLoadedTime"].ToString(),
        TotalValue = ""
    },
    new Selenium.Databases.PageTest.ServiceHealthCheckLog()
    {
        Id = Guid.Parse("08dcfa3f-2447-45a4-84a8-0b25405c3577"),
        CreatedUtcDateTime = DateTime.UtcNow,
        HealthCheckType = "TotalRequests",
        CurrentValue = this.driverUtil.PerformanceMetrics["TotalRequests"].ToString(),
        TotalValue = ""
    }
};

// Call API for each log entry
foreach (var log in serviceHealthCheckLogs)
{
    // Wait blocks on each call before the next one starts, so the entries go out one at a time in
    // array order. A faulted call makes Wait throw AggregateException inside finally, which stops
    // the remaining entries and skips the assertions below.
    Selenium.Helper.Utility.CallApi(log).Wait();
}
            }

            // Assert.Pass and Assert.Fail both end the test by throwing, after every log and API
            // call has completed.
            if (IsPageReady)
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
            // Runs after the test even when an assertion threw, so the browser is closed on pass
            // and on fail.
            driverUtil.Close();
        }
    }
}
