/*
 * Checks the partner portal's device warranty settings page after a sign-in and logs how it
 * loaded. The browser comes from the shared SeleniumBase helper that setup initialises and
 * teardown closes. The test submits the credentials, waits for sign-in to complete and then calls
 * DashBoardReady. That method waits twice for jQuery to go idle, sends a page-test log and five
 * health-check records from its finally block, and only after that passes or fails the test on
 * success.
 */
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Databases.PageTest;
using Selenium.Helper;
using System;
using System.Linq;
using System.Security.Cryptography;

namespace Selenium.V9DashboardWidget
{
    public class PartnerPortal_Project_Devices
    {
        /// <summary>
        /// Created once per test class instance, and CreateLog is called on it once per
        /// DashBoardReady run.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        private OpenQA.Selenium.IWebDriver _webDriver;
        /// <summary>
        /// Single helper used for starting, driving and closing the browser and for reading
        /// performance metrics.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public PartnerPortal_Project_Devices()
        {
            // Initialize your variables here
            pageTestResultLog = new PageTestResultLog();
        }
        /// <summary>
        /// NUnit runs this before each test so the helper has a browser to hand out.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        [Test]
        public void CorrectLoginCredential()
        {
            string url = "https://partner.portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // If the page title lacks "Partner", this assertion ends the test before the sign-in
            // form is touched.
            Assert.True(_webDriver.Title.Contains("Partner"));
            _webDriver.FindElement(By.Id("username")).SendKeys("partner.user@mail.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            // FindElement throws if any of the three ids is absent, ending the test before the
            // sign-in wait.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Sign-in is checked by document readiness and the sign-in button being gone, so this
            // page is not opened when the credentials were rejected.
            var raise = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
            .Until(d => {
                return ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0;
            });
            if (raise)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Navigates to the device warranty page, sets success only after two idle checks pass, and
        /// always sends the logs before asserting.
        /// </summary>
        public void DashBoardReady()
        {

            var a = "https://partner.portal.example/v2/Settings/DeviceWarranty";
            Console.WriteLine(a);
            _webDriver = driverUtil.getDriverAndSetUrl(a);
            _webDriver.Navigate().GoToUrl(a);

            // Measured from after GoToUrl, so page navigation time is not part of Duration.
            var start_time = DateTime.Now;
            bool success = false;
            try
            {
                // Returns true once jQuery.active is zero, that is, when no jQuery Ajax request is
                // running; after 60 s a timeout goes to the outer catch.
                var raise = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                .Until(driver =>
                {
                    string script = "return jQuery.active == 0";
                    bool result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                    try
                    {
                        return result;
                    }
                    catch (OpenQA.Selenium.NoSuchElementException)
                    {
                        return false;
                    }
                });


                if (raise)
                {
                    try
                    {
                        // Second idle check with a 30 s limit; only when it also completes does
                        // success become true, and its own timeout is caught just below.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string script1 = "return jQuery.active == 0";
                            bool result1 = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script1);
                            try
                            {
                                return result1;
                            }
                            catch (OpenQA.Selenium.NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");
                        success = true;
                    }
                    catch (WebDriverTimeoutException ex)
                    {
                        // 处理超时异常
                        Console.WriteLine("Element not found");
                    }
                }
                else
                {
                    Console.WriteLine("Page Not Ready");
                }
            }
            catch (WebDriverTimeoutException wte)
            {
                // A first-round timeout arrives here, skipping the second check, with success
                // still false.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {

                // Example: 6 s for the first round plus 0.5 s for the second gives about 6.50 s,
                // which is logged as Duration 6.5.
                TimeSpan elapsedTime = DateTime.Now - start_time;
                string formattedTime = string.Format("{0:0.00}", elapsedTime.TotalSeconds);
                // Taken on every path through the try, so the log below includes metrics even for
                // a run that timed out.
                var PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = PerformanceMetrics;
                // DateTime here is local time, while the health records below use
                // UtcNow.
                var log = new
                {
                    DateTime = DateTime.Now,
                    Url = a,
                    WebsiteName = "Partner Portal Project Devices",
                    MethodName = a,
                    TestResult = success,
                    Duration = Math.Round(elapsedTime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = PerformanceMetrics["LoadTime"],
                    TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"],
                    WidgetName = "Partner Portal Project Devices",
                };
                this.pageTestResultLog.CreateLog(log);
                // Each of the five records takes one metric key as its HealthCheckType, and all
                // use the same Id.
                var healthCheckLogService = new ServiceHealthCheckLog[]
                {
                  new ServiceHealthCheckLog()
                  {
                     Id =  Guid.Parse("08dce77b-bbbb-45ec-8f96-4f0f7ad4cb1b"),
                     CreatedUtcDateTime = DateTime.UtcNow,
                     HealthCheckType = "LoadTime",
                     CurrentValue = PerformanceMetrics["LoadTime"].ToString(),
                     TotalValue = "",
                  },
                  new ServiceHealthCheckLog()
                  {
                    Id =  Guid.Parse("08dce77b-bbbb-45ec-8f96-4f0f7ad4cb1b"),
                     CreatedUtcDateTime = DateTime.UtcNow,
                     HealthCheckType = "TotalTransferredKB",
                     CurrentValue = PerformanceMetrics["TotalTransferredKB"].ToString(),
                     TotalValue = "",
                  },
                  new ServiceHealthCheckLog()
                  {
                    Id =  Guid.Parse("08dce77b-bbbb-45ec-8f96-4f0f7ad4cb1b"),
                     CreatedUtcDateTime = DateTime.UtcNow,
                     HealthCheckType = "TotalResourcesKB",
                     CurrentValue = PerformanceMetrics["TotalResourcesKB"].ToString(),
                     TotalValue = "",
                  },
                  new ServiceHealthCheckLog()
                  {
                    Id =  Guid.Parse("08dce77b-bbbb-45ec-8f96-4f0f7ad4cb1b"),
                     CreatedUtcDateTime = DateTime.UtcNow,
                     HealthCheckType = "DOMContentLoadedTime",
                     CurrentValue = PerformanceMetrics["DOMContentLoadedTime"].ToString(),
                     TotalValue = "",
                  },
                  new ServiceHealthCheckLog()
                  {
                    Id =  Guid.Parse("08dce77b-bbbb-45ec-8f96-4f0f7ad4cb1b"),
                     CreatedUtcDateTime = DateTime.UtcNow,
                     HealthCheckType = "TotalRequests",
                     CurrentValue = PerformanceMetrics["TotalRequests"].ToString(),
                     TotalValue = "",
                  }
                };
                foreach (var item in healthCheckLogService)
                {
                    // Posts are sent one after another, each blocking until done. An exception
                    // from a call comes out as AggregateException, skipping the remaining posts
                    // and the assertion.
                    Utility.CallApi(item).Wait();
                }
            }
            // Both branches throw to finish the test, and only after all logging above has
            // completed.
            if (success)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }
        /// <summary>
        /// Runs after each test regardless of outcome and closes the browser through the same
        /// helper.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {

            driverUtil.Close();
        }
    }
}
