/*
 * Logs in to the V9 portal in a browser and times how long the Configuration AreaList page takes
 * to finish its jQuery requests, then writes the outcome and browser performance figures to
 * PageTestResultLog. NUnit calls start_Browser before the test and close_Browser after it, and
 * both go through the shared driverUtil helper. CorrectLoginCredential submits the login form,
 * waits for it to disappear, then hands off to DashBoardReady. DashBoardReady navigates, waits,
 * logs in a finally block and then decides pass or fail. The test carries Ignore, so NUnit reports
 * it as skipped and runs none of this, setup and teardown included.
 */
using Selenium.Controller;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using System;

namespace Selenium.V9DashboardWidget
{
    public class brinoriauser1_Settings_Configuration_AreaList_2024
    {
        /// <summary>
        /// Built in the constructor. DashBoardReady hands it one anonymous result object per run.
        /// </summary>
        private Selenium.Controller.PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        private Selenium.Helper.SeleniumBase driverUtil = new Selenium.Helper.SeleniumBase();
        public brinoriauser1_Settings_Configuration_AreaList_2024()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// NUnit runs this before each test, so driverUtil has a browser before getDriverAndSetUrl
        /// is asked for one.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {

            driverUtil.Init_Browser();

        }

        /// <summary>
        /// Ignore makes NUnit skip this test. Deleting that attribute turns the whole
        /// login-and-measure run back on.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.portal.example/";
            this._webDriver = driverUtil.getDriverAndSetUrl(url);
            this._webDriver.Navigate().GoToUrl(url);

            // Stops the test before any credentials are typed if the landing page title lacks V9.
            Assert.True(this._webDriver.Title.Contains("V9"));

            this._webDriver.FindElement(By.Id("username")).SendKeys("testuser1@mail.example");
            this._webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            this._webDriver.FindElement(By.Id("kc-login")).Submit();

            // Polls for up to 60 s until the document reports complete and no kc-login element is
            // left, which shows the form went through. Until returns true or throws
            // WebDriverTimeoutException, and nothing here catches that, so a failed login fails
            // the test.
            bool pageReady = (new WebDriverWait(this._webDriver, TimeSpan.FromSeconds(60))).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (pageReady)
            {
                DashBoardReady();
            }

        }

        public void DashBoardReady()
        {
            // This is the page being measured. Its URL is also sent to the log as both Url and
            // MethodName.
            string url = "https://v9.portal.example/v9/Configuration/AreaList";
            Console.WriteLine(url);
            this._webDriver = driverUtil.getDriverAndSetUrl(url);
            this._webDriver.Navigate().GoToUrl(url);
            // The timer starts after GoToUrl returns. Duration therefore measures only the
            // jQuery wait, not the navigation itself.
            DateTime temp = DateTime.Now;
            bool IsPageReady = false;
            try
            {
                // Polls for up to 30 s until the page's jQuery reports no active AJAX requests.
                // The script relies on jQuery being defined on the page.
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
                        // Repeats the same check with a fresh 30-second limit. IsPageReady is set
                        // to true only when this wait also returns.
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
                // A timeout from the first wait ends up here, with IsPageReady still false.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // The elapsed time is taken in finally, so a timeout is still timed and logged.
                // For example, 12.345 s is logged as Duration 12.35.
                TimeSpan diff1 = DateTime.Now - temp;
                string resultanTime = string.Format("{0:0.00}", diff1.TotalSeconds);
            // Check Performance
            this.driverUtil.PerformanceMetrics = this.driverUtil.GetPerformanceMetrics();

            // The metrics are fetched after diff1 is taken, so collecting them is not counted in
            // Duration.
            var results = new
            {
                DateTime = DateTime.Now,
                Url = url,
                WebsiteName = "V9 Settings_Configuration_AreaList_2024",
                MethodName = url,
                TestResult = IsPageReady,
                Duration = Math.Round(diff1.TotalSeconds, 2),
                CompanyId = 19011,
                LoadTime = this.driverUtil.PerformanceMetrics["LoadTime"],
                TotalTransferredKB = this.driverUtil.PerformanceMetrics["TotalTransferredKB"],
                TotalResourcesKB = this.driverUtil.PerformanceMetrics["TotalResourcesKB"],
                WidgetName = "V9 Settings_Configuration_AreaList_2024"
            };
            // Because it sits inside finally, this entry is written for a ready page and for a
            // timed-out one alike.
            pageTestResultLog.CreateLog(results);

            }

            // Assert.Pass and Assert.Fail both throw to end the test, so the log entry already
            // exists when a false IsPageReady fails it.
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
            // Runs after each test that ran, even when an assertion threw, so the browser is
            // released either way.
            driverUtil.Close();
        }
    }
}
