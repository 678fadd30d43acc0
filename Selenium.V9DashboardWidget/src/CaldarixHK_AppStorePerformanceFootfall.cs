/*
 * Signs in to the portal in a browser through NUnit, then times how long the store performance
 * footfall dashboard takes for its jQuery requests to settle. start_Browser prepares the browser
 * through the SeleniumBase helper, CorrectLoginCredential logs in and calls DashBoardReady once
 * the login form is gone, and close_Browser shuts the browser afterwards. DashBoardReady waits on
 * jQuery activity. In its finally block it saves a result row through PageTestResultLog and posts
 * five browser metrics as health-check entries, and only after that does it pass or fail the test.
 */
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using SeleniumExtras.WaitHelpers;
using System;
using Selenium.Helper;
using Selenium.Controller;
using Selenium.Databases.PageTest;

namespace Selenium.V9DashboardWidget
{
    public class CaldarixHK_AppStorePerformanceFootfall
    {
        PageTestResultLog pageTestResultLog;

        private IWebDriver _webDriver;
        /// <summary>
        /// Shared helper that starts and closes the browser, hands out the driver and reads the
        /// performance metrics used in DashBoardReady.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public CaldarixHK_AppStorePerformanceFootfall()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        [SetUp]
        public void start_Browser()
        {
            // call the method to init browser 
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// The only test in the class. The dashboard timing runs inside it, so DashBoardReady's
        /// assertion decides this test's outcome.
        /// </summary>
        [Test]
        public void CorrectLoginCredential()
        {
            // Arrange 
            var webAppURL = "https://v9.portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(webAppURL);
            // Go to webApp, 
            _webDriver.Navigate().GoToUrl(webAppURL);

            // Assert that the title is correct
            Assert.True(_webDriver.Title.Contains("V9"));
            // Enter Login Credential
            _webDriver.FindElement(By.Id("username")).SendKeys("qa.tester@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<test-account-password>");
            // Submit
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Polls until the document reports complete and no kc-login element is left, which is
            // taken here to mean the login form has gone. If that does not happen within 60 s,
            // Until throws WebDriverTimeoutException and the test ends before the dashboard step.
            var pageLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if(pageLoaded == true)
            {
                this.DashBoardReady();
            }

        }
        /// <summary>
        /// Not an NUnit test on its own: it runs inside CorrectLoginCredential after login and ends
        /// that test through Assert.Pass or Assert.Fail.
        /// </summary>
        public void DashBoardReady()
        {
            // The same URL is stored as both Url and MethodName in the result log.
            var webAppUrl = "https://v9.portal.example/v9/Apps/FootfallReporting/StorePerformance_Footfall?dashboardId=10201t";
            Console.WriteLine(webAppUrl);
            _webDriver = driverUtil.getDriverAndSetUrl(webAppUrl);
            // Go to webApp, 
            _webDriver.Navigate().GoToUrl(webAppUrl);
            //Variables to manage page test details
            var startTime = DateTime.Now;
            // Becomes true only after both jQuery waits return; the finally block logs whatever
            // value it holds at that point.
            bool pageTestResult = false;
            try
            {
                // Wait for the page to be ready
                bool isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
                {
                    // jQuery.active is the count of jQuery Ajax requests still in flight, so the
                    // script returns true when it is zero. Until keeps calling this lambda until
                    // it returns true or 60 s pass.
                    string script = "return jQuery.active == 0";
                    bool isJqueryFinished = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                    try
                    {
                        return isJqueryFinished;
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
                        // Wait 30sec max for pending jQuery requests to finish
                        WebDriverWait waitElement = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        // A second pass over the same condition with its own 30 s limit. It
                        // normally returns at once when requests are still idle, and its timeout
                        // is caught below, leaving pageTestResult false.
                        waitElement.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            bool isJqueryFinished = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return isJqueryFinished;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");
                        pageTestResult = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        // If not finished within 30 seconds
                        Console.WriteLine("Element not found");
                    }
                }
                else
                {
                    Console.WriteLine("Page Not Ready");
                }
            }
            catch (WebDriverTimeoutException ex)
            {
                // Catches a timeout of the 60 s wait. Any other exception is not caught, so it
                // leaves the method once the finally block has run, and the assertion below is
                // skipped.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // startTime is taken after navigation, so this span covers only the jQuery waits.
                // For example, 12.346 s is stored as 12.35 in Duration.
                var endTime = DateTime.Now;
                var takenTime = endTime - startTime;
                String processTime = string.Format("{0:0.00}", takenTime.TotalSeconds);

                //Fetch performance results from the browser
                var performaceResults = driverUtil.GetPerformanceMetrics();
                // The metrics are also set on the helper. The code below reads the keys LoadTime,
                // TotalTransferredKB, TotalResourcesKB, DOMContentLoadedTime and TotalRequests
                // from this result.
                driverUtil.PerformanceMetrics = performaceResults;

                //Save the performance test to DB
                var sampleData = new
                {
                    DateTime = DateTime.Now,
                    Url = webAppUrl,
                    WebsiteName = "[Retail HK] V9 Apps Store Performance (Footfall)",
                    MethodName = webAppUrl,
                    TestResult = pageTestResult,
                    Duration = Math.Round(takenTime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = performaceResults["LoadTime"],
                    TotalTransferredKB = performaceResults["TotalTransferredKB"],
                    TotalResourcesKB = performaceResults["TotalResourcesKB"],
                    WidgetName = "[Retail HK] V9 Apps Store Performance (Footfall)"
                };
                // Because this sits in finally, a row is written for passing and failing runs
                // alike; TestResult carries the outcome and Duration the rounded seconds.
                pageTestResultLog.CreateLog(sampleData);

                //Send health check values
                ServiceHealthCheckLog[] serviceHealthCheckLog = {
                    new ServiceHealthCheckLog
                    {
                        // All five entries in this class use this same Id and differ only in
                        // HealthCheckType. Each sends the metric's string form with an empty
                        // TotalValue.
                        Id =  Guid.Parse("08dd150d-ea8e-4867-8692-33c2491a24b2"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue = performaceResults["LoadTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id =  Guid.Parse("08dd150d-ea8e-4867-8692-33c2491a24b2"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = performaceResults["TotalTransferredKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id =  Guid.Parse("08dd150d-ea8e-4867-8692-33c2491a24b2"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = performaceResults["TotalResourcesKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id =  Guid.Parse("08dd150d-ea8e-4867-8692-33c2491a24b2"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = performaceResults["DOMContentLoadedTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id =  Guid.Parse("08dd150d-ea8e-4867-8692-33c2491a24b2"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = performaceResults["TotalRequests"].ToString(),
                        TotalValue = ""
                    },
                };

                foreach (ServiceHealthCheckLog serviceData in serviceHealthCheckLog)
                {
                    // Each post is awaited with Wait before the next starts. A failed call
                    // surfaces as an AggregateException, which stops the loop and skips the
                    // assertion below.
                    Utility.CallApi(serviceData).Wait();
                }
            }

            // Runs only after logging and posting are done; Assert.Pass and Assert.Fail both end
            // the test immediately by throwing NUnit's result exceptions.
            if (pageTestResult)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }
        /// <summary>
        /// Runs after each test, whether it passed or failed, so the browser started in
        /// start_Browser is closed.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
