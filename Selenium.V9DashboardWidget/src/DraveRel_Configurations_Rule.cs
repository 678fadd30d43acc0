/*
 * Checks that the rules configuration page loads. CorrectLoginCredential signs in through the form
 * and, once the login page is gone, calls DashBoardReady. DashBoardReady opens the rules page,
 * waits for jQuery's active request count to reach zero, logs a result with timing and browser
 * metrics, and passes or fails the test. The instance's single driverUtil is started by
 * start_Browser before each test and closed by close_Browser after it.
 */
using System;
using System.Linq;
using OpenQA.Selenium.Support.UI;
using OpenQA.Selenium;
using Selenium.Controller;
using NUnit.Framework;
using Selenium.Helper;
using System.Net.Http;

namespace Selenium.V9DashboardWidget
{
    public class DraveRel_Configurations_Rule
    {
        /// <summary>
        /// Sink for the per-run result record built in DashBoardReady's finally block.
        /// </summary>
        PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;

        /// <summary>
        /// One helper per fixture instance; every method here reaches the browser through it.
        /// </summary>
        private SeleniumBase driverUtil = new SeleniumBase();
        public DraveRel_Configurations_Rule()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// Must run before the test so that getDriverAndSetUrl has a browser to return.
        /// </summary>
        [NUnit.Framework.SetUp]
        public void start_Browser()
        {

            driverUtil.Init_Browser();

        }

        /// <summary>
        /// Marked Ignore, so NUnit skips it and reports it as ignored.
        /// </summary>
        [NUnit.Framework.Test]
        [Ignore("This test is currently being ignored.")]

        public void CorrectLoginCredential()
        {
            var url = "https://v9.portal.example/";
            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            Assert.True(_webDriver.Title.Contains("V9"));
            // Inputs are found by id, and a missing one throws NoSuchElementException, ending the
            // test unlogged.
            _webDriver.FindElement(By.Id("username")).SendKeys("tester@mail.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Leaving the login page is detected by a complete document with no kc-login element.
            // After 60 seconds Until throws instead of returning false.
            var isDashboardReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (isDashboardReady)
            {
                DashBoardReady();

            }

        }

        /// <summary>
        /// Depends on the signed-in session from CorrectLoginCredential; it ends with its own
        /// assertion rather than returning a value.
        /// </summary>
        public void DashBoardReady()
        {
            var url = "https://v9.portal.example/v9/rules/index";

            System.Console.WriteLine(url);

            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            // Timed from after GoToUrl, so the navigation call itself is not counted in Duration.
            DateTime startTime = DateTime.Now;
            var isTestSuccess = false;
            try
            {
               
              

                // Polls up to 30 seconds for jQuery.active to be 0, meaning no jQuery requests are
                // pending. A timeout goes to the outer catch.
                bool IsAjaxComplete = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>

                     {
                         var script = "return jQuery.active == 0";
                         var result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

                         try{
                            return result;
                        }catch(NoSuchElementException){
                            return false;

                        }

                        
                    
                     });

                if (IsAjaxComplete)
                {
                    try
                    {
                        // Checks the same jQuery condition again, for up to 30 more seconds; its
                        // timeout is handled by the inner catch.
                        WebDriverWait wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                                wait.Until(driver =>

                     {
                         var script = "return jQuery.active == 0";
                         var result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);

                        try{
                            return result;
                        }catch(NoSuchElementException){
                            return false;

                        }
                     });

                        System.Console.WriteLine("Page Ready");


                        // Reached only when both waits finish within their limits.
                        isTestSuccess =  true;
                    }
                    catch (WebDriverTimeoutException ex)
                    {
                        System.Console.WriteLine("Element not found");



                    }

                }

                else
                {
                    System.Console.WriteLine("Page Not Ready");


                }


            }
            catch (WebDriverTimeoutException ex)
            {
                // Handles the first wait's timeout; other exceptions pass through after the
                // finally block writes the record.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
               



                // Computed first in finally, so metric collection time is left out.
                TimeSpan loadingTime = DateTime.Now - startTime;
                String printTime = String.Format("{0:0.00}", loadingTime.TotalSeconds);

                // Copied to driverUtil.PerformanceMetrics so the helper keeps the figures of the
                // latest run.
                var performanceData = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = performanceData;

                // Duration is rounded to two places, so 4.567 seconds is stored as 4.57.
                // The other figures come from the browser's metrics for this page.
                pageTestResultLog.CreateLog(new
                {
                    DateTime = DateTime.Now,
                    Url = url,
                    WebsiteName = "V9 Configurations Rules",
                    MethodName = url,
                    TestResult = isTestSuccess,
                    Duration = Math.Round(loadingTime.TotalSeconds, 2),
                    CompanyId = 17603,
                    LoadTime = performanceData["LoadTime"],
                    TotalTransferredKB = performanceData["TotalTransferredKB"],
                    TotalResourcesKB = performanceData["TotalResourcesKB"],
                    WidgetName = "V9 Configurations Rules"

                });

            }
            // Follows the finally block so logging happens first; both assertions end the test by
            // throwing.
            if(isTestSuccess){
                Assert.Pass();
            }else{
                Assert.Fail();
            }
            


        }

        /// <summary>
        /// TearDown closes the browser after each test, passed or failed.
        /// </summary>
        [NUnit.Framework.TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
