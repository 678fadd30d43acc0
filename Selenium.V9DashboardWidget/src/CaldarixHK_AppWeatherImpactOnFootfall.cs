/*
 * Signs in to the portal in a browser, then checks that the weather impact on footfall dashboard
 * finishes its jQuery requests within the wait limits, logging the result and page metrics. The
 * NUnit lifecycle runs start_Browser first, which initialises the browser via SeleniumBase. It
 * then runs CorrectLoginCredential, which logs in and calls DashBoardReady when the login form has
 * disappeared, and finally close_Browser. DashBoardReady measures the wait, saves a row with
 * PageTestResultLog, posts five metric values as health checks, and asserts pass or fail on its
 * local result flag last.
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
    public class CaldarixHK_AppWeatherImpactOnFootfall
    {
        /// <summary>
        /// Set in the constructor and used only by DashBoardReady to persist the run's result.
        /// </summary>
        PageTestResultLog pageTestResultLog;

        private IWebDriver _webDriver;
        SeleniumBase driverUtil = new SeleniumBase();

        public CaldarixHK_AppWeatherImpactOnFootfall()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// Runs before the test so driverUtil can supply a live driver to CorrectLoginCredential.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            // call the method to init browser 
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// Single test of the fixture; login failures and the dashboard check both surface as this
        /// test's result.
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
            // Succeeds when the page has fully loaded and the kc-login element is gone. Otherwise,
            // after 60 s Until throws WebDriverTimeoutException and DashBoardReady is never
            // called.
            var pageLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if(pageLoaded == true)
            {
                this.DashBoardReady();
            }

        }
        /// <summary>
        /// Invoked from the test, not discovered by NUnit. It opens the dashboard directly by URL
        /// and ends the test through its assertion.
        /// </summary>
        public void DashBoardReady()
        {
            // The dashboardId query parameter is part of the URL, so it is stored as-is in both
            // Url and MethodName.
            var webAppUrl = "https://v9.portal.example/v9/Apps/Weather/WeatherImpactonFootfall?dashboardId=10241t";
            Console.WriteLine(webAppUrl);
            _webDriver = driverUtil.getDriverAndSetUrl(webAppUrl);
            // Go to webApp, 
            _webDriver.Navigate().GoToUrl(webAppUrl);
            //Variables to manage page test details
            var startTime = DateTime.Now;
            // Only the success path after both waits sets this; timeouts leave it false for the
            // log and the final assertion.
            bool pageTestResult = false;
            try
            {
                // Wait for the page to be ready
                bool isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
                {
                    // Asks the page how many jQuery Ajax requests are still active. Until keeps
                    // polling until the answer is zero or 60 s have passed.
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
                        // Repeats the idle check under a new 30 s limit. If the page starts
                        // requests again and they outlast it, the timeout is caught below and the
                        // run fails.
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
                // Covers the 60 s wait's timeout; other exception types pass through after the
                // finally block, skipping the assertion.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // Timing starts after navigation. For example, 20.995 s rounds to 21.00 in
                // Duration.
                var endTime = DateTime.Now;
                var takenTime = endTime - startTime;
                String processTime = string.Format("{0:0.00}", takenTime.TotalSeconds);

                //Fetch performance results from the browser
                var performaceResults = driverUtil.GetPerformanceMetrics();
                // Stored on the helper as well; the five keys used below must exist in this
                // result.
                driverUtil.PerformanceMetrics = performaceResults;

                //Save the performance test to DB
                var sampleData = new
                {
                    DateTime = DateTime.Now,
                    Url = webAppUrl,
                    WebsiteName = "[Retail HK] V9 Apps Weather Impact On Footfall",
                    MethodName = webAppUrl,
                    TestResult = pageTestResult,
                    Duration = Math.Round(takenTime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = performaceResults["LoadTime"],
                    TotalTransferredKB = performaceResults["TotalTransferredKB"],
                    TotalResourcesKB = performaceResults["TotalResourcesKB"],
                    WidgetName = "[Retail HK] V9 Apps Weather Impact On Footfall"
                };
                // Written from finally for both passing and failing checks; TestResult holds
                // pageTestResult and Duration the rounded seconds above.
                pageTestResultLog.CreateLog(sampleData);

                //Send health check values
                ServiceHealthCheckLog[] serviceHealthCheckLog = {
                    new ServiceHealthCheckLog
                    {
                        // The same Id is repeated on all five entries here. HealthCheckType names
                        // the metric, CurrentValue carries its string form, and TotalValue stays
                        // empty.
                        Id =  Guid.Parse("08dd1514-dd1f-4780-86d0-658f2657e4e7"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue = performaceResults["LoadTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id =  Guid.Parse("08dd1514-dd1f-4780-86d0-658f2657e4e7"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = performaceResults["TotalTransferredKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id =  Guid.Parse("08dd1514-dd1f-4780-86d0-658f2657e4e7"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = performaceResults["TotalResourcesKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id =  Guid.Parse("08dd1514-dd1f-4780-86d0-658f2657e4e7"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = performaceResults["DOMContentLoadedTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id =  Guid.Parse("08dd1514-dd1f-4780-86d0-658f2657e4e7"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = performaceResults["TotalRequests"].ToString(),
                        TotalValue = ""
                    },
                };

                foreach (ServiceHealthCheckLog serviceData in serviceHealthCheckLog)
                {
                    // Each post must finish before the next starts. A failing call throws from
                    // Wait, ending the loop before the assertion.
                    Utility.CallApi(serviceData).Wait();
                }
            }

            // Checked after all logging, so the stored row never depends on the assertion; either
            // branch ends the test by throwing.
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
        /// NUnit calls this after the test to close the browser opened in start_Browser.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
