/*
 * Hosts the program under test and the helpers the tests share. ProgramFixture points the program
 * at a database file in a new temp directory and at the test broker, starts Program.RunAsync once
 * for the collection, and waits until the matchers, read by reflection through Matchers, exist.
 * The configuration travels in environment variables, set before the first database context is
 * made and before the program starts. Listener sends push messages to the broker's virtual topics
 * and gathers what reaches a topic or queue. Db inserts session, subscription and mobile app rows
 * with ids from one counter, and Wait polls a condition.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Apache.NMS;
using Apache.NMS.ActiveMQ;
using ApiMsg;
using GALLANIX.MQ.Client;
using GALLANIX.MQ.Processor;
using GALLANIX.WebServer.Services;
using XmlManagedMsg;
using Xunit;

namespace GALLANIX.MQ.Processor.Tests
{
    /// <summary>
    /// Runs the program once for all tests of the collection: a temp database, the broker of
    /// scripts/start-broker.sh, and a subscription cache that refreshes after one second.
    /// </summary>
    public class ProgramFixture : IDisposable
    {
        /// <summary>
        /// The broker address used by every test connection, by publishing, and by the IDP filter
        /// in MatcherJobTests.
        /// </summary>
        public const string Address = "tcp://127.0.0.1:61613";
        /// <summary>
        /// Set just before the program starts; EdgeTests counts its two-minute summary windows from
        /// this moment.
        /// </summary>
        public static DateTime StartedAt;
        private readonly CancellationTokenSource stop = new CancellationTokenSource();
        private readonly Task run;

        public ProgramFixture()
        {
            // A new directory per run, so each run starts from an empty database.
            string dir = Path.Combine(Path.GetTempPath(), "mq-processor-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // A double underscore in an environment variable is the .NET configuration section
            // separator, so this sets ConnectionStrings:CommServDB.
            Environment.SetEnvironmentVariable("ConnectionStrings__CommServDB", "Data Source=" + Path.Combine(dir, "commserv.db"));
            Environment.SetEnvironmentVariable("ActiveMQAddress", Address);
            using (var db = new CommServDBORMContext())
            {
                db.Database.EnsureCreated();
                // Sets a refresh value of 1, which the 1.5 s sleep in Db.WaitForCacheRefresh is
                // sized to pass.
                db.MM_CONFIG.Add(new MM_CONFIG { Name = "MQSubscriptionCacheRefreshFreq", Value = "1" });
                db.SaveChanges();
            }
            StartedAt = DateTime.UtcNow;
            run = Program.RunAsync(new string[0], stop.Token);
            // Blocks up to 30 s until every matcher field is set, so tests start publishing only
            // once the matchers exist.
            Wait.Until(() => Matchers.All().All(m => m != null), 30);
        }

        public void Dispose()
        {
            // Cancels the program's token, then waits at most 10 s for its task to end.
            stop.Cancel();
            run.Wait(10000);
        }
    }

    /// <summary>
    /// Binds ProgramFixture to the "Program" collection, so it is built once for every class marked
    /// with that collection.
    /// </summary>
    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }

    public static class Wait
    {
        /// <summary>
        /// Checks first and then every 100 ms. It returns true as soon as the condition holds and
        /// false once the deadline has passed with it still false, so the condition runs at least
        /// once even for 0 s.
        /// </summary>
        public static bool Until(Func<bool> condition, double seconds)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                Thread.Sleep(100);
            }
            return true;
        }
    }

    /// <summary>
    /// The matchers InitializeAllMatchers creates, read without creating them.
    /// </summary>
    public static class Matchers
    {
        public static object Field(object target, string name, Type type = null)
        {
            type = type ?? target.GetType();
            // Searches non-public static and instance fields declared on the given type. A private
            // field of a base class is found only by passing that base type, as Subscriber does.
            // An unknown name makes GetField return null, and the GetValue call then throws.
            return type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).GetValue(target);
        }

        /// <summary>
        /// Evaluated lazily, in this order: seven static matcher fields, then the active directory
        /// matcher. Any matcher not yet created comes back as null, and the fixture's All check
        /// stops at the first null.
        /// </summary>
        public static IEnumerable<PushNotificationMatcher> All()
        {
            yield return (PushNotificationMatcher)Field(null, "matcher", typeof(JobPushNotificationMatcher));
            yield return (PushNotificationMatcher)Field(null, "matcher", typeof(AlertPushNotificationMatcher));
            yield return (PushNotificationMatcher)Field(null, "matcher", typeof(EventPushNotificationMatcher));
            yield return (PushNotificationMatcher)Field(null, "matcher", typeof(BLRPushNotificationMatcher));
            yield return (PushNotificationMatcher)Field(null, "matcher", typeof(LiveLogsNotificationMatcher));
            yield return (PushNotificationMatcher)Field(null, "matcher", typeof(ServiceCommCellPushNotificationMatcher));
            yield return (PushNotificationMatcher)Field(null, "_matcher", typeof(EdgeAuditQueueMatcher));
            var factory = (GenericPushNotificationMatcherFactory)Field(null, "factory", typeof(GenericPushNotificationMatcherFactory));
            yield return factory == null ? null : ActiveDirectory(factory);
        }

        private static PushNotificationMatcher ActiveDirectory(GenericPushNotificationMatcherFactory factory)
        {
            // The factory keeps its generic matchers in a dictionary keyed by producer topic.
            var hash = (System.Collections.IDictionary)Field(factory, "genericMatcherHash");
            return hash.Contains(ProducerTopics.ACTIVEDIRECTORY_NOTIFIER) ? (PushNotificationMatcher)hash[ProducerTopics.ACTIVEDIRECTORY_NOTIFIER] : null;
        }

        public static QueueSubscriber Subscriber(PushNotificationMatcher matcher)
        {
            return (QueueSubscriber)Field(matcher, "subscriber", typeof(PushNotificationMatcher));
        }
    }

    /// <summary>
    /// Publishes push messages on a virtual topic and collects what reaches a destination.
    /// </summary>
    public class Listener : IDisposable
    {
        private readonly IConnection connection;
        private readonly BlockingCollection<ITextMessage> received = new BlockingCollection<ITextMessage>();

        public Listener(string destination, bool isQueue = false)
        {
            // Each Listener opens its own connection to the test broker.
            connection = new ConnectionFactory(ProgramFixture.Address).CreateConnection();
            ISession session = connection.CreateSession();
            // A topic consumer only gets messages published after it exists, while a queue
            // consumer may also get messages left on the queue earlier.
            IMessageConsumer consumer = session.CreateConsumer(isQueue ? session.GetQueue(destination) : session.GetTopic(destination));
            consumer.Listener += m => received.Add((ITextMessage)m);
            // Started after the handler is attached, so delivery begins with the handler already
            // in place.
            connection.Start();
        }

        public static void Publish(ProducerTopics topic, PushMessage message)
        {
            // Sends to the ActiveMQ virtual topic named after the enum value; for example, JOBS
            // becomes "VirtualTopic.JOBS".
            PushMessageCommunicator.SendPushMessage(ProgramFixture.Address, "VirtualTopic." + topic, XMLEncoder.encode(message), false, 0, false);
        }

        /// <summary>
        /// The messages received within the given seconds.
        /// </summary>
        public List<ITextMessage> Collect(double seconds = 3)
        {
            var list = new List<ITextMessage>();
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            ITextMessage message;
            // The timeout is recomputed on each pass, so the whole call lasts about the given
            // seconds. It is clamped to 0 because a remaining time of -1 ms would mean waiting
            // forever.
            while (received.TryTake(out message, Math.Max(0, (int)(end - DateTime.UtcNow).TotalMilliseconds)))
            {
                list.Add(message);
            }
            return list;
        }

        /// <summary>
        /// The notifications received within the given seconds, by the subscription they went to.
        /// </summary>
        public List<PushNotification> Notifications(double seconds = 3)
        {
            return Collect(seconds).Select(m => (PushNotification)XMLDecoder.ReadXml(m.Text, new PushNotification())).ToList();
        }

        public void Dispose()
        {
            connection.Close();
        }
    }

    /// <summary>
    /// Rows of the CommServ database; each test uses its own user ids.
    /// </summary>
    public static class Db
    {
        /// <summary>
        /// Ids start at 1001 and serve users, shares and subscriptions alike, so no id is handed
        /// out twice in a run.
        /// </summary>
        private static int nextId = 1000;

        public static int NewId()
        {
            // Interlocked keeps ids unique even when called from several threads.
            return Interlocked.Increment(ref nextId);
        }

        /// <summary>
        /// A web console subscription of the user; returns its subscription id, also its qClientId.
        /// </summary>
        public static int AddSubscription(int userId, SubscriptionType type, string filter = null, DM2ClientType console = DM2ClientType.REST_API_CLIENT, int locale = 0)
        {
            int id = NewId();
            using (var db = new CommServDBORMContext())
            {
                var session = new Umqsdksessions { UserId = userId, UserName = "user" + userId, ConsoleType = (int)console };
                db.Umqsdksessions.Add(session);
                // The session is saved first so that its database-assigned Id is set before the
                // subscription refers to it.
                db.SaveChanges();
                // The subscription id is also stored as QclientId, which the tests read back from
                // the qClientId message property.
                db.AppNotificationSubscription.Add(new AppNotificationSubscription
                {
                    SubscriptionId = id, SessionId = session.Id, Type = (int)type, Filter = filter, QclientId = id, SubscriberId = "subscriber" + id, LocaleId = locale
                });
                db.SaveChanges();
            }
            return id;
        }

        public static void AddMobileApp(int userId, DM2ClientType appType)
        {
            using (var db = new CommServDBORMContext())
            {
                // Registers an installed app of the given type whose active user is the given one.
                db.MdmInstalledApp.Add(new MdmInstalledApp { ActiveUserId = userId, AppType = (int)appType });
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Lets the matchers' subscription caches pass their one-second refresh interval.
        /// </summary>
        public static void WaitForCacheRefresh()
        {
            Thread.Sleep(1500);
        }
    }
}
