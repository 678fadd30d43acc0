/*
 * Measures how quickly the V9 Configuration DeviceList page goes quiet after a browser login, and
 * records that time together with driverUtil's performance metrics in PageTestResultLog. The
 * browser lifecycle comes from NUnit: start_Browser opens it through driverUtil before the test,
 * and close_Browser closes it afterwards. CorrectLoginCredential signs in and then calls
 * DashBoardReady, which owns the timing, the logging and the final assertion. Because of the
 * Ignore attribute, NUnit skips the test, and with it the setup and teardown.
 */
using Selenium.Controller;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using System;

namespace Selenium.V9DashboardWidget
{
    public class brinoriauser1_Settings_Configuration_DeviceList
    {
        /// <summary>
        /// One logger per fixture instance, assigned in the constructor and used once per
        /// DashBoardReady call.
        /// </summary>
        private Selenium.Controller.PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        private Selenium.Helper.SeleniumBase driverUtil = new Selenium.Helper.SeleniumBase();
        public brinoriauser1_Settings_Configuration_DeviceList()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {

            // Has to run before any method asks driverUtil for a driver. NUnit guarantees this by
            // calling it before each test.
            driverUtil.Init_Browser();

        }

        /// <summary>
        /// While Ignore is present, NUnit lists this test as skipped instead of running it.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.portal.example/";
            this._webDriver = driverUtil.getDriverAndSetUrl(url);
            this._webDriver.Navigate().GoToUrl(url);

            // A title without V9 fails the test right here, before the login fields are touched.
            Assert.True(this._webDriver.Title.Contains("V9"));

            this._webDriver.FindElement(By.Id("username")).SendKeys("testuser1@mail.example");
            this._webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            this._webDriver.FindElement(By.Id("kc-login")).Submit();

            // Returns only once the page has fully loaded and the kc-login button is gone.
            // Otherwise, after 60 s, WebDriverTimeoutException propagates and fails the test, and
            // DashBoardReady never runs.
            bool pageReady = (new WebDriverWait(this._webDriver, TimeSpan.FromSeconds(60))).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (pageReady)
            {
                // The pass or fail outcome is set inside DashBoardReady, not here.
                DashBoardReady();
            }

        }

        public void DashBoardReady()
        {
            // The page under test. The same value is logged as Url and MethodName.
            string url = "https://v9.portal.example/v9/Configuration/DeviceList";
            Console.WriteLine(url);
            this._webDriver = driverUtil.getDriverAndSetUrl(url);
            this._webDriver.Navigate().GoToUrl(url);
            // Timing begins once GoToUrl has returned, so Duration covers the waits below rather
            // than the navigation.
            DateTime temp = DateTime.Now;
            bool IsPageReady = false;
            try
            {
                // Checks for up to 30 s whether jQuery.active is zero. In other words, it waits
                // until the page has no outstanding jQuery AJAX calls.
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
                        // A second check with its own 30 s limit. Reaching the next lines requires
                        // both waits to have returned.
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
                // If the first wait times out, control comes here and IsPageReady stays false.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Runs on success and on timeout alike. For example, 3.456 s is rounded to 3.46
                // for Duration.
                TimeSpan diff1 = DateTime.Now - temp;
                string resultanTime = string.Format("{0:0.00}", diff1.TotalSeconds);
            // Check Performance
            this.driverUtil.PerformanceMetrics = this.driverUtil.GetPerformanceMetrics();

            // TestResult mirrors IsPageReady, and Duration is the rounded elapsed time. The metric
            // fields are read from the dictionary that was just refreshed.
            var results = new
            {
                DateTime = DateTime.Now,
                Url = url,
                WebsiteName = "V9 Settings Configuration DeviceList",
                MethodName = url,
                TestResult = IsPageReady,
                Duration = Math.Round(diff1.TotalSeconds, 2),
                CompanyId = 19011,
                LoadTime = this.driverUtil.PerformanceMetrics["LoadTime"],
                TotalTransferredKB = this.driverUtil.PerformanceMetrics["TotalTransferredKB"],
                TotalResourcesKB = this.driverUtil.PerformanceMetrics["TotalResourcesKB"],
                WidgetName = "V9 Settings Configuration DeviceList"
            };
            pageTestResultLog.CreateLog(results);

            }

            // Both assertions end the test by throwing, and each happens after the finally block
            // has already logged.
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
            driverUtil.Close();
        }
    }
}
