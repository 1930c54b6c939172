/*
 * App-level enums and payloads: the comet context kind of an identity provider, mobile push
 * priorities, and payloads for mobile notifications, CommServ events and log reads.
 */
using System.Collections.Generic;
using ApiMsg;
using CvEntitiesMsg;
using GALLANIX.MQ.Processor.Models;

namespace AppMsg
{
    public enum CometContextType
    {
        DEFAULT = 0,
        SERVICE_COMMCELL
    }

    public enum MobileAppPushNotificationPriority
    {
        /// <summary>
        /// Priorities count from 1, so LOW_PRIORITY_NOTIFICATION is 3.
        /// </summary>
        NORMAL = 1,
        MOBILEAPP_PUSH_NOTIFICATION_PRIORITY_MAX,
        LOW_PRIORITY_NOTIFICATION
    }

    public enum MobileApplicationType
    {
    }

    public class MobileAppNotificationDataPayload
    {
        public SubscriptionType _type { get; set; }
        public LiveFeedListResp liveFeedDataPayload { get; set; }
        public ShareNotificationMsg shareDataPayload { get; set; }
    }

    public class GetCommservEventsResp
    {
        public List<CommservEvent> commservEvents { get; set; }
    }

    public class CommservEvent
    {
        public int jobId { get; set; }
        public ClientEntity clientEntity { get; set; }
    }

    public class ReadLogFileResponse
    {
        /// <summary>
        /// Kept behind a property so that setting logs, even to null, marks islogsSet; nothing
        /// clears that mark.
        /// </summary>
        private List<string> _logs;

        public List<string> logs
        {
            get { return _logs; }
            set { _logs = value; islogsSet = true; }
        }
        public bool islogsSet { get; private set; }
    }
}
