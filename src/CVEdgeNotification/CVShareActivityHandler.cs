using System.Collections.Generic;
using System.Linq;
using ApiMsg;
using AppMgrCppSharp;
using CVEdgeNotification.Model;
using GALLANIX.MQ.Base;
using GALLANIX.MQ.Processor;

namespace CVEdgeNotification
{
    /// <summary>
    /// Records a share activity of the local client for the next notification summary.
    /// </summary>
    public class CVShareActivityHandler
    {
        private readonly NotifierLogger logger = new NotifierLogger();
        // One manager per handler, so the activities of one request share its subscription cache.
        private readonly EdgeDriveSubscriptionManager subscriptionManager = new EdgeDriveSubscriptionManager();

        /// <summary>
        /// For a known share, records the activity with the share subscribers whose filter lists
        /// the share or lists none.
        /// </summary>
        public void ProcessShareActivity(EdgeActivity activity)
        {
            uint clientId = 0;
            CVClientCppSharp.GetLocalClientId(ref clientId);
            if (new CVShareSubscriptionCache((int)clientId).GetShareInfoForIds(new List<int>() { activity.shareId }).Count == 0)
            {
                logger.DebugLvl("CVShareActivityHandler::ProcessShareActivity", 3, "Share [{0}] is not known, activity ignored", activity.shareId);
                return;
            }
            PushMessage pushMessage = new PushMessage()
            {
                userId = activity.userId,
                targetConsole = NotificationTargetConsoleType.BOTH,
                opType = SubscriptionType.acShareNotifyMsg
            };
            List<NotificationSubscription> subscriptions = subscriptionManager
                .GetSubscriptions(pushMessage, SubscriptionType.acShareNotifyMsg, false)
                .Where(s => IsShareInFilter(s.filter, activity.shareId))
                .Select(s => new NotificationSubscription()
                {
                    qClientId = s.qClientId,
                    subscriberId = s.subscriberId,
                    subscriptionId = s.subscriptionId,
                    userId = s.userId,
                    consoleType = s.ConsoleType
                }).ToList();
            new CVNotificationDetectectedData((int)clientId).AddDetectedNotification(activity, subscriptions);
            logger.DebugLvl("CVShareActivityHandler::ProcessShareActivity", 5, "Recorded [{0}] on share [{1}] for [{2}] subscriber(s)",
                activity.type, activity.shareId, subscriptions.Count);
        }

        /// <summary>
        /// True when the filter lists the share id or lists no share at all.
        /// </summary>
        private static bool IsShareInFilter(NotificationFilter filter, int shareId)
        {
            if (filter == null || filter.filterIds == null || filter.filterIds.entityIds == null || filter.filterIds.entityIds.Count == 0)
            {
                return true;
            }
            return filter.filterIds.entityIds.Contains(shareId);
        }
    }
}
