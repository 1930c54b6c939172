/*
 * Checks how the running program routes push messages of several kinds to subscriptions: jobs,
 * alerts, events, BLR, live logs, active directory, service commcell and IDP-forwarded jobs. Each
 * test writes subscriptions with filters through Db and, in most tests, waits for the subscription
 * cache to refresh. It then publishes one or more PushMessages through Listener.Publish and
 * asserts which subscriptions got a notification and what payload each got. A subscription id
 * doubles as its qClientId, so that message property identifies the receiver. Fresh user ids from
 * Db keep one test's subscriptions out of another's results.
 */
using System.Collections.Generic;
using System.Linq;
using ApiMsg;
using AppMsg;
using CvEntitiesMsg;
using GALLANIX.MQ.Client;
using GALLANIX.MQ.Processor.Models;
using JobManagerMsg;
using XmlManagedMsg;
using Xunit;

namespace GALLANIX.MQ.Processor.Tests
{
    [Collection("Program")]
    public class MatcherJobTests
    {
        /// <summary>
        /// A job carrying only an operation type and the subclient's client id, the two fields the
        /// filtered job subscription below selects on.
        /// </summary>
        private static Job NewJob(int opType, int clientId)
        {
            return new Job { jobSummary = new JobSummary { opType = opType, subclient = new JobSubclient { clientId = clientId } } };
        }

        [Fact]
        public void JobUpdateReachesEachMatchingSubscriberWithItsOwnJobList()
        {
            int user = Db.NewId();
            int all = Db.AddSubscription(user, SubscriptionType.JOBS);
            // Matches entity 42, job type 5 and client 3; of the three jobs below, only NewJob(5,
            // 3) meets both job conditions.
            int filtered = Db.AddSubscription(user, SubscriptionType.JOBS,
                "<ApiMsg_NotificationFilter><filterIds><entityIds val=\"42\" /></filterIds><jobNotificationFilter><jobTypeList val=\"5\" /></jobNotificationFilter><client clientId=\"3\" /></ApiMsg_NotificationFilter>");
            // Entity 7 never matches the published entity 42, so this subscription receives
            // nothing.
            int otherEntity = Db.AddSubscription(user, SubscriptionType.JOBS, "<ApiMsg_NotificationFilter><filterIds><entityIds val=\"7\" /></filterIds></ApiMsg_NotificationFilter>");
            // Takes only messages with the job history sub type, which the first publish lacks.
            int history = Db.AddSubscription(user, SubscriptionType.JOBS, "<ApiMsg_NotificationFilter subType=\"SUB_V5_NAV_JOB_HISTORY\" />");
            // Lets the one-second subscription cache pick up the new rows before anything is
            // published.
            Db.WaitForCacheRefresh();
            var jobs = new JobListResponse { jobs = new List<Job> { NewJob(5, 3), NewJob(5, 4), NewJob(6, 3) } };

            using (var listener = new Listener("REST_API_CLIENT.JOBS"))
            {
                Listener.Publish(ProducerTopics.JOBS, new PushMessage { userId = user, entityId = 42, targetConsole = NotificationTargetConsoleType.WebConsole, messageStr = XMLEncoder.encode(jobs) });
                // Raw messages are kept here so the qClientId property, equal to the subscription
                // id, can be read.
                var received = listener.Collect();

                // Exactly the unfiltered and the filtered subscription receive; the history and
                // entity 7 subscriptions do not.
                Assert.Equal(new[] { all, filtered }, received.Select(m => int.Parse((string)m.Properties["qClientId"])).OrderBy(id => id));
                var lists = received.ToDictionary(m => int.Parse((string)m.Properties["qClientId"]),
                    m => (JobListResponse)XMLDecoder.ReadXml(((PushNotification)XMLDecoder.ReadXml(m.Text, new PushNotification())).message, new JobListResponse()));
                // The unfiltered subscription gets all three jobs; the filtered one gets only the
                // type 5 job on client 3, because (5, 4) fails the client and (6, 3) fails the
                // type.
                Assert.Equal(3, lists[all].jobs.Count);
                Assert.Equal(3, lists[filtered].jobs.Single().jobSummary.subclient.clientId);

                Listener.Publish(ProducerTopics.JOBS, new PushMessage { userId = user, entityId = 42, subOpType = SubscriptionSubType.SUB_V5_NAV_JOB_HISTORY, targetConsole = NotificationTargetConsoleType.WebConsole, messageStr = XMLEncoder.encode(jobs) });
                // With the history sub type set, only the history subscription receives, and the
                // unfiltered one is not reached.
                Assert.Equal(history, listener.Notifications().Single().subscription.subscriptionId);
            }
        }
            [Fact]
        public void AlertReachesConsoleSubscribersAndEachLiveFeedTheMobileAppsOfTheMatcher()
        {
            int user = Db.NewId();
            int console = Db.AddSubscription(user, SubscriptionType.SUBTYPE_ALERT);
            Db.AddMobileApp(user, DM2ClientType.IOS);
            // The MAC console app is registered as well, but the asserts below expect mobile
            // requests only for the iOS app.
            Db.AddMobileApp(user, DM2ClientType.ccClientDM2ConsoleMAC);
            Db.WaitForCacheRefresh();
            var feeds = new LiveFeedListResp
            {
                totalNoOfAlerts = 2,
                feedsList = new List<AlertLiveFeed>
                {
                    new AlertLiveFeed { liveFeedId = 1, alertName = "Disk full", alertcriteria = "Disk below 5%" },
                    new AlertLiveFeed { liveFeedId = 2, alertName = "Job failed", alertcriteria = "Job 12 failed" }
                }
            };
            string messageStr = XMLEncoder.encode(feeds);

            using (var consoles = new Listener("REST_API_CLIENT.SUBTYPE_ALERT"))
            using (var mobiles = new Listener(MobilePushMsgCommunicator.MOBILE_PUSH_QUEUE, true))
            {
                // Target ALL is expected to reach both the console subscription and the user's
                // mobile apps.
                Listener.Publish(ProducerTopics.CVMQTOPIC_ALERT, new PushMessage { userId = user, targetConsole = NotificationTargetConsoleType.ALL, updateType = UpdateType.UPDATE_ALERT, messageStr = messageStr });

                // The console subscription gets the alert payload exactly once and unchanged.
                PushNotification notification = consoles.Notifications().Single();
                Assert.Equal(console, notification.subscription.subscriptionId);
                Assert.Equal(messageStr, notification.message);
                var requests = MobileRequests(mobiles, user);
                // One mobile request per live feed, each titled with its alert name.
                Assert.Equal(new[] { "Disk full", "Job failed" }, requests.Select(r => r.title).OrderBy(t => t));
                Assert.All(requests, r => Assert.Equal(DM2ClientType.IOS, r.appType));
                // Each request's xmlStr holds a payload with just the feed of that request.
                var payload = (MobileAppNotificationDataPayload)XMLDecoder.ReadXml(requests[0].xmlStr, new MobileAppNotificationDataPayload());
                Assert.Equal(requests[0].title, payload.liveFeedDataPayload.feedsList.Single().alertName);
            }
        }

        /// <summary>
        /// The mobile push requests for the user that reach the mobile push queue.
        /// </summary>
        internal static List<SendMessageToMobileAppReq> MobileRequests(Listener mobiles, int user, double seconds = 3)
        {
            // The queue is shared by all tests, so requests naming other users are dropped. Single
            // throws for any request that does not name exactly one user.
            return mobiles.Collect(seconds).Select(m => (SendMessageToMobileAppReq)XMLDecoder.ReadXml(m.Text, new SendMessageToMobileAppReq()))
                .Where(r => r.users.Single().userId == user).ToList();
        }

        [Fact]
        public void EventUpdateIsNarrowedToTheJobOfEachSubscription()
        {
            int user = Db.NewId();
            int all = Db.AddSubscription(user, SubscriptionType.EVENTS);
            // Selects events by job id; the unnamed job 44 subscription matches neither of the two
            // events.
            int job42 = Db.AddSubscription(user, SubscriptionType.EVENTS, "<ApiMsg_NotificationFilter><eventNotificationFilter jobId=\"42\" /></ApiMsg_NotificationFilter>");
            Db.AddSubscription(user, SubscriptionType.EVENTS, "<ApiMsg_NotificationFilter><eventNotificationFilter jobId=\"44\" /></ApiMsg_NotificationFilter>");
            Db.WaitForCacheRefresh();
            var events = new GetCommservEventsResp { commservEvents = new List<CommservEvent> { new CommservEvent { jobId = 42 }, new CommservEvent { jobId = 43 } } };

            using (var listener = new Listener("REST_API_CLIENT.EVENTS"))
            {
                Listener.Publish(ProducerTopics.ACTIVITY_EVENTS, new PushMessage { userId = user, targetConsole = NotificationTargetConsoleType.WebConsole, messageStr = XMLEncoder.encode(events) });

                // ToDictionary would throw on a repeated key, so each subscription must receive at
                // most one notification.
                var received = listener.Notifications().ToDictionary(n => n.subscription.subscriptionId,
                    n => ((GetCommservEventsResp)XMLDecoder.ReadXml(n.message, new GetCommservEventsResp())).commservEvents.Select(e => e.jobId));
                Assert.Equal(new[] { all, job42 }, received.Keys.OrderBy(id => id));
                // The unfiltered subscription keeps both events in order, while the job 42
                // subscription gets the list cut down to job 42.
                Assert.Equal(new[] { 42, 43 }, received[all]);
                Assert.Equal(new[] { 42 }, received[job42]);
            }
        }

        [Fact]
        public void BlrUpdateMatchesEntityIdsAndTheRecoveryEndPairing()
        {
            int user = Db.NewId();
            int plain = Db.AddSubscription(user, SubscriptionType.SUBTYPE_BLR);
            int entity9 = Db.AddSubscription(user, SubscriptionType.SUBTYPE_BLR, "<ApiMsg_NotificationFilter><filterIds><entityIds val=\"9\" /></filterIds></ApiMsg_NotificationFilter>");
            int recoveryEnd = Db.AddSubscription(user, SubscriptionType.SUBTYPE_BLR, "<ApiMsg_NotificationFilter subType=\"EVENTING_STATE_CHANGED_RECOVERY_END\" />");
            Db.WaitForCacheRefresh();

            using (var listener = new Listener("REST_API_CLIENT.SUBTYPE_BLR"))
            {
                // Entity 9 should reach the plain and the entity 9 subscriptions but not the
                // recovery end one.
                Listener.Publish(ProducerTopics.CVMQTOPIC_BLR, new PushMessage { userId = user, entityId = 9, targetConsole = NotificationTargetConsoleType.WebConsole, messageStr = "pair 9" });
                Assert.Equal(new[] { plain, entity9 }, listener.Notifications().Select(n => n.subscription.subscriptionId).OrderBy(id => id));

                // With the recovery end sub type and entity 5, only the recovery end subscription
                // receives; neither the plain one nor the entity 9 one does.
                Listener.Publish(ProducerTopics.CVMQTOPIC_BLR, new PushMessage { userId = user, entityId = 5, subOpType = SubscriptionSubType.EVENTING_STATE_CHANGED_RECOVERY_END, targetConsole = NotificationTargetConsoleType.WebConsole, messageStr = "pair 5" });
                Assert.Equal(recoveryEnd, listener.Notifications().Single().subscription.subscriptionId);
            }
        }

        [Fact]
        public void LiveLogsReachOnlyTheAddressedSubscriptionAndOnlyWithLogLines()
        {
            int user = Db.NewId();
            int addressed = Db.AddSubscription(user, SubscriptionType.LIVE_LOGS);
            // A second subscription of the same user that no message addresses.
            Db.AddSubscription(user, SubscriptionType.LIVE_LOGS);
            Db.WaitForCacheRefresh();
            string logs = XMLEncoder.encode(new ReadLogFileResponse { logs = new List<string> { "line 1", "line 2" } });

            using (var listener = new Listener("REST_API_CLIENT.LIVE_LOGS"))
            {
                // Four publishes: no subscription id, an id that is no subscription, the addressed
                // one with an empty log list, and the addressed one with lines. Only the last may
                // produce a notification.
                Listener.Publish(ProducerTopics.ACTIVITY_LIVELOGS, new PushMessage { userId = user, targetConsole = NotificationTargetConsoleType.WebConsole, messageStr = logs });
                Listener.Publish(ProducerTopics.ACTIVITY_LIVELOGS, new PushMessage { userId = user, subscriptionId = Db.NewId(), targetConsole = NotificationTargetConsoleType.WebConsole, messageStr = logs });
                Listener.Publish(ProducerTopics.ACTIVITY_LIVELOGS, new PushMessage { userId = user, subscriptionId = addressed, targetConsole = NotificationTargetConsoleType.WebConsole, messageStr = XMLEncoder.encode(new ReadLogFileResponse()) });
                Listener.Publish(ProducerTopics.ACTIVITY_LIVELOGS, new PushMessage { userId = user, subscriptionId = addressed, targetConsole = NotificationTargetConsoleType.WebConsole, messageStr = logs });

                PushNotification notification = listener.Notifications().Single();
                Assert.Equal(addressed, notification.subscription.subscriptionId);
                Assert.Equal(logs, notification.message);
            }
        }

        [Fact]
        public void ActiveDirectoryUpdateIsForwardedByTheGenericMatcher()
        {
            int user = Db.NewId();
            int subscription = Db.AddSubscription(user, SubscriptionType.ACTIVE_DIRECTORY);
            Db.WaitForCacheRefresh();

            using (var listener = new Listener("REST_API_CLIENT.ACTIVE_DIRECTORY"))
            {
                // Handled by the generic matcher that the fixture finds under this topic; the text
                // is expected to pass through unchanged.
                Listener.Publish(ProducerTopics.ACTIVEDIRECTORY_NOTIFIER, new PushMessage { userId = user, targetConsole = NotificationTargetConsoleType.CONSOLE, messageStr = "directory changed" });

                PushNotification notification = listener.Notifications().Single();
                Assert.Equal(subscription, notification.subscription.subscriptionId);
                Assert.Equal("directory changed", notification.message);
            }
        }

        [Fact]
        public void ServiceCommcellUpdateReachesEveryWebConsoleTheProcedureNames()
        {
            // Two subscriptions of different users; unlike the other tests there is no cache wait
            // before publishing, yet both are expected to receive.
            int first = Db.AddSubscription(Db.NewId(), SubscriptionType.ServiceCommCell_Properties_List);
            int second = Db.AddSubscription(Db.NewId(), SubscriptionType.ServiceCommCell_Properties_List);
            var properties = new GetServiceCommcellPropertiesListResponse { serviceCommcells = new List<ServiceCommcellProperties> { new ServiceCommcellProperties { commcellName = "service", csGUID = "guid" } } };
            string messageStr = XMLEncoder.encode(properties);

            using (var listener = new Listener("REST_API_CLIENT.ServiceCommCell_Properties_List"))
            {
                // The message has no user id, and it is expected to reach every subscription of
                // this type.
                Listener.Publish(ProducerTopics.CommServServiceCommCell, new PushMessage { targetConsole = NotificationTargetConsoleType.WebConsole, messageStr = messageStr });

                var received = listener.Collect();
                Assert.Equal(new[] { first, second }, received.Select(m => int.Parse((string)m.Properties["qClientId"])).OrderBy(id => id));
                Assert.All(received, m => Assert.Equal(messageStr, ((PushNotification)XMLDecoder.ReadXml(m.Text, new PushNotification())).message));
            }
        }

        [Fact]
        public void CometServiceCommcellSubscriptionGetsItsPayloadStampedOnTheIdpBroker()
        {
            int user = Db.NewId(), other = Db.NewId();
            // An IDP subscription whose IDP-side id is 555, whose connection string is the test
            // broker, and which names service commcell 77.
            Db.AddSubscription(user, SubscriptionType.JOBS,
                "<ApiMsg_NotificationFilter><IDPInfo type=\"SERVICE_COMMCELL\" IDPSubscriptionId=\"555\" IDPMQConnectionString=\"" + ProgramFixture.Address + "\"><ServiceCommcell commCellId=\"77\" commCellName=\"service\" /></IDPInfo></ApiMsg_NotificationFilter>");
            // A DEFAULT IDP subscription of another user, expected to be delivered like a normal
            // one, carrying qClientId.
            int plain = Db.AddSubscription(other, SubscriptionType.JOBS, "<ApiMsg_NotificationFilter><IDPInfo type=\"DEFAULT\" IDPMQConnectionString=\"tcp://localhost:61613\" /></ApiMsg_NotificationFilter>");
            Db.WaitForCacheRefresh();
            // One real job and one empty job; the stamped notification below holds only one of
            // them.
            var jobs = new JobListResponse { jobs = new List<Job> { NewJob(5, 3), new Job() } };

            using (var listener = new Listener("REST_API_CLIENT.JOBS"))
            {
                Listener.Publish(ProducerTopics.JOBS, new PushMessage { userId = user, entityId = 1, targetConsole = NotificationTargetConsoleType.WebConsole, messageStr = XMLEncoder.encode(jobs) });

                Listener.Publish(ProducerTopics.JOBS, new PushMessage { userId = other, entityId = 1, targetConsole = NotificationTargetConsoleType.WebConsole, messageStr = XMLEncoder.encode(jobs) });

                var messages = listener.Collect();
                // The plain subscription's message carries qClientId; the IDP one carries none and
                // is picked out by that absence.
                Assert.Equal(plain, int.Parse((string)messages.Single(m => m.Properties.Keys.Contains("qClientId")).Properties["qClientId"]));
                var received = messages.Single(m => !m.Properties.Keys.Contains("qClientId"));
                var notification = (PushNotification)XMLDecoder.ReadXml(received.Text, new PushNotification());
                // Addressed by the IDP subscription id from the filter rather than the local
                // subscription id.
                Assert.Equal(555, notification.subscription.subscriptionId);
                JobSummary summary = ((JobListResponse)XMLDecoder.ReadXml(notification.message, new JobListResponse())).jobs.Single().jobSummary;
                // The remaining job is stamped with the service commcell id and name given in the
                // filter.
                Assert.Equal(77, summary.commcellId);
                Assert.Equal("service", summary.commcellName);
            }
        }
    }
}
