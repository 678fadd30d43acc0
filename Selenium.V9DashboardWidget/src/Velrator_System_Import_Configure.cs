/*
 * Logs in, opens the automated import settings page, waits until the page's jQuery ajax requests
 * are done, and logs elapsed time and browser performance metrics. CorrectLoginCredential, the
 * only NUnit test, is marked Ignore, so NUnit does not run it or the DashBoardReady call it makes.
 * DashBoardReady starts timing before navigation and writes its log in a finally block, so a
 * timed-out load is still recorded. It asserts the result only afterwards. SetUp and TearDown call
 * Init_Browser and Close on the SeleniumBase instance around every test.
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
    public class Velrator_System_Import_Configure
    {
        PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        SeleniumBase driverUtil = new SeleniumBase();

        public Velrator_System_Import_Configure()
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
            // Fails the test immediately, before logging in, if the page title lacks "V9".
            Assert.True(_webDriver.Title.Contains("V9"));
            // Login
            _webDriver.FindElement(By.Id("username")).SendKeys("tester@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // The lambda is true only once the document is fully loaded and the kc-login element
            // has disappeared. Waiting longer than 60 seconds throws WebDriverTimeoutException,
            // which ends the test before DashBoardReady.
            bool pageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (pageReady)
            {
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            // The clock starts before navigation, so Duration includes the page request.
            DateTime startTime = DateTime.Now;

            string baseUrl = "https://v9.portal.example/Fensatix/ConfigureAutomateImportSetting";
            Console.WriteLine(baseUrl);
            // Create path
            _webDriver = driverUtil.getDriverAndSetUrl(baseUrl);
            _webDriver.Navigate().GoToUrl(baseUrl);
            DateTime finishTime = DateTime.Now;
            // Remains false unless both ajax waits return normally; the log and the final
            // assertion depend on it.
            bool isSuccess = false;
            try
            {
                // Wait for a specific ajax completeion.
                // WebDriverWait errors if the ajax call is not found or is stil in progress after 30s
                bool isHomepageLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    // The script checks that jQuery reports zero active ajax requests. Until
                    // repeats it until it returns true, or throws WebDriverTimeoutException after
                    // 30 seconds.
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
                        // Repeats the idle check under a new 30 second limit, so requests started
                        // after the first check are waited out as well. A timeout is caught below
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
                // Catches a timeout from the first wait; any other exception type runs the finally
                // block and then propagates out of the method.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                TimeSpan duration = DateTime.Now - startTime;
                string formattedDuration = string.Format("{0:0.00}", duration.TotalSeconds);
                // Reads three keys below, LoadTime, TotalTransferredKB and TotalResourcesKB. If
                // any is absent, the indexer throws KeyNotFoundException and the log call is never
                // reached.
                Dictionary<string, dynamic> performanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = performanceMetrics;

                // Url and MethodName are the same address. Duration is TotalSeconds rounded to two
                // places, so 9.999 seconds becomes 10.
                var log = new
                {
                    DateTime = DateTime.Now,
                    Url = baseUrl,
                    WebsiteName = "V8 Configure Automate Import Setting",
                    MethodName = baseUrl,
                    TestResult = isSuccess,
                    Duration = Math.Round(duration.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"],
                    WidgetName = "V8 Configure Automate Import Setting"
                };
                pageTestResultLog.CreateLog(log);
            }

            // Assert.Pass and Assert.Fail each throw to finish the test, so they run only after
            // the log has been written.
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
            // Runs after each test even when it fails, as long as SetUp completed.
            driverUtil.Close();
        }
    }
}
