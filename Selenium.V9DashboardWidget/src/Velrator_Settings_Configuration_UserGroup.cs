/*
 * Checks the user group configuration page from an NUnit fixture whose only test is ignored. When
 * it runs, the test signs in, waits for the page to finish loading with the sign-in form gone, and
 * calls DashBoardReady, which opens the page, waits until jQuery reports no pending AJAX requests
 * and records the outcome, duration and driverUtil's performance metrics through
 * pageTestResultLog. SetUp and TearDown call Init_Browser and Close on driverUtil around the test.
 */
using System;
using System.Collections.Generic;
using OpenQA.Selenium;
using NUnit.Framework;
using OpenQA.Selenium.Support.UI;
using Selenium.Helper;
using Selenium.Controller;


namespace Selenium.V9DashboardWidget
{
    public class Velrator_Settings_Configuration_UserGroup
    {
        PageTestResultLog pageTestResultLog;
        SeleniumBase driverUtil = new SeleniumBase();
        IWebDriver _webDriver;

        public Velrator_Settings_Configuration_UserGroup()
        {
           pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// The Ignore attribute makes NUnit skip this test and report it as ignored, so
        /// DashBoardReady is not run either.
        /// </summary>
        [Test()]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string url = "https://v9.portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(url);

            _webDriver.Navigate().GoToUrl(url);

            Assert.True(_webDriver.Title.Contains("V9"));


            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("YOUR_PASSWORD");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Wait until the DOM is ready
            var isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                .Until((driverX) => ((IJavaScriptExecutor)driverX).ExecuteScript("return document.readyState").Equals("complete") && driverX.FindElements(By.Id("kc-login")).Count == 0);

            // The 60-second wait above requires document.readyState "complete" and no remaining
            // kc-login element; Until throws WebDriverTimeoutException rather than returning
            // false, and nothing here catches it.
            if (isPageReady) { DashBoardReady(); }
        }

        public void DashBoardReady()
        {
            // The clock starts before GoToUrl, so navigation time counts toward Duration.
            DateTime startLoadTime = DateTime.Now;

            string url = @"https://v9.portal.example/Configuration/UserGroup";
            System.Console.WriteLine(url);
            _webDriver = driverUtil.getDriverAndSetUrl(url);

            _webDriver.Navigate().GoToUrl(url);

            // isPASS becomes true only when both jQuery waits complete; a timeout in either keeps
            // it false and leads to Assert.Fail.
            bool isPASS = false;


            try
            {
                // Wait until the jquery state is 0
                bool isjQueryReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    // jQuery.active counts jQuery AJAX requests still in flight; Until repeats
                    // this check until it is zero or 30 seconds pass.
                    var result = (bool)((IJavaScriptExecutor)driver)
                       .ExecuteScript("return jQuery.active == 0");

                    try
                    {
                        return result;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                if (isjQueryReady)
                {
                    try
                    {
                        // After the first wait passes, this one checks the same count again with a
                        // fresh 30-second limit, so requests started between the two checks must
                        // finish too.
                        var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));

                        wait.Until(driver =>
                        {
                            var result = (bool)((IJavaScriptExecutor)driver)
                                .ExecuteScript("return jQuery.active == 0");

                            try
                            {
                                return result;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        System.Console.WriteLine("Page Ready");
                        isPASS = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        // A timeout in the second wait is logged and swallowed, so finally runs
                        // with isPASS false.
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
                System.Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Example: waits ending 5.239 seconds after startLoadTime log Duration as 5.24.
                TimeSpan elapsedTime = DateTime.Now - startLoadTime;
                string result2 = string.Format("{0:0.00}", elapsedTime.TotalSeconds);

                // The dictionary is saved back on driverUtil.PerformanceMetrics, and LoadTime,
                // TotalTransferredKB and TotalResourcesKB must be present or the indexers below
                // throw KeyNotFoundException from inside finally, skipping the final assert.
                Dictionary<string, object> performanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = performanceMetrics;
                var CommandType = "V8 Settings_Configuration_UserGroup";
                
                // Property names of this anonymous object become the recorded field names.
                // TestResult holds the outcome of the waits at this point.
                pageTestResultLog.CreateLog(new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = CommandType,
                    MethodName = url,
                    TestResult = isPASS,
                    Duration = Math.Round(elapsedTime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = CommandType,
                });
            }

            // Assert the result
            if (isPASS) { Assert.Pass(); } else { Assert.Fail(); };
        }

        [TearDown]
        public void close_Browser()
        {
            // TearDown runs even after Assert.Fail or another exception, so Close is called
            // whenever SetUp succeeded.
            driverUtil.Close();
        }

    }
}
