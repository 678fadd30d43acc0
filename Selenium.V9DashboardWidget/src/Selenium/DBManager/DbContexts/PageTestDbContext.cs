/*
 * Maps PageTestResult rows to one SQLite table through Entity Framework Core. Each new context
 * reads the environment again, so a caller can point it at another file before creating one.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Selenium.Databases.PageTest;
namespace Selenium.DBManager.DbContexts{
    /// <summary>
    /// The results database: SQLite, connection string from V9_RESULTS_DB.
    /// </summary>
    public class PageTestDbContext : DbContext{
        public DbSet<PageTestResult> PageTestResults { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder){
            // An unset variable falls back to PageTestResults.db. An empty one is passed on as it
            // is, because ?? replaces only null.
            optionsBuilder.UseSqlite(Environment.GetEnvironmentVariable("V9_RESULTS_DB") ?? "Data Source=PageTestResults.db");
        }
    }
}
