/*
 * Checks that one dashboard page finishes its background requests after a browser sign-in, and
 * records how long that took. NUnit runs start_Browser, then CorrectLoginCredential, which fills
 * the login form, waits for it to disappear and hands over to DashBoardReady. DashBoardReady opens
 * the dashboard and runs two jQuery idle waits. In its finally block it writes one result entry
 * with the helper's page metrics, and only then passes or fails the test.
 */
using NUnit.Framework;
using Selenium.Controller;
using Selenium.Databases.PageTest;
using Selenium.Helper;
using System;
using System.Collections.Generic;
using OpenQA.Selenium;
using OpenQA.Selenium.Interactions;
using OpenQA.Selenium.Support.UI;
using System.Linq;

namespace Selenium.V9DashboardWidget
{
    public class VelraTor_V9_SMS
    {
        private PageTestResultLog pageTestResultLog;


        private IWebDriver _webDriver;
        /// <summary>
        /// Shared helper: the hooks open and close the browser through it, and DashBoardReady reads
        /// page metrics from it.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        public VelraTor_V9_SMS()
        {

            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// The Ignore attribute makes NUnit report this test as skipped, so in a normal run neither
        /// the login nor the dashboard check executes.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {

            string url = "https://v9.portal.example";

            _webDriver = driverUtil.getDriverAndSetUrl(url);

            _webDriver.Navigate().GoToUrl(url);

            // ---------------
            // Assert
            //------------------
            Assert.True(_webDriver.Title.Contains("V9"));


            _webDriver.FindElement(By.Id("username")).SendKeys("qa.tester@mail.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Polls for up to 60 s until readyState is complete and no kc-login element is left.
            // On timeout, Until throws WebDriverTimeoutException, which is not caught here, so the
            // test fails and DashBoardReady is never reached.
            bool bResult = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d =>
             {
                 return ((string)((IJavaScriptExecutor)d).ExecuteScript("return document.readyState", new object[0])).Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0;
             });

            if (bResult == true)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Has no Test attribute, so NUnit does not run it directly; here it is entered only from
        /// CorrectLoginCredential, after the login wait succeeds.
        /// </summary>
        public void DashBoardReady()
        {

            string url = "https://v9.portal.example/v9/Report/DashboardViewer?dashboardId=19917";
            Console.WriteLine(url);

            _webDriver = driverUtil.getDriverAndSetUrl(url);

            _webDriver.Navigate().GoToUrl(url);

            // Timing starts after GoToUrl returns, which by default is after the page load event.
            // Duration therefore covers the background requests made after load, not the initial
            // page download.
            DateTime startTime = DateTime.Now;
            // Becomes true only after both jQuery waits succeed; it decides both the logged
            // TestResult and the final assertion.
            bool isPass = false;
            try
            {
                {


                    // Waits up to 60 s. jQuery.active is the count of jQuery AJAX requests still
                    // open, so the script yields true once that count reaches 0. A timeout here
                    // skips the second wait and lands in the outer catch.
                    bool bResult = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
                    {
                        string script = "return jQuery.active == 0";
                        var status = ((IJavaScriptExecutor)driver).ExecuteScript(script);
                        try
                        {
                            return (bool)status;
                        }
                        catch (NoSuchElementException e)
                        {
                            return false;
                        }
                    });

                    if (bResult == true)
                    {
                        try
                        {

                            // Checks the same condition again, for up to 30 s. Its timeout is
                            // caught just below, so isPass stays false and control still goes on
                            // to finally.
                            WebDriverWait dompage = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                            dompage.Until(driver =>
                            {
                                string script = "return jQuery.active == 0";
                                var status = ((IJavaScriptExecutor)driver).ExecuteScript(script);
                                try
                                {
                                    return (bool)status;
                                }
                                catch (NoSuchElementException e)
                                {
                                    return false;
                                }
                            });

                            Console.WriteLine("Page Ready");
                            isPass = true;
                        }
                        catch (WebDriverTimeoutException ex)
                        {
                            Console.WriteLine("Element not found");
                        }

                    }
                    else
                    {
                        Console.WriteLine("Page Not Ready");
                    }





                }
            }
            catch (WebDriverTimeoutException e)
            {
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {

                // Example: if 12.3456 s passed since startTime, the entry's Duration is
                // Math.Round(12.3456, 2) = 12.35.
                TimeSpan timeSpan = DateTime.Now - startTime;
                string loadTime = string.Format("{0:0.00}", timeSpan.TotalSeconds);
                // Fetched even after a timeout. Every key read below must be present; otherwise
                // the indexer throws KeyNotFoundException from finally, and neither the entry nor
                // the assertion happens.
                Dictionary<string, object> navigationTimings = driverUtil.GetPerformanceMetrics();

                driverUtil.PerformanceMetrics = navigationTimings;

                // Written both on success and on timeout. TestResult tells the two apart, and
                // Url and MethodName are the same dashboard address.
                var log = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "[VelraTor] V9 SMS",
                    MethodName = url,
                    TestResult = isPass,
                    Duration = Math.Round(timeSpan.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = navigationTimings["LoadTime"],
                    TotalTransferredKB = navigationTimings["TotalTransferredKB"],
                    TotalResourcesKB = navigationTimings["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 SMS",

                };


                pageTestResultLog.CreateLog(log);

            }
            // Assert.Pass and Assert.Fail both throw NUnit result exceptions, so the test ends
            // here either way.
            if (isPass == true)
            {
                Assert.Pass();
            }
            else {
                Assert.Fail();
            }
        }

        /// <summary>
        /// Runs after the test whether it passed, failed or threw, and closes the browser that
        /// start_Browser opened.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();

        }


    }
}
