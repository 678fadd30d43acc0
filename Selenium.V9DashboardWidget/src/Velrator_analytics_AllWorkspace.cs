/*
 * Defines four NUnit fixtures that follow one pattern and differ only in the dashboard id they
 * open and the name written to the log. In each, CorrectLoginCredential logs in and then calls
 * DashBoardReady. DashBoardReady starts a timer, opens its DashboardViewer URL and waits twice for
 * jQuery.active to reach zero. In a finally block it writes a row through PageTestResultLog with
 * the pass flag, the elapsed seconds and the browser performance metrics. start_Browser and
 * close_Browser wrap each test using the fixture's own SeleniumBase, and the NUnit result is set
 * only after the row is written.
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
    /// <summary>
    /// Times dashboard 19793 and logs the run as "New Workspace 2". The other classes in this file
    /// copy this flow with a different id and label.
    /// </summary>
    public class Velrator_Analytics_AllWorkspace_NewWorkspace2
    {
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        /// <summary>
        /// Each instance creates its own SeleniumBase, and every browser call in the class goes
        /// through it.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();

        public Velrator_Analytics_AllWorkspace_NewWorkspace2()
        {
            // Created once per fixture instance and used only in DashBoardReady's finally block to
            // save the row.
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
           
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // Fails at once, before any credentials are typed, if the landing page title does not
            // contain V9.
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");

            // Calling Submit on the kc-login element submits the form it belongs to.
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // The lambda returns true only when readyState is complete and no kc-login element is
            // left. FindElements returns an empty list rather than throwing, so a missing button
            // counts as zero.
            var isComplete = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (isComplete == true) {
                DashBoardReady();
            }
        }

        public void DashBoardReady() {

            // The timer starts before navigation, so Duration includes the time GoToUrl blocks
            // during the initial page load.
            DateTime _Ready_Start_Time = DateTime.Now;
            var url = "https://v9.dashboard.example/v9/AnalyticWorkspace/DashboardViewer?dashboardId=19793";
           
            Console.WriteLine(url);

            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            DateTime GetFullTime = DateTime.Now;
            var check = false;
            try
            {
                // Until keeps calling the lambda until it returns true or 30 seconds pass. A
                // timeout here skips the inner try and lands in the outer catch.
                var found = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30))
                .Until(driver =>
                {
                    // Inject JavaScript to return a value based on jQuery.active  
                    string script = "return jQuery.active == 0";
                    // The script's result is cast straight to bool. jQuery.active is jQuery's
                    // count of open requests, so true means none are running.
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
                        // Repeats the zero-requests check with a fresh 30-second budget, so a
                        // burst of requests begun after the first pass must also finish.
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
                        // check is set only after both waits see zero active requests, so
                        // TestResult records whether the page fully settled.
                        check = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        // A timeout in the second wait ends up here, leaving check false; the
                        // finally block still writes the row.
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
                // Elapsed time runs from before navigation to now. For example, a start at
                // 10:00:00.000 and an end at 10:00:07.456 gives Duration 7.46 and CountTime_s
                // "7.46".
                TimeSpan response = DateTime.Now - _Ready_Start_Time;
                var CountTime_s = string.Format("{0:0.00}", response.TotalSeconds);
                // Fetched after the waits end, whether they passed or timed out, and also assigned
                // back onto driverUtil. The row reads LoadTime, TotalTransferredKB and
                // TotalResourcesKB from it by key.
                var PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = PerformanceMetrics;

                //################# Save To DatBase #######################
                var result = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "New Workspace 2",
                    MethodName = url,
                    TestResult = check,
                    Duration = Math.Round(response.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = PerformanceMetrics["LoadTime"],
                    TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"],
                    WidgetName = "New Workspace 2"
                };
               
                // Saves one row per run before the assertion below decides the NUnit result, so
                // failed runs are logged too.
                pageTestResultLog.CreateLog(result);
            }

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
        /// Runs after every test in this fixture, so the browser is closed even when Assert.Fail
        /// ends the test.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }

    /// <summary>
    /// Follows the same flow as the fixture above for dashboard 19794 and logs it as "Testing 2".
    /// </summary>
    public class Velrator_Analytics_AllWorkspace_Testing2
    {
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        private SeleniumBase driverUtil = new SeleniumBase();

        public Velrator_Analytics_AllWorkspace_Testing2()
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
           
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");

            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Waits up to 60 seconds for the page to finish loading with the login button gone;
            // only then is DashBoardReady called.
            var isComplete = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (isComplete == true) {
                DashBoardReady();
            }
        }

        public void DashBoardReady() {

            // Starts timing before navigation, so the initial page load is part of Duration.
            DateTime _Ready_Start_Time = DateTime.Now;
            // dashboardId 19794 is the only part of this URL that differs from the other fixtures.
            var url = "https://v9.dashboard.example/v9/AnalyticWorkspace/DashboardViewer?dashboardId=19794";
           
            Console.WriteLine(url);

            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            DateTime GetFullTime = DateTime.Now;
            var check = false;
            try
            {
                // First settle check: by default WebDriverWait polls every half second until
                // jQuery.active is 0. After 30 seconds it throws WebDriverTimeoutException.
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
                        // Second settle check with its own 30-second limit. In the worst case the
                        // two waits together add about 60 seconds to Duration.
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
                // Reached when the first wait times out. The finally block still runs and logs
                // TestResult false.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Measured from before navigation, rounded to two decimals for Duration.
                TimeSpan response = DateTime.Now - _Ready_Start_Time;
                // For example, 12.3 elapsed seconds gives the text "12.30" here and Duration 12.3
                // below.
                var CountTime_s = string.Format("{0:0.00}", response.TotalSeconds);
                var PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = PerformanceMetrics;

                //################# Save To DatBase #######################
                var result = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "Testing 2",
                    MethodName = url,
                    TestResult = check,
                    Duration = Math.Round(response.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = PerformanceMetrics["LoadTime"],
                    TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"],
                    WidgetName = "Testing 2"
                };
               
                // Writes the row labelled "Testing 2". Keep WebsiteName and WidgetName in
                // step.
                pageTestResultLog.CreateLog(result);
            }

            // The outcome depends only on check, so a run that times out is first logged and then
            // reported as failed.
            if (check)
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

    /// <summary>
    /// Runs the shared flow against dashboard 19797 and logs it under "Testtest" as both
    /// WebsiteName and WidgetName.
    /// </summary>
    public class Velrator_Analytics_AllWorkspace_Testtest
    {
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        private SeleniumBase driverUtil = new SeleniumBase();

        public Velrator_Analytics_AllWorkspace_Testtest()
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
           
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");

            _webDriver.FindElement(By.Id("kc-login")).Submit();

            var isComplete = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (isComplete == true) {
                DashBoardReady();
            }
        }

        public void DashBoardReady() {

            // The start time is taken before the driver lookup and navigation, so page load time
            // counts toward Duration.
            DateTime _Ready_Start_Time = DateTime.Now;
            var url = "https://v9.dashboard.example/v9/AnalyticWorkspace/DashboardViewer?dashboardId=19797";
           
            Console.WriteLine(url);

            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            DateTime GetFullTime = DateTime.Now;
            var check = false;
            try
            {
                // If jQuery.active stays above zero, say with one request open for 31 seconds,
                // this wait gives up at 30 seconds and the outer catch runs.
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
                // A start at 09:15:02.10 and an end at 09:15:14.85 differ by 12.75 seconds, which
                // is stored as Duration 12.75.
                TimeSpan response = DateTime.Now - _Ready_Start_Time;
                var CountTime_s = string.Format("{0:0.00}", response.TotalSeconds);
                var PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = PerformanceMetrics;

                //################# Save To DatBase #######################
                var result = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "Testtest",
                    MethodName = url,
                    TestResult = check,
                    Duration = Math.Round(response.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = PerformanceMetrics["LoadTime"],
                    TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"],
                    WidgetName = "Testtest"
                };
               
                // Also saves the row when an exception other than a timeout leaves the try,
                // because the finally block runs before that exception propagates.
                pageTestResultLog.CreateLog(result);
            }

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
        /// Paired with start_Browser, so each test opens and closes its browser session through
        /// driverUtil.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }

    /// <summary>
    /// Times dashboard 19790 and labels its row "Time Comparison Workspace". Apart from the id and
    /// the label, its code matches the other fixtures.
    /// </summary>
    public class Velrator_Analytics_AllWorkspace_TimeComparisonWorkspace
    {
        private PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        private SeleniumBase driverUtil = new SeleniumBase();

        /// <summary>
        /// By default NUnit builds the fixture once and reuses it for its tests, so this log object
        /// lasts across the tests of the fixture.
        /// </summary>
        public Velrator_Analytics_AllWorkspace_TimeComparisonWorkspace()
        {
            pageTestResultLog = new Controller.PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
      
            // Runs before each test in the fixture, ahead of any navigation.
            driverUtil.Init_Browser();

        }

        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            var url = "https://v9.dashboard.example";
           
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("test.user@dashboard.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");

            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Both conditions must hold on the same poll. If the login form is still present after
            // 60 seconds, the wait times out and DashBoardReady is never called.
            var isComplete = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (isComplete == true) {
                DashBoardReady();
            }
        }

        public void DashBoardReady() {

            DateTime _Ready_Start_Time = DateTime.Now;
            var url = "https://v9.dashboard.example/v9/AnalyticWorkspace/DashboardViewer?dashboardId=19790";
           
            Console.WriteLine(url);

            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            DateTime GetFullTime = DateTime.Now;
            var check = false;
            try
            {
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
                        // A timeout here is caught by the inner catch, not the outer one, so the
                        // outer catch's timeout message is not printed for it.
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
                // Elapsed time covers navigation plus both waits. For example, 3 s of loading, 5 s
                // of first wait and 2 s of second wait give Duration 10.
                TimeSpan response = DateTime.Now - _Ready_Start_Time;
                var CountTime_s = string.Format("{0:0.00}", response.TotalSeconds);
                // Read after the waits, even on timeout, and stored back on driverUtil before the
                // row is built.
                var PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = PerformanceMetrics;

                //################# Save To DatBase #######################
                var result = new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "Time Comparison Workspace",
                    MethodName = url,
                    TestResult = check,
                    Duration = Math.Round(response.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = PerformanceMetrics["LoadTime"],
                    TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"],
                    WidgetName = "Time Comparison Workspace"
                };
               
                // The anonymous object is passed as it stands, so any property added or renamed
                // above changes what CreateLog receives.
                pageTestResultLog.CreateLog(result);
            }

            // Decided only after the row is saved. Assert.Pass and Assert.Fail each throw to end
            // the test.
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
        /// NUnit calls this after each test, whatever its outcome, and driverUtil closes the
        /// browser.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
