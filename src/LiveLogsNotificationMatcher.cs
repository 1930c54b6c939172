/*
 * Passes live-log push messages only to the subscription that requested them. One lazily built
 * instance, reached through Matcher, is given the live-logs topic and subscription type by its
 * base constructor. ProcessMQMessage checks each NEW_COMET subscription with
 * DoesSubscriptionMatchPushMessage and sends the payload unchanged when it matches. A match needs
 * the message's subscription id to equal the subscription's and the payload to contain log lines.
 * Rewriting a payload with commcell context is not supported here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GALLANIX.MQ.Base;
using XmlManagedMsg;


namespace GALLANIX.MQ.Processor
{
    public class LiveLogsNotificationMatcher: PushNotificationMatcher
    {
        private static LiveLogsNotificationMatcher matcher = null;
        private static Object lockObj = new Object();
        private NotifierLogger logger;
        /// <summary>
        /// Unlike the job and event matchers, no target mobile apps or localization flag are set
        /// here.
        /// </summary>
        private LiveLogsNotificationMatcher() : base(ApiMsg.ProducerTopics.ACTIVITY_LIVELOGS, ApiMsg.SubscriptionType.LIVE_LOGS)
        {
            logger = new NotifierLogger();
        }
        /// <summary>
        /// Double-checked locking creates the single instance once; if construction throws, the
        /// error is logged, null is returned, and a later access retries.
        /// </summary>
        public static LiveLogsNotificationMatcher Matcher
        {
            get
            {
                if (matcher == null)
                {
                    lock (lockObj)
                    {
                        if (matcher == null)
                        {
                            try
                            {
                                matcher = new LiveLogsNotificationMatcher();
                            }
                            catch (Exception ex)
                            {
                                matcher = null;
                                new NotifierLogger().LogException("EventPushNotificationMatcher::Matcher",ex);
                            }
                        }
                    }
                }
                return matcher;
            }
        }
        protected override void ProcessMQMessage(ApiMsg.PushMessage message, List<NotifierSubscription> subscriptions)
        {
            if (subscriptions != null && subscriptions.Count() > 0)
            {
                foreach (NotifierSubscription sub in subscriptions)
                {
                    // Subscriptions for other console types never receive live logs.
                    if (sub.targetConsoleType == ApiMsg.NotificationTargetConsoleType.NEW_COMET) //Skipping DM2 users
                    {
                        string messageForPushNotification = message.messageStr;
                        if (DoesSubscriptionMatchPushMessage(message, sub, ref messageForPushNotification))
                        {
                            int qClientId = sub.qClientId;
                            logger.DebugLvl("ProcessMQMessageForLiveLogs", 5, "Preparing to send live logs update [{0}] to subscription:[{1}]",
                                               messageForPushNotification, sub.subscriptionId);
                            PrepareAndSendToConsumers(qClientId, messageForPushNotification, sub);
                        }
                    }
                }
            }
        }
        protected override void ProcessMobileMQMessage(ApiMsg.PushMessage message, List<NotifierSubscription> mobileSubscriptions)
        {
            return;
        }

        
        /// <summary>
        /// The message must carry this subscription's positive subscriptionId and decode to a
        /// response with at least one log line. The payload is never rewritten here.
        /// </summary>
        protected bool DoesSubscriptionMatchPushMessage(ApiMsg.PushMessage message, NotifierSubscription subscription, ref string messageForPushNotification)
        {
            string methodName = "DoesSubscriptionMatchPushMessageForLiveLogs";

            // Live logs are addressed, not broadcast: a message for subscription 12 reaches only
            // subscription 12, and one without a positive id reaches none.
            if (!message.issubscriptionIdSet || message.subscriptionId <= 0 || message.subscriptionId != subscription.subscriptionId)
            {
                return false;
            }

            try
            {
                AppMsg.ReadLogFileResponse logFileResponse = new AppMsg.ReadLogFileResponse();
                XMLDecoder.ReadXml(messageForPushNotification, logFileResponse);
                // A response with no logs set, or an empty log list, is not sent.
                if (logFileResponse == null || !logFileResponse.islogsSet || logFileResponse.logs.Count == 0)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // A payload that fails to decode is logged and treated as no match.
                logger.DebugLvl(methodName, 1, "Error in getting matching live logs for subscription:[{0}]", subscription.subscriptionId);
                logger.LogException(methodName, ex);
                return false;
            }
            return true;
        }

        protected override void ProcessCometContextPushMessage(ref string message, NotifierSubscription subscription)
        {
            // Any call to add commcell context to a live-log payload throws.
            throw new NotSupportedException();
        }

    }
}
