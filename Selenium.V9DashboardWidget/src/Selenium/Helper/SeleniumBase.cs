using System;
using System.Collections.Generic;
using System.Linq;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
namespace Selenium.Helper{
    /// <summary>
    /// The browser of one fixture: Debian's headless Chromium through its chromedriver.
    /// </summary>
    public class SeleniumBase{
        private IWebDriver driver;

        public Dictionary<string, object> PerformanceMetrics { get; set; }

        private const string PerformanceScript = @"
            var nav = performance.getEntriesByType('navigation')[0];
            var entries = [nav].concat(performance.getEntriesByType('resource'));
            var fcp = performance.getEntriesByName('first-contentful-paint')[0];
            var observer = new PerformanceObserver(function () {});
            observer.observe({ type: 'largest-contentful-paint', buffered: true });
            var lcp = observer.takeRecords().pop();
            observer.disconnect();
            return {
                LoadTime: nav.loadEventEnd - nav.startTime,
                DOMContentLoadedTime: nav.domContentLoadedEventEnd - nav.startTime,
                TimeToInteractive: nav.domInteractive - nav.startTime,
                HTTPRequestTime: nav.responseEnd - nav.requestStart,
                FirstContentfulPaint: fcp ? fcp.startTime : 0,
                LargestContentfulPaint: lcp ? lcp.startTime : 0,
                JavaScriptExecutionTime: nav.domContentLoadedEventEnd - nav.domInteractive,
                TotalRequests: entries.length,
                TotalTransferredKB: entries.reduce(function (sum, e) { return sum + e.transferSize; }, 0) / 1024,
                TotalResourcesKB: entries.reduce(function (sum, e) { return sum + e.decodedBodySize; }, 0) / 1024
            };";

        private const string AjaxPerformanceScript = @"
            return performance.getEntriesByType('resource')
                .filter(function (e) { return e.initiatorType === 'xmlhttprequest' || e.initiatorType === 'fetch'; })
                .map(function (e) {
                    return {
                        Url: e.name,
                        LoadTime: e.duration,
                        TotalTransferredKB: e.transferSize / 1024,
                        TotalResourcesKB: e.decodedBodySize / 1024,
                        WidgetName: new URL(e.name).searchParams.get('itemName') || ''
                    };
                });";

        /// <summary>
        /// Starts a fresh browser session. V9_HOST_RULES, when set, sends the portal's hosts
        /// elsewhere (the stand-in) and lets its self-signed certificate through.
        /// </summary>
        public void Init_Browser(){
            var options = new ChromeOptions { BinaryLocation = "/usr/bin/chromium" };
            options.AddArguments("--headless", "--no-sandbox", "--disable-gpu", "--no-first-run",
                "--disable-background-networking", "--disable-component-update", "--disable-sync");
            string hostRules = Environment.GetEnvironmentVariable("V9_HOST_RULES");
            if (!string.IsNullOrEmpty(hostRules))
            {
                options.AddArgument("--host-resolver-rules=" + hostRules);
                options.AcceptInsecureCertificates = true;
            }
            driver = new ChromeDriver(ChromeDriverService.CreateDefaultService("/usr/bin", "chromedriver"), options);
        }

        /// <summary>
        /// Points the session at the URL and hands back the same driver, so the signed-in
        /// session carries over.
        /// </summary>
        public IWebDriver getDriverAndSetUrl(string url){
            driver.Url = url;
            return driver;
        }

        /// <summary>
        /// Figures of the open page from the Performance API: times in milliseconds, sizes in KB.
        /// </summary>
        public Dictionary<string, object> GetPerformanceMetrics(){
            return new Dictionary<string, object>((IDictionary<string, object>)((IJavaScriptExecutor)driver).ExecuteScript(PerformanceScript));
        }

        /// <summary>
        /// One entry per XHR or fetch request of the open page.
        /// </summary>
        public List<Dictionary<string, object>> GetAjaxPerformanceMetrics(){
            var entries = (IEnumerable<object>)((IJavaScriptExecutor)driver).ExecuteScript(AjaxPerformanceScript);
            return entries.Select(e => new Dictionary<string, object>((IDictionary<string, object>)e)).ToList();
        }

        /// <summary>
        /// Ends the session and its chromedriver.
        /// </summary>
        public void Close(){
            driver?.Quit();
        }
    }
}
