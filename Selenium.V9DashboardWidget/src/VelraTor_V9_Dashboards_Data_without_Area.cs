/*
 * Signs into the V9 portal, opens a dashboard viewer page and waits until jQuery reports no
 * requests in flight. It then writes one result row for each dashboard item data request the
 * browser recorded. NUnit drives start_Browser, the ignored CorrectLoginCredential, and
 * close_Browser; the test calls DashBoardReady once the login page has gone. All browser work goes
 * through one SeleniumBase helper held in a field, and each row's TestResult is the outcome of the
 * two waits. Nothing is passed to Utility.CallApi here.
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
    public class VelraTor_V9_Dashboards_Data_without_Area
    {
        /// <summary>
        /// Built in the constructor and fed the anonymous row objects from the finally block.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;

        private SeleniumBase driverUtil = new SeleniumBase();

        public VelraTor_V9_Dashboards_Data_without_Area()
        {
            pageTestResultLog = new PageTestResultLog();
        }
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// Ignore makes NUnit report this test as ignored without running it.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string site_url = "https://v9.portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(site_url);
            _webDriver.Navigate().GoToUrl(site_url);

            // Fails the test before any input is typed if the title lacks the text V9.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("qa.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");

            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Here the login waits for document.readyState to be "complete" and the sign-in
            // button to be gone, not for a particular URL.
            bool isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                .Until(d => (((IJavaScriptExecutor)d).ExecuteScript("return document.readyState")).Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (isPageReady)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Plain public method, not a test; it runs only from CorrectLoginCredential after the
        /// login wait.
        /// </summary>
        public void DashBoardReady()
        {
            string site_url = "https://v9.portal.example/v9/dashboard/Viewer?dashboardId=20171";
            Console.WriteLine(site_url);

            _webDriver = driverUtil.getDriverAndSetUrl(site_url);
            _webDriver.Navigate().GoToUrl(site_url);


            // Set after GoToUrl returns, so Duration leaves the navigation out.
            DateTime startTime = DateTime.Now;
            // Set only when the second wait completes; every row below copies this value as
            // TestResult.
            bool isSuccess = false;

            try
            {
                // Until re-evaluates the jQuery.active == 0 script until it yields true, throwing
                // WebDriverTimeoutException after 60 seconds, which the outer catch handles.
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
                        // Second check of the same condition with a 30-second limit; its timeout
                        // is caught locally and leaves isSuccess false.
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
                // Duration is the same page-level duration on every row written below.
                DateTime endTime = DateTime.Now;
                TimeSpan duration = endTime - startTime;
                string durationInSeconds = string.Format("{0:0.00}", duration.TotalSeconds);

                // Each list entry is one recorded AJAX request; Url, LoadTime, TotalTransferredKB
                // and TotalResourcesKB must be keys in it, or the indexer throws
                // KeyNotFoundException.
                List<Dictionary<string, object>> performanceMetricsAjax = driverUtil.GetAjaxPerformanceMetrics();

                foreach (var resource in performanceMetricsAjax)
                {
                    string Url = resource["Url"].ToString();
                    // Case-sensitive substring test on the request URL: a URL containing
                    // DashboardItemGetAction gets a row and others are skipped. An empty list or
                    // no match therefore writes nothing, while the asserts still run.
                    if (Url.Contains("DashboardItemGetAction"))
                    {
                        // LoadTime and the sizes come from this single request, while
                        // Duration covers the whole page.
                        var myPageTestLog = new
                        {
                            DateTime = DateTime.Now,
                            Url = site_url,
                            WebsiteName = "[VelraTor] V9 Dashboards Data without Area",
                            MethodName = resource["Url"],
                            TestResult = isSuccess,
                            Duration = Math.Round(duration.TotalSeconds, 2),
                            CompanyId = 17048,
                            LoadTime = resource["LoadTime"],
                            TotalTransferredKB = resource["TotalTransferredKB"],
                            TotalResourcesKB = resource["TotalResourcesKB"],
                            WidgetName = "VelraTor without Area"
                        };

                        pageTestResultLog.CreateLog(myPageTestLog);
                    }
                }
            }

            // Assert.Pass and Assert.Fail end the test by throwing NUnit's result exceptions, so
            // the verdict rests on isSuccess alone, not on how many rows were written.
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
        /// NUnit calls this after each executed test, so the helper's browser is closed regardless
        /// of the verdict.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();

        }

    }
}
