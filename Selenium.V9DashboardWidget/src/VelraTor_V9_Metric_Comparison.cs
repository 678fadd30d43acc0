/*
 * Signs into the dashboard in a browser, opens the v9/dashboard/metriccomparison page and reports
 * whether its jQuery requests settle, together with page performance figures. NUnit calls
 * start_Browser before the single test and close_Browser after it. CorrectLoginCredential fills
 * the login form, waits until the browser's URL shows the Viewer page, then calls DashBoardReady
 * through the shared _webDriver field. DashBoardReady waits twice for jQuery.active to reach zero
 * and keeps the result in testFlag. In finally it reads metrics from driverUtil, logs one result
 * record and posts five health-check records via Utility.CallApi. It then passes or fails the
 * test.
 */
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Helper;
using Selenium.Databases.PageTest;
using System;
using System.Collections.Generic;

namespace Selenium.V9DashboardWidget
{
    public class VelraTor_V9_Metric_Comparison
    {
        /// <summary>
        /// Receives the one result record built at the end of DashBoardReady; it is created once
        /// per fixture instance.
        /// </summary>
        PageTestResultLog pageTestResultLog;

        /// <summary>
        /// Assigned in CorrectLoginCredential and reassigned in DashBoardReady, so each step uses
        /// the driver driverUtil returns for its URL.
        /// </summary>
        IWebDriver _webDriver;
        /// <summary>
        /// Opens the browser in setup and closes it in teardown, and supplies drivers and the
        /// performance metrics read in finally.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();
        public VelraTor_V9_Metric_Comparison()
        {
            pageTestResultLog = new PageTestResultLog();

        }


        /// <summary>
        /// NUnit runs this before each test, so the browser exists before any driver is requested.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            //launch browser
            driverUtil.Init_Browser();
        }
        [Test]
        public void CorrectLoginCredential()
        {
            var v9_url = "https://v9.dashboard.example";
            // The driver comes from driverUtil once Init_Browser has run; the explicit GoToUrl
            // then loads the login page.
            _webDriver = driverUtil.getDriverAndSetUrl(v9_url);
            _webDriver.Navigate().GoToUrl(v9_url);
            // Stops the test before credentials are entered if the page title lacks "V9".
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("tester@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            // Submitting through the login button sends its form, so the two fields above have to
            // be filled beforehand.
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            //Wait until page load
            bool pageLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
            .Until(d => d.Url.Contains("/v9/dashboard/Viewer"));

            // Until returns true once the URL contains the Viewer path, the page reached after a
            // successful login. If that does not happen, it throws WebDriverTimeoutException after
            // 60 seconds and the test ends without DashBoardReady or its logging.
            if (pageLoaded)
            {
                DashBoardReady();
            }
        }


        /// <summary>
        /// Not marked as a test; it depends on the signed-in session from CorrectLoginCredential
        /// and is only called from there.
        /// </summary>
        public void DashBoardReady()
        {

            string pageUrl = "https://v9.dashboard.example/v9/dashboard/metriccomparison"; 
            Console.WriteLine(pageUrl);
            // Takes the driver driverUtil provides for this page; later steps use this reassigned
            // _webDriver.
            _webDriver = driverUtil.getDriverAndSetUrl(pageUrl);

            _webDriver.Navigate().GoToUrl(pageUrl);

            // Timing starts after GoToUrl returns, so Duration covers only the request waits
            // that follow.
            DateTime start = DateTime.Now;

            // Turns true only after both waits below succeed. Every timeout path keeps it false,
            // which ends in Assert.Fail after logging.
            bool testFlag = false;
            try
            {
                // Polls jQuery.active for at most 60 seconds. The bool cast expects a boolean from
                // the script, so jQuery must exist on the page. A timeout goes to the outer catch.
                bool isAjaxRequestComplete = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
                {
                    string sJavascript = "return jQuery.active == 0";
                    bool isReady = (bool)((IJavaScriptExecutor)driver).ExecuteScript(sJavascript);

                    try
                    {
                        return isReady;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });


                if (isAjaxRequestComplete)
                {

                    try
                    {
                        // A further 30-second idle check that catches requests started after the
                        // first idle moment. Its timeout is handled just below and leaves testFlag
                        // false.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));

                        wait.Until(driver =>
                        {
                            string sJavascript = "return jQuery.active == 0";
                            bool isReady = (bool)((IJavaScriptExecutor)driver).ExecuteScript(sJavascript);
                            try
                            {
                                return isReady;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });
                        Console.WriteLine("Page Ready");
                        testFlag = true;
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
                // Handles expiry of the first 60-second wait; testFlag remains false and finally
                // still runs.
                Console.WriteLine("Element not found or a timeout occurred");
            }

            finally
            {

                // Taken in finally so a duration exists even after a timeout, for example roughly
                // 60 s when the first wait expires.
                TimeSpan duration = DateTime.Now - start;
                String timetoResolve = String.Format("{0:0.00}", duration.TotalSeconds);

                // Read whatever the waits returned. The five keys indexed below must be present,
                // or KeyNotFoundException aborts the rest of finally.
                Dictionary<string, object> resultMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = resultMetrics;

                // Duration keeps two decimals, e.g. 7.005 s rounds to 7 under the default banker's
                // rounding. Url and MethodName both hold pageUrl.
                var testResult = new
                {
                    DateTime = DateTime.Now,
                    Url = pageUrl,
                    WebsiteName = "[VelraTor] V9 Metric Comparison",
                    MethodName = pageUrl,
                    TestResult = testFlag,
                    Duration = Math.Round(duration.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = resultMetrics["LoadTime"],
                    TotalTransferredKB = resultMetrics["TotalTransferredKB"],
                    TotalResourcesKB = resultMetrics["TotalResourcesKB"],
                    WidgetName = "[VelraTor] V9 Metric Comparison"
                };
                //sent test result to PageTestResultLog
                pageTestResultLog.CreateLog(testResult);

                //create serviceHealthCheckLog
                ServiceHealthCheckLog[] HealthCheck_temperorylogs = {
            new ServiceHealthCheckLog (){
                // The five records share this Id and are told apart by HealthCheckType. Each
                // stores its metric's ToString text and its own UtcNow.
                Id = Guid.Parse("08dcff0e-a104-4fe3-8bca-3372aa882736"),
                CreatedUtcDateTime = DateTime.UtcNow,
                HealthCheckType = "LoadTime",
                CurrentValue = resultMetrics["LoadTime"].ToString(),
                TotalValue = ""
            },  new ServiceHealthCheckLog (){
                Id = Guid.Parse("08dcff0e-a104-4fe3-8bca-3372aa882736"),
                CreatedUtcDateTime = DateTime.UtcNow,
                HealthCheckType = "TotalTransferredKB",
                CurrentValue = resultMetrics["TotalTransferredKB"].ToString(),
                TotalValue = ""
            }, 
             new ServiceHealthCheckLog (){
                Id = Guid.Parse("08dcff0e-a104-4fe3-8bca-3372aa882736"),
                CreatedUtcDateTime = DateTime.UtcNow,
                HealthCheckType = "TotalResourcesKB",
                CurrentValue = resultMetrics["TotalResourcesKB"].ToString(),
                TotalValue = ""
            }, 
            new ServiceHealthCheckLog (){
                Id = Guid.Parse("08dcff0e-a104-4fe3-8bca-3372aa882736"),
                CreatedUtcDateTime = DateTime.UtcNow,
                HealthCheckType = "DOMContentLoadedTime",
                CurrentValue = resultMetrics["DOMContentLoadedTime"].ToString(),
                TotalValue = ""
            },new ServiceHealthCheckLog (){
                Id = Guid.Parse("08dcff0e-a104-4fe3-8bca-3372aa882736"),
                CreatedUtcDateTime = DateTime.UtcNow,
                HealthCheckType = "TotalRequests",
                CurrentValue = resultMetrics["TotalRequests"].ToString(),
                TotalValue = ""
            }
            

        };

                // Sends records sequentially in array order, and Wait blocks until each call ends.
                // An exception from one call leaves later records unsent and skips the assert.
                foreach (var hc in HealthCheck_temperorylogs)
                {

                    //call ServiceHealthCheckLog API
                    Utility.CallApi(hc).Wait();
                }
            }

            // Runs only if finally finished. Assert.Pass and Assert.Fail both throw to end the
            // test, and teardown still follows.
            if (testFlag)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }

        /// <summary>
        /// Runs after every test, pass or fail, closing the browser that start_Browser opened.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
