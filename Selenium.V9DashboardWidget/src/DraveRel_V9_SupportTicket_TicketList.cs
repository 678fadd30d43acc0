/*
 * Measures how long the support ticket list page takes to settle and logs one record with its
 * timing and browser metrics. NUnit initializes the helper's browser before each test and closes
 * it after. The ignored login test submits credentials, waits for the login form to vanish, then
 * calls DashBoardReady. DashBoardReady loads the page, waits for jQuery Ajax to go idle, writes
 * the log record in its finally block and asserts on the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenQA.Selenium;
using Selenium;
using Selenium.Helper;
using NUnit.Framework;
using OpenQA.Selenium.Interactions;
using Selenium.Controller;
using SeleniumExtras.WaitHelpers;
using System.Web;
using OpenQA.Selenium.Support.UI;
using Newtonsoft.Json;

namespace Selenium.V9DashboardWidget
{
    /// <summary>
    /// NUnit fixture sharing one helper, driver handle and result logger across its setup, test and
    /// teardown methods.
    /// </summary>
    public class DraveRel_V9_SupportTicket_TicketList
    {
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// start_Browser initializes this helper, the test methods get the driver and metrics from
        /// it, and close_Browser closes it.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();
        public DraveRel_V9_SupportTicket_TicketList()
        {
            pageTestResultLog = new PageTestResultLog();
        }
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// The Ignore attribute makes NUnit report this test as ignored instead of running it;
        /// DashBoardReady is called only from here in this class.
        /// </summary>
        [Test, Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string urlLogin = "https://v9.dashboard.example/";
            _webDriver = driverUtil.getDriverAndSetUrl(urlLogin);
            _webDriver.Navigate().GoToUrl(urlLogin);
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("qa.user@mail.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Up to 60 s for a complete document with no login button left; Until throws on
            // timeout, so isTrue is true whenever the call returns.
            bool isTrue = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                           .Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);


            if (isTrue) { DashBoardReady(); }

        }

        public void DashBoardReady()
        {

            string url = "https://v9.dashboard.example/v9/SupportTicket/TicketList";
            Console.WriteLine(url);
            // The driver is fetched here too, so this method does not rely on the login method
            // having set _webDriver.
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            //URLLoadTimeInSeconds
            DateTime stime = DateTime.Now;
            // Becomes true only when the second idle wait succeeds.
            bool isTrue = false;

            try
            {
                // jQuery.active counts the page's pending jQuery Ajax requests. Until returns once
                // it reads zero and throws WebDriverTimeoutException after 30 s, which the outer
                // catch handles.
                bool areElementsVisible = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30))
                      .Until(driver =>
                      {
                          string script1 = "return jQuery.active == 0";
                          bool result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script1);
                          try
                          {
                              return result;

                          }
                          catch (NoSuchElementException)
                          {
                              return false;
                          }
                      });

                if (areElementsVisible)
                {
                    try
                    {
                        // A second 30 s idle check whose own timeout is caught here, leaving
                        // isTrue false.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));

                        wait.Until(driver =>
                        {
                            string script1 = "return jQuery.active == 0";
                            bool result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script1);

                            try
                            {
                                return result;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        isTrue = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        // Handle the timeout exception (element not found)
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
                // Handle the timeout exception (element not found or a timeout occurred)
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Runs whether or not the waits timed out. Elapsed 2.345 s is logged as 2.35 in
                // Duration.
                TimeSpan tspanTemp = (DateTime.Now) - stime;
                string pageTotalSeconds = String.Format("{0:0.00}", tspanTemp.TotalSeconds);
                // LoadTime, TotalTransferredKB and TotalResourcesKB must all be present in the
                // dictionary; a missing key throws KeyNotFoundException out of finally, and no
                // record is written.
                Dictionary<string, object> pageTestResult1 = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = pageTestResult1;
                var logData321 = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "V9 SupportTicket_TicketList",
                    MethodName = url,
                    TestResult = isTrue,
                    Duration = Math.Round(tspanTemp.TotalSeconds, 2),
                    CompanyId = 17603,
                    LoadTime = pageTestResult1["LoadTime"],
                    TotalTransferredKB = pageTestResult1["TotalTransferredKB"],
                    TotalResourcesKB = pageTestResult1["TotalResourcesKB"],
                    WidgetName = "V9 SupportTicket_TicketList"
                };
                pageTestResultLog.CreateLog(logData321);
            }
            // Assert.Pass and Assert.Fail end the test by throwing NUnit result exceptions; the
            // record above has already been written either way.
            if (isTrue == true) { Assert.Pass(); } else { Assert.Fail(); }

        }


        /// <summary>
        /// Runs after each test whatever its outcome, closing the helper's browser.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }

    }
}
