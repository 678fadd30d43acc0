/*
 * Signs in through the browser, opens one dashboard and measures how long its jQuery requests take
 * to settle. start_Browser runs before the test and close_Browser after it. CorrectLoginCredential
 * waits for the login form to go away and then calls DashBoardReady. That method runs two idle
 * waits, logs the outcome with the helper's page metrics in finally, and then asserts the result.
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
    public class VelraTor_V9_SMS_NEW_FER
    {
        private PageTestResultLog pageTestResultLog;


        private IWebDriver _webDriver;
        /// <summary>
        /// Shared helper: it opens and closes the browser and supplies the metrics dictionary read
        /// in finally.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        public VelraTor_V9_SMS_NEW_FER()
        {

            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// NUnit skips this test because of the Ignore attribute, so the sign-in and the dashboard
        /// check do not run on their own.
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
            // Succeeds once the document reports readyState complete and no element with id
            // kc-login remains. If 60 s pass first, Until throws WebDriverTimeoutException out of
            // the test and no result entry is written.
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
        /// Not marked as a test; it is reached here only through CorrectLoginCredential, which
        /// relies on the signed-in browser.
        /// </summary>
        public void DashBoardReady()
        {

            string url = "https://v9.portal.example/v9/Report/DashboardViewer?dashboardId=19929";
            Console.WriteLine(url);

            _webDriver = driverUtil.getDriverAndSetUrl(url);

            _webDriver.Navigate().GoToUrl(url);

            // The clock starts once GoToUrl has returned, so Duration covers the two jQuery waits
            // rather than the navigation itself.
            DateTime startTime = DateTime.Now;
            // Set to true at a single point, after the second wait; it feeds both TestResult and
            // the closing assertion.
            bool isPass = false;
            try
            {
                {


                    // Up to 60 s until jQuery.active, the number of open jQuery AJAX requests, is
                    // 0. A timeout jumps to the outer catch with isPass still false.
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

                            // Repeats the idle check for up to 30 s; a timeout is caught right
                            // below, so finally still runs with isPass false.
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

                // Example: 7.004 s elapsed gives Duration Math.Round(7.004, 2) = 7.
                TimeSpan timeSpan = DateTime.Now - startTime;
                string loadTime = string.Format("{0:0.00}", timeSpan.TotalSeconds);
                // Requested on both paths; a missing LoadTime, TotalTransferredKB or
                // TotalResourcesKB key makes the indexer throw KeyNotFoundException before the
                // entry is written.
                Dictionary<string, object> navigationTimings = driverUtil.GetPerformanceMetrics();

                driverUtil.PerformanceMetrics = navigationTimings;

                // This entry is created on both the ready and the timeout path. TestResult records
                // which one happened.
                var log = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "[VelraTor] V9 SMS NEW FER",
                    MethodName = url,
                    TestResult = isPass,
                    Duration = Math.Round(timeSpan.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = navigationTimings["LoadTime"],
                    TotalTransferredKB = navigationTimings["TotalTransferredKB"],
                    TotalResourcesKB = navigationTimings["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 SMS NEW FER",

                };


                pageTestResultLog.CreateLog(log);

            }
            // Both calls throw NUnit result exceptions, so the method ends here with a pass or a
            // failure.
            if (isPass == true)
            {
                Assert.Pass();
            }
            else {
                Assert.Fail();
            }
        }

        /// <summary>
        /// Runs after the test, even a failed one, and shuts the browser started in start_Browser.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();

        }


    }
}
