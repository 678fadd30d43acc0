using Selenium.Databases.PageTest;
using Selenium.DBManager.DbContexts;
namespace Selenium.Databases{
    /// <summary>
    /// Saves page test results; the database and its table are created on first use.
    /// </summary>
    public class PageTestLogRepository{
        public void Create(PageTestResult pageTestResult){
            using (var context = new PageTestDbContext())
            {
                context.Database.EnsureCreated();
                context.PageTestResults.Add(pageTestResult);
                context.SaveChanges();
            }
        }
    }
}
