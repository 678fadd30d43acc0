/*
 * Signs in through a login form, then loads a single dashboard and treats it as ready once jQuery
 * has no requests in flight. It logs one result entry with the wait time and the browser
 * performance metrics, then passes or fails the test to match that entry. The only test,
 * CorrectLoginCredential, is ignored, and it is the sole caller of DashBoardReady. Each test is
 * bracketed by driverUtil.Init_Browser and driverUtil.Close.
 */
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using System;
using Selenium.Helper;
using OpenQA.Selenium.Support.Extensions;
using Selenium.Controller;

namespace Selenium.V9DashboardWidget
{
    public class QuareRex_V9_Company_Daily
    {
        /// <summary>
        /// This helper is created with the fixture and is used by SetUp, TearDown and both other
        /// methods.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Reassigned in DashBoardReady from driverUtil.getDriverAndSetUrl for the dashboard URL.
        /// </summary>
        private IWebDriver _webDriver;
        public QuareRex_V9_Company_Daily()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// NUnit skips this method because of Ignore, so nothing in this class runs as-is.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string InputUrl = "https://v9.fensatix.example";
            _webDriver = driverUtil.getDriverAndSetUrl(InputUrl);
            _webDriver.Navigate().GoToUrl(InputUrl);
            // A wrong page title fails the test before the form is filled.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("user.three@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // A timeout here throws WebDriverTimeoutException rather than yielding false.
            // DashBoardReady is therefore reached only after the document is complete and the
            // kc-login element has disappeared within 60 seconds.
            bool pageloaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (pageloaded)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Navigates to the dashboard, waits twice for AJAX to be idle and logs the outcome. It
        /// finishes the calling test with Assert.Pass or Assert.Fail.
        /// </summary>
        public void DashBoardReady()
        {
            String InputUrl = "https://v9.fensatix.example/v9/Report/DashboardViewer?dashboardId=20135";
            Console.WriteLine(InputUrl);

            _webDriver = driverUtil.getDriverAndSetUrl(InputUrl);
            _webDriver.Navigate().GoToUrl(InputUrl);
            // The timer starts after navigation, so Duration reflects only the AJAX-idle waits.
            DateTime startElement = DateTime.Now;
            Boolean result = false;
            // Exceptions other than WebDriverTimeoutException, such as a script error when jQuery
            // is absent, are not caught. They leave result false, still go through finally and
            // then end the test.
            try
            {
                // The check polls jQuery.active until no requests are open. A 30-second timeout
                // skips straight to the outer catch.
                bool pageIsReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string script = $"return jQuery.active == 0";
                    bool pageReady = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                    try
                    {
                        return pageReady;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });
                if (pageIsReady)
                {
                    try
                    {
                        // The same idle check runs again with its own 30 seconds, and result is
                        // set to true only after this second wait has passed.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string script = $"return jQuery.active == 0";
                            bool pageReady = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return pageReady;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");
                        result = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        // A timeout in the second wait lands here, not in the outer catch, and
                        // result remains false.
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
                // A wait that took 7.418 s is logged as Duration 7.42.
                var timespan = DateTime.Now - startElement;
                // The metrics are collected after the waits, so they describe the page as it was
                // when the checks ended.
                var metrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = metrics;

                // CompanyId 19354 is shared by several QuareRex fixtures, so their entries are
                // told apart by WebsiteName and WidgetName.
                var PageResult = new
                {
                    DateTime = DateTime.Now,
                    Url = InputUrl,
                    WebsiteName = "[QuareRex] V9 Company Daily",
                    MethodName = InputUrl,
                    TestResult = result,
                    Duration = Math.Round(timespan.TotalSeconds, 2),
                    CompanyId = 19354,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    WidgetName = "[QuareRex] V9 Company Daily",
                };
                // Logging from finally guarantees an entry for both outcomes before the assertion
                // runs.
                pageTestResultLog.CreateLog(PageResult);
            }

            // Both asserts throw, so the test ends here with the outcome that was just logged.
            if (result == true)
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
            // NUnit runs this after each test that got through SetUp, including failed ones.
            driverUtil.Close();
        }
    }
}
