/*
 * Matches service-commcell property push messages to web-console subscribers through one lazily
 * created shared instance. GetSubscriptions runs a stored procedure on every call and turns each
 * positive qClientId it returns into a web-console subscription. ProcessMQMessage then sends each
 * web-console subscription its own copy of the message XML. DoesSubscriptionMatchPushMessage
 * decides whether that copy is sent and cuts it down to the web-package clients the subscription's
 * filter names. Mobile messages are ignored, and the comet-context path throws.
 */
using AppMgrCppSharp;
using ApiMsg;
using AppMsg;
using GALLANIX.MQ.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using XmlManagedMsg;

namespace GALLANIX.MQ.Processor
{
    public class ServiceCommCellPushNotificationMatcher : PushNotificationMatcher
    {
        private NotifierLogger logger;

        /// <summary>
        /// Shared instance created by Matcher; it stays null if the constructor throws, so a later
        /// access tries again.
        /// </summary>
        static ServiceCommCellPushNotificationMatcher matcher = null;

        /// <summary>
        /// Guards creation of the shared instance so only one thread constructs it.
        /// </summary>
        private static object lockObj = new object();

        private ServiceCommCellPushNotificationMatcher() : base(ProducerTopics.CommServServiceCommCell, SubscriptionType.ServiceCommCell_Properties_List)
        {
            logger = new NotifierLogger();
        }

        public static ServiceCommCellPushNotificationMatcher Matcher
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two waiting threads from both constructing it.
                if (matcher == null)
                {
                    lock (lockObj)
                    {
                        if (matcher == null)
                        {
                            try
                            {
                                matcher = new ServiceCommCellPushNotificationMatcher();
                            }
                            catch (Exception ex)
                            {
                                // On failure the exception is logged and null is returned, so
                                // callers of Matcher must handle a null instance.
                                matcher = null;
                                (new NotifierLogger()).LogException("ServiceCommCellPushNotificationMatcher::Matcher", ex);
                            }
                        }
                    }
                }
                return matcher;
            }
        }

        #region implement PushNotificationMatcher :: GetSubscriptions
        /// <summary>
        /// Ignores both arguments and queries the database on every call. Example: an id list [5,
        /// 0, 7] gives subscriptions for 5 and 7 and one log line for 0. Each subscription has
        /// subscriberId "NA", subscriptionId 0 and no filter assigned.
        /// </summary>
        protected override List<NotifierSubscription> GetSubscriptions(PushMessage message, bool isLocalizationSupported)
        {
            List<NotifierSubscription> subscriptions = new List<NotifierSubscription>();

            GetServiceCommcellPropertiesSubscriptionRequest request = new GetServiceCommcellPropertiesSubscriptionRequest();
            GetServiceCommcellPropertiesSubscriptionResponse response = new GetServiceCommcellPropertiesSubscriptionResponse();
            string requestXML = XMLEncoder.encode(request), responseXML = "";
            int errorCode;
            using (App_ExecuteSPExternCppSharp exec = new App_ExecuteSPExternCppSharp())
            {
                // The encoded request goes in, and the procedure fills responseXML through the ref
                // argument.
                errorCode = exec.executeStoredProcedure((uint)EVX_Proc_Definitions.TMMGR_GET_WEBCONSOLES_SUPPORTING_SERVICE_COMMCELL_PROPERTIES, requestXML, ref responseXML);
            }
            // A failed procedure call yields an empty list, not null, so the caller simply matches
            // nothing.
            if (errorCode != (int)Error_Code.ERR_SUCCESS)
            {
                logger.DebugLvl("GetSubscriptions", 1, string.Format("Error in getting qClients.errorCode:[{0}]", errorCode));
                return subscriptions;
            }
            // deserialize response
            XMLDecoder.ReadXml(responseXML, response);
            // An error code above zero in the decoded response is also treated as failure and
            // returns the empty list.
            if (response == null || (response != null && response.error != null && response.error.errorCode > 0))
            {
                logger.DebugLvl("GetSubscriptions", 1, string.Format("No webconsoles supporting dynamic app returned.ErrorCode{0}, ErrorMessage:{1}", 
                    response?.error?.errorCode,response?.error?.errorMessage));
                return subscriptions;
            }
            // Add user to supporting dynamic app
            foreach (int qClientId in
                response?.qClientIdList)
            {
                // Ids of zero or below are logged and skipped rather than added.
                if (qClientId > 0)
                {
                    subscriptions.Add(new NotifierSubscription()
                    {
                        qClientId = qClientId,
                        subscriberId = "NA",
                        subscriptionId = 0,
                        type = SubscriptionType.ServiceCommCell_Properties_List,
                        ConsoleType = DM2ClientType.REST_API_CLIENT,
                        targetConsoleType = NotificationTargetConsoleType.WebConsole
                    });
                }
                else
                {
                    logger.DebugLvl("GetSubscriptions", 1, "qClient is not valid.");
                }
            }
            return subscriptions;
        }
        #endregion GetSubscriptions

        #region implement PushNotificationMatcher :: ProcessMQMessage
        protected override void ProcessMQMessage(PushMessage message, List<NotifierSubscription> subscriptions)
        {
            // A null or empty list sends nothing.
            if (subscriptions != null && subscriptions.Count() > 0)
            {
                foreach (var subscription in subscriptions)
                {
                    if (subscription.targetConsoleType == NotificationTargetConsoleType.WebConsole)
                    {
                        // The copy is reset for each subscription because the match step
                        // overwrites it through ref. Without the reset, one subscription's
                        // filtered XML would feed the next. message.messageStr itself is never
                        // changed.
                        string messageForPushNotification = message.messageStr;
                        // check if subscription matches the client details
                        if (DoesSubscriptionMatchPushMessage(message, subscription, ref messageForPushNotification))
                        {
                            int clientId = subscription.qClientId;
                            logger.DebugLvl("ProcessMQMessageForServiceCommcellPropertiesList",5, "Preparing to send to subscription:[{0}], message [{1}]", subscription.subscriptionId, messageForPushNotification);
                            // The filtered XML is sent to the subscription's qClientId.
                            PrepareAndSendToConsumers(clientId, messageForPushNotification, subscription);
                        }
                    }
                }
            }
        }
        #endregion ProcessMQMessage

        /// <summary>
        /// Mobile subscriptions get no notification; the override does nothing.
        /// </summary>
        protected override void ProcessMobileMQMessage(PushMessage message, List<NotifierSubscription> mobileSubscriptions)
        {
        }

        /// <summary>
        /// Returns true to send and false to skip, and may replace messageForPushNotification with
        /// filtered XML. Any exception is logged and treated as no match.
        /// </summary>
        protected bool DoesSubscriptionMatchPushMessage(PushMessage message, NotifierSubscription subscription, ref string messageForPushNotification)
        {
            string methodName = "DoesSubscriptionMatchPushMessageForServiceCommCell";
            try
            {
                // Deserialize messag
                GetServiceCommcellPropertiesListResponse allUpgradabilityListInfo = new GetServiceCommcellPropertiesListResponse();
                XMLDecoder.ReadXml(messageForPushNotification, allUpgradabilityListInfo);
                
                // A message with no service commcells is sent unchanged to every subscriber.
                if (allUpgradabilityListInfo == null || allUpgradabilityListInfo.serviceCommcells == null || allUpgradabilityListInfo.serviceCommcells.Count == 0)
                { // no package upgrades available
                    return true;
                }
                // A subscription with no client filter gets the full, unfiltered message.
                if (subscription == null || subscription.filter == null || subscription.filter.client == null)
                {
                    return true; // match
                }
                // Create list of ServiceCommcellWebPackageAvailableClients
                GetServiceCommcellPropertiesListResponse webPackageAvailableClients = new GetServiceCommcellPropertiesListResponse();
                webPackageAvailableClients.serviceCommcells = new List<ServiceCommcellProperties>();
                // Loop through serviceCommcells for that commcell
                foreach (var serviceCommcell in allUpgradabilityListInfo.serviceCommcells)
                {
                    if (serviceCommcell.webPackageAvailableClients != null && serviceCommcell.webPackageAvailableClients.webPackageAvailableClient != null
                        && serviceCommcell.webPackageAvailableClients.webPackageAvailableClient.Count > 0)
                    {
                        // Loop through webPackageAvailableClient list
                        foreach (var webPackageAvailableClient in serviceCommcell.webPackageAvailableClients.webPackageAvailableClient)
                        {
                            if (webPackageAvailableClient.webconsoleClient != null)
                            {
                                // Check if webPackageAvailableClient matches subscription WebconsoleClient
                                if (webPackageAvailableClient.webconsoleClient.clientId == subscription.filter.client.clientId || 
                                    (!string.IsNullOrWhiteSpace(webPackageAvailableClient.webconsoleClient.hostName) && webPackageAvailableClient.webconsoleClient.hostName == subscription.filter.client.hostName) ||
                                    (!string.IsNullOrWhiteSpace(webPackageAvailableClient.webconsoleClient.clientName) && webPackageAvailableClient.webconsoleClient.clientName == subscription.filter.client.clientName))
                                {
                                    // Each matching client gets its own entry, copying the
                                    // commcell's name, GUID and webserver info but holding only
                                    // that client. Example: a commcell with clients of id 3 and 4
                                    // and a filter of clientId 4 yields one entry holding only
                                    // client 4, while two matching clients would give two entries.
                                    ServiceCommcellProperties serviceCommcellWebPackageAvailable = new ServiceCommcellProperties()
                                    {
                                        commcellName = serviceCommcell.commcellName,
                                        csGUID = serviceCommcell.csGUID,
                                        webserverInfo = serviceCommcell.webserverInfo,
                                        webPackageAvailableClients = new WebPackageAvailableClientInfoList()
                                        {
                                            webPackageAvailableClient = new List<WebPackageAvailableClientInfo>()
                                            {
                                                webPackageAvailableClient
                                            }
                                        }
                                    };
                                    // Add to response
                                    webPackageAvailableClients.serviceCommcells.Add(serviceCommcellWebPackageAvailable);
                                }
                            }
                        } // end loop availableClient
                    } // end if availableClients  exist
                } // end loop serviceCommcells
                // Check if we need to send invalid empty response.
                if(webPackageAvailableClients == null || webPackageAvailableClients.serviceCommcells == null || webPackageAvailableClients.serviceCommcells.Count == 0)
                {
                    // No matching client means nothing is sent to this subscription.
                    return false;
                }
                // Check if web packages are available for client
                ServiceCommcellProperties firstServiceCommcell = webPackageAvailableClients.serviceCommcells.First();
                if(firstServiceCommcell.webPackageAvailableClients != null && firstServiceCommcell.webPackageAvailableClients.webPackageAvailableClient != null 
                    && firstServiceCommcell.webPackageAvailableClients.webPackageAvailableClient.Count>0)
                {
                    WebPackageAvailableClientInfo availableClient = firstServiceCommcell.webPackageAvailableClients.webPackageAvailableClient.First();
                    // If that client has no service-commcell client, or its clientId is 0, every
                    // kept entry is dropped. An empty response is then sent instead, and the
                    // method still returns true.
                    if (availableClient.serviceCommcellClient == null || availableClient.serviceCommcellClient.clientId == 0)
                    {
                        // set to empty response
                        webPackageAvailableClients = new GetServiceCommcellPropertiesListResponse();
                    }
                }
                // Writes the filtered XML back for ProcessMQMessage to send.
                messageForPushNotification = XMLEncoder.encode(webPackageAvailableClients);
            }
            catch (Exception ex)
            {
                logger.DebugLvl(methodName, 1, "Error in getting ServiceCommcellPropertiesList for subscription:[{0}]", subscription.subscriptionId);
                logger.LogException(methodName, ex);
                return false;
            }

            return true;
        }
        /// <summary>
        /// This matcher does not support comet-context messages, so the call always throws.
        /// </summary>
        protected override void ProcessCometContextPushMessage(ref string message, NotifierSubscription subscription)
        {
            throw new NotSupportedException();
        }

    }
}
