using GALLANIX.MQ.Base;
using Microsoft.EntityFrameworkCore;

namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// EF Core context of the CommServ database. Query results are not tracked, since one
    /// instance lives for the whole process.
    /// </summary>
    public class CommServDBORMContext : DbContext
    {
        public DbSet<AppNotificationSubscription> AppNotificationSubscription { get; set; }
        public DbSet<Umqsdksessions> Umqsdksessions { get; set; }
        public DbSet<MdmInstalledApp> MdmInstalledApp { get; set; }
        public DbSet<MM_CONFIG> MM_CONFIG { get; set; }
        public DbSet<EdgeShare> EdgeShare { get; set; }
        public DbSet<EdgeDetectedNotification> EdgeDetectedNotification { get; set; }

        /// <summary>
        /// The connection string is read from the settings (ConnectionStrings:CommServDB).
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite(ProcessorSettings.Get("ConnectionStrings:CommServDB"))
                .UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking);
        }
    }
}
