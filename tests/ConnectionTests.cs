/*
 * Tests how the push notification matchers handle their broker connections: pausing holds
 * messages, a dropped connection is rebuilt, and a changed broker address is picked up by the
 * connection check. Each test publishes to a notifier topic through Listener.Publish and reads
 * what the matcher forwards on a Listener queue. The tests rely on the matchers being process-wide
 * singletons, which is why they run one at a time. Two tests also change the ActiveMQAddress
 * environment variable and always restore it to ProgramFixture.Address in finally blocks, so later
 * tests still reach the broker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ApiMsg;
using Apache.NMS.ActiveMQ;
using GALLANIX.MQ.Client;
using GALLANIX.MQ.Processor.Models;
using XmlManagedMsg;
using Xunit;

namespace GALLANIX.MQ.Processor.Tests
{
    [Collection("Program")]
    public class ConnectionTests
    {
        [Fact]
        public void PausedBlrMatcherHoldsDeliveriesUntilResumed()
        {
            int user = Db.NewId();
            int subscription = Db.AddSubscription(user, SubscriptionType.BLR);
            Db.WaitForCacheRefresh();

            using (var listener = new Listener("REST_API_CLIENT.SUBTYPE_BLR"))
            {
                // While paused, the message must not be forwarded within Collect(2); resuming in
                // finally keeps a failed assert from leaving the shared BLR matcher paused for
                // other tests.
                PushNotificationMatcher.PauseOrResumeConnection((int)SubscriptionType.BLR, true);
                try
                {
                    Listener.Publish(ProducerTopics.BLR_NOTIFIER, new PushMessage { userId = user, targetConsole = NotificationTargetConsoleType.WebConsole, messageStr = "held" });
                    Assert.Empty(listener.Collect(2));
                }
                finally
                {
                    PushNotificationMatcher.PauseOrResumeConnection((int)SubscriptionType.BLR, false);
                }
                // After resuming, the held message arrives exactly once, for this user's one BLR
                // subscription.
                Assert.Equal(subscription, listener.Notifications().Single().subscription.subscriptionId);
            }
        }

        [Fact]
        public void DroppedAlertConnectionIsReinitialisedAndStillPushesToMobileApps()
        {
            int user = Db.NewId();
            Db.AddMobileApp(user, DM2ClientType.ANDROID);
            Db.WaitForCacheRefresh();
            PushNotificationMatcher matcher = AlertPushNotificationMatcher.Matcher;
            QueueSubscriber dropped = Matchers.Subscriber(matcher);
            // Closing the subscriber's connection directly stands for the broker dropping it.
            dropped.Connection.Close();

            // Reinitialising keeps the same matcher instance but must give it a new, connected
            // subscriber.
            Assert.Same(matcher, PushNotificationMatcher.InitializeMatcher((int)SubscriptionType.ALERT));
            QueueSubscriber renewed = Matchers.Subscriber(matcher);
            Assert.NotSame(dropped, renewed);
            Assert.True(((Connection)renewed.Connection).ITransport.IsConnected);

            using (var mobiles = new Listener(MobilePushMsgCommunicator.MOBILE_PUSH_QUEUE, true))
            {
                var feeds = new LiveFeedListResp { feedsList = new List<AlertLiveFeed> { new AlertLiveFeed { alertName = "After reconnect" } } };
                Listener.Publish(ProducerTopics.ALERT_NOTIFIER, new PushMessage { userId = user, targetConsole = NotificationTargetConsoleType.MOBILEAPP, messageStr = XMLEncoder.encode(feeds) });
                // The pushed title is the alertName of the first feed encoded in messageStr, so
                // this proves the rebuilt connection still carries alert messages through to the
                // mobile push queue.
                Assert.Equal("After reconnect", MatcherJobTests.MobileRequests(mobiles, user).Single().title);
            }
        }

        [Fact]
        public void ChangedBrokerAddressIsPickedUpByTheConnectionCheck()
        {
            int user = Db.NewId();
            int subscription = Db.AddSubscription(user, SubscriptionType.ACTIVE_DIRECTORY);
            Db.WaitForCacheRefresh();
            PushNotificationMatcher matcher = PushNotificationMatcher.InitializeMatcher(SubscriptionType.ACTIVE_DIRECTORY);
            QueueSubscriber before = Matchers.Subscriber(matcher);
            // RefreshConnString is private, so it is called by reflection with two null arguments.
            MethodInfo check = typeof(PushNotificationMatcher).GetMethod("RefreshConnString", BindingFlags.NonPublic | BindingFlags.Instance);

            check.Invoke(matcher, new object[] { null, null });
            // With the address unchanged, the check keeps the same subscriber.
            Assert.Same(before, Matchers.Subscriber(matcher));
            Environment.SetEnvironmentVariable("ActiveMQAddress", " ");
            try
            {
                check.Invoke(matcher, new object[] { null, null });
            }
            finally
            {
                Environment.SetEnvironmentVariable("ActiveMQAddress", ProgramFixture.Address);
            }
            // The test only requires that the subscriber is connected after the next check once
            // the address is restored; it asserts nothing about the blank address itself.
            check.Invoke(matcher, new object[] { null, null });
            before = Matchers.Subscriber(matcher);
            Assert.True(((Connection)before.Connection).ITransport.IsConnected);
            // This address differs from the one in use, so the check must close the old connection
            // and open a new subscriber, as asserted below.
            Environment.SetEnvironmentVariable("ActiveMQAddress", "tcp://localhost:61613");
            try
            {
                check.Invoke(matcher, new object[] { null, null });
            }
            finally
            {
                Environment.SetEnvironmentVariable("ActiveMQAddress", ProgramFixture.Address);
            }

            QueueSubscriber after = Matchers.Subscriber(matcher);
            Assert.NotSame(before, after);
            Assert.False(((Connection)before.Connection).ITransport.IsConnected);
            using (var listener = new Listener("REST_API_CLIENT.ACTIVE_DIRECTORY"))
            {
                // Delivery through the new subscriber proves the matcher moved its consumer to the
                // new connection.
                Listener.Publish(ProducerTopics.ACTIVEDIRECTORY_NOTIFIER, new PushMessage { userId = user, targetConsole = NotificationTargetConsoleType.CONSOLE, messageStr = "after move" });
                Assert.Equal(subscription, listener.Notifications().Single().subscription.subscriptionId);
            }
        }
    }
}
