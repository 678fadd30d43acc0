/*
 * Logs in, opens the export page, waits for its jQuery ajax requests to finish, and stores the
 * elapsed time and browser performance metrics as a page test record. CorrectLoginCredential
 * carries an Ignore attribute, so NUnit skips it and DashBoardReady only runs if called directly.
 * DashBoardReady writes the record in a finally block whether or not the waits time out, then
 * passes or fails the test from isSuccess. SetUp and TearDown call Init_Browser and Close on the
 * SeleniumBase instance around each test.
 */
using System;
using System.Collections.Generic;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Interactions;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Helper;
using SeleniumExtras.WaitHelpers;
using static Selenium.Helper.Utility;
namespace Selenium.V9DashboardWidget
{
    public class Velrator_System_Export
    {
        PageTestResultLog pageTestResultLog; 
        private IWebDriver _webDriver;
        SeleniumBase driverUtil = new SeleniumBase();

        public Velrator_System_Export()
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
            string baseUrl = "https://v9.portal.example"; 
            // Create path
            _webDriver = driverUtil.getDriverAndSetUrl(baseUrl);
            _webDriver.Navigate().GoToUrl(baseUrl);
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("tester@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Login counts as done once the document has fully loaded and the kc-login button is
            // gone. If that does not happen within 60 seconds, WebDriverTimeoutException escapes
            // the test uncaught.
            bool pageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (pageReady)
            {
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            // The clock starts before navigation, so Duration includes the page request as well as
            // the ajax wait.
            DateTime startTime = DateTime.Now;

            string baseUrl = "https://v9.portal.example/FensaTix/Export"; 
            Console.WriteLine(baseUrl);
            // Create path
            _webDriver = driverUtil.getDriverAndSetUrl(baseUrl);
            _webDriver.Navigate().GoToUrl(baseUrl);
            DateTime finishTime = DateTime.Now;
            // Set to true only after both ajax waits succeed; it becomes TestResult in the log and
            // decides the final assertion.
            bool isSuccess = false;
            try
            {
                // Wait for a specific ajax completeion.
                // WebDriverWait errors if the ajax call is not found or is stil in progress after 30s
                bool isHomepageLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    // The script returns true once no jQuery ajax request is in flight; Until
                    // retries it until then or until the 30 second limit.
                    var dynamicContentLoading = "return jQuery.active == 0";
                    var dynamicReady = (bool)((IJavaScriptExecutor)driver).ExecuteScript(dynamicContentLoading);
                    try
                    {
                        return dynamicReady;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });
                if (isHomepageLoaded)
                {
            try
            {
                // Checks ajax idleness again with its own 30 second limit, so requests started
                // after the first wait are also waited out. Its timeout lands in the inner catch
                // and leaves isSuccess false.
                var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                wait.Until(driver =>
                {
                    var dynamicContentLoading = "return jQuery.active == 0";
                    var dynamicReady = (bool)((IJavaScriptExecutor)driver).ExecuteScript(dynamicContentLoading);
                    try
                    {
                        return dynamicReady;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });
                        Console.WriteLine("Page Ready");
                        isSuccess = true;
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
                // Handles a timeout of the first wait only; any other exception passes through the
                // finally block and ends the test before the assertions.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                TimeSpan duration = DateTime.Now - startTime;
                string formattedDuration = string.Format("{0:0.00}", duration.TotalSeconds);
                // LoadTime, TotalTransferredKB and TotalResourcesKB must all be present in the
                // returned dictionary, or the indexer throws KeyNotFoundException and no log is
                // written.
                Dictionary< string,dynamic> performanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = performanceMetrics;

                // Url and MethodName both carry the page address, and WebsiteName equals
                // WidgetName. Duration keeps two decimals, so 7.456 seconds becomes 7.46.
                var log = new
                {
                    DateTime = DateTime.Now,
                    Url = baseUrl,
                    WebsiteName = "V8 Export",
                    MethodName = baseUrl,
                    TestResult = isSuccess,
                    Duration = Math.Round(duration.TotalSeconds,2),
                    CompanyId = 17048,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "V8 Export"
                };
                pageTestResultLog.CreateLog(log);
            }

            // Placed after the finally block so the record exists before Assert.Pass or
            // Assert.Fail throws to end the test.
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
            driverUtil.Close();
        }
    }
}
