/*
 * Tests, as an NUnit fixture, that the area group configuration page of the portal becomes ready,
 * and logs its load figures. driverUtil opens the browser in start_Browser and closes it in
 * close_Browser, around each test. CorrectLoginCredential signs in on the portal start page and,
 * once the login form has disappeared, hands over to DashBoardReady. DashBoardReady opens the
 * page, waits twice for jQuery to have no active requests, and writes a result record in a finally
 * block. Only then does it call Assert.Pass or Assert.Fail. The Ignore attribute on the login test
 * makes NUnit skip the whole chain.
 */
using NUnit.Framework;
using System;
using System.Collections.Generic;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Helper;
using System.Linq;

namespace Selenium.V9DashboardWidget
{
    public class Velrator_Settings_Configuration_AreaGroup
    {
        /// <summary>
        /// Receives the one record DashBoardReady builds per run; it is constructed once, in the
        /// constructor.
        /// </summary>
        PageTestResultLog pageTestResultLog;

        /// <summary>
        /// Taken from driverUtil again before every navigation, not in SetUp.
        /// </summary>
        private IWebDriver _webDriver;

        /// <summary>
        /// Opens and closes the browser, hands out the driver and gathers performance metrics. The
        /// single fixture instance NUnit creates by default shares it across this class's tests.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        
        public Velrator_Settings_Configuration_AreaGroup()
        {
            pageTestResultLog = new PageTestResultLog();
        }
        
        /// <summary>
        /// Runs before every test, so each test begins with a browser opened by driverUtil.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {   
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// Makes NUnit skip this test, so nothing in it runs while the attribute stays.
        /// </summary>
        [Ignore("This test is currently being ignored.")]

        [Test]
        public void CorrectLoginCredential()
        {
            string baseUrl = @"https://v9.portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(baseUrl);
            _webDriver.Navigate().GoToUrl(baseUrl);

            // Stops the test before any input if the title of the first page does not include
            // "V9".
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            // Submitting through the login button's element sends its enclosing form.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Polls for up to 60 seconds until readyState is "complete" and FindElements finds no
            // kc-login element, that is, the login form is gone. FindElements gives an empty list
            // rather than throwing. A timeout throws WebDriverTimeoutException, so DashBoardReady
            // is not called.
            bool pagereadystatus = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (pagereadystatus == true)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Navigates to the page, waits for it to settle, logs the result and ends the test. It is
        /// called from CorrectLoginCredential once the login has gone through.
        /// </summary>
        public void DashBoardReady()
        {
            DateTime startTime = DateTime.Now;

            string baseUrl = @"https://v9.portal.example/FensaTix/AreaGroupConfiguration";
            Console.WriteLine(@baseUrl);

            _webDriver = driverUtil.getDriverAndSetUrl(baseUrl);
            _webDriver.Navigate().GoToUrl(baseUrl);

            // Set to true only when both waits complete, so the record and the final assert report
            // failure on any timeout or error.
            bool pageReady = false;

            try
            {
                // Up to 30 seconds of polling until jQuery.active is 0, meaning no jQuery AJAX
                // call is running. Until returns once the lambda gives true, or throws
                // WebDriverTimeoutException, which the outer catch handles. If jQuery is not
                // defined, the script error is not a timeout: it skips both catches and leaves the
                // method after finally.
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
                        // Repeats the idle check with a new 30-second limit, and a timeout here is
                        // caught right below. The two waits can add up to about 60 seconds.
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
                // Reached when the first wait times out; pageReady remains false.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Spans navigation plus both waits, since timing started before the page was
                // requested. Two timeouts give just over 60 seconds.
                TimeSpan elapsedTime = DateTime.Now - startTime;

                string elapsedTimeSeconds = string.Format("{0:0.00}", elapsedTime.TotalSeconds);

                // Read in finally, so metrics are logged whether the page became ready or timed
                // out.
                Dictionary<string, object> PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = PerformanceMetrics;

                // The metrics dictionary must contain LoadTime, TotalTransferredKB and
                // TotalResourcesKB, or indexing throws. Duration keeps two decimals, for
                // example 8.004 becomes 8.0. The test case id is shared with the other page
                // fixtures.
                object tableData = new
                {
                    DateTime = DateTime.Now,
                    Url = baseUrl,
                    WebsiteName = "V8 Settings_Configuration_AreaGroup",
                    MethodName = baseUrl,
                    TestResult = pageReady,
                    Duration = Math.Round(elapsedTime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = PerformanceMetrics["LoadTime"],
                    TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"],
                    WidgetName = "V8 Settings_Configuration_AreaGroup"
                };

                pageTestResultLog.CreateLog(tableData);
            }

            // Runs after finally has written the record, because Assert.Pass and Assert.Fail end
            // the method by throwing.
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
        /// Runs after every test whose SetUp completed, failed tests included, so the browser is
        /// always shut by driverUtil.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
