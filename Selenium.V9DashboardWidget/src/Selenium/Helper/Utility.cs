using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Selenium.Databases.PageTest;
namespace Selenium.Helper{
    public class Utility{
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Posts one entry as JSON to the service-health endpoint in V9_HEALTHCHECK_URL. A refused
        /// connection or a non-success status faults the task.
        /// </summary>
        public static async Task CallApi(ServiceHealthCheckLog serviceHealthCheckLog){
            var response = await client.PostAsJsonAsync(Environment.GetEnvironmentVariable("V9_HEALTHCHECK_URL"), serviceHealthCheckLog);
            response.EnsureSuccessStatusCode();
        }
    }
}
