/*
 * Logs into the V9 dashboard in a browser, then times how long the analytics page takes to finish
 * its jQuery requests and writes one result row per run. NUnit calls start_Browser before the test
 * and close_Browser after it. CorrectLoginCredential fills and submits the login form, waits for
 * that form to disappear, then calls DashBoardReady, which navigates, waits and logs. The row is
 * written in a finally block, so it is saved whether or not the waits succeed. The NUnit outcome
 * is decided only after that, from check.
 */
using Selenium.Controller;
using System;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using NUnit.Framework;
using OpenQA.Selenium.Support.UI;
using System.Linq;
using Selenium.Helper;

namespace Selenium.V9DashboardWidget
{
    public class Velrator_Analytics_AnalyticsCenter
    {
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// Created with the instance; every browser step in the class goes through it, from
        /// start_Browser through the driver lookups and metrics to close_Browser.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();

        public Velrator_Analytics_AnalyticsCenter()
        {
            pageTestResultLog = new Controller.PageTestResultLog();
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
            var url = "https://v9.dashboard.example";
           
            // The driver comes from driverUtil for this URL, and GoToUrl then loads the page. The
            // title check fails the test at once, before any credentials are typed.
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");

            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Polls until the document reports complete and no kc-login element is left, which
            // shows the login form is gone. FindElements returns an empty list rather than
            // throwing. After 60 seconds Until throws WebDriverTimeoutException, and
            // DashBoardReady is never reached.
            var isComplete = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (isComplete == true) {
                DashBoardReady();
            }
        }

        /// <summary>
        /// Has no Test attribute, so NUnit does not run it on its own; here it is reached from
        /// CorrectLoginCredential once login completes.
        /// </summary>
        public void DashBoardReady() {

            var url = "https://v9.dashboard.example/FensaTix/Analytics";
            
            Console.WriteLine(url);

            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);


            // Timing starts after GoToUrl returns, so Duration covers only the wait for background
            // requests, not the initial navigation. Rows are not directly comparable with the
            // workspace fixtures, which start the clock earlier.
            DateTime GetFullTime = DateTime.Now;
            var check = false;
            try
            {
                // jQuery.active is jQuery's count of requests still in flight, and the wait polls
                // the script until it reports zero. A 30-second timeout jumps to the outer catch
                // with check still false.
                var found = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30))
                .Until(driver =>
                {
                    // Inject JavaScript to return a value based on jQuery.active  
                    string script = "return jQuery.active == 0";
                    bool jQueryActiveIsZero = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                    try
                    {
                        return jQueryActiveIsZero;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                }
                );



                if (found)
                {

                    try
                    {
                        // A second wait with its own 30-second limit re-checks for zero active
                        // requests, so requests started after the first pass must also finish. Its
                        // timeout is caught by the inner catch, which again leaves check false.
                        var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            // Inject JavaScript to return a value based on jQuery.active  
                            string script = "return jQuery.active == 0";
                            bool jQueryActiveIsZero = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return jQueryActiveIsZero;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        }
               );
                        Console.WriteLine("Page Ready");
                        check = true;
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
                // For example, if requests settle 4.2 seconds after navigation returns, Duration
                // is 4.2, while the browser's own figure is stored in LoadTime.
                TimeSpan response = DateTime.Now - GetFullTime;
                // Formats the same elapsed seconds as text with two decimals; for example, 4.2
                // becomes "4.20".
                var CountTime_s = string.Format("{0:0.00}", response.TotalSeconds);
                // Metrics are read after the waits end, whether they passed or timed out, and are
                // also assigned back onto driverUtil. The row reads LoadTime and the two KB totals
                // from the result by key.
                var PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = PerformanceMetrics;

                //################# Save To DatBase #######################
                var result = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "V8 Analytics",
                    MethodName = url,
                    TestResult = check,
                    Duration = Math.Round(response.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = PerformanceMetrics["LoadTime"],
                    TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"],
                    WidgetName = "V8 Analytics"
                };
               
                // Writes the row labelled "V8 Analytics". Keep WebsiteName and WidgetName in
                // step.
                pageTestResultLog.CreateLog(result);
            }

            // Runs after the finally block has saved the row. Assert.Pass and Assert.Fail both end
            // the test by throwing.
            if (check)
            {
               
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }
        /// <summary>
        /// NUnit calls this after each test, including one that failed an assertion, so the browser
        /// started in start_Browser is closed.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
