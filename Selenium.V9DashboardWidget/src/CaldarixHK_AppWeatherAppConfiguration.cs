/*
 * Tests that the weather app configuration page becomes idle after sign-in, and reports the run's
 * timing and browser metrics. NUnit calls start_Browser to launch the browser through
 * SeleniumBase, then runs CorrectLoginCredential to log in, which hands over to DashBoardReady
 * once the login form has cleared, and then calls close_Browser. DashBoardReady judges the page by
 * jQuery's pending-request count and writes the outcome and figures to PageTestResultLog. It then
 * sends five health-check values through Utility.CallApi and finally passes or fails the test.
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
    public class CaldarixHK_AppWeatherAppConfiguration
    {
        PageTestResultLog pageTestResultLog;

        private IWebDriver _webDriver;
        /// <summary>
        /// Single helper for this fixture: it launches and closes the browser, supplies the driver
        /// for each URL and collects the page metrics.
        /// </summary>
        SeleniumBase driverUtil = new SeleniumBase();

        public CaldarixHK_AppWeatherAppConfiguration()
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
        /// The class's only test. DashBoardReady runs inside it, so the dashboard check's assertion
        /// is what decides this test.
        /// </summary>
        [Test]
        public void CorrectLoginCredential()
        {
            // Arrange 
            var webAppURL = "https://v9.portal.example";
            _webDriver = driverUtil.getDriverAndSetUrl(webAppURL);
            // Go to webApp, 
            _webDriver.Navigate().GoToUrl(webAppURL);

            // Assert that the title contains correct text
            Assert.True(_webDriver.Title.Contains("V9"));

            // Enter Login Credential
            _webDriver.FindElement(By.Id("username")).SendKeys("qa.tester@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<test-account-password>");
            // Submit
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // The lambda is true once document.readyState is complete and the kc-login element no
            // longer exists. If 60 s pass without that, Until throws WebDriverTimeoutException out
            // of the test.
            var pageLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if(pageLoaded == true)
            {
                this.DashBoardReady();
            }

        }
        /// <summary>
        /// Public helper invoked by the test after login, not by NUnit; its own Assert call ends
        /// the enclosing test.
        /// </summary>
        public void DashBoardReady()
        {
            // Logged below as both Url and MethodName.
            var webAppUrl = "https://v9.portal.example/v9/Apps/Weather/AppConfiguration";
            Console.WriteLine(webAppUrl);
            _webDriver = driverUtil.getDriverAndSetUrl(webAppUrl);
            // Go to webApp, 
            _webDriver.Navigate().GoToUrl(webAppUrl);
            //Variables to manage page test details
            var startTime = DateTime.Now;
            // Defaults to false, so a timeout on either wait is recorded as a failed page check.
            bool pageTestResult = false;
            try
            {
                // Wait for the page to be ready
                bool isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(driver =>
                {
                    // Returns true once no jQuery Ajax requests are active; Until re-runs the
                    // lambda until then, for at most 60 s.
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
                        // Same check again under a separate 30 s limit, so the page must still be
                        // idle after the first wait returns. Its timeout is caught just below.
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
                // Handles only the first wait's timeout, since the second has its own catch; other
                // exceptions escape after finally.
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // startTime was taken after navigation, so Duration covers only the jQuery waits;
                // for example, 5.678 s is stored as 5.68.
                var endTime = DateTime.Now;
                var takenTime = endTime - startTime;
                String processTime = string.Format("{0:0.00}", takenTime.TotalSeconds);

                //Fetch performance results from the browser
                var performaceResults = driverUtil.GetPerformanceMetrics();
                // Also stored on the helper. The code below indexes this result by five metric
                // names, so it must contain them.
                driverUtil.PerformanceMetrics = performaceResults;

                //Save the performance test to DB
                var sampleData = new
                {
                    DateTime = DateTime.Now,
                    Url = webAppUrl,
                    WebsiteName = "[Retail HK] V9 Apps Weather App Configurations",
                    MethodName = webAppUrl,
                    TestResult = pageTestResult,
                    Duration = Math.Round(takenTime.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = performaceResults["LoadTime"],
                    TotalTransferredKB = performaceResults["TotalTransferredKB"],
                    TotalResourcesKB = performaceResults["TotalResourcesKB"],
                    WidgetName = "[Retail HK] V9 Apps Weather App Configurations"
                };
                // Written in finally, so both passing and failing page checks leave a row;
                // Duration and the three metric fields come from the values computed above.
                pageTestResultLog.CreateLog(sampleData);

                //Send health check values
                ServiceHealthCheckLog[] serviceHealthCheckLog = {
                    new ServiceHealthCheckLog
                    {
                        // One Id for all five entries of this page. The entries differ only in
                        // HealthCheckType and the metric value as a string, with TotalValue left
                        // empty.
                        Id =  Guid.Parse("08dd1514-9dde-46a9-8852-ff237fad8078"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "LoadTime",
                        CurrentValue = performaceResults["LoadTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id =  Guid.Parse("08dd1514-9dde-46a9-8852-ff237fad8078"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalTransferredKB",
                        CurrentValue = performaceResults["TotalTransferredKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id =  Guid.Parse("08dd1514-9dde-46a9-8852-ff237fad8078"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalResourcesKB",
                        CurrentValue = performaceResults["TotalResourcesKB"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id =  Guid.Parse("08dd1514-9dde-46a9-8852-ff237fad8078"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "DOMContentLoadedTime",
                        CurrentValue = performaceResults["DOMContentLoadedTime"].ToString(),
                        TotalValue = ""
                    },
                    new ServiceHealthCheckLog
                    {
                        Id =  Guid.Parse("08dd1514-9dde-46a9-8852-ff237fad8078"),
                        CreatedUtcDateTime = DateTime.UtcNow,
                        HealthCheckType = "TotalRequests",
                        CurrentValue = performaceResults["TotalRequests"].ToString(),
                        TotalValue = ""
                    },
                };

                foreach (ServiceHealthCheckLog serviceData in serviceHealthCheckLog)
                {
                    // Wait blocks until each post completes, so they go out in order. An exception
                    // from a call propagates wrapped in AggregateException and ends the loop.
                    Utility.CallApi(serviceData).Wait();
                }
            }

            // Evaluated after finally, so the outcome is asserted only after logging; both
            // branches throw NUnit's outcome exception and end the test.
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
        /// Runs after the test, closing the browser that start_Browser opened.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
