using NUnit.Framework;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using System;
using Selenium.Helper;
using Selenium.Controller;

namespace Selenium.V9DashboardWidget
{
    /// <summary>
    /// NUnit fixture that times how long the Metric Threshold Settings page takes to load and
    /// writes one result log entry per run. Each test gets its own browser: SetUp opens it and
    /// TearDown closes it.
    /// </summary>
    public class Velrator_Configurations_MetricThresholdSettings
    {
        PageTestResultLog pageTestResultLog;
        private IWebDriver _webDriver;
        SeleniumBase driverUtil = new SeleniumBase();

        /// <summary>
        /// The log writer is created once per fixture instance, so every test in this class shares
        /// it.
        /// </summary>
        public Velrator_Configurations_MetricThresholdSettings()
        {
            pageTestResultLog = new PageTestResultLog();
        }

        /// <summary>
        /// NUnit runs this before every test, so each test starts with a fresh browser from
        /// driverUtil.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();
        }

        /// <summary>
        /// Because of the Ignore attribute, NUnit skips this test. DashBoardReady only runs when it
        /// is called from here.
        /// </summary>
        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            var Url = "https://v9.portal.example";

            _webDriver = driverUtil.getDriverAndSetUrl(Url);
            _webDriver.Navigate().GoToUrl(Url);
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("tester@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("YOUR_PASSWORD");
            _webDriver.FindElement(By.Id("kc-login")).Submit();
            // Until either returns once the condition is true or throws WebDriverTimeoutException
            // after 60 s. So whenever execution reaches the next line, loadingFinished is true.
            bool loadingFinished = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
            .Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState")
            .Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (loadingFinished)
            {
                DashBoardReady();
            }
        }

        public void DashBoardReady()
        {
            // The start time is taken before navigation, so Duration includes the page request
            // plus both jQuery waits.
            var dtstart = DateTime.Now;
            var Url = "https://v9.portal.example/MetricThresholdConfiguration/MetricThresholdSettings";
            System.Console.WriteLine(Url);
            _webDriver = driverUtil.getDriverAndSetUrl(Url);
            _webDriver.Navigate().GoToUrl(Url);
            bool status = false;
            try
            {
                // jQuery.active counts the jQuery requests still in flight. A value of 0 means the
                // page's background requests have settled. This waits up to 30 s.
                bool ajaxIsComplete = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30))
                .Until(driver =>
                {
                    var script = "return jQuery.active == 0";
                    bool result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                    try
                    {
                        return result;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

                if (ajaxIsComplete)
                {
                    try
                    {
                        // The same check is repeated with a fresh 30 s budget, so the whole wait
                        // can take up to about 60 s.
                        WebDriverWait waitForElementReady = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30));

                        waitForElementReady.Until(driver =>
                        {
                            var script = "return jQuery.active == 0";
                            bool result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(script);
                            try
                            {
                                return result;
                            }
                            catch (NoSuchElementException)
                            {
                                return false;
                            }
                        });

                        System.Console.WriteLine("Page Ready");
                        status = true;
                    }
                    catch (WebDriverTimeoutException)
                    {
                        System.Console.WriteLine("Element not found");
                    }
                }
                else
                {
                    System.Console.WriteLine("Page Not Ready");
                }
            }
            catch (WebDriverTimeoutException)
            {
                Console.WriteLine("Element not found or a timeout occurred");
            }
            finally
            {
                // This runs on success and on timeout alike, so a log entry is written either way,
                // with TestResult showing the outcome.
                var tsTotal = DateTime.Now - dtstart;

                var metrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = metrics;

                var logData = new
                {
                    DateTime = DateTime.Now, //Runnning date and time of the test
                    Url = Url, //Testing Url
                    WebsiteName = "V8 Configurations Metric Threshold Settings", //Name of the feature that being tested
                    MethodName = Url, //Test method name or Test Script name 
                    TestResult = status, //Indicate if a test is a passed or failure
                    Duration = Math.Round(tsTotal.TotalSeconds, 2), //Loading duration of the test URL in seconds, rounded to two(2) decimal places

                    CompanyId = 17048, //Last Local performance metrics captured based on a particular ReportId

                    LoadTime = metrics["LoadTime"], //Current performance metrics captured based on the test URL
                    TotalTransferredKB = metrics["TotalTransferredKB"], //Current performance metrics captured based on the test URL
                    TotalResourcesKB = metrics["TotalResourcesKB"], //Current performance metrics captured based on the test URL
                    WidgetName = "V8 Configurations Metric Threshold Settings" //Specific module that being checked
                };

                pageTestResultLog.CreateLog(logData);
            }

            // This sits outside finally because Assert.Pass and Assert.Fail end the test by
            // throwing.
            if (status)
                Assert.Pass();
            else
                Assert.Fail();
        }

        /// <summary>
        /// NUnit runs this after every test, even a failed one, so the browser is always closed.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
        }
    }
}
