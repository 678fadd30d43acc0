/*
 * Measures how long the DeviceList configuration page takes to settle after navigation and writes
 * one PageTestResultLog record labelled as the device settings page. NUnit opens the browser
 * before the test and closes it after. CorrectLoginCredential logs in, waits for the dashboard URL
 * and then calls DashBoardReady. DashBoardReady navigates, runs two back-to-back jQuery idle waits
 * and records the elapsed time, metrics and outcome. Unlike the tab-based pages, the finally block
 * has no inner try, so an error while writing the record leaves the method before the final
 * assert.
 */
using System;
using System.Linq;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using NUnit.Framework;
using Selenium.Helper;
using Selenium.Controller;

namespace Selenium.V9DashboardWidget
{
    public class Velrator_V9_Settings_Configuration_Device
    {
        /// <summary>
        /// Receives the single timing record written in the finally block.
        /// </summary>
        PageTestResultLog pageTestResultLog;
        /// <summary>
        /// Supplies the driver and the metrics snapshot; its PerformanceMetrics property is set to
        /// the snapshot used for the record.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        /// <summary>
        /// Assigned from getDriverAndSetUrl in each method and used by the waits that follow.
        /// </summary>
        IWebDriver _webDriver;

        public Velrator_V9_Settings_Configuration_Device()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// Runs before each test, so the browser is ready before login.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// NUnit skips this test while Ignore is present.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]

        public void CorrectLoginCredential()
        {
            var pageUrl = "https://v9.portal.example";

            _webDriver = driverUtil.getDriverAndSetUrl(pageUrl);
            _webDriver.Navigate().GoToUrl(pageUrl);

            // The test fails here if the page title does not contain "V9".
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("YOUR_PASSWORD");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Returns true once the URL contains the dashboard path, or throws
            // WebDriverTimeoutException after 60 seconds. That exception is not caught here, so
            // DashBoardReady runs only after a successful login.
            var dashBoardReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                                    .Until(d =>
                                        d.Url.Contains("/v9/dashboard/Viewer")
                                    );

            if (dashBoardReady)
            {
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            var pageUrl = "https://v9.portal.example/v9/Configuration/DeviceList";


            Console.WriteLine(pageUrl);
            _webDriver = driverUtil.getDriverAndSetUrl(pageUrl);
            _webDriver.Navigate().GoToUrl(pageUrl);

            // The timer starts after GoToUrl returns, so Duration covers only the AJAX settling.
            var loadpagetimestart = DateTime.Now;
            Boolean passResult = false;

            try
            {
                // Polls until jQuery.active, the count of jQuery requests in flight, is 0. After
                // 30 seconds, Until throws WebDriverTimeoutException into the outer catch, leaving
                // passResult false.
                var WaitingLoading = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string script = "return jQuery.active == 0";
                    bool isAjaxCompleted = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                    try
                    {
                        return isAjaxCompleted;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                if (WaitingLoading)
                {
                    try
                    {
                        // A second 30-second idle check means requests that start just after the
                        // first wait must also finish before the page counts as ready.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));

                        wait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            bool isAjaxCompleted = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return isAjaxCompleted;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");
                        // Set only when both waits finish in time, so TestResult in the record
                        // shows whether the page settled.
                        passResult = true;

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
                // Handle the exception if the element is not found or a timeout occurred
                Console.WriteLine("Element not found or a timeout occurred");
            }

            finally
            {
                // Runs however the waits ended. For example, 3.2 seconds gives "3.20" here and 3.2
                // for Duration.
                var loadpageFinished = DateTime.Now - loadpagetimestart;
                var seconds = String.Format("{0:0.00}", loadpageFinished.TotalSeconds);

                // Any exception from this call or from CreateLog escapes the finally block, so the
                // asserts below do not run and the test reports an error.
                var PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = PerformanceMetrics;

                // Unlike the settings pages, TestResult here reflects the waits above.
                var logRecord = new
                {
                    DateTime = DateTime.Now,
                    Url = pageUrl,
                    WebsiteName="V9 Settings_Configuration_Device",
                    MethodName = pageUrl,
                    TestResult = passResult,
                    Duration = Math.Round(loadpageFinished.TotalSeconds,2),
                    CompanyId = 17048,
                    LoadTime = PerformanceMetrics["LoadTime"],
                    TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"],
                    WidgetName = "V9 Settings_Configuration_Device"
                };

                pageTestResultLog.CreateLog(logRecord);
            }



            // Assert.Pass and Assert.Fail end the test by throwing NUnit's result exceptions.
            if (passResult == true)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        /// <summary>
        /// Runs after each test and closes the browser opened in start_Browser.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
