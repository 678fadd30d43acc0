/*
 * Logs into the portal, opens the device list page and records whether that page settles with no
 * active jQuery requests. SetUp starts the browser through the shared SeleniumBase helper.
 * CorrectLoginCredential submits the login form, waits for the login button to disappear and then
 * calls DashBoardReady. DashBoardReady times two jQuery waits, logs one result record with page
 * metrics, and then passes or fails the test. TearDown closes the browser.
 */
using System;
using System.Linq;
using NUnit.Framework;
using OpenQA.Selenium;
using Selenium.Controller;
using Selenium.Helper;
using SeleniumExtras.WaitHelpers;

namespace Selenium.V9DashboardWidget
{
    public class DraveRel_Settings_Configuration_DeviceList
    {
        private PageTestResultLog pageTestResultLog;
        public DraveRel_Settings_Configuration_DeviceList()
        {
            pageTestResultLog = new PageTestResultLog();
        }
        IWebDriver _webDriver;
        /// <summary>
        /// Shared by SetUp, both page methods and TearDown: Init_Browser must run before
        /// getDriverAndSetUrl, and Close ends the browser after each test.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();


        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }
        /// <summary>
        /// [Ignore] makes NUnit skip this test, and DashBoardReady has no [Test] attribute, so the
        /// page check runs only when called from here.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string baseURL = "https://v9.portal.example/";

            _webDriver = driverUtil.getDriverAndSetUrl(baseURL);

            _webDriver.Navigate().GoToUrl(baseURL);

            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("qa.tester@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("YOUR_PASSWORD_HERE");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Polls for up to 60 s until readyState is complete and no login button is left. On
            // timeout, Until throws WebDriverTimeoutException, which nothing here catches, so the
            // test errors before reaching DashBoardReady.
            bool pageLoaded = new OpenQA.Selenium.Support.UI.WebDriverWait(_webDriver, TimeSpan.FromSeconds(60.00)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (pageLoaded)
            {
                DashBoardReady();
            }
        }
        public void DashBoardReady()
        {
            // Navigate to the specific page directly
            string specificPageUrl = "https://v9.portal.example/v9/Configuration/DeviceList";
            Console.WriteLine(specificPageUrl);
            _webDriver = driverUtil.getDriverAndSetUrl(specificPageUrl);
            _webDriver.Navigate().GoToUrl(specificPageUrl);
            var startTime = DateTime.Now;
            bool out_result = false;
            try
            {
                // Until returns only once jQuery.active is 0. After 30 s it throws
                // WebDriverTimeoutException, which jumps to the outer catch with out_result still
                // false.
                bool isAnimationComplete = new OpenQA.Selenium.Support.UI.WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string scriptAnimationComplete = "return jQuery.active == 0";
                    bool result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(scriptAnimationComplete);
                    try
                    {
                        return result;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                // Check if the condition is met
                if (isAnimationComplete)
                {

                    try
                    {
                        // Wait for a maximum of 30 seconds for pending requests to finish
                        OpenQA.Selenium.Support.UI.WebDriverWait wait = new OpenQA.Selenium.Support.UI.WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        // Second poll with its own 30 s limit. A timeout here lands in the inner
                        // catch, so out_result becomes true only when both waits succeed.
                        wait.Until(driver =>
                        {
                            string scriptAnimationComplete = "return jQuery.active == 0";
                            bool result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(scriptAnimationComplete);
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

                        out_result = true;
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
                // Runs after success, after a caught timeout or as an exception escapes, so each
                // of those paths builds and logs a record.
                var endTime = DateTime.Now;
                TimeSpan duration = endTime - startTime;
                string elapsedTime = string.Format("{0:0.00}", duration.TotalSeconds);
                var currentPerformanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = currentPerformanceMetrics;
                // Duration rounds TotalSeconds to two places, e.g. 12.3456 s is logged as 12.35.
                // The metric values are read after the waits, under the three keys used below.
                var pageTestResult = new
                {
                    DateTime = DateTime.Now,
                    Url = specificPageUrl,
                    WebsiteName = "V9 Settings Configuration DeviceList",
                    MethodName = specificPageUrl,
                    TestResult = out_result,
                    Duration = Math.Round(duration.TotalSeconds, 2),
                    CompanyId = 17603,
                    LoadTime = currentPerformanceMetrics["LoadTime"],
                    TotalTransferredKB = currentPerformanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = currentPerformanceMetrics["TotalResourcesKB"],
                    WidgetName = "V9 Settings Configuration DeviceList"
                };
                pageTestResultLog.CreateLog(pageTestResult);
            }
            // The assertions follow finally, so the log entry exists before NUnit records the
            // outcome. Assert.Pass and Assert.Fail both end the test by throwing.
            if (out_result == true)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        /// <summary>
        /// NUnit runs this after each test, failed ones included.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
