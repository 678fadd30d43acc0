using System;
namespace Selenium.Databases.PageTest{
    /// <summary>
    /// One figure of a page check, posted to the service-health endpoint by Utility.CallApi.
    /// </summary>
    public class ServiceHealthCheckLog{
        public Guid Id { get; set; }
        public DateTime CreatedUtcDateTime { get; set; }
        public string HealthCheckType { get; set; }
        public string CurrentValue { get; set; }
        public string TotalValue { get; set; }
    }
}
