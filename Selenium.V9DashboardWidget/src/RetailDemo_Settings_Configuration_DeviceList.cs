/*
 * Records how long a device list page takes to settle after sign-in, together with browser
 * metrics. The ignored test logs in, waits for the login form to vanish, and calls DashBoardReady.
 * DashBoardReady loads the page, waits until jQuery has no active requests, writes a
 * PageTestResultLog entry, and then asserts pass or fail. SetUp starts and TearDown closes the
 * browser on the shared driverUtil, which holds the session for every step in between.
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
    public class RetailDemo_Settings_Configuration_DeviceList
	{
		PageTestResultLog  pageTestResultLog ;
		private IWebDriver _webDriver;
        SeleniumBase driverUtil = new SeleniumBase();
		public RetailDemo_Settings_Configuration_DeviceList(){
			 pageTestResultLog   =new PageTestResultLog();
		}
		   [SetUp]
        public void start_Browser()
        {
           driverUtil.Init_Browser();
        }

    /// <summary>
    /// The Ignore attribute means NUnit skips it. DashBoardReady is not marked as a test, so this
    /// is the only route into the page check.
    /// </summary>
    [Test]
    [Ignore("This test is currently being ignored.")]
        public void CorrectLoginCredential()
        {
			string url = "https://v9.portal.example/";
			_webDriver = driverUtil.getDriverAndSetUrl(url);
			_webDriver.Navigate().GoToUrl(url);
			
			// A title without the expected text fails the test before any login fields are
			// touched.
			Assert.True(_webDriver.Title.Contains("V9"));
		
            _webDriver.FindElement(By.Id("username")).SendKeys("retail.demo@portal.example");
            _webDriver.FindElement(By.Id("password")).SendKeys("<password>");
            // Submitting the button sends its form. The next line then waits up to 60 seconds for
            // a complete document with no kc-login element left. A timeout there goes uncaught and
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
	 /// Needs the logged-in browser left by the login step, and always ends by throwing from
	 /// Assert.Pass or Assert.Fail.
	 /// </summary>
	 public void DashBoardReady()
        {
			 string url = "https://v9.portal.example/v9/Configuration/DeviceList";
			Console.WriteLine(url);
			_webDriver = driverUtil.getDriverAndSetUrl(url);
			_webDriver.Navigate().GoToUrl(url);
			
			
			
			// Captured after GoToUrl returns, so the logged Duration excludes navigation time and
			// counts only the waits.
			var starttime = DateTime.Now;
			
			// Set to true only after the second wait returns; both the log entry and the final
			// branch use it.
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
                
                // Sitting in finally, this fetches metrics and writes the log on success, on
                // timeout, or when some other exception escapes the waits.
                var performanceMetrics = driverUtil.GetPerformanceMetrics();
                driverUtil.PerformanceMetrics = performanceMetrics;
                // Duration is rounded to two places, for example 0.506 s gives 0.51. LoadTime
                // comes from the browser metrics rather than this timer.
                var data = new {DateTime = DateTime.Now,Url = url,WebsiteName = "V9 Settings Configuration DeviceList",MethodName = url,TestResult = isPageReady, Duration = Math.Round(timediff.TotalSeconds,2), CompanyId = 19425, LoadTime = performanceMetrics["LoadTime"], TotalTransferredKB = performanceMetrics["TotalTransferredKB"],TotalResourcesKB = performanceMetrics["TotalResourcesKB"],WidgetName = "V9 Settings Configuration DeviceList" };  
				
                // // Creating the log result
                pageTestResultLog.CreateLog(data);
            }
			// These asserts run after the log is written; each one throws NUnit's result exception
			// to finish the test.
			if(isPageReady){
				Assert.Pass();
			}else{
				Assert.Fail();
			}
        }
	
	
	        /// <summary>
	        /// Runs after every test, failed ones included, closing the browser opened in SetUp.
	        /// </summary>
	        [TearDown]
        public void close_Browser()
        {
          driverUtil.Close();
        }

		
		
	}
}
