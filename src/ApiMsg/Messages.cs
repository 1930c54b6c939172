/*
 * Message contracts for notification subscriptions and pushes. A Subscription names its
 * subscriber, its type and an optional NotificationFilter. A PushMessage carries one message with
 * its target console and operation type, and its set flag tells an explicit subscriptionId from
 * none. The ServiceCommcell request and response types carry the lookup that
 * App_ExecuteSPExternCppSharp answers with qclient ids, and SendMessageToMobileAppReq addresses a
 * message to a list of users.
 */
using System.Collections.Generic;
using CvEntitiesMsg;

namespace ApiMsg
{
    public class Subscription
    {
        public int qClientId { get; set; }
        public string subscriberId { get; set; }
        public int subscriptionId { get; set; }
        public SubscriptionType type { get; set; }
        public int userId { get; set; }
        public string username { get; set; }
        public int locale { get; set; }
        public NotificationFilter filter { get; set; }
    }

    public class PushMessage
    {
        /// <summary>
        /// Kept behind a property so the setter can mark issubscriptionIdSet; assigning 0 still
        /// marks it, so an explicit 0 differs from never set.
        /// </summary>
        private int _subscriptionId;

        public string messageStr { get; set; }
        public int userId { get; set; }
        public int entityId { get; set; }
        public int subscriptionId
        {
            get { return _subscriptionId; }
            set { _subscriptionId = value; issubscriptionIdSet = true; }
        }
        /// <summary>
        /// Only the subscriptionId setter turns this on, and nothing turns it off again.
        /// </summary>
        public bool issubscriptionIdSet { get; private set; }
        public int locale { get; set; }
        public NotificationTargetConsoleType targetConsole { get; set; }
        public SubscriptionType opType { get; set; }
        public SubscriptionSubType subOpType { get; set; }
        public UpdateType updateType { get; set; }
    }

    public class PushNotification
    {
        public string message { get; set; }
        public Subscription subscription { get; set; }
    }

    public class NotificationFilter
    {
        public NotificationFilterIds filterIds { get; set; }
        public SubscriptionSubType subType { get; set; }
        public ClientEntity client { get; set; }
        public JobNotificationFilter jobNotificationFilter { get; set; }
        public EventNotificationFilter eventNotificationFilter { get; set; }
        public IdentityProviderInfo IDPInfo { get; set; }
    }

    public class NotificationFilterIds
    {
        /// <summary>
        /// For share notifications, a null or empty list matches every share; otherwise the share
        /// id must be in the list, so [4, 9] matches share 9 but not share 5.
        /// </summary>
        public List<int> entityIds { get; set; }
    }

    public class JobNotificationFilter
    {
        public List<int> jobTypeList { get; set; }
    }

    public class EventNotificationFilter
    {
        public int jobId { get; set; }
    }

    /// <summary>
    /// Identity provider context of a comet subscription.
    /// </summary>
    public class IdentityProviderInfo
    {
        public AppMsg.CometContextType type { get; set; }
        public int IDPSubscriptionId { get; set; }
        public string IDPMQConnectionString { get; set; }
        public CommCellEntity ServiceCommcell { get; set; }
    }

    public class SendMessageToMobileAppReq
    {
        public List<UserEntity> users { get; set; }
        public AppMsg.MobileAppPushNotificationPriority msgPriority { get; set; }
        public DM2ClientType appType { get; set; }
        public string title { get; set; }
        public string msgStr { get; set; }
        public string xmlStr { get; set; }
    }

    /// <summary>
    /// Has no members; executeStoredProcedure does not read its requestXml.
    /// </summary>
    public class GetServiceCommcellPropertiesSubscriptionRequest
    {
    }

    public class GetServiceCommcellPropertiesSubscriptionResponse
    {
        public ErrorInfo error { get; set; }
        /// <summary>
        /// Filled with the distinct qclient ids of ServiceCommCell_Properties_List subscriptions.
        /// An empty result gives an empty list rather than null, and error stays unset on that
        /// path.
        /// </summary>
        public List<int> qClientIdList { get; set; }
    }

    public class ErrorInfo
    {
        public int errorCode { get; set; }
        public string errorMessage { get; set; }
    }

    public class GetServiceCommcellPropertiesListResponse
    {
        public List<ServiceCommcellProperties> serviceCommcells { get; set; }
    }

    public class ServiceCommcellProperties
    {
        public string commcellName { get; set; }
        public string csGUID { get; set; }
        public string webserverInfo { get; set; }
        public WebPackageAvailableClientInfoList webPackageAvailableClients { get; set; }
    }

    public class WebPackageAvailableClientInfoList
    {
        public List<WebPackageAvailableClientInfo> webPackageAvailableClient { get; set; }
    }

    public class WebPackageAvailableClientInfo
    {
        public ClientEntity webconsoleClient { get; set; }
        public ClientEntity serviceCommcellClient { get; set; }
    }
}
