/*
 * Data contracts for Edge Drive activity. An EdgeAuditRequest carries either an index request,
 * which lists index items for a subclient, or a list of EdgeActivity records with the session that
 * caused them. ShareNotificationMsg wraps a rendered message together with the share data and the
 * activities it reports. CVEdgeActivityHandler reads only activityList, and only when
 * isIndexOperation is false.
 */
using System.Collections.Generic;
using CvEntitiesMsg;

namespace ApiMsg
{
    public class EdgeActivity
    {
        public EdgeActivityType type { get; set; }
        public string fileName { get; set; }
        public string oldFileName { get; set; }
        public string parentName { get; set; }
        public string shareName { get; set; }
        /// <summary>
        /// CVShareActivityHandler drops the activity unless this id names a share of the local
        /// client. It then keeps only the subscribers whose filter lists this id or lists none.
        /// </summary>
        public int shareId { get; set; }
        public string userName { get; set; }
        public string userDisplayName { get; set; }
        /// <summary>The user whose action this is.</summary>
        public int userId { get; set; }
        public int appId { get; set; }
        public string itemGuid { get; set; }
        public string itemPath { get; set; }
        public long createdTime { get; set; }
    }

    public class EdgeAuditRequest
    {
        /// <summary>
        /// When true, the request records nothing even if activityList is filled; a false flag with
        /// a null activityList records nothing either.
        /// </summary>
        public bool isIndexOperation { get; set; }
        public EdgeActivityType opType { get; set; }
        public EdgeIndexRequest indexRequest { get; set; }
        public EdgeSessionInfo sessionInfo { get; set; }
        public List<EdgeActivity> activityList { get; set; }
    }

    public class EdgeIndexRequest
    {
        public EdgeAppId appId { get; set; }
        public List<EdgeIndexItem> indexItems { get; set; }
    }

    public class EdgeAppId
    {
        public int subclientId { get; set; }
    }

    public class EdgeIndexItem
    {
        public string guid { get; set; }
        public string itemPath { get; set; }
    }

    public class EdgeSessionInfo
    {
        public UserEntity userInfo { get; set; }
    }

    public class ShareNotificationMsg
    {
        public string messageStr { get; set; }
        public int messageId { get; set; }
        public List<NameValue> messageParams { get; set; }
        public ShareNotificationData shareData { get; set; }
        /// <summary>
        /// Summary and BATCH_ACTIVITY_NOTIFICATION are the same value, 2; Single is 1.
        /// </summary>
        public NotificationOption notificationOption { get; set; }
    }

    public class ShareNotificationData
    {
        public string shareName { get; set; }
        public int shareId { get; set; }
        public string itemGuid { get; set; }
        public string browseUrl { get; set; }
        public EdgeActivityType activityType { get; set; }
        public List<ShareActivity> activities { get; set; }
    }

    public class ShareActivity
    {
        public string fileName { get; set; }
        public string itemGuid { get; set; }
        public string userName { get; set; }
        public string userDisplayName { get; set; }
        public string parentName { get; set; }
        public long created { get; set; }
    }
}
