/*
 * Signs in to the V9 portal, opens the site list page, times how long its jQuery requests take to
 * finish and records the result. CorrectLoginCredential fills in the sign-in form and, once the
 * form is gone, calls DashBoardReady on the shared _webDriver. DashBoardReady waits for the page
 * to go idle, then in its finally block logs one entry with browser performance metrics and sends
 * five health-check records through Utility.CallApi, one at a time. The test ends with Assert.Pass
 * or Assert.Fail based on the idle result, and SetUp and TearDown open and close the browser.
 */
using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Selenium.Controller;
using Selenium.Databases;
using Selenium.Databases.PageTest;
using Selenium.Helper;
using System;
using System.Collections.Generic;

namespace Selenium.V9DashboardWidget
{
    public class brinoriauser1_V9_Site
    {
        Selenium.Controller.PageTestResultLog pageTestResultLog;

        public brinoriauser1_V9_Site()
        {//constructor
            pageTestResultLog = new PageTestResultLog();
        }//contructor

        IWebDriver _webDriver;
        Selenium.Helper.SeleniumBase driverUtil = new Selenium.Helper.SeleniumBase();

        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();

        }//End of Setup

        /// <summary>
        /// Runs as a normal NUnit test; the site list check happens only if sign-in finishes within
        /// 60 seconds.
        /// </summary>
        [Test]
        public void CorrectLoginCredential()
        {
            string _versionHost = "https://v9.portal.example/";

            _webDriver = driverUtil.getDriverAndSetUrl(_versionHost);
            _webDriver.Navigate().GoToUrl(_versionHost);

            Assert.True(_webDriver.Title.Contains("V9"));

            _webDriver.FindElement(By.Id("username")).SendKeys("qa.user1@example.com");
            _webDriver.FindElement(By.Id("password")).SendKeys("<PASSWORD>");
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // Sign-in is finished once the page has fully loaded and the kc-login element is gone;
            // a timeout throws, and DashBoardReady is not reached.
            bool isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);
            if (isPageReady)
            {
                DashBoardReady();
            }



        }//End

        public void DashBoardReady()
        {
            string _webUrl = "https://v9.portal.example/v9/Configuration/SiteList";

            System.Console.WriteLine(_webUrl);

            _webDriver = driverUtil.getDriverAndSetUrl(_webUrl);

            _webDriver.Navigate().GoToUrl(_webUrl);

            // Started after GoToUrl returns, so Duration covers only the idle waits.
            DateTime beforeStartPageLoad = DateTime.Now;

            // Set true only when both idle waits finish; a timeout in either leaves it false but
            // still reaches the finally block.
            bool Status = false;

            try
            {

                bool isPageReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                {
                    string script = "return jQuery.active == 0";
                    bool isTrue = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                    try
                    {
                        return isTrue;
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
                        var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));
                        wait.Until(driver =>
                        {
                            string script = "return jQuery.active == 0";
                            bool isTrue = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return isTrue;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        Console.WriteLine("Page Ready");
                        Status = true;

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
                // This block has no try, so a missing metrics key or a failed API call escapes the
                // method, the Assert calls below never run, and the test fails with that
                // exception.
                TimeSpan afterCompletePageLoad = DateTime.Now - beforeStartPageLoad;
                string pageLoadTime = string.Format("{0:0.00}", afterCompletePageLoad.TotalSeconds);

                Dictionary<string, object> PerformanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = PerformanceMetrics;

                var data = new
                {
                    DateTime = DateTime.Now,
                    Url = _webUrl,
                    WebsiteName = "[BrinoRia] V9 Site",
                    MethodName = _webUrl,
                    TestResult = Status,
                    Duration = Math.Round(afterCompletePageLoad.TotalSeconds, 2),
                    CompanyId = 19011,
                    LoadTime = PerformanceMetrics["LoadTime"],
                    TotalTransferredKB = PerformanceMetrics["TotalTransferredKB"],
                    TotalResourcesKB = PerformanceMetrics["TotalResourcesKB"],
                    WidgetName = "[BrinoRia] V9 Site",
                };

                pageTestResultLog.CreateLog(data);

                // Builds five records, one per metric, all with the same Id and a fresh UTC time;
                // each value is the metric converted to text and TotalValue is left empty.
                // DOMContentLoadedTime and TotalRequests are read straight from the dictionary, so
                // those keys are required too.
                var apiLog = new ServiceHealthCheckLog[]
                {
                   new ServiceHealthCheckLog(){Id = Guid.Parse("08dcfa3e-95b7-4db9-8212-7a8c16e8e035"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "LoadTime", CurrentValue = data.LoadTime.ToString(), TotalValue = "" },
                   new ServiceHealthCheckLog(){Id = Guid.Parse("08dcfa3e-95b7-4db9-8212-7a8c16e8e035"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "TotalTransferredKB", CurrentValue = data.TotalTransferredKB.ToString(), TotalValue = "" },

                   new ServiceHealthCheckLog(){Id = Guid.Parse("08dcfa3e-95b7-4db9-8212-7a8c16e8e035"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "TotalResourcesKB", CurrentValue = data.TotalResourcesKB.ToString(), TotalValue = "" },
                   new ServiceHealthCheckLog(){Id = Guid.Parse("08dcfa3e-95b7-4db9-8212-7a8c16e8e035"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "DOMContentLoadedTime", CurrentValue = PerformanceMetrics["DOMContentLoadedTime"].ToString(), TotalValue = "" },
                   new ServiceHealthCheckLog(){Id = Guid.Parse("08dcfa3e-95b7-4db9-8212-7a8c16e8e035"), CreatedUtcDateTime = DateTime.UtcNow, HealthCheckType = "TotalRequests", CurrentValue = PerformanceMetrics["TotalRequests"].ToString(), TotalValue = "" },
                };

                // Records are sent in order, and each Wait blocks until its call finishes; an
                // exception from a call surfaces wrapped in an AggregateException and stops the
                // remaining sends.
                foreach (var item in apiLog)
                {
                    Utility.CallApi(item).Wait();
                }

            }


            // The health-check records have already been sent whether Status is true or false,
            // because they are in the finally block.
            if (Status)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
        }//End of DashBoardReady

        /// <summary>
        /// Closes the browser after each test, including one that ended through Assert.Pass or
        /// Assert.Fail.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }//End of TearDown
    }
}
