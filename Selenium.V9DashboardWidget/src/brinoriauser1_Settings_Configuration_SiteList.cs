/*
 * After signing in through the browser, this test opens the V9 Configuration SiteList page and
 * waits until jQuery reports no active requests. It then stores the elapsed time, the pass flag
 * and driverUtil's performance metrics through PageTestResultLog. start_Browser and close_Browser
 * wrap the test through NUnit's SetUp and TearDown. CorrectLoginCredential leads into
 * DashBoardReady, and DashBoardReady ends the test with Assert.Pass or Assert.Fail. The Ignore
 * attribute makes NUnit skip the test entirely.
 */
using Selenium.Controller;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using System;

namespace Selenium.V9DashboardWidget
{
    public class brinoriauser1_Settings_Configuration_SiteList
    {
        /// <summary>
        /// Assigned in the constructor and written to once per DashBoardReady call.
        /// </summary>
        private Selenium.Controller.PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        private Selenium.Helper.SeleniumBase driverUtil = new Selenium.Helper.SeleniumBase();
        public brinoriauser1_Settings_Configuration_SiteList()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {

            // Opens the browser through driverUtil before the test, which getDriverAndSetUrl
            // depends on.
            driverUtil.Init_Browser();

        }

        /// <summary>
        /// Ignore keeps NUnit from executing this test. It is reported as skipped.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.portal.example/";
            this._webDriver = driverUtil.getDriverAndSetUrl(url);
            this._webDriver.Navigate().GoToUrl(url);

            // Checks that the landing page is the V9 portal before entering credentials.
            Assert.True(this._webDriver.Title.Contains("V9"));

            this._webDriver.FindElement(By.Id("username")).SendKeys("testuser1@mail.example");
            this._webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            this._webDriver.FindElement(By.Id("kc-login")).Submit();

            // Up to 60 s for two conditions at once: readyState is complete, and the kc-login
            // element no longer exists. A timeout throws out of the test uncaught.
            bool pageReady = (new WebDriverWait(this._webDriver, TimeSpan.FromSeconds(60))).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (pageReady)
            {
                DashBoardReady();
            }

        }

        public void DashBoardReady()
        {
            // The measured page. It is logged under both Url and MethodName.
            string url = "https://v9.portal.example/v9/Configuration/SiteList";
            Console.WriteLine(url);
            this._webDriver = driverUtil.getDriverAndSetUrl(url);
            this._webDriver.Navigate().GoToUrl(url);
            // Start of the measured interval, taken after navigation has returned.
            DateTime temp = DateTime.Now;
            bool IsPageReady = false;
            try
            {
                // Polls for up to 30 s until the page's jQuery has zero active requests.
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
                        // The same jQuery check again under a separate 30 s limit. Only after it
                        // succeeds does the code print Page Ready and set IsPageReady.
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
                // Catches a timeout from the first wait and leaves IsPageReady false.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Elapsed time runs from after GoToUrl to this point, and finally makes sure it is
                // taken after timeouts too. For example, 4.567 s becomes "4.57" here and 4.57 in
                // Duration.
                TimeSpan diff1 = DateTime.Now - temp;
                string resultanTime = string.Format("{0:0.00}", diff1.TotalSeconds);
            // Check Performance
            this.driverUtil.PerformanceMetrics = this.driverUtil.GetPerformanceMetrics();

            var results = new
            {
                DateTime = DateTime.Now,
                Url = url,
                WebsiteName = "V9 Settings Configuration SiteList",
                MethodName = url,
                TestResult = IsPageReady,
                Duration = Math.Round(diff1.TotalSeconds, 2),
                CompanyId = 19011,
                LoadTime = this.driverUtil.PerformanceMetrics["LoadTime"],
                TotalTransferredKB = this.driverUtil.PerformanceMetrics["TotalTransferredKB"],
                TotalResourcesKB = this.driverUtil.PerformanceMetrics["TotalResourcesKB"],
                WidgetName = "V9 Settings Configuration SiteList"
            };
            // Written whether or not the page became ready, because it runs in finally.
            pageTestResultLog.CreateLog(results);

            }

            // The assertion comes after logging, so a failed run still leaves its result entry
            // behind.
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
