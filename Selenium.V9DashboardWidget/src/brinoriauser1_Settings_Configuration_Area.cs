/*
 * Times how long the area list page under settings takes to finish its jQuery AJAX work, and
 * stores pass or fail, that duration and network totals as one record through PageTestResultLog.
 * NUnit brackets each test with start_Browser and close_Browser. The single test,
 * CorrectLoginCredential, is skipped because of its Ignore attribute; when it runs, it signs in
 * before calling DashBoardReady. DashBoardReady navigates straight to the area list, waits twice
 * for jQuery to be idle, logs in finally, then asserts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using OpenQA.Selenium;
using Selenium.Controller;
using Selenium.Helper;
using SeleniumExtras.WaitHelpers;
using OpenQA.Selenium.Support.UI;

namespace Selenium.V9DashboardWidget
{
    public class brinoriauser1_Settings_Configuration_Area
    {
        /// <summary>
        /// Built in the constructor; each DashBoardReady call passes it one record.
        /// </summary>
        PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        SeleniumBase driverUtil = new SeleniumBase();
        
        public brinoriauser1_Settings_Configuration_Area()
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
            string url = "https://v9.portal.example/";

            _webDriver = driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("testuser1@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("YOUR_PASSWORD");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Waits up to 60 seconds for a complete document with no kc-login element.
            // FindElements yields an empty list when nothing matches, so the count test never
            // throws.
            bool pageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                .Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (pageReady == true)
            {
                DashBoardReady();
            }
        }


        /// <summary>
        /// Not marked [Test]; in this class it is called only from CorrectLoginCredential after the
        /// login wait succeeds.
        /// </summary>
        public void DashBoardReady()
        {
        
            string url = "https://v9.portal.example/v9/area/arealist";
            System.Console.WriteLine(url);
            // Takes the driver from the helper for this URL and keeps it in the field that
            // CorrectLoginCredential also used.
            _webDriver=driverUtil.getDriverAndSetUrl(url);
            _webDriver.Navigate().GoToUrl(url);

            DateTime pageStartTime =DateTime.Now;
            // Starts false and is set true only after the second wait; every exit path below reads
            // it.
            bool pageresult = false;
            try
            {

                // Polls at the WebDriverWait interval until jQuery.active is 0, meaning no AJAX
                // request is pending. After 30 seconds it throws WebDriverTimeoutException to the
                // outer catch.
                bool pageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30))
                    .Until(driver =>
                    {

                        const string script = "return jQuery.active == 0";
                        // Execute the JavaScript snippet and return the result.
                        var jQueryIsNotRunning = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                        try
                        {

                            //check if not running
                            return jQueryIsNotRunning;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }

                    });

                if (pageReady == true)
                {
                    try
                    {
                        // Repeats the idle check with its own 30-second limit, catching AJAX calls
                        // launched after the first wait had already seen zero.
                        WebDriverWait wait1 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait1.Until(driver =>
                        {

                            const string script = "return jQuery.active == 0";
                            // Execute the JavaScript snippet and return the result.
                            var jQueryIsNotRunning = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {

                                //check if not running
                                return jQueryIsNotRunning;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }

                        });

                        System.Console.WriteLine("Page Ready");
                        pageresult = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        System.Console.WriteLine("Element not found");
                    }

                }
                else
                {
                    Console.WriteLine("Page Not Ready");
                }


            }
            catch (WebDriverTimeoutException)
            {
                // Only the first wait's timeout lands here; pageresult is still false and the
                // finally block logs that.
                System.Console.WriteLine("Element not found or a timeout occurred");
            }
            
            finally
            {
                    // Example: 4.999 seconds elapsed gives Duration 5.0.
                    TimeSpan elapsed = DateTime.Now - pageStartTime;
                    String loadTimeInSecs= String.Format("{0:0.00}", elapsed.TotalSeconds);
                    // Read after the waits. LoadTime, TotalTransferredKB and TotalResourcesKB are
                    // indexed directly, so each must be a key or KeyNotFoundException is thrown
                    // before the record is built.
                    Dictionary<string, object> netMetrics = driverUtil.GetPerformanceMetrics();
                    driverUtil.PerformanceMetrics = netMetrics;
                    //Write to Database
                    object testrecord =
                        new
                        {
                            DateTime = DateTime.Now,
                            Url= url,
                            WebsiteName= "V9 Settings_Configuration_Area",
                            MethodName= url,
                            TestResult =pageresult,
                            Duration=Math.Round(elapsed.TotalSeconds,2),
                            CompanyId= 19011,
                            LoadTime= netMetrics["LoadTime"],
                            TotalTransferredKB= netMetrics["TotalTransferredKB"],
                            TotalResourcesKB= netMetrics["TotalResourcesKB"],
                            WidgetName = "V9 Settings_Configuration_Area",
                        };
                // Because it is in finally, this runs for passes, timeouts and other exceptions
                // alike, before any such exception continues up.
                pageTestResultLog.CreateLog(testrecord);
            }
           // Assert.Pass and Assert.Fail each end the test by throwing. Fail has no message, so
           // only the console output tells which wait timed out.
           if (pageresult == true)
           {
                Assert.Pass();
           }
           else
           {
                Assert.Fail();
           }
        }
     




        
        /// <summary>
        /// NUnit invokes this after every test once start_Browser has completed, even when the test
        /// ended in failure.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }



    }
}
