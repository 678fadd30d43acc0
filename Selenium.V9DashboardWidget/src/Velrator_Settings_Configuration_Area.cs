/*
 * Checks, as an NUnit fixture, that the area list settings page of the portal loads, and records
 * how long it took. start_Browser opens a browser through driverUtil before each test, and
 * close_Browser shuts it afterwards. CorrectLoginCredential opens the portal, signs in and, once
 * the sign-in form is gone, calls DashBoardReady. DashBoardReady opens the target page, waits for
 * jQuery to report no running requests, writes a result record with timings and browser metrics in
 * a finally block, and then passes or fails the test. The login test carries an Ignore attribute,
 * so NUnit skips it, and DashBoardReady is not reached through the runner.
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
    public class Velrator_Settings_Configuration_Area
    {
        /// <summary>
        /// Writes the record built at the end of DashBoardReady; it is created once, in the
        /// constructor.
        /// </summary>
        PageTestResultLog pageTestResultLog;

        /// <summary>
        /// Reassigned from driverUtil before each navigation instead of being set in SetUp.
        /// </summary>
        private IWebDriver _webDriver;

        /// <summary>
        /// Owns the browser: Init_Browser opens it, Close shuts it, and it also hands out the
        /// driver and the performance metrics. NUnit uses one fixture instance by default, so every
        /// test in the class shares this object.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        
        public Velrator_Settings_Configuration_Area()
        {
            pageTestResultLog = new PageTestResultLog();
        }
        
        /// <summary>
        /// NUnit calls this before each test, so every test starts with a browser from driverUtil.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {   
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// While this attribute is present, NUnit skips the test and none of its steps run.
        /// </summary>
        [Ignore("This test is currently being ignored.")]
        [Test]
        public void CorrectLoginCredential()
        {
            string baseUrl = @"https://v9.portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(baseUrl);
            _webDriver.Navigate().GoToUrl(baseUrl);

            // Fails the test before any credentials are typed if the loaded page's title does not
            // contain "V9".
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            // Submit sends the form that holds the login button, so no click is needed.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Waits up to 60 seconds until the document has finished loading and no element with
            // id kc-login exists, which means the sign-in form has gone. FindElements returns an
            // empty list instead of throwing, so the count can be polled without an exception. If
            // the condition never holds, Until throws WebDriverTimeoutException and the test ends
            // before DashBoardReady.
            bool pagereadystatus = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (pagereadystatus == true)
            {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Opens the page under test, waits for it to settle, logs one result record and ends the
        /// test with Pass or Fail. It is not an NUnit test itself; it is called from
        /// CorrectLoginCredential after sign-in.
        /// </summary>
        public void DashBoardReady()
        {
            DateTime startTime = DateTime.Now;

            string baseUrl = @"https://v9.portal.example/v9/area/arealist";
            Console.WriteLine(@baseUrl);

            _webDriver = driverUtil.getDriverAndSetUrl(baseUrl);
            _webDriver.Navigate().GoToUrl(baseUrl);

            // Becomes true only after both waits below finish, so any timeout or error leaves the
            // record and the final assert reporting a failure.
            bool pageReady = false;

            try
            {
                // Polls for up to 30 seconds until jQuery.active is 0, meaning no jQuery AJAX
                // request is running. Until returns when the lambda yields true, or throws
                // WebDriverTimeoutException, which the outer catch handles. The script needs
                // jQuery on the page: a script error is not a timeout, so it passes both catch
                // blocks and leaves the method after finally has logged.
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
                        // A second idle check with its own 30-second limit, whose timeout is
                        // caught just below. Together with the first wait, the method can wait
                        // about 60 seconds in all.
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
                // A timeout of the first wait ends up here, with pageReady still false.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Measured from before navigation, so it covers the page request and both waits.
                // If both waits time out, it is a little over 60 seconds.
                TimeSpan elapsedTime = DateTime.Now - startTime;

                string elapsedTimeSeconds = string.Format("{0:0.00}", elapsedTime.TotalSeconds);

                // Metrics are read inside finally, so a record is written on success and on a
                // timeout alike.
                Dictionary<string, object> PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = PerformanceMetrics;

                // The keys LoadTime, TotalTransferredKB and TotalResourcesKB must exist in the
                // metrics dictionary, or the indexer throws KeyNotFoundException. Run time is
                // rounded to two places, for example 12.3456 seconds becomes 12.35.
                // CompanyId is the same value in every page fixture.
                object tableData = new
                {
                    DateTime = DateTime.Now,
                    Url = baseUrl,
                    WebsiteName = "V9 Settings_Configuration_Area",
                    MethodName = baseUrl,
                    TestResult = pageReady,
                    Duration = Math.Round(elapsedTime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = PerformanceMetrics["LoadTime"],
                    TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"],
                    WidgetName = "V9 Settings_Configuration_Area"
                };

                pageTestResultLog.CreateLog(tableData);
            }

            // The outcome is decided after finally, so the record is already written when
            // Assert.Pass or Assert.Fail ends the test by throwing NUnit's result exception.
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
        /// NUnit runs this after each test whose SetUp succeeded, even when the test failed, so a
        /// failed check still closes the browser.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
