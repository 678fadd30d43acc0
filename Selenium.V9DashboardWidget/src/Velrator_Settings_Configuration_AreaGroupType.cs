/*
 * Verifies, as an NUnit fixture, that the area group type configuration page of the portal loads,
 * and records how long it takes. Each test is framed by start_Browser and close_Browser, which
 * open and close the browser through driverUtil. CorrectLoginCredential enters credentials on the
 * portal start page and waits for the login form to vanish before calling DashBoardReady.
 * DashBoardReady loads the target page, waits for jQuery to go idle, and in a finally block writes
 * a record with duration, readiness and browser metrics. It then passes or fails. The login test
 * is marked Ignore, so NUnit runs none of this chain.
 */
using NUnit.Framework;
using System;
using System.Collections.Generic;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Helper;

namespace Selenium.V9DashboardWidget
{
    public class Velrator_Settings_Configuration_AreaGroupType
    {
        /// <summary>
        /// Logs the record DashBoardReady builds; it is created once, by the constructor.
        /// </summary>
        PageTestResultLog pageTestResultLog;

        /// <summary>
        /// Filled from driverUtil before each navigation step rather than in SetUp.
        /// </summary>
        private IWebDriver _webDriver;

        /// <summary>
        /// Controls the browser's lifetime and supplies the driver and the performance metrics.
        /// With NUnit's default of one fixture instance, all tests in the class share it.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        
        public Velrator_Settings_Configuration_AreaGroupType()
        {
            pageTestResultLog = new PageTestResultLog();
        }
        
        /// <summary>
        /// NUnit invokes this before each test, giving every test its own browser from driverUtil.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {   
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// NUnit will not run this test while the attribute is present.
        /// </summary>
        [Ignore("This test is currently being ignored.")]

        [Test]
        public void CorrectLoginCredential()
        {
            string baseUrl = @"https://v9.portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(baseUrl);
            _webDriver.Navigate().GoToUrl(baseUrl);

            // Aborts before typing credentials when the start page title lacks "V9".
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            // Submit on the button element posts the form it belongs to.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Up to 60 seconds of polling until the document is complete and the kc-login element
            // can no longer be found, which shows the form has been left. FindElements returns
            // zero items instead of throwing. On timeout, Until throws WebDriverTimeoutException
            // and DashBoardReady never runs.
            bool pagereadystatus = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (pagereadystatus == true)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Loads the page, waits for readiness, logs one record and finishes the test. It is called
        /// by CorrectLoginCredential after a successful sign-in.
        /// </summary>
        public void DashBoardReady()
        {
            DateTime startTime = DateTime.Now;

            string baseUrl = @"https://v9.portal.example/FensaTix/AreaGroupTypeConfiguration";
            Console.WriteLine(@baseUrl);

            _webDriver = driverUtil.getDriverAndSetUrl(baseUrl);
            _webDriver.Navigate().GoToUrl(baseUrl);

            // Only set once both waits have finished, so timeouts and errors are logged and
            // asserted as failures.
            bool pageReady = false;

            try
            {
                // Polls up to 30 seconds for jQuery.active to be 0, that is, no jQuery AJAX
                // request in flight. Until either returns when the lambda gives true or throws
                // WebDriverTimeoutException to the outer catch. A page without jQuery raises a
                // script error instead, which no catch here handles; it leaves after finally runs.
                bool isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string script = "return jQuery.active == 0";
                    bool status = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

                    try
                    {
                        return status;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                if (isPageReady)
                {
                    try
                    {
                        // A second 30-second idle wait, whose timeout the inner catch handles. The
                        // method's waiting can therefore reach about 60 seconds.
                        WebDriverWait element = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        element.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            bool status = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

                            try
                            {
                                return status;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");
                        pageReady = true;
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
                // A timeout of the first wait arrives here, leaving pageReady false.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Covers navigation and both waits, since startTime was taken before the page
                // request. With two timeouts, a little over 60 seconds.
                TimeSpan elapsedTime = DateTime.Now - startTime;

                string elapsedTimeSeconds = string.Format("{0:0.00}", elapsedTime.TotalSeconds);

                // Gathered in finally, so success and timeout both produce a record with metrics.
                Dictionary<string, object> PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = PerformanceMetrics;

                // Indexing throws if GetPerformanceMetrics leaves out LoadTime, TotalTransferredKB
                // or TotalResourcesKB. Run time is rounded to two decimals, for example 20.126
                // becomes 20.13. CompanyId is fixed at the value the other fixtures use.
                object tableData = new
                {
                    DateTime = DateTime.Now,
                    Url = baseUrl,
                    WebsiteName = "V8 Settings_Configuration_AreaGroupType",
                    MethodName = baseUrl,
                    TestResult = pageReady,
                    Duration = Math.Round(elapsedTime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = PerformanceMetrics["LoadTime"],
                    TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"],
                    WidgetName = "V8 Settings_Configuration_AreaGroupType"
                };

                pageTestResultLog.CreateLog(tableData);
            }

            // Comes after finally so the log entry exists before Assert.Pass or Assert.Fail throws
            // to end the test.
            if (pageReady)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        /// <summary>
        /// NUnit runs this after each test whose SetUp succeeded, even if the test failed, closing
        /// the browser every time.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
