/*
 * Defines an NUnit test that signs in to the V9 portal and times how long the support ticket list
 * takes to finish its jQuery requests; an Ignore attribute means NUnit skips it. The test method
 * logs in and calls DashBoardReady, which runs two jQuery.active waits, writes one result log in
 * its finally block and then passes or fails the test. A single SeleniumBase helper starts the
 * browser before each test and closes it afterwards.
 */
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using NUnit.Framework;
using System;
using Selenium.Controller;
using Selenium;
using Selenium.Databases.PageTest;
using OpenQA.Selenium.Support.UI;
using Selenium.Helper;
using SeleniumExtras.WaitHelpers;
using static System.Net.Mime.MediaTypeNames;

namespace Selenium.V9DashboardWidget
{
    public class brinoriauser1_V9_SupportTicket_TicketList
    {
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// Shared by SetUp, both test methods and TearDown, so every step uses the browser this
        /// helper controls.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();

        public brinoriauser1_V9_SupportTicket_TicketList()
        {
            // Created once per instance; DashBoardReady writes its result through it.
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            // NUnit invokes this before each test method that runs, so the browser is started
            // before a driver is requested.
            driverUtil.Init_Browser();
        }

        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string DashBoardUrl = "https://v9.portal.example/";

            _webDriver = driverUtil.getDriverAndSetUrl(DashBoardUrl);

            _webDriver.Navigate().GoToUrl(DashBoardUrl);

            // A missing "V9" in the title fails the test here, before credentials are typed.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("monitor.user1@mail.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Waits up to 60 seconds for a fully loaded document that no longer contains the login
            // button's id; FindElements returns an empty list rather than throwing. If time runs
            // out, the exception leaves the method and nothing is logged.
            bool isPageLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (isPageLoaded)
            {
                // The assertions that end the test are made inside DashBoardReady.
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            string DashBoardUrl = "https://v9.portal.example/v9/SupportTicket/TicketList";

            Console.WriteLine(DashBoardUrl);

            // The driver returned for the ticket list URL takes the place of the one obtained at
            // login.
            _webDriver = driverUtil.getDriverAndSetUrl(DashBoardUrl);

            _webDriver.Navigate().GoToUrl(DashBoardUrl);

            // Timing starts once GoToUrl has returned, so Duration reflects only the waits that
            // follow.
            var performanceTimeStart = DateTime.Now;

            var isSuccess = false;

            try
            {
                // Polls the count of in-flight jQuery requests until it is zero, for up to 30
                // seconds; a timeout goes to the outer catch and leaves isSuccess false.
                bool isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string script = "return jQuery.active == 0";
                    var isJQueryActive = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                    try
                    {
                        return isJQueryActive;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                if (isPageReady)
                {
                    try
                    {
                        // A second check of the same condition with a new 30-second limit, so
                        // later requests must also finish; both waits together take at most about
                        // 60 seconds.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            var isJQueryActive = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return isJQueryActive;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");

                        // The only place the flag becomes true, reached after both waits return.
                        isSuccess = true;

                    }
                    catch (WebDriverTimeoutException) // Handle timeout with TimeoutException type.
                    {
                        Console.WriteLine("Element not found"); // Handle exception.

                    }

                }
                else
                {
                    Console.WriteLine("Page Not Ready"); // Handle exception.

                }

            }
            catch (WebDriverTimeoutException) // Handle timeout with TimeoutException type.
            {
                Console.WriteLine("Element not found or a timeout occurred"); // Handle exception.

            }
            finally
            {

                // Rounded to two decimals for the log, so a span of 31.006 seconds after a
                // first-wait timeout is recorded as 31.01 with TestResult false.
                var loadTime = DateTime.Now - performanceTimeStart;

                // Collected whatever the waits' outcome, also kept on the helper, and used for
                // three of the log's fields.
                var performanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = performanceMetrics;

                // Written on both success and timeout, with TestResult holding the outcome of the
                // waits.
                var log = new
                {
                    DateTime = DateTime.Now,
                    Url = DashBoardUrl,
                    WebsiteName = "V9 SupportTicket_TicketList",
                    MethodName = DashBoardUrl,
                    TestResult = isSuccess,
                    Duration = Math.Round(loadTime.TotalSeconds, 2),
                    CompanyId = 19011,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "V9 SupportTicket_TicketList"
                };

                // Placed in finally and before the assertion, so the entry is written whether the
                // test passes or fails.
                pageTestResultLog.CreateLog(log);
            }

            // Asserting after the log is written keeps the NUnit outcome consistent with the
            // logged TestResult.
            if (isSuccess)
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
            // Called after each executed test, passed or failed, so the browser is always shut.
            driverUtil.Close();
        }

    }
}
