/*
 * Routes BLR queue messages to CV console subscriptions through a lazily created single instance.
 * Each console subscription is checked by DoesSubscriptionMatchPushMessage, which filters on the
 * job id carried in the message's entityId. It also checks that message and subscription agree on
 * whether they concern recovery end. Matching subscriptions get the message string unchanged. The
 * mobile path does nothing and the Comet context path throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ApiMsg;
using GALLANIX.MQ.Base;
using GALLANIX.MQ.Processor.Models;

namespace GALLANIX.MQ.Processor
{
    /// <summary>
    /// Sample implementation of the Object that decides which incoming queue message
    /// (NMS) should be pushed to which Comet Context
    /// </summary>
    public class BLRPushNotificationMatcher : PushNotificationMatcher
    {
        private NotifierLogger logger;

        private static BLRPushNotificationMatcher matcher = null;
        private static object lockObj = new object();

        private BLRPushNotificationMatcher() : 
			base(ProducerTopics.CVMQTOPIC_BLR, SubscriptionType.SUBTYPE_BLR)
        {
            this.logger = new NotifierLogger();
        }

        /// <summary>
        /// The instance is built on first access under lockObj, with a second null check inside the
        /// lock. A failing constructor is logged and leaves the field null, so callers get null and
        /// a later read retries.
        /// </summary>
        public static BLRPushNotificationMatcher Matcher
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
                                matcher = new BLRPushNotificationMatcher();
                            }
                            catch (Exception e1)
                            {
                                matcher = null;
                                NotifierLogger logger = new NotifierLogger();
                                logger.LogException("BLRPushNotificationMatcher::Matcher", e1);
                            }
                        }
                    }
                }

                return matcher;
            }
        }

        protected override void ProcessMQMessage(PushMessage message, List<NotifierSubscription> subscriptions)
        {
            if ((subscriptions != null) && (subscriptions.Count() > 0))
            {
                string msg = message.messageStr;
                foreach (NotifierSubscription record in subscriptions)
                {
                    // right now only support web notification end points
                    if (record.targetConsoleType == NotificationTargetConsoleType.NOTIFY_TARGET_CV_CONSOLE)
                    {
                        // Each subscription starts from a fresh copy of the original string,
                        // because the match check takes it by ref and could otherwise carry a
                        // change over to the next subscription.
                        string messageForPushNotification = msg;
						if (this.DoesSubscriptionMatchPushMessage(message, record, ref messageForPushNotification))
						{
							int qClientId = record.qClientId;
                            logger.DebugLvl("ProcessBLRMessage", 5, "Preparing to send update to subscription:[{0}]", record.subscriptionId);
                            this.PrepareAndSendToConsumers(qClientId, messageForPushNotification, record);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// BLR updates are never sent to mobile apps.
        /// </summary>
        protected override void ProcessMobileMQMessage(PushMessage message, List<NotifierSubscription> mobileSubscriptions)
        {
            //do nothing in case of blr push notification matcher.
        } 

        /// <summary>
        /// Returns true when the subscription should receive the message, and leaves
        /// messageForPushNotification as it was. For example, take a filter with ids {101, 102} and
        /// subType RECOVERY_END. A RECOVERY_END message for entity 101 matches, one for entity 103
        /// fails the id check, and a message of another subtype for entity 101 fails the subtype
        /// check.
        /// </summary>
        protected bool DoesSubscriptionMatchPushMessage(PushMessage message, NotifierSubscription subscription, ref string messageForPushNotification)
        {
            // if there's no filter, only the JobID needs to match for the message to go through
            int jobId = message.entityId;

            // An absent or empty id list accepts every job; only a non-empty list can reject one.
            if (subscription.filter != null && subscription.filter.filterIds != null &&
                subscription.filter.filterIds.entityIds != null && subscription.filter.filterIds.entityIds.Count > 0 &&  
                ! subscription.filter.filterIds.entityIds.Contains(jobId))
            {
                return false;
            }

            //restoretoDisk subscription
            if (message.subOpType == SubscriptionSubType.EVENTING_STATE_CHANGED_RECOVERY_END)
            {
                if (subscription.filter == null || subscription.filter.subType != SubscriptionSubType.EVENTING_STATE_CHANGED_RECOVERY_END)
                {
                    return false;
                }
            }

            if (message.subOpType != SubscriptionSubType.EVENTING_STATE_CHANGED_RECOVERY_END)
            {
                if (subscription.filter != null && subscription.filter.subType == SubscriptionSubType.EVENTING_STATE_CHANGED_RECOVERY_END)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// This function is used only for Comet subscriptions and never gets called
		/// for BLR messages
		/// </summary>
		/// <param name="message"></param>
		/// <param name="subscription"></param>
		/// <returns></returns>
		protected override void ProcessCometContextPushMessage(ref string message, NotifierSubscription subscription)
        {
			// Comet contexts are not served by this matcher, so any call ends in
			// NotSupportedException.
			throw new NotSupportedException();           
        }
	}
}
