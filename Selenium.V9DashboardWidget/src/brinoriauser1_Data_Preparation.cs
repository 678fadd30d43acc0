/*
 * Times the DataPreparation page from the end of navigation until jQuery has no active requests,
 * after a scripted sign-in. NUnit opens the browser through start_Browser and closes it through
 * close_Browser. CorrectLoginCredential waits for the login form to go away and then calls
 * DashBoardReady. DashBoardReady polls jQuery in two successive 30-second waits and logs the
 * result with performance metrics to PageTestResultLog. The success flag from those waits then
 * decides the NUnit verdict. NUnit skips the test while it carries the Ignore attribute.
 */
using System;
using System.Linq;
using Selenium.Controller;
using Selenium.Helper;
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using SeleniumExtras.WaitHelpers;
using System.Security.Principal;

namespace Selenium.V9DashboardWidget
{
    public class brinoriauser1_Data_Preparation
    {
        PageTestResultLog pageTestResultLog;
        private OpenQA.Selenium.IWebDriver _webDriver;
        /// <summary>
        /// Supplies the browser lifecycle, the driver used by both methods, and the metrics read
        /// when logging.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();
        public brinoriauser1_Data_Preparation()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// This is the single NUnit entry point; DashBoardReady is a plain method called from here
        /// once sign-in has been confirmed.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            String loginLink = "https://v9.portal.example/";
            _webDriver = driverUtil.getDriverAndSetUrl(loginLink);
            _webDriver.Navigate().GoToUrl(loginLink);
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(OpenQA.Selenium.By.Id("username")).SendKeys("qauser1@mail.example");
            _webDriver.FindElement(OpenQA.Selenium.By.Id("password")).SendKeys("<password>");
            // The 60-second wait that follows treats the login as done only when readyState is
            // complete and no kc-login element remains. Otherwise it throws, and the page is never
            // measured.
            _webDriver.FindElement(OpenQA.Selenium.By.Id("kc-login")).Submit();

            // Wait until the DOM is fully loaded , "document.readyState" is JavaScript ,
            bool IsPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (IsPageReady == true)
            {
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            string pageUrl = "https://v9.portal.example/v9/Rules/DataPreparation";

            Console.WriteLine(pageUrl);

            _webDriver = driverUtil.getDriverAndSetUrl(pageUrl);
            _webDriver.Navigate().GoToUrl(pageUrl);
            // The clock starts after the page navigation, so only the polling time is counted.
            DateTime startPage = DateTime.Now;
            bool isSuccessfulLoad = false;

            try
            {
                // Until reruns the script until jQuery.active is 0, or throws
                // WebDriverTimeoutException after 30 seconds. A script failure, such as jQuery
                // being undefined, is not a timeout and is not caught here, although the finally
                // block still logs it.
                bool IsPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string scriptInner = "return jQuery.active == 0";
                    var result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(scriptInner);
                    try
                    {
                        return result;
                    }
                    catch (OpenQA.Selenium.NoSuchElementException)
                    {
                        return false;
                    }
                });
                if (IsPageReady)
                {
                    try
                    {
                        // The same check is run again with a new 30-second wait; isSuccessfulLoad
                        // is set only after this one also returns.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            var result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return result;
                            }
                            catch (OpenQA.Selenium.NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");

                        isSuccessfulLoad = true;
                    }
                    catch (OpenQA.Selenium.WebDriverTimeoutException)
                    {
                        Console.WriteLine("Element not found");
                    }
                }
                else
                {
                    Console.WriteLine("Page Not Ready");
                }
            }
            catch (OpenQA.Selenium.WebDriverTimeoutException)
            {
                // First-wait timeouts end up here with isSuccessfulLoad still false, so the
                // failure is logged and then asserted.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Calculate the elapsed time
                TimeSpan elapsedPageTime = DateTime.Now - startPage;
                var totalLoadTimeInMilliseconds = string.Format("{0:0.00}", elapsedPageTime.TotalSeconds);

                // Get the performance metrics: 
                var performanceMetrics = driverUtil.GetPerformanceMetrics();
                // Metrics are read once after the waits and stored on driverUtil. LoadTime,
                // TotalTransferredKB and TotalResourcesKB are taken from this result.
                driverUtil.PerformanceMetrics = performanceMetrics;
                // Duration keeps two decimals of the elapsed seconds, so 2.349 is logged as 2.35.
                // WebsiteName and WidgetName share one label, and MethodName holds the URL.
                var pageInfo = new
                {
                    DateTime = DateTime.Now, // Current Date
                    Url = pageUrl, // Get the current URL
                    WebsiteName = "V9 Data Preparation", // Get the page title
                    MethodName = pageUrl, // Get the file/directory path
                    TestResult = isSuccessfulLoad, // Whether the function has loaded successfully
                    Duration = Math.Round(elapsedPageTime.TotalSeconds, 2), // Load Time(seconds)
                    CompanyId = 19011, // KB
                    LoadTime = performanceMetrics["LoadTime"],
                    TotalTransferredKB = performanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = performanceMetrics["TotalResourcesKB"], // Total transferred resources (KB)
                    WidgetName = "V9 Data Preparation"
                };

                // Because logging happens in finally, a timeout still produces an entry before the
                // test ends.
                pageTestResultLog.CreateLog(pageInfo);
            }

            // Assert.Pass or Assert.Fail throws to finish the test, using the same flag that was
            // logged as TestResult.
            if (isSuccessfulLoad)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }

        }

        /// <summary>
        /// NUnit runs this after the test whatever its outcome, provided setup succeeded.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
