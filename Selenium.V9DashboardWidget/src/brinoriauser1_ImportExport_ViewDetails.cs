/*
 * Checks that the Import/Export settings page for one job, selected by its query string, finishes
 * its jQuery AJAX activity within the wait limits, and stores a result record through
 * PageTestResultLog. NUnit runs start_Browser first. CorrectLoginCredential, which the runner
 * skips because of its Ignore attribute, then logs in and hands over to DashBoardReady, and
 * close_Browser runs last. DashBoardReady keeps its verdict in a local flag, logs it in finally,
 * and turns it into Assert.Pass or Assert.Fail as its last step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using OpenQA.Selenium;
using Selenium.Controller;
using Selenium.Helper;
using SeleniumExtras.WaitHelpers;
using OpenQA.Selenium.Support.UI;
namespace Selenium.V9DashboardWidget
{
    public class brinoriauser1_ImportExport_ViewDetails
    {
        /// <summary>
        /// Set once in the constructor and given one anonymous-object record per DashBoardReady
        /// call.
        /// </summary>
        PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        SeleniumBase driverUtil = new SeleniumBase();

        public brinoriauser1_ImportExport_ViewDetails()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.portal.example/";

            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // Fails the test immediately, before any credentials are entered, if the loaded page
            // title does not contain V9.
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("testuser1@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("YOUR_PASSWORD");
            // Submit on the sign-in button submits the form that contains it.
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            bool pageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                .Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (pageReady == true)
            {
                DashBoardReady();
            }
        }


        /// <summary>
        /// Has no [Test] attribute, so NUnit does not schedule it on its own; here it runs only
        /// after CorrectLoginCredential sees the login form disappear.
        /// </summary>
        public void DashBoardReady()
        {

            // The query string picks job 36 with jobType import and a jobName whose spaces are
            // encoded as %20. The full string is logged as both Url and MethodName.
            string url = "https://v9.portal.example/v9/ImportExport/ImportExportSettings?jobId=36&jobType=import&jobName=Bulk%20import%20special%20operating%20hour";
            System.Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            DateTime pageStartTime = DateTime.Now;
            // Remains false unless both jQuery waits return; the finally block records whatever it
            // holds at that point.
            bool pageresult = false;
            try
            {

                bool pageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30))
                    .Until(driver =>
                    {

                        const string script = "return jQuery.active == 0";
                        // Execute the JavaScript snippet and return the result.
                        var jQueryIsNotRunning = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                        try
                        {

                            //check if not running
                            return jQueryIsNotRunning;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }

                    });

                if (pageReady == true)
                {
                    try
                    {
                        WebDriverWait wait1 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait1.Until(driver =>
                        {

                            const string script = "return jQuery.active == 0";
                            // Execute the JavaScript snippet and return the result.
                            var jQueryIsNotRunning = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {

                                //check if not running
                                return jQueryIsNotRunning;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }

                        });

                        System.Console.WriteLine("Page Ready");
                        pageresult = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        System.Console.WriteLine("Element not found");
                    }

                }
                else
                {
                    Console.WriteLine("Page Not Ready");
                }


            }
            catch (WebDriverTimeoutException)
            {
                // Reached when the first 30-second wait times out; the second wait's timeout is
                // handled by the inner catch instead.
                System.Console.WriteLine("Element not found or a timeout occurred");
            }

            finally
            {
                // Example: 1.004 seconds elapsed gives Duration 1.0.
                TimeSpan elapsed = DateTime.Now - pageStartTime;
                String loadTimeInSecs = String.Format("{0:0.00}", elapsed.TotalSeconds);
                // Collected after the waits. The three keys read below, LoadTime,
                // TotalTransferredKB and TotalResourcesKB, must be in the returned dictionary, or
                // the indexer throws KeyNotFoundException and no record is written.
                Dictionary<string, object> netMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = netMetrics;
                //Write to Database
                object testrecord =
                    new
                    {
                        DateTime = DateTime.Now,
                        Url = url,
                        WebsiteName = "V9 ImportExport ViewDetails",
                        MethodName = url,
                        TestResult = pageresult,
                        Duration = Math.Round(elapsed.TotalSeconds, 2),
                        CompanyId = 19011,
                        LoadTime = netMetrics["LoadTime"],
                        TotalTransferredKB = netMetrics["TotalTransferredKB"],
                        TotalResourcesKB = netMetrics["TotalResourcesKB"],
                        WidgetName = "V9 ImportExport ViewDetails",
                    };
                pageTestResultLog.CreateLog(testrecord);
            }
            // Both branches end the test by throwing NUnit's result exceptions. Fail gives no
            // message, so the console lines above are the only clue to which wait ran out.
            if (pageresult == true)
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
