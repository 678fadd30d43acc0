using System;
using System.Collections.Generic;
using OpenQA.Selenium;
using NUnit.Framework;
using OpenQA.Selenium.Interactions;
using OpenQA.Selenium.Support.UI;
using SeleniumExtras.WaitHelpers;
using Selenium.Controller;
using Selenium.Helper;


namespace Selenium.V9DashboardWidget { 
    /// <summary>
    /// NUnit fixture for dashboard 19819. It filters the dashboard to VelraTor through a select2
    /// dropdown, waits for the resulting Ajax calls to finish, and logs one row per Ajax request
    /// measured.
    /// </summary>
    public class VelraTor_CompanyFootfallDailyReport {   
        PageTestResultLog pageTestResultLog; 
        private IWebDriver _webDriver = null;
        SeleniumBase driverUtil = new SeleniumBase();
       

        public VelraTor_CompanyFootfallDailyReport()
        {
            pageTestResultLog = new PageTestResultLog(); 
        }

        /// <summary>
        /// A fresh browser is started before each test.
        /// </summary>
        [SetUp]
        public void start_Browser()
        {
            driverUtil.Init_Browser();   
        }

        [Test]
        [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
            string sURL = "https://v9.portal.example";

            _webDriver = driverUtil.getDriverAndSetUrl(sURL);
            _webDriver.Navigate().GoToUrl(sURL);
            // Aborts before login if the landing page title does not contain "V9".
            Assert.True(_webDriver.Title.Contains("V9"));
            _webDriver.FindElement(By.Id("username")).SendKeys("support@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>"); 
            _webDriver.FindElement(By.Id("kc-login")).Submit();

            // After login this waits for document.readyState "complete" and the sign-in button to
            // be gone, not for any particular URL. A timeout throws before the dashboard step.
            bool readyPage = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
            .Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            if (readyPage) {
                DashBoardReady();
            }
           
        }

        /// <summary>
        /// Applies the VelraTor filter on the dashboard and then waits for jQuery to go idle. It
        /// logs per-request Ajax metrics and asserts the outcome. Unlike the other fixtures, a
        /// timeout in the filter steps or in the first idle wait is not caught.
        /// </summary>
        public void DashBoardReady()
        {
            //Measures the time at test start
            DateTime startTime = DateTime.Now;
            string dURL = "https://v9.portal.example/v9/dashboard/viewer?dashboardId=19819";
            Console.WriteLine(dURL);
            _webDriver = driverUtil.getDriverAndSetUrl(dURL);
            // Every step below must run in this order: open the dropdown, type in the search box,
            // pick VelraTor, then click Apply.
            _webDriver.Navigate().GoToUrl(dURL);
            
            // Wait for the filter button to be clickable
            By FilterToBeClickable = By.XPath("//span[@class='select2-selection__rendered' and @title='meta']");
            var wait2 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                wait2.Until(driver =>
                {
                    try
                    {
                        var elm = driver.FindElement(FilterToBeClickable);
                        // Waits until the element is both displayed and enabled. A missing element
                        // returns false, so polling continues instead of failing.
                        return elm.Displayed && elm.Enabled;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

            // Find the Filter dropdown and click it
            IWebElement dropdownButton = _webDriver.FindElement(By.XPath("//span[@class='select2-selection__rendered' and @title='meta']"));
            // Opening the select2 dropdown is what makes the search field below appear.
            dropdownButton.Click();
               

            // Wait for the search box to be visible
            By searchBox = By.ClassName("select2-search__field");
            var wait3 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
            // Throws WebDriverTimeoutException if the search field is not visible within 60
            // seconds. That is not caught, so the test ends here.
            IWebElement searchBoxElement = wait3.Until(SeleniumExtras.WaitHelpers.ExpectedConditions.ElementIsVisible(searchBox));

            // Type the text into the search box
            searchBoxElement.SendKeys("VelraTor");


            // Wait for the VelraTor element be visible
            By VelraTorToBeClickable = By.XPath("//li[contains(text(), 'VelraTor')]");
            var wait4 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                wait4.Until(driver =>
                {
                    try
                    {
                        var elm = driver.FindElement(VelraTorToBeClickable);
                        return elm.Displayed && elm.Enabled;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

            // Find VelraTor element and click it
            IWebElement VelraTor = _webDriver.FindElement(By.XPath("//li[contains(text(), 'VelraTor')]"));
            // Selecting the option closes the dropdown. The filter takes effect only after Apply
            // is clicked.
            VelraTor.Click();
            
            // Wait for Apply button to be clickable
            By ApplyToBeClickable = By.XPath("//div[@class='dx-button-content']/span[contains(text(), 'Apply')]");
            var wait8 = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                wait8.Until(driver =>
                {
                    try
                    {
                        var elm = driver.FindElement(ApplyToBeClickable);
                        return elm.Displayed && elm.Enabled;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

            // Find Apply button and click it
            IWebElement applyButton = _webDriver.FindElement(By.XPath("//div[@class='dx-button-content']/span[contains(text(), 'Apply')]"));
            // Clicking Apply triggers the dashboard's Ajax reloads that the waits below watch.
            applyButton.Click();
           
            // newstartTime is not used; ts is still measured from startTime.
            DateTime newstartTime = DateTime.Now;
            
            //check page on Ajax Complete before starting the test
            bool readyPageAPI = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60))
                .Until(driver =>
                {
                    // jQuery.active equal to 0 means every jQuery Ajax request has completed. The
                    // bool cast expects jQuery on the page.
                    string jsScript = "return jQuery.active == 0";
                    bool pR = (bool)((IJavaScriptExecutor)driver).ExecuteScript(jsScript);
                    try
                    {
                        return pR;
                    }
                    catch (NoSuchElementException)
                    {
                        return false;
                    }
                });

            bool dashboardReady = false;

            // Until returns true or throws, so execution continues here only after jQuery.active
            // has reached 0.
            if (readyPageAPI)
            {
                try
                {
                    // Wait until the page is fully loaded
                    var wait = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60));
                    wait.Until(driver =>
                    {
                        string jsScript = "return jQuery.active == 0";
                        bool pR = (bool)((IJavaScriptExecutor)driver).ExecuteScript(jsScript);
                        try
                        {
                            return pR;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }
                    });

                    Console.WriteLine("Page Ready");
                    dashboardReady = true;
                }
                catch (WebDriverTimeoutException)
                {
                    Console.WriteLine("Element not found");
                    dashboardReady = false;
                }
            }
            else
            {
                Console.WriteLine("Page Not Ready");
                dashboardReady = false;
            }

            // Calculate the page load time
            TimeSpan ts = (DateTime.Now - startTime);
            string getFirstContentfulPaint = String.Format("{0:0.00}", ts.TotalSeconds);
            
            // Returns one dictionary per captured Ajax request. Each must hold Url, LoadTime,
            // TotalTransferredKB, TotalResourcesKB and WidgetName. If the list is empty, no row is
            // logged.
            List<Dictionary<string, object>> metrics = driverUtil.GetAjaxPerformanceMetrics();

            foreach (Dictionary<string, object> metric in metrics)
            {
                // Every row shares the same TestResult and Duration. MethodName and
                // WidgetName come from the individual request's metric entry.
                object pageTestResult = new
                {
                    DateTime = DateTime.Now,
                    Url = dURL,
                    WebsiteName = "Company Footfall Report (Daily)",
                    MethodName = metric["Url"],
                    TestResult = dashboardReady,
                    Duration = Math.Round(ts.TotalSeconds, 2),
                    CompanyId = 17048,
                    LoadTime = metric["LoadTime"],
                    TotalTransferredKB = metric["TotalTransferredKB"],
                    TotalResourcesKB = metric["TotalResourcesKB"],
                    WidgetName = metric["WidgetName"]
                };
                                
                pageTestResultLog.CreateLog(pageTestResult);
            }
             

            // The test outcome depends only on dashboardReady. It does not depend on how many
            // metric rows were written.
            if (dashboardReady)
            {
                Assert.Pass();
            }
            else
            {
                Assert.Fail();
            }
          
        }

        /// <summary>
        /// Closes the browser after every test so sessions don't accumulate across tests.
        /// </summary>
        [TearDown]
        public void close_Browser()
        {
            driverUtil.Close();
           
        }   
    }
}
