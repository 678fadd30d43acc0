// Stand-in for DotNetSeleniumExtras.WaitHelpers, which no registry here serves: only the member
// that the suite calls, written from its callers.
using System;
using OpenQA.Selenium;

namespace SeleniumExtras.WaitHelpers
{
    public static class ExpectedConditions
    {
        /// <summary>
        /// The element once it is displayed; null while it is missing or hidden, so that
        /// WebDriverWait keeps polling.
        /// </summary>
        public static Func<IWebDriver, IWebElement> ElementIsVisible(By locator)
        {
            return driver =>
            {
                try
                {
                    IWebElement element = driver.FindElement(locator);
                    return element.Displayed ? element : null;
                }
                catch (NoSuchElementException)
                {
                    return null;
                }
                catch (StaleElementReferenceException)
                {
                    return null;
                }
            };
        }
    }
}
