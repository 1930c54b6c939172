/*
 * Runs as a hosted service that records the shared database contexts and starts every
 * push-notification matcher when the host starts. The contexts are kept in static properties that
 * only the first non-null value fills.
 */
using System;
using System.Threading.Tasks;
using GALLANIX.WebServer.Services;
using Microsoft.Extensions.Hosting;

namespace GALLANIX.MQ.Processor
{
   public class MQMatcherService : IHostedService
    {
        private static readonly Object mqBaseLock = new Object();

        protected static CommServDBORMContext DBContext { get; set; }
        protected static ICVTaskMgrUtilDBContext TMUtilDBContext { get; set; }
        
        /// <summary>
        /// Later instances cannot replace a context once it is set; the lock keeps concurrent
        /// constructors from racing on the checks.
        /// </summary>
        public MQMatcherService(CommServDBORMContext dbContext, ICVTaskMgrUtilDBContext tmDBContext)
        {
           lock (mqBaseLock)
            {
               if(DBContext == null)
                {
                    DBContext = dbContext;
                }

                if (TMUtilDBContext == null)
                {
                    TMUtilDBContext = tmDBContext;
                }
            }
        }


        public System.Threading.Tasks.Task StartAsync(System.Threading.CancellationToken cancellationToken)
        {
            // Matchers are initialized on a background task so StartAsync returns at once;
            // failures there are not seen by the host.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                PushNotificationMatcher.InitializeAllMatchers();
            }
            );

            
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public System.Threading.Tasks.Task StopAsync(System.Threading.CancellationToken cancellationToken)
        {
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}
