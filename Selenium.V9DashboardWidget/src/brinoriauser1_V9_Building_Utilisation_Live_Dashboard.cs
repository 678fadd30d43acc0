/*
 * Exercises a V9 dashboard viewer page after a browser login. It times how long the page takes
 * until jQuery reports no active requests. It stores that result and driverUtil's performance
 * metrics through PageTestResultLog, then posts five per-metric ServiceHealthCheckLog entries
 * through Utility.CallApi. NUnit wraps the single test with start_Browser and close_Browser, both
 * of which go through the shared driverUtil. CorrectLoginCredential leads into DashBoardReady,
 * which logs in finally and asserts afterwards. Unlike the ignored configuration tests, this one
 * runs.
 */
using Selenium.Controller;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using System;

namespace Selenium.V9DashboardWidget
{
    public class brinoriauser1_V9_Building_Utilisation_Live_Dashboard
    {
        /// <summary>
        /// Set in the constructor. It receives exactly one result object per DashBoardReady call.
        /// </summary>
        private Selenium.Controller.PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        private Selenium.Helper.SeleniumBase driverUtil = new Selenium.Helper.SeleniumBase();
        public brinoriauser1_V9_Building_Utilisation_Live_Dashboard()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {

            // Provides the browser that getDriverAndSetUrl hands back in both methods.
            driverUtil.Init_Browser();

        }

        /// <summary>
        /// No Ignore attribute here, so NUnit runs this test on every run.
        /// </summary>
        [Test]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.portal.example/";
            this._webDriver = driverUtil.getDriverAndSetUrl(url);
            this._webDriver.Navigate().GoToUrl(url);

            // Fails immediately if the landing page is not titled with V9, before any input is
            // typed.
            Assert.True(this._webDriver.Title.Contains("V9"));

            this._webDriver.FindElement(By.Id("username")).SendKeys("testuser1@mail.example");
            this._webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            this._webDriver.FindElement(By.Id("kc-login")).Submit();

            // Blocks up to 60 s until the document is complete and the kc-login element is gone. A
            // timeout throws WebDriverTimeoutException, and since it is not caught here, the test
            // fails without measuring the dashboard.
            bool pageReady = (new WebDriverWait(this._webDriver, TimeSpan.FromSeconds(60))).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (pageReady)
            {
                DashBoardReady();
            }

        }

        public void DashBoardReady()
        {
            // The dashboardId query value selects which dashboard is opened. The URL is logged
            // under both Url and MethodName.
            string url = "https://v9.portal.example/v9/dashboard/Viewer?dashboardId=221i";
            Console.WriteLine(url);
            this._webDriver = driverUtil.getDriverAndSetUrl(url);
            this._webDriver.Navigate().GoToUrl(url);
            // Timing starts only after navigation has returned, so Duration covers just the waits
            // below.
            DateTime temp = DateTime.Now;
            bool IsPageReady = false;
            try
            {
                // Up to 30 s of polling for jQuery.active to reach zero, meaning no jQuery AJAX
                // calls are in flight.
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
                        // The check runs again with a separate 30 s limit. IsPageReady is set only
                        // if this second wait also returns.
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
                // Handles a timeout from the first wait. IsPageReady stays false, and finally
                // still logs.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Executes even after a timeout. For example, 61.239 s is logged as Duration
                // 61.24.
                TimeSpan diff1 = DateTime.Now - temp;
                string resultanTime = string.Format("{0:0.00}", diff1.TotalSeconds);
            // Check Performance
            this.driverUtil.PerformanceMetrics = this.driverUtil.GetPerformanceMetrics();

            var results = new
            {
                DateTime = DateTime.Now,
                Url = url,
                WebsiteName = "[Contoso Hub] V9 Building Utilisation Live Dashboard",
                MethodName = url,
                TestResult = IsPageReady,
                Duration = Math.Round(diff1.TotalSeconds, 2),
                CompanyId = 19011,
                LoadTime = this.driverUtil.PerformanceMetrics["LoadTime"],
                TotalTransferredKB = this.driverUtil.PerformanceMetrics["TotalTransferredKB"],
                TotalResourcesKB = this.driverUtil.PerformanceMetrics["TotalResourcesKB"],
                WidgetName = "[Contoso Hub] V9 Building Utilisation Live Dashboard"
            };
            // The page result is saved before any health-check call, so it survives a failure in
            // the calls below.
            pageTestResultLog.CreateLog(results);


            //Logging
            var serviceHealthCheckLogs = new[]
{
    new Selenium.Databases.PageTest.ServiceHealthCheckLog()
    {
        // Every entry in this array uses the same Id, which differs from the one in the Areas
        // test. Each entry takes its own DateTime.UtcNow, while the CreateLog entry above used
        // local DateTime.Now.
        Id = Guid.Parse("08dcfa3d-838d-4b8d-8159-ecf17b4ee8c6"),
        CreatedUtcDateTime = DateTime.UtcNow,
        HealthCheckType = "LoadTime",
        CurrentValue = this.driverUtil.PerformanceMetrics["LoadTime"].ToString(),
        TotalValue = ""
    },
    new Selenium.Databases.PageTest.ServiceHealthCheckLog()
    {
        Id = Guid.Parse("08dcfa3d-838d-4b8d-8159-ecf17b4ee8c6"),
        CreatedUtcDateTime = DateTime.UtcNow,
        HealthCheckType = "TotalTransferredKB",
        CurrentValue = this.driverUtil.PerformanceMetrics["TotalTransferredKB"].ToString(),
        TotalValue = ""
    },
    new Selenium.Databases.PageTest.ServiceHealthCheckLog()
    {
        Id = Guid.Parse("08dcfa3d-838d-4b8d-8159-ecf17b4ee8c6"),
        CreatedUtcDateTime = DateTime.UtcNow,
        HealthCheckType = "TotalResourcesKB",
        CurrentValue = this.driverUtil.PerformanceMetrics["TotalResourcesKB"].ToString(),
        TotalValue = ""
    },
    new Selenium.Databases.PageTest.ServiceHealthCheckLog()
    {
        Id = Guid.Parse("08dcfa3d-838d-4b8d-8159-ecf17b4ee8c6"),
        CreatedUtcDateTime = DateTime.UtcNow,
        HealthCheckType = "DOMContentLoadedTime",
        CurrentValue = this.driverUtil.PerformanceMetrics["DOMContentLoadedTime"].ToString(),
        TotalValue = ""
    },
    new Selenium.Databases.PageTest.ServiceHealthCheckLog()
    {
        Id = Guid.Parse("08dcfa3d-838d-4b8d-8159-ecf17b4ee8c6"),
        CreatedUtcDateTime = DateTime.UtcNow,
        HealthCheckType = "TotalRequests",
        CurrentValue = this.driverUtil.PerformanceMetrics["TotalRequests"].ToString(),
        TotalValue = ""
    }
};

// Call API for each log entry
foreach (var log in serviceHealthCheckLogs)
{
    // Calls run one after another, each waited on before the next. A faulted task makes Wait throw
    // AggregateException inside finally, so later entries are not sent and the assertion below is
    // never reached.
    Selenium.Helper.Utility.CallApi(log).Wait();
}
            }

            // Assert.Pass or Assert.Fail ends the test by throwing, after all logging above has
            // finished.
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
            // NUnit calls this after the test, pass or fail, so the browser is always closed.
            driverUtil.Close();
        }
    }
}
