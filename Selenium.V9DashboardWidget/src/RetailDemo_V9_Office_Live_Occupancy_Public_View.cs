/*
 * Checks that the public view of a portal dashboard loads. After a login through the portal form,
 * DashBoardReady opens the dashboard, waits until jQuery reports no pending requests, and logs the
 * outcome with its timing and page metrics. start_Browser and close_Browser wrap each test, and
 * both of them and every navigation go through the driverUtil instance. CorrectLoginCredential
 * carries Ignore, so NUnit skips it unless that attribute is removed.
 */
using System;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using Selenium.Controller;
using OpenQA.Selenium.Firefox;
using OpenQA.Selenium.Support.UI;
using System.Net.Http;
using Selenium.Helper;

namespace Selenium.V9DashboardWidget
{
    /*
     [RetailDemo] V9 Office Live Occupancy (Public View)

    Running from start to end of this script.
    */
    public class RetailDemo_V9_Office_Live_Occupancy_Public_View
    {
        /// <summary>
        /// Built in the constructor and reused for each record this fixture instance writes.
        /// </summary>
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        SeleniumBase driverUtil = new SeleniumBase();

        public RetailDemo_V9_Office_Live_Occupancy_Public_View()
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

            // _webDriver is fetched again from driverUtil before each navigation, here and in
            // DashBoardReady, instead of being kept from setup.
            _webDriver = driverUtil.getDriverAndSetUrl(url);

            _webDriver.Navigate().GoToUrl(url);

            // One 60 second wait is reused for the post-login check; its timeout exception is not
            // caught in this method.
            OpenQA.Selenium.Support.UI.WebDriverWait wait = new OpenQA.Selenium.Support.UI.WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));

            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("demo.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Until returns only once the condition is true, so reaching the check below means the
            // page finished loading and the kc-login element is gone.
            bool pageIsReady = wait.Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (pageIsReady)
            {
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            String url1 = "https://v9.portal.example/v9/dashboard/Viewer?dashboardId=20085";
            Console.WriteLine(url1);
            
            _webDriver = driverUtil.getDriverAndSetUrl(url1);
            _webDriver.Navigate().GoToUrl(url1);


            // startTime is taken after GoToUrl has returned, so Duration spans only the two waits
            // that follow.
            DateTime startTime = DateTime.Now;
            var success = false;

            try
            {
                // The script evaluates jQuery.active == 0, jQuery's count of outstanding AJAX
                // calls; ExecuteScript returns it as an object, cast here to bool. After 30
                // seconds without true, WebDriverTimeoutException reaches the outer catch.
                bool clockIconVisible = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string js = "return jQuery.active == 0";
                    bool isVisible = (bool)((IJavaScriptExecutor)driver).ExecuteScript(js);

                    try
                    {
                        return isVisible;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });
                if (clockIconVisible)
                {
                    try
                    {
                        // Repeats the same check under a new 30 second limit. A page that passes
                        // the first wait can still fail here, which the inner catch reports with
                        // success left false.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string js = "return jQuery.active == 0";
                            bool isVisible = (bool)((IJavaScriptExecutor)driver).ExecuteScript(js);

                            try
                            {
                                return isVisible;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        success = true;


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
                // Only a timeout of the first wait lands here.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // This runs on the timeout path as well, so a failed load is logged with
                // TestResult false.
                TimeSpan duration = DateTime.Now - startTime;


                // Gives two fixed decimals, e.g. 3.1 becomes "3.10".
                string executionTimeFormatted = String.Format("{0:0.00}", duration.TotalSeconds);

                // Indexed below by LoadTime, TotalTransferredKB and TotalResourcesKB, and also
                // copied to driverUtil.PerformanceMetrics.
                var PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = PerformanceMetrics;

                // Duration is rounded to two decimals, for example 15.678 s becomes 15.68.
                var log = new
                {
                    DateTime = DateTime.Now,
                    Url = url1,
                    WebsiteName = "[RetailDemo] V9 Office Live Occupancy (Public View)",
                    MethodName = url1,
                    TestResult = success,
                    Duration = Math.Round(duration.TotalSeconds, 2),
                    CompanyId = 19425,
                    LoadTime = PerformanceMetrics["LoadTime"],
                    TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"],
                    WidgetName = "[RetailDemo] V9 Office Live Occupancy (Public View)"
                };

                // Written before the Assert calls below, so a record exists for both outcomes.
                pageTestResultLog.CreateLog(log);


            }

            // success is true only when both waits completed; Assert.Pass and Assert.Fail throw to
            // end the test accordingly.
            if (success)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }


        /// <summary>
        /// Runs after every test, whatever its result, and closes the browser through driverUtil.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }

    }
}
