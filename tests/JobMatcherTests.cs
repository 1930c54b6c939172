using System.Collections.Generic;
using System.Linq;
using ApiMsg;
using JobManagerMsg;
using XmlManagedMsg;
using Xunit;

namespace GALLANIX.MQ.Processor.Tests
{
    [Collection("Program")]
    public class JobMatcherTests
    {
        private static Job NewJob(int opType, int clientId)
        {
            return new Job { jobSummary = new JobSummary { opType = opType, subclient = new JobSubclient { clientId = clientId } } };
        }

        [Fact]
        public void JobUpdateReachesEachMatchingSubscriberWithItsOwnJobList()
        {
            int user = Db.NewId();
            int all = Db.AddSubscription(user, SubscriptionType.JOBS);
            int filtered = Db.AddSubscription(user, SubscriptionType.JOBS,
                "<ApiMsg_NotificationFilter><filterIds><entityIds val=\"42\" /></filterIds><jobNotificationFilter><jobTypeList val=\"5\" /></jobNotificationFilter><client clientId=\"3\" /></ApiMsg_NotificationFilter>");
            int otherEntity = Db.AddSubscription(user, SubscriptionType.JOBS, "<ApiMsg_NotificationFilter><filterIds><entityIds val=\"7\" /></filterIds></ApiMsg_NotificationFilter>");
            int history = Db.AddSubscription(user, SubscriptionType.JOBS, "<ApiMsg_NotificationFilter subType=\"SUB_V5_NAV_JOB_HISTORY\" />");
            Db.WaitForCacheRefresh();
            var jobs = new JobListResponse { jobs = new List<Job> { NewJob(5, 3), NewJob(5, 4), NewJob(6, 3) } };

            using (var listener = new Listener("REST_API_CLIENT.JOBS"))
            {
                Listener.Publish(ProducerTopics.JOBS, new PushMessage { userId = user, entityId = 42, targetConsole = NotificationTargetConsoleType.WebConsole, messageStr = XMLEncoder.encode(jobs) });
                var received = listener.Collect();

                Assert.Equal(new[] { all, filtered }, received.Select(m => int.Parse((string)m.Properties["qClientId"])).OrderBy(id => id));
                var lists = received.ToDictionary(m => int.Parse((string)m.Properties["qClientId"]),
                    m => (JobListResponse)XMLDecoder.ReadXml(((PushNotification)XMLDecoder.ReadXml(m.Text, new PushNotification())).message, new JobListResponse()));
                Assert.Equal(3, lists[all].jobs.Count);
                Assert.Equal(3, lists[filtered].jobs.Single().jobSummary.subclient.clientId);

                Listener.Publish(ProducerTopics.JOBS, new PushMessage { userId = user, entityId = 42, subOpType = SubscriptionSubType.SUB_V5_NAV_JOB_HISTORY, targetConsole = NotificationTargetConsoleType.WebConsole, messageStr = XMLEncoder.encode(jobs) });
                Assert.Equal(history, listener.Notifications().Single().subscription.subscriptionId);
            }
        }
    }
}
