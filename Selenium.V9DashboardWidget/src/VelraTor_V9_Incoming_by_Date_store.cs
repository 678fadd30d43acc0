/*
 * Signs in through a browser and times a report dashboard page until jQuery shows no AJAX requests
 * in flight, logging one page result record. Its only test carries NUnit's Ignore attribute, so
 * the runner skips it and reports it as ignored. When run, start_Browser prepares the browser,
 * CorrectLoginCredential submits the sign-in form and waits for the page to finish loading, and
 * DashBoardReady opens the dashboard, runs a 60-second then a 30-second readiness poll, and
 * records the outcome in its finally block. Only three metrics are read, and no health-check
 * entries are posted.
 */
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using SeleniumExtras.WaitHelpers;
using System;
using System.Collections.Generic;
using Selenium.Helper;
using Selenium.Controller;

namespace Selenium.V9DashboardWidget
{
    public class VelraTor_V9_Incoming_by_Date_store
    {
        /// <summary>
        /// Created in the constructor and used once, to store the page result in DashBoardReady's
        /// finally block.
        /// </summary>
        private PageTestResultLog pageTestResultLog;

        public VelraTor_V9_Incoming_by_Date_store()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        private IWebDriver _webDriver;
        /// <summary>
        /// The one browser helper used for setup, both navigations, the metrics read and teardown.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// With Ignore present, NUnit does not run this method, so DashBoardReady is not reached
        /// through the runner.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            var URL = "https://v9.analytics.example";

            _webDriver = driverUtil.getDriverAndSetUrl(URL);

            _webDriver.Navigate().GoToUrl(URL);


            // A title without the expected text fails the test before any credentials are entered.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("helpdesk.user@analytics.example");

            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");

            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // This check waits for document.readyState to be "complete" and the sign-in button to
            // be gone, not for a viewer URL.
            // Until returns true or throws after 60 seconds.
            var res = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d =>
                ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            // The dashboard step follows only once the wait above has returned.
            if (res)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// IsLoadSuccess becomes true only when both polls return in time. Either timeout leaves it
        /// false, but the result is still logged before the final assertion.
        /// </summary>
        public void DashBoardReady()
        {



            var URL = "https://v9.analytics.example/v9/Report/DashboardViewer?dashboardId=19905";

            System.Console.WriteLine(URL);

            // Fetches the driver again for the dashboard URL, replacing the sign-in reference, and
            // then navigates to it.
            _webDriver = driverUtil.getDriverAndSetUrl(URL);

            _webDriver.Navigate().GoToUrl(URL);


            // The clock starts after navigation, so Duration covers only the two polls. Example:
            // 5.678 seconds is logged as 5.68.
            var timeNow = DateTime.Now;

            var IsLoadSuccess = false;

            try
            {

                // Polls for up to 60 seconds until jQuery.active is zero. The result is cast
                // straight to bool, so jQuery must be defined on the page.
                bool pageReadyResult = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
                {

                    var jsScript = "return jQuery.active == 0";

                    bool result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(jsScript);

                    try
                    {
                        return result;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                if (pageReadyResult)
                {

                    try
                    {

                        // The same check runs again for up to 30 seconds after the first succeeds.
                        // Its timeout is caught locally, so the method still reaches the finally
                        // block.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            bool res = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

                            try
                            {
                                return res;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });


                        System.Console.WriteLine("Page Ready");

                        IsLoadSuccess = true;

                    }
                    catch (WebDriverTimeoutException)
                    {
                        System.Console.WriteLine("Element not found");
                    }

                }
                else
                {
                    System.Console.WriteLine("Page Not Ready");
                }

            }
            catch (WebDriverTimeoutException)
            {
                // Catches a timeout of the 60-second poll. Other exceptions leave the method after
                // the finally block runs.
                System.Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                var timeTaken = DateTime.Now - timeNow;

                string formattedTotalSeconds = timeTaken.TotalSeconds.ToString("0.00");


                // Only LoadTime, TotalTransferredKB and TotalResourcesKB are read below. A missing
                // key throws inside finally and skips both the log write and the assertion.
                Dictionary<string, object> performaceMetrics = driverUtil.GetPerformanceMetrics();


                driverUtil.PerformanceMetrics = performaceMetrics;


                // WebsiteName and WidgetName carry the same display string, and MethodName repeats
                // the URL.
                var pageTestResult = new
                {
                    DateTime = DateTime.Now,
                    Url = URL,
                    WebsiteName = "[VelraTor] V9 Incoming by Date/store",
                    MethodName = URL,
                    TestResult = IsLoadSuccess,
                    Duration = Math.Round(timeTaken.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = performaceMetrics["LoadTime"],
                    TotalTransferredKB = performaceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performaceMetrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 Incoming by Date/store"
                };



                pageTestResultLog.CreateLog(pageTestResult);
            }

            // Both assertions end the test by throwing, giving the outcome of
            // CorrectLoginCredential whenever it is run.
            if (IsLoadSuccess)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        /// <summary>
        /// After a test that runs, NUnit calls this whatever the result, so the browser is closed.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
