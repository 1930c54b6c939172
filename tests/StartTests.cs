/*
 * Checks that program start-up connected a subscriber for every push-notification matcher and
 * created the SQLite database file named by the CommServDB connection string.
 */
using System.IO;
using System.Linq;
using Apache.NMS.ActiveMQ;
using GALLANIX.MQ.Base;
using Microsoft.Data.Sqlite;
using Xunit;

namespace GALLANIX.MQ.Processor.Tests
{
    [Collection("Program")]
    public class StartTests
    {
        [Fact]
        public void ProgramStartsEveryMatcherOnItsQueueAndCreatesTheDatabase()
        {
            foreach (PushNotificationMatcher matcher in Matchers.All())
            {
                var connection = (Connection)Matchers.Subscriber(matcher).Connection;
                Assert.True(connection.IsStarted);
                Assert.True(connection.ITransport.IsConnected);
            }
            // Distinct guards against Matchers.All() returning the same matcher twice, so eight
            // separate matchers are required.
            Assert.Equal(8, Matchers.All().Distinct().Count());
            string file = new SqliteConnectionStringBuilder(ProcessorSettings.Get("ConnectionStrings:CommServDB")).DataSource;
            Assert.True(File.Exists(file));
        }
    }
}
