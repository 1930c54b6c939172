/*
 * Drives the running program's edge audit handling end to end. Each test inserts a share and
 * subscriptions, publishes edge messages on the audit topic, and checks the detected-notification
 * records stored for the local client. The second test also checks what the periodic summary sends
 * to the console topic and the mobile push queue. Timing matters because a summary pass runs on a
 * fixed two-minute cycle counted from ProgramFixture.StartedAt. The helpers therefore place
 * publishing between passes, or make one pass unable to reach the broker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ApiMsg;
using Apache.NMS;
using CVEdgeNotification;
using CVEdgeNotification.Model;
using GALLANIX.MQ.Client;
using GALLANIX.WebServer.Services;
using XmlManagedMsg;
using Xunit;

namespace GALLANIX.MQ.Processor.Tests
{
    /// <summary>
    /// Shares ProgramFixture, and xUnit runs the tests of one collection one after another, so
    /// these tests never publish while another test of the collection is publishing.
    /// </summary>
    [Collection("Program")]
    public class EdgeTests
    {
        /// <summary>
        /// The client id given to every share and used to read the detected summary, so Detected
        /// only sees records of shares created here.
        /// </summary>
        private const int LocalClientId = 2;

        /// <summary>
        /// Inserts a share under a fresh Db.NewId id and derives its guid and browse path from it;
        /// for example, id 1005 gives "guid1005" and "/share/1005". The returned id is also the
        /// entity id used in subscription filters.
        /// </summary>
        private static int AddShare(string name)
        {
            int shareId = Db.NewId();
            using (var db = new CommServDBORMContext())
            {
                db.EdgeShare.Add(new EdgeShare { ShareId = shareId, ClientId = LocalClientId, ShareName = name, ItemGuid = "guid" + shareId, BrowseUrl = "/share/" + shareId });
                db.SaveChanges();
            }
            return shareId;
        }

        private static void PublishActivity(SubscriptionSubType subOpType, object message)
        {
            // The edge payload travels XML-encoded in messageStr, while subOpType carries the kind
            // of edge message.
            Listener.Publish(ProducerTopics.CVMQTOPIC_EDGE_AUDIT, new PushMessage
            {
                opType = SubscriptionType.SUBTYPE_EDGE_AUDIT, subOpType = subOpType, targetConsole = NotificationTargetConsoleType.CONSOLE, messageStr = XMLEncoder.encode(message)
            });
        }

        private static List<DetectedNotificationsInfo> Detected(int shareId)
        {
            // Narrows the local client's summary to one share and flattens its lists, so Count is
            // the number of detected records for that share.
            return new CVNotificationDetectectedData(LocalClientId).GetNotificationSummary().Where(s => s.shareId == shareId).SelectMany(s => s.detectedNotificationList).ToList();
        }

        /// <summary>
        /// The summary pass runs every two minutes from the start and deletes what it sends: wait
        /// when one is near, or when the next is a fifth, which meets the matchers' five-minute
        /// address check.
        /// </summary>
        private static void AvoidSummaryPass()
        {
            double elapsed = (DateTime.UtcNow - ProgramFixture.StartedAt).TotalSeconds;
            double sinceStart = elapsed % 120;
            // Waits when within 10 s before or 5 s after a boundary, or when the next pass number
            // is a multiple of five. For example, elapsed 530 s is in window 4, the next pass is
            // the fifth, and sinceStart is 50, so it sleeps 75 s.
            if (sinceStart > 110 || sinceStart < 5 || ((int)(elapsed / 120) + 1) % 5 == 0)
            {
                // Sleeps to 5 s past the next boundary: sinceStart 115 gives 10 s and sinceStart 2
                // gives 3 s. The recursive call then re-checks the new window; for example, 605 s
                // is 5 s into window 5, and the next pass is the sixth.
                Thread.Sleep(TimeSpan.FromSeconds((125 - sinceStart) % 120));
                AvoidSummaryPass();
            }
        }

        /// <summary>
        /// The broker is out of reach for the next summary pass.
        /// </summary>
        private static void FailNextSummaryPass()
        {
            double sinceStart = (DateTime.UtcNow - ProgramFixture.StartedAt).TotalSeconds % 120;
            // Sleeps to 110 s into the current window, or not at all when already past it. The
            // unreachable address is then kept from 110 s to 130 s, so the boundary at 120 s falls
            // inside that span.
            Thread.Sleep(TimeSpan.FromSeconds(Math.Max(0, 110 - sinceStart)));
            Environment.SetEnvironmentVariable("ActiveMQAddress", "tcp://127.0.0.1:1");
            Thread.Sleep(TimeSpan.FromSeconds(20));
            // Restores the fixture's address so that later passes and tests reach the broker
            // again.
            Environment.SetEnvironmentVariable("ActiveMQAddress", ProgramFixture.Address);
        }

        [Fact]
        public void EdgeAndShareActivityRecordADetectedNotificationWithTheShareSubscribers()
        {
            int share = AddShare("Team");
            int originator = Db.NewId(), mobileUser = Db.NewId();
            Db.AddSubscription(originator, SubscriptionType.acShareNotifyMsg);
            // Only this subscription's filter names the new share; the originator's subscription
            // above has no filter.
            int watching = Db.AddSubscription(Db.NewId(), SubscriptionType.acShareNotifyMsg, "<ApiMsg_NotificationFilter><filterIds><entityIds val=\"" + share + "\" /></filterIds></ApiMsg_NotificationFilter>");
            // Filtered to entity 1, which never matches a share id handed out by Db.NewId.
            int elsewhere = Db.AddSubscription(Db.NewId(), SubscriptionType.acShareNotifyMsg, "<ApiMsg_NotificationFilter><filterIds><entityIds val=\"1\" /></filterIds></ApiMsg_NotificationFilter>");
            Db.AddMobileApp(mobileUser, DM2ClientType.IOS);
            // Keeps a summary pass from sending and deleting the detected records before they are
            // counted.
            AvoidSummaryPass();
            var log = new StringWriter();
            TextWriter console = Console.Out;
            // Captures console output so the log written while these messages are processed can be
            // checked afterwards.
            Console.SetOut(log);
            try
            {
                // The first two messages carry no activity and the last carries only an index
                // item, so only the create and the delete are expected to yield records.
                PublishActivity(SubscriptionSubType.EDGE_AUDIT, new EdgeAuditRequest());
                PublishActivity(SubscriptionSubType.CVFS_INDEXING, new EdgeAuditRequest { isIndexOperation = true, indexRequest = new EdgeIndexRequest() });
                PublishActivity(SubscriptionSubType.EDGE_ACTIVITY, new EdgeActivity { type = EdgeActivityType.CreateFile, shareId = share, userId = originator, fileName = "a.txt" });
                PublishActivity(SubscriptionSubType.EDGE_AUDIT, new EdgeAuditRequest { activityList = new List<EdgeActivity> { new EdgeActivity { type = EdgeActivityType.FileDelete, shareId = share, userId = originator, fileName = "b.txt" } } });
                PublishActivity(SubscriptionSubType.CVFS_INDEXING, new EdgeAuditRequest { isIndexOperation = true, indexRequest = new EdgeIndexRequest { indexItems = new List<EdgeIndexItem> { new EdgeIndexItem { guid = "g" } } } });

                Assert.True(Wait.Until(() => Detected(share).Count == 2, 5));
                // Gives processing half a second more after the second record, so any further
                // output still lands in the capture.
                Thread.Sleep(500);
            }
            finally
            {
                // Restored in finally so a failed wait does not leave console output redirected
                // for the other tests.
                Console.SetOut(console);
            }
            // None of the five messages, the empty ones included, may have produced output naming
            // the matcher's ProcessMQMessage.
            Assert.DoesNotContain("EdgeAuditQueueMatcher::ProcessMQMessage", log.ToString());
            List<DetectedNotificationsInfo> detected = Detected(share);
            Assert.Equal(new[] { EdgeActivityType.CreateFile, EdgeActivityType.FileDelete }, detected.Select(d => d.edgeActivityType).OrderBy(t => t));
            foreach (DetectedNotificationsInfo notification in detected)
            {
                Assert.Contains(notification.subscriptions, s => s.subscriptionId == watching);
                Assert.Contains(notification.subscriptions, s => s.userId == mobileUser && s.consoleType == DM2ClientType.IOS);
                // The originator's own unfiltered subscription is left out, as is the subscription
                // filtered to entity 1.
                Assert.DoesNotContain(notification.subscriptions, s => s.userId == originator || s.subscriptionId == elsewhere);
            }
        }

        [Fact]
        public void SummaryPassSendsOneNotificationPerSubscriberAndDeletesTheRecords()
        {
            int share = AddShare("Projects");
            int originator = Db.NewId(), mobileUser = Db.NewId();
            int watching = Db.AddSubscription(Db.NewId(), SubscriptionType.acShareNotifyMsg);
            Db.AddMobileApp(mobileUser, DM2ClientType.ANDROID);

            // Opened before publishing, because a topic consumer only gets messages sent after it
            // exists. The queue may hold older requests, which MobileRequests drops by user.
            using (var consoles = new Listener("REST_API_CLIENT.acShareNotifyMsg"))
            using (var mobiles = new Listener(MobilePushMsgCommunicator.MOBILE_PUSH_QUEUE, true))
            {
                AvoidSummaryPass();
                PublishActivity(SubscriptionSubType.EDGE_ACTIVITY, new EdgeActivity { type = EdgeActivityType.CreateFile, shareId = share, userId = originator, fileName = "a.txt" });
                PublishActivity(SubscriptionSubType.EDGE_ACTIVITY, new EdgeActivity { type = EdgeActivityType.CreateFile, shareId = share, userId = originator, fileName = "b.txt" });
                Assert.True(Wait.Until(() => Detected(share).Count == 2, 5));
                // The next pass cannot reach the broker, so the test expects the two records to be
                // sent by a later pass instead.
                FailNextSummaryPass();

                var received = new List<PushNotification>();
                // FailNextSummaryPass returns about 10 s into a window, so the next pass is about
                // 110 s away, inside this 140 s wait; each poll listens for one second.
                Assert.True(Wait.Until(() =>
                {
                    received.AddRange(consoles.Notifications(1).Where(n => n.subscription.subscriptionId == watching));
                    return received.Count > 0;
                }, 140));
                // Listens two more seconds so that a second notification for the subscription
                // would make Single fail.
                received.AddRange(consoles.Notifications(2).Where(n => n.subscription.subscriptionId == watching));

                var message = (ShareNotificationMsg)XMLDecoder.ReadXml(received.Single().message, new ShareNotificationMsg());
                Assert.Equal("2 files were added in Projects.", message.messageStr);
                Assert.Equal(share, message.shareData.shareId);
                Assert.Equal(new[] { "a.txt", "b.txt" }, message.shareData.activities.Select(a => a.fileName).OrderBy(f => f));
                SendMessageToMobileAppReq request = MatcherJobTests.MobileRequests(mobiles, mobileUser).Single(r => r.msgStr == message.messageStr);
                Assert.Equal(DM2ClientType.ANDROID, request.appType);
                Assert.Equal("Files created", request.title);
                // Records that the summary sent are gone from the detected data.
                Assert.Empty(Detected(share));
            }
        }
    }
}
