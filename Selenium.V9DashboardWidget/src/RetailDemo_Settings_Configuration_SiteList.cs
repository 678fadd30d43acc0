/*
 * Measures how long a site list page takes to settle once the user is logged in, and logs the
 * result with browser metrics. The ignored test submits credentials and waits for the login form
 * to disappear before calling DashBoardReady. DashBoardReady navigates to its page, polls
 * jQuery.active twice, records timing through PageTestResultLog, and asserts the outcome. The
 * shared driverUtil opens the browser in SetUp and closes it in TearDown, and every method relies
 * on it in between.
 */
using System;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using System.Linq;
using SeleniumExtras.WaitHelpers;
using Selenium.Helper;
using Selenium.Controller;
using NUnit.Framework;
using Newtonsoft.Json;

namespace Selenium.V9DashboardWidget
{
    public class RetailDemo_Settings_Configuration_SiteList
	{
		PageTestResultLog  pageTestResultLog ;
		private IWebDriver _webDriver;
        SeleniumBase driverUtil = new SeleniumBase();
		public RetailDemo_Settings_Configuration_SiteList(){
			 pageTestResultLog   =new PageTestResultLog();
		}
		   [SetUp]
        public void start_Browser()
        {
           driverUtil.Init_Browser();
        }

    /// <summary>
    /// NUnit ignores this test, and since DashBoardReady has no Test attribute, the page check runs
    /// only through this method.
    /// </summary>
    [Test]
    [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
			string url = "https://v9.portal.example/";
			_webDriver = driverUtil.getDriverAndSetUrl(url);
			_webDriver.Navigate().GoToUrl(url);
			
			// Fails right away, before credentials are entered, when the page title lacks the
			// expected text.
			Assert.True(_webDriver.Title.Contains("V9"));
		
            _webDriver.FindElement(By.Id("username")).SendKeys("retail.demo@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            // Submit sends the login button's form. The following wait gives the page 60 seconds
            // to reach readyState complete with no kc-login element. Its timeout is not caught, so
            // the test errors.
            _webDriver.FindElement(By.Id("kc-login")).Submit();
			
			 // Create an instance of WebDriverWait and set it to wait for JavaScript content to finish loading
            bool jsContentLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(60)).Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return document.readyState").Equals("complete") && d.FindElements(By.Id("kc-login")).Count == 0);

            // Check if the JavaScript content has finished loading
            if (jsContentLoaded)
            {
                DashBoardReady(); // Execute the DashBoardReady method if JavaScript content has loaded
            }
		}
	
	
	
	 /// <summary>
	 /// Assumes a logged-in session and finishes by throwing from Assert.Pass or Assert.Fail, so
	 /// nothing after a call to it runs.
	 /// </summary>
	 public void DashBoardReady()
        {
			 string url = "https://v9.portal.example/v9/Configuration/SiteList";
			Console.WriteLine(url);
			_webDriver = driverUtil.getDriverAndSetUrl(url);
			_webDriver.Navigate().GoToUrl(url);
			
			
			
			// Taken after navigation returns, so Duration reflects only the time spent in the
			// jQuery waits.
			var starttime = DateTime.Now;
			
			// Becomes true only once both waits finish; it feeds the log entry and the closing
			// assert.
			bool isPageReady = false;

                try
                {
                    // Wait for the page to finish loading
                    bool jsContentLoaded = new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                    {
                        string query = "return jQuery.active == 0";
                        var result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(query);
                        try
                        {
                            return result;
                        }
                        catch (NoSuchElementException)
                        {
                            return false;
                        }
                    });

                    if (jsContentLoaded)
                    {
                        try
                        {
                           
                            // Check if page is loaded by verifying jQuery.active is 0
                            new WebDriverWait(_webDriver, TimeSpan.FromSeconds(30)).Until(driver =>
                            {
                                string query = "return jQuery.active == 0";
                                var result = (bool)((IJavaScriptExecutor)driver).ExecuteScript(query);
                                try
                                {
                                    return result;
                                }
                                catch (NoSuchElementException)
                                {
                                    return false;
                                }
                            });

                            Console.WriteLine("Page Ready");
                            
                            isPageReady = true;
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
            { // Measuring time
                var stoptime = DateTime.Now;// Measuring time
                var timediff = stoptime - starttime;// Measuring time
                string seconds = String.Format("{0:0.00}", timediff.TotalSeconds); // Measuring time
                
                // In finally, so metrics are read and a log entry is created whether the waits
                // succeed, time out or throw another exception.
                var performanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = performanceMetrics;
                // Duration is rounded to two places, for example 12.004 s gives 12.0. LoadTime is
                // the browser-reported figure, kept separately.
                var data = new {DateTime = DateTime.Now,Url = url,WebsiteName = "V9 Settings Configuration SiteList",MethodName = url,TestResult = isPageReady, Duration = Math.Round(timediff.TotalSeconds,2), CompanyId = 19425, LoadTime = performanceMetrics["LoadTime"], TotalTransferredKB = performanceMetrics["TotalTransferredKB"],TotalResourcesKB = performanceMetrics["TotalResourcesKB"],WidgetName = "V9 Settings Configuration SiteList" };  
				
                // // Creating the log result
                pageTestResultLog.CreateLog(data);
            }
			// The log already exists here; Pass and Fail each end the test by throwing NUnit's
			// result exception.
			if(isPageReady){
				Assert.Pass();
			}else{
				Assert.Fail();
			}
        }
	
	
	        /// <summary>
	        /// NUnit calls this after each test, even one that failed, so the browser is always
	        /// closed.
	        /// </summary>
	        [TearDown]
        public void close_Browser()
        {
          driverUtil.Close();
        }

		
		
	}
}
