/*
 * Times how long the site list page takes to finish its jQuery requests after signing in, and logs
 * one result with page metrics. The test passes or fails on that single result. NUnit runs
 * start_Browser and close_Browser around the test through driverUtil, and CorrectLoginCredential
 * calls DashBoardReady once the dashboard URL appears. Because the test has [Ignore], NUnit skips
 * it.
 */
using Newtonsoft.Json;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Selenium;
using System;
using System.Collections.Generic;
using System.Linq;
using Selenium.Controller;
using Selenium.Helper;


namespace Selenium.V9DashboardWidget
{
    public class Velrator_V9_Settings_Configuration_Site
    {
        PageTestResultLog pageTestResultLog;

        public Velrator_V9_Settings_Configuration_Site()
        {
            // For Local Testing
            pageTestResultLog = new PageTestResultLog();
        }

        private IWebDriver _webDriver;
        SeleniumBase driverUtil = new SeleniumBase();

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {

            // The login starts from the site root, unlike the device settings fixture; the
            // dashboard URL check below is the same.
            string url = "https://v9.fensatix.example";
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            // Wait for DOM to finish loading
            _webDriver.Navigate().GoToUrl(url);
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("qa.user@fensatix.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Until returns only once the URL matches; after 60 seconds it throws
            // WebDriverTimeoutException, which is not caught, so the test errors instead of
            // reaching DashBoardReady.
            bool bl= new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => d.Url.Contains("/v9/dashboard/Viewer"));
            if (bl)
            {
                DashBoardReady();
            }

        }



        public void DashBoardReady()
        {

            string url = "https://v9.fensatix.example/v9/Configuration/SiteList";
            Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);

            // Wait for DOM to finish loading
            _webDriver.Navigate().GoToUrl(url);

            // Load Time
            DateTime startTime = DateTime.Now;
            // The only pass/fail flag here, with no running allPassed; it becomes true only after
            // both jQuery waits succeed.
            bool isLoaded = false;
            try
            {
                // Wait until no jQuery requests are pending
                bool bl = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    var script = $"return jQuery.active == 0";
                    bool isLoaded = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

                    try
                    {
                        return isLoaded;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });
                if (bl)
                {
                    try
                    {
                        // Repeats the idle check made just above, so it usually returns at once; a
                        // timeout here is caught below and leaves isLoaded false.
                        var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            var script = $"return jQuery.active == 0";
                            bool isLoaded = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

                            try
                            {
                                return isLoaded;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        isLoaded = true;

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
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Logging runs whether the waits passed or timed out. Nothing here catches errors,
                // so a failure in GetPerformanceMetrics or a missing metrics key propagates and
                // skips the Assert.
                TimeSpan elapsedTime = DateTime.Now - startTime;

                // Format the elapsed time to display as seconds
                string fr_time = $"{elapsedTime.TotalSeconds:0.00}";

                //Calucate Size 
                Dictionary<string, object> metrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = metrics;


                // Duration is elapsed seconds rounded to two places; the three metric fields are
                // read by key from the dictionary fetched just above.
                var tempLogData = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "V9 Settings_Configuration_Site",
                    MethodName = url,
                    TestResult = isLoaded,
                    Duration = Math.Round(elapsedTime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = metrics["LoadTime"],
                    TotalTransferredKB = metrics["TotalTransferredKB"],
                    TotalResourcesKB = metrics["TotalResourcesKB"],
                    WidgetName = "V9 Settings_Configuration_Site",
                };

                pageTestResultLog.CreateLog(tempLogData);

            }

            // The decision rests on the single isLoaded flag, since this page has no tab steps.
            if (isLoaded)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();

            }
        }




        /// <summary>
        /// Closes the browser through driverUtil after the test, whatever its outcome.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
