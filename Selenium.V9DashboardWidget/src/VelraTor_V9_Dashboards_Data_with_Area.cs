/*
 * Signs into the V9 portal, opens one dashboard viewer page by its dashboardId and waits for the
 * page's jQuery requests to finish. Login here counts as done once the document reports readyState
 * complete and the sign-in button is gone, instead of waiting for a URL. In the finally block the
 * shared SeleniumBase helper returns one metrics dictionary per AJAX request, and only dashboard
 * item requests are kept. No calls to Utility.CallApi are made. The test carries NUnit's Ignore
 * attribute, so a normal run reports it as ignored without executing it.
 */
using System;
using System.Collections.Generic;
using NUnit.Framework;
using OpenQA.Selenium;
using Selenium.Controller;
using Selenium.Helper;
using OpenQA.Selenium.Support.UI;
using SeleniumExtras.WaitHelpers;
using Selenium.Databases.PageTest;

namespace Selenium.V9DashboardWidget
{
    /// <summary>
    /// One NUnit fixture for the dashboard that has an area. It writes one log row per dashboard
    /// item data request, and its WidgetName keeps these rows apart from the no-area ones.
    /// </summary>
    public class VelraTor_V9_Dashboards_Data_with_Area
    {
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;

        private SeleniumBase driverUtil = new SeleniumBase();

        public VelraTor_V9_Dashboards_Data_with_Area()
        {
            pageTestResultLog = new PageTestResultLog();
        }
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string site_url = "https://v9.portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(site_url);
            _webDriver.Navigate().GoToUrl(site_url);

            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("qa.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");

            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // FindElements returns an empty list rather than throwing when nothing matches, so
            // Count == 0 can be checked on every poll without an exception; both conditions must
            // hold together within 60 seconds.
            bool isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                .Until(d => (((IJavaScriptExecutor)d).ExecuteScript("return document.readyState")).Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (isPageReady)
            {
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            // The page whose AJAX requests are measured; the same string goes into every row's
            // Url.
            string site_url = "https://v9.portal.example/v9/dashboard/Viewer?dashboardId=20170";
            Console.WriteLine(site_url);

            _webDriver = driverUtil.getDriverAndSetUrl(site_url);
            _webDriver.Navigate().GoToUrl(site_url);


            // Starting the clock after GoToUrl leaves the initial page load out of Duration.
            DateTime startTime = DateTime.Now;
            bool isSuccess = false;

            try
            {
                // jQuery.active counts jQuery AJAX requests still in flight; polling stops once it
                // is 0, and after 60 seconds without that a timeout goes to the outer catch.
                bool result = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                                .Until(driver =>
                                {
                                    string script = "return jQuery.active == 0";
                                    bool isReady = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                                    try
                                    {
                                        return isReady;
                                    }
                                    catch (NoSuchElementException)
                                    {
                                        return false;
                                    }
                                });

                if (result)
                {
                    try
                    {
                        // Same condition again with a 30-second limit and its own catch, so a
                        // timeout here prints Element not found and leaves isSuccess false.
                        WebDriverWait waits = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        waits.Until(driver => {
                            string script = "return jQuery.active == 0";
                            bool isReady = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return isReady;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        isSuccess = true;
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
                // Reached on success and on either timeout, so rows are written for failed loads
                // too.
                DateTime endTime = DateTime.Now;
                TimeSpan duration = endTime - startTime;
                string durationInSeconds = string.Format("{0:0.00}", duration.TotalSeconds);

                // One dictionary per recorded AJAX request, each read below for its Url, LoadTime,
                // TotalTransferredKB and TotalResourcesKB keys.
                List<Dictionary<string, object>> performanceMetricsAjax = driverUtil.GetAjaxPerformanceMetrics();

                foreach (var resource in performanceMetricsAjax)
                {
                    string Url = resource["Url"].ToString();
                    // Case-sensitive substring filter: a request URL containing
                    // DashboardItemGetAction anywhere passes, and every other request is skipped.
                    // With no match no row is written, yet the test still passes or fails on
                    // isSuccess.
                    if (Url.Contains("DashboardItemGetAction"))
                    {
                        // Url is the dashboard page while MethodName is the individual request, so
                        // rows from one run share Url, Duration and TestResult and differ by
                        // MethodName and timings.
                        var myPageTestLog = new
                        {
                            DateTime = DateTime.Now,
                            Url = site_url,
                            WebsiteName = "[VelraTor] V9 Dashboards Data with Area",
                            MethodName = resource["Url"],
                            TestResult = isSuccess,
                            Duration = Math.Round(duration.TotalSeconds, 2),
                            CompanyId = 17048,
                            LoadTime = resource["LoadTime"],
                            TotalTransferredKB = resource["TotalTransferredKB"],
                            TotalResourcesKB = resource["TotalResourcesKB"],
                            WidgetName = "VelraTor with Area"
                        };

                        pageTestResultLog.CreateLog(myPageTestLog);
                    }
                }

            }

            // Assert.Pass and Assert.Fail throw to end the test, so this is the last step either
            // way.
            if (isSuccess)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }

        }

        /// <summary>
        /// Runs after each executed test to close the helper's browser.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();

        }

    }
}
