/*
 * Builds a Generic Host that holds one CommServ database context as a singleton, the
 * global-parameter reader and MQMatcherService as a hosted service, then runs it until it stops.
 * The Edge Drive summary thread is started before the host runs and stopped in a finally block, so
 * it also stops when the host fails.
 */
using System.Threading;
using System.Threading.Tasks;
using GALLANIX.WebServer.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace GALLANIX.MQ.Processor
{
    /// <summary>
    /// Starts the matcher service in a Generic Host, and the Edge Drive summary thread beside it.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            RunAsync(args).GetAwaiter().GetResult();
        }

        public static async Task RunAsync(string[] args, CancellationToken cancellationToken = default)
        {
            using (IHost host = CreateHost(args))
            {
                EdgeDriveNotificationSummary.InitializeNotificationProcessingThread();
                try
                {
                    await host.RunAsync(cancellationToken);
                }
                finally
                {
                    EdgeDriveNotificationSummary.StopNotificationProcessing();
                }
            }
        }

        public static IHost CreateHost(string[] args)
        {
            HostApplicationBuilder builder = Host.CreateApplicationBuilder(args);
            builder.Services.AddSingleton<CommServDBORMContext>();
            builder.Services.AddSingleton<ICVTaskMgrUtilDBContext, CVTaskMgrUtilDBContext>();
            builder.Services.AddHostedService<MQMatcherService>();
            IHost host = builder.Build();
            // EnsureCreated builds the SQLite tables from the entity classes only when the
            // database does not exist yet; an existing database is left as it is, even if its
            // tables differ.
            host.Services.GetRequiredService<CommServDBORMContext>().Database.EnsureCreated();
            return host;
        }
    }
}
