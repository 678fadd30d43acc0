/*
 * Copies the public properties of any object into a PageTestResult by way of a JSON round trip,
 * then stores it through PageTestLogRepository. The test classes call CreateLog with an anonymous
 * object whose property names match.
 */
using System;
using System.Text.Json;
using Selenium.Databases;
using Selenium.Databases.PageTest;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
namespace Selenium.Controller{
    public class PageTestResultLog{
        public PageTestResultLog(){}


        /// <summary>
        /// Newtonsoft matches properties by name, so extra ones in detail are dropped and absent
        /// ones keep their defaults. A null detail becomes a null pageTestResult, and the copy
        /// below throws.
        /// </summary>
        public void CreateLog(Object detail){
            var PageTestLogRepository = new PageTestLogRepository();

            var jsonString = JsonConvert.SerializeObject(detail);


            PageTestResult pageTestResult =  JsonConvert.DeserializeObject<PageTestResult>(jsonString);

            // DateTime is stamped here, so any DateTime the caller sent is discarded.
            var log = new PageTestResult
            {
                DateTime = DateTime.Now,
                Url = pageTestResult.Url,
                WebsiteName = pageTestResult.WebsiteName,
                MethodName = pageTestResult.MethodName,
                TestResult = pageTestResult.TestResult,
                Duration = pageTestResult.Duration,
                CompanyId = pageTestResult.CompanyId,
                LoadTime = pageTestResult.LoadTime,
                TotalTransferredKB =pageTestResult.TotalTransferredKB,
                TotalResourcesKB = pageTestResult.TotalResourcesKB,
                WidgetName = pageTestResult.WidgetName
            };

            PageTestLogRepository.Create(log);




        }
    }
}
