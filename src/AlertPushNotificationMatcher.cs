/*
 * Routes alert queue messages to subscribers through a lazily created single instance. Messages
 * flagged as alert updates go unchanged to every subscription that targets the CV console.
 * Live-feed list messages are split into one mobile push request per feed and per eligible mobile
 * subscription. Before a message reaches a Comet context, its live-feed list is decoded, stripped
 * of null entries, stamped with the commcell from the subscription's IDP entity and re-encoded in
 * place. The constructor fills the inherited set of mobile app types that the mobile path checks
 * against.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ApiMsg;
using AppMsg;
using GALLANIX.MQ.Base;
using GALLANIX.MQ.Processor.Models;
using CvEntitiesMsg;
using XmlManagedMsg;
using GALLANIX.MQ.Client;

namespace GALLANIX.MQ.Processor
{
    /// <summary>
    /// Sample implementation of the Object that decides which incoming queue message
    /// (NMS) should be pushed to which Comet Context
    /// </summary>
    public class AlertPushNotificationMatcher : PushNotificationMatcher
	{
		private NotifierLogger logger;

		/// <summary>
		/// The single shared instance, built on the first read of Matcher while lockObj is held.
		/// </summary>
		private static AlertPushNotificationMatcher matcher = null;
		private static object lockObj = new object();

		private AlertPushNotificationMatcher() : 
			base(ProducerTopics.CVMQTOPIC_ALERT, SubscriptionType.SUBTYPE_ALERT )
		{
            this.logger = new NotifierLogger();
			// A mobile subscription receives pushes from ProcessMobileMQMessage only when its
			// ConsoleType is one of these four app types.
			this.targetMobileAppsForMatcher.Add(DM2ClientType.IPHONE);
			this.targetMobileAppsForMatcher.Add(DM2ClientType.ANDROID);
			this.targetMobileAppsForMatcher.Add(DM2ClientType.WEB_APP);
			this.targetMobileAppsForMatcher.Add(DM2ClientType.WINDOWS);
		}

		public static AlertPushNotificationMatcher Matcher
		{
			get
			{
				// The field is checked once without the lock and again inside it, so threads
				// racing on first access build only one matcher. If the constructor throws, the
				// field stays null, the failure is logged and the caller gets null; the next read
				// tries again.
				if (matcher == null)
				{
					lock (lockObj)
					{
						if (matcher == null)
						{
							try
							{
								matcher = new AlertPushNotificationMatcher();
							}
							catch (Exception e1)
							{
								matcher = null;
                                NotifierLogger logger = new NotifierLogger();
								logger.LogException("AlertPushNotificationMatcher::Matcher", e1);
							}
						}
					}
				}

				return matcher;
			}
		}

		protected override void ProcessMQMessage(PushMessage message, List<NotifierSubscription> subscriptions)
		{
			// updateType is a bit set. A message carrying both flags runs both branches, and one
			// carrying neither flag is dropped.
			if ((message.updateType & (UpdateType.UPDATE_ALERT)) > 0)
			{
				this.ProcessAlertMessage(message, subscriptions);
			}

			if ((message.updateType & (UpdateType.UPDATE_ALERT_MSG)) > 0)
			{
				this.ProcessMessageForAlert(message);
			}
		}

		protected override void ProcessMobileMQMessage(PushMessage message, List<NotifierSubscription> mobileSubscriptions)
		{
			// Only live-feed list payloads are handled here, found by comparing the tag type's
			// hash code with the tag constant. Any other payload produces no mobile push.
			if (XMLDecoder.getTagType(message.messageStr).GetHashCode() == TagTypes.Endeavour_Notification_LiveFeedsList)
			{
				var liveFeedListResp = new LiveFeedListResp();
				XMLDecoder.ReadXml(message.messageStr, liveFeedListResp);
				if (liveFeedListResp != null && liveFeedListResp.feedsList != null && liveFeedListResp.feedsList.Count > 0)
				{
					// Requests fan out as feeds times eligible subscriptions. For example, two
					// feeds and three eligible mobile subscriptions send six requests, each
					// addressed only to message.userId.
					foreach (AlertLiveFeed liveFeed in liveFeedListResp.feedsList)
					{
						if (liveFeed != null && mobileSubscriptions != null && mobileSubscriptions.Count() > 0)
						{
							foreach (NotifierSubscription subscription in mobileSubscriptions)
							{
								if (subscription.targetConsoleType == NotificationTargetConsoleType.NOTIFY_TARGET_MOBILE_CONSOLE
									&& this.targetMobileAppsForMatcher.Contains(subscription.ConsoleType))
								{
                                        var sendMessageToMobileReq = new SendMessageToMobileAppReq
                                        {
                                            users = new List<UserEntity> { new UserEntity { userId = message.userId } },
                                            msgPriority = MobileAppPushNotificationPriority.MOBILEAPP_PUSH_NOTIFICATION_PRIORITY_MAX,
                                            appType = subscription.ConsoleType,
                                            title = liveFeed.alertName,
                                            msgStr = liveFeed.alertcriteria
                                        };
                                        // The payload holds a one-feed list copying selected
                                        // fields of this feed, so each push describes exactly one
                                        // alert. It is encoded as XML and nested in the request,
                                        // which is then encoded again before sending.
                                        var notificationData = new MobileAppNotificationDataPayload();
                                        notificationData._type = SubscriptionType.SUBTYPE_ALERT;
                                        notificationData.liveFeedDataPayload = new LiveFeedListResp();
                                        notificationData.liveFeedDataPayload.totalNoOfAlerts = 1;
                                        notificationData.liveFeedDataPayload.feedsList = new List<AlertLiveFeed>();
                                        notificationData.liveFeedDataPayload.feedsList.Add(new AlertLiveFeed
                                        {
                                            liveFeedId = liveFeed.liveFeedId,
                                            alertName = liveFeed.alertName,
                                            severity = liveFeed.severity,
                                            messageFormatType = liveFeed.messageFormatType,
                                            alertType = liveFeed.alertType,
                                            alertcriteria = liveFeed.alertcriteria,
                                            description = liveFeed.description
                                        });

                                        sendMessageToMobileReq.xmlStr =  XMLEncoder.encode(notificationData);
                                        
                                        MobilePushMsgCommunicator.SendMobilePushMsgToSubscribers(XMLEncoder.encode(sendMessageToMobileReq));
                                    }
							}
						}
					}
				}

			}
		}

		private void ProcessAlertMessage(PushMessage message, List<NotifierSubscription> subscriptions)
		{
			if (subscriptions != null && subscriptions.Count() > 0)
			{
				// Every CV console subscription receives this same unmodified string; no
				// per-subscription filtering happens on this path.
				string msg = message.messageStr;
				foreach (NotifierSubscription record in subscriptions)
				{
					// right now only support web notification end points
					if (record.targetConsoleType == NotificationTargetConsoleType.NOTIFY_TARGET_CV_CONSOLE)
					{
						int qClientId = record.qClientId;
						this.PrepareAndSendToConsumers(qClientId, msg, record);
					}
				}
			}
		}

		private void ProcessMessageForAlert(PushMessage messageFromService)
        {
           //No support message alert for alert
        }

		/// <summary>
		/// Specific for Alert notification service
		/// Exmaple GALLANIX Gui Context should get the alert list in the form of LiveFeedListResp tag
		/// the current message only has minimum information needed for Alert list. Need to populate
		/// additional information from the Alert Table.
		/// </summary>
		/// <param name="message"></param>
		/// <param name="subscription"></param>
		/// <returns></returns>
		protected override void ProcessCometContextPushMessage(ref string message, NotifierSubscription subscription)
		{
            // get the comm cell entity for the comet subscription
            CvEntitiesMsg.CommCellEntity CommcellInIDP = GetCommcellEntityForComet(subscription);           

            // The decoded list is adjusted and encoded back into the ref parameter, so the
            // caller's string is replaced with the rewritten XML.
            LiveFeedListResp oMessage = new LiveFeedListResp();
			oMessage = (LiveFeedListResp)XMLDecoder.ReadXml(message, oMessage);

            // clean up null entries to avoid null pointer exception later
            oMessage?.feedsList?.RemoveAll(x => x == null);

            // replace commcell info in list with IDP information for consistency
            oMessage?.feedsList?.ForEach(x => {

                // A feed with no client gets a new one named after the IDP commcell. Every feed
                // then has its commCellId overwritten, and a blank name is filled in while a
                // non-blank one is kept. For example, a client with name " " and id 7 ends with
                // the IDP name and the IDP id.
                x.client = x.client ?? new ClientEntity { commCellName = CommcellInIDP.commCellName };
                x.client.commCellId = CommcellInIDP.commCellId;

                if (String.IsNullOrWhiteSpace(x.client.commCellName))
                {
                    x.client.commCellName = CommcellInIDP.commCellName;
                }

            } );
            message = XMLEncoder.encode(oMessage);
		}
	}
}
