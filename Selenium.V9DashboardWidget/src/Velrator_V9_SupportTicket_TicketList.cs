/*
 * Checks that the support ticket list page loads and logs its timings. SetUp starts a browser, and
 * the test signs in and waits until the document is complete and the sign-in button is gone.
 * DashBoardReady then opens the ticket list and waits twice, up to 30 s each, for jQuery to show
 * no Ajax requests in flight. A finally block writes one result log with the wait time and three
 * metrics; no health-check records are sent. The test carries [Ignore], so NUnit lists it as
 * ignored without running it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using Selenium.Helper;
using Selenium.Controller;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using SeleniumExtras.WaitHelpers;
using static System.Collections.Specialized.BitVector32;
using Selenium.Databases.PageTest;

namespace Selenium.V9DashboardWidget
{
    public class Velrator_V9_SupportTicket_TicketList
    {
        PageTestResultLog pageTestResultLog;
        IWebDriver _webDriver;
        /// <summary>
        /// The one helper here both opens the browser in SetUp and closes it in TearDown, so these
        /// must stay paired on this instance.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        public Velrator_V9_SupportTicket_TicketList()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// Runs before each test so every test works on a browser from Init_Browser.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {

            string baseUrl = "https://v9.portal.example/v9/";
            _webDriver = driverUtil.getDriverAndSetUrl(baseUrl);
            _webDriver.Navigate().GoToUrl(baseUrl);

            // Stops the test before typing if the page title lacks "V9".
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("tester@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
            // Login counts as done when document.readyState is "complete" and no element with id
            // kc-login is left. FindElements returns an empty list rather than throwing, so Count
            // reaches 0 once the form is gone. A 60 s timeout throws out of this method.
            bool success = wait.Until(d =>
            {
                object pageReady = ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState");
                return pageReady.Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0;
            });

            if (success)
            {
                DashBoardReady();
            }
        }


        /// <summary>
        /// Reached only from CorrectLoginCredential. Its closing Assert throws and so fixes that
        /// test's result.
        /// </summary>
        public void DashBoardReady()
        {
            string pageurl = "https://v9.portal.example/v9/SupportTicket/TicketList";
            Console.WriteLine(pageurl);
            _webDriver = driverUtil.getDriverAndSetUrl(pageurl);
            _webDriver.Navigate().GoToUrl(pageurl);
            // The clock starts after navigation returns, so the time spent in GoToUrl itself is
            // not part of Duration.
            DateTime StartTime = DateTime.Now;

            var isExist = false;

            try
            {
                // jQuery.active is the number of Ajax requests in flight. A timeout within 30 s
                // goes to the outer catch and leaves isExist false.
                var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                bool isPageReady = wait.Until(driver => {
                    string script = $"return jQuery.active == 0";
                    var var = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

                    try
                    {
                        return var;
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
                        // Needs the count to read zero once more; a timeout here is caught just
                        // below, so the finally and the Fail still run.
                        var secondWait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));

                        secondWait.Until(driver => {
                            string script = $"return jQuery.active == 0";
                            bool var = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return var;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }

                        });

                        Console.WriteLine("Page Ready");
                        isExist = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        Console.WriteLine("Element not found");
                    }
                }
                else {
                    Console.WriteLine("Page Not Ready");
                }


            }
            catch (WebDriverTimeoutException)
            {
                Console.WriteLine("Element not found or a timeout occurred");
            }

            finally
            {
                // Runs whether or not a wait timed out, so each run is logged with its TestResult.
                var ExecutionTime = DateTime.Now - StartTime;
                var executionTimeFormatted = string.Format("{0:0.00}", ExecutionTime.TotalSeconds);
                // The three keys read below must be present, or the indexer throws
                // KeyNotFoundException inside the finally.
                Dictionary<string, object> metrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = metrics;

                // Duration keeps two decimals, e.g. 7.456 s becomes 7.46.
                var log = new
                {
                    DateTime = DateTime.Now,
                    Url = pageurl,
                    WebsiteName = "V9 SupportTicket_TicketList",
                    MethodName = pageurl,
                    TestResult = isExist,
                    Duration = Math.Round(ExecutionTime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    WidgetName = "V9 SupportTicket_TicketList"
                };

                pageTestResultLog.CreateLog(log);


            }

            // After the log is written, Assert.Pass or Assert.Fail throws to end the test with the
            // recorded result.
            if (isExist)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }

        }

        /// <summary>
        /// Runs after each test that ran, closing the browser even when an assert failed.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }

    
}
