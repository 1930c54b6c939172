/*
 * Filters activity-event push messages for each subscriber before they are passed on. One lazily
 * built instance, reached through Matcher, is given the activity-events topic and the events
 * subscription type by its base constructor. ProcessMQMessage walks the subscriptions, keeps only
 * NEW_COMET ones, and asks DoesSubscriptionMatchPushMessage whether to send. That check may
 * replace the payload with one holding only the events for the subscriber's job id.
 * ProcessCometContextPushMessage separately rewrites an events payload so each event carries the
 * subscription's commcell id and, where blank, its name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GALLANIX.MQ.Base;
using XmlManagedMsg;

namespace GALLANIX.MQ.Processor
{
    public class EventPushNotificationMatcher: PushNotificationMatcher
    {
        private static EventPushNotificationMatcher matcher = null;
        private static Object lockObj = new Object();
        private NotifierLogger logger;
        /// <summary>
        /// The constructor is private, so Matcher is the only way to get an instance; it adds
        /// Android and iOS as target mobile apps and turns localization on.
        /// </summary>
        private EventPushNotificationMatcher() : base(ApiMsg.ProducerTopics.ACTIVITY_EVENTS, ApiMsg.SubscriptionType.EVENTS)
        {
            logger = new NotifierLogger();
            targetMobileAppsForMatcher.Add(ApiMsg.DM2ClientType.ANDROID);
            targetMobileAppsForMatcher.Add(ApiMsg.DM2ClientType.IOS);
            isLocalizationSupported = true;
        }
        /// <summary>
        /// Double-checked locking builds the single instance once. If the constructor throws, the
        /// error is logged and null is returned, and because the field stays null the next access
        /// tries again.
        /// </summary>
        public static EventPushNotificationMatcher Matcher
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
                                matcher = new EventPushNotificationMatcher();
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
        protected override void ProcessMQMessage(ApiMsg.PushMessage message,  List<NotifierSubscription> subscriptions)
        {
            if (subscriptions != null && subscriptions.Count() > 0)
            {
                foreach (NotifierSubscription sub in subscriptions)
                {
                    // Only NEW_COMET subscriptions are considered; every other console type is
                    // skipped without a send.
                    if (sub.targetConsoleType == ApiMsg.NotificationTargetConsoleType.NEW_COMET) //Skipping DM2 users
                    {
                        int qClientId = sub.qClientId;
                        // The payload is reset from the original message for each subscription,
                        // because a match may replace it with a copy filtered for that subscriber.
                        string messageForPushNotification = message.messageStr;
                        if (DoesSubscriptionMatchPushMessage(message, sub, ref messageForPushNotification))
                        {
                            logger.DebugLvl("ProcessMQMessageForEvents", 5, "Preparing to send event update [{0}] to subscription:[{1}]",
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

        protected bool DoesSubscriptionMatchPushMessage(ApiMsg.PushMessage message, NotifierSubscription subscription, ref string messageForPushNotification)
        {
            string methodName = "DoesSubscriptionMatchPushMessageForEvents";
            // A subscription with no event filter, or a job id of zero or less, matches and
            // receives the payload unchanged.
            if (subscription == null || subscription.filter == null || subscription.filter.eventNotificationFilter == null || subscription.filter.eventNotificationFilter.jobId <= 0) //no filters supplied
            {
                return true;
            }
            try
            {
                AppMsg.GetCommservEventsResp serverEvents = new AppMsg.GetCommservEventsResp();
                XMLDecoder.ReadXml(messageForPushNotification, serverEvents);
                if (serverEvents == null || serverEvents.commservEvents == null)
                {
                    return false;
                }
                AppMsg.GetCommservEventsResp filteredEvents = new AppMsg.GetCommservEventsResp();
                filteredEvents.commservEvents = new List<AppMsg.CommservEvent>();
                // Keeps only events whose job id equals the filter's; with filter job 55 and
                // events for jobs 55, 60 and 55, two events are kept.
                foreach (AppMsg.CommservEvent eventObj in serverEvents.commservEvents)
                {
                    if (eventObj.jobId == subscription.filter.eventNotificationFilter.jobId) //if event with this filter.
                    {
                        filteredEvents.commservEvents.Add(eventObj);
                    }
                }
                if (filteredEvents.commservEvents.Count() > 0)
                {
                    // The payload sent to this subscriber becomes the re-encoded list of matching
                    // events only.
                    messageForPushNotification = XMLEncoder.encode(filteredEvents);
                }
                else //if no event matches.
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // A payload that fails to decode or encode counts as no match, so nothing is sent
                // for this subscription.
                logger.DebugLvl(methodName, 1, "Error in getting matching events for subscription:[{0}]", subscription.subscriptionId);
                logger.LogException(methodName, ex);
                return false;
            }
            return true;
        }

        protected override void ProcessCometContextPushMessage(ref string message, NotifierSubscription subscription)
        {
            var commcellEntity = this.GetCommcellEntityForComet(subscription);

            AppMsg.GetCommservEventsResp commservEventsResp = new AppMsg.GetCommservEventsResp();
            commservEventsResp = (AppMsg.GetCommservEventsResp)XMLDecoder.ReadXml(message, commservEventsResp);


            // Null entries are dropped first because the ForEach below dereferences every event.
            commservEventsResp?.commservEvents?.RemoveAll(x => x == null);

            commservEventsResp?.commservEvents?.ForEach(y =>
                {
                    // Events without a client entity get one seeded with the commcell name.
                    y.clientEntity = y.clientEntity ?? new CvEntitiesMsg.ClientEntity { commCellName = commcellEntity.commCellName};
                    // The commcell id is always overwritten, while an existing non-blank commcell
                    // name is kept.
                    y.clientEntity.commCellId = commcellEntity.commCellId;

                    y.clientEntity.commCellName = string.IsNullOrWhiteSpace(y.clientEntity.commCellName) ? commcellEntity.commCellName : y.clientEntity.commCellName;

                }
            );

            // The caller's message is replaced by the rewritten, re-encoded response.
            message = XMLEncoder.encode(commservEventsResp);
        }


    }
}
