/*
 * Gathers detected edge drive notifications from a cache every two minutes and sends each grouped
 * summary as one batch share notification to the subscribers of that share. A single lazily
 * created instance, returned by the edgeNotificationSummary property, holds the logger, the local
 * client id and the detected notification cache. InitializeNotificationProcessingThread hands its
 * ProcessNotificationSummary loop to the thread pool. Each pass orders the summaries by earliest
 * creation time and decodes every stored activity XML. It sends one queue message per summary to
 * each subscriber whose console is not MAC, ICAP, iOS or Android, and
 * ProcessMobileNotificationSummary sends a mobile app push request to those four. Records of
 * summaries that were built are removed from the cache at the end of the pass, and
 * StopNotificationProcessing sets a shared static flag that ends the loop.
 */
using ApiMsg;
using GALLANIX.MQ.Base;
using GALLANIX.MQ.Client;
using CVEdgeNotification;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AppMsg;
using CvEntitiesMsg;

namespace GALLANIX.MQ.Processor
{
    /// <summary>
    /// The constructor is private, so instances come only from the edgeNotificationSummary
    /// property, which creates at most one at a time.
    /// </summary>
    public class EdgeDriveNotificationSummary
    {

        #region "private variables"
        /// <summary>
        /// Stays null when construction fails, so the next read of the property tries to construct
        /// it again.
        /// </summary>
        private static EdgeDriveNotificationSummary _edgeNotificationSummary = null;
        /// <summary>
        /// Guards only the creation of the instance; the processing loop takes no lock.
        /// </summary>
        private static object lockObj = new object();
        /// <summary>
        /// Static and shared by every caller; it is read only between passes, so a stop request
        /// takes effect after the current two-minute sleep and any pass already running.
        /// </summary>
        private static bool stopNotificationProcessing = false;
        private NotifierLogger logger;
        /// <summary>
        /// Written by GetLocalClientId in the constructor, then cast to int for both the detected
        /// notification cache and the share subscription cache.
        /// </summary>
        private uint clientId;
        /// <summary>
        /// Created on the first pass and reused by every later pass, including the removal of
        /// processed records at the end of each pass.
        /// </summary>
        private CVNotificationDetectectedData detectedNotiCache;
        #endregion

        #region "constructor"
        private EdgeDriveNotificationSummary()
        {
            try
            {
                logger = new NotifierLogger();
                // clientId is filled through the ref argument; if this throws, the catch logs and
                // rethrows so the property discards the half-built instance.
                AppMgrCppSharp.CVClientCppSharp.GetLocalClientId(ref clientId);
            }
            catch (Exception)
            {
                logger.DebugLvl("EdgeNotificationSummary::EdgeNotificationSummary", 1, "Unable to initialize EdgeNotificationSummary");
                throw;
            }
        }

        #endregion

        #region "Public members"

        public static EdgeDriveNotificationSummary edgeNotificationSummary
        {
            get
            {
                // Double-checked: the outer test skips the lock once the instance exists, and the
                // inner test under the lock stops two threads that both saw null from each
                // building one.
                if (_edgeNotificationSummary == null)
                {
                    lock (lockObj)
                    {
                        if (_edgeNotificationSummary == null)
                        {
                            try
                            {
                                _edgeNotificationSummary = new EdgeDriveNotificationSummary();
                            }
                            catch (Exception exception)
                            {
                                // The exception is swallowed, so callers receive null instead of
                                // an exception and must allow for it.
                                _edgeNotificationSummary = null;
                                // A fresh logger is used because the failed instance, with its own
                                // logger, is unreachable.
                                new NotifierLogger().LogException("EdgeNotificationSummary::edgeNotificationSummary",exception);
                            }
                        }
                    }
                }

                return _edgeNotificationSummary;
            }
        }

        /// <summary>
        /// Queues one pool work item, and its loop runs until StopNotificationProcessing is called.
        /// </summary>
        public static void InitializeNotificationProcessingThread()
        {
            // Create thread to process all notifications in the cache
            ThreadPool.QueueUserWorkItem(edgeNotificationSummary.ProcessNotificationSummary);
        }

        /// <summary>
        /// An exception that escapes a pass is logged and the loop starts again, so the next pass
        /// still runs two minutes later.
        /// </summary>
        public void ProcessNotificationSummary(object state)
        {
            // Both loops test the same flag, so when a stop request ends the inner loop this test
            // also fails and the method returns instead of re-entering the try.
            while (!stopNotificationProcessing)
            try
            {
                logger.DebugLvl("EdgeNotificationSummary::ProcessNotificationSummary", 1, "Started Processing notification summary ");
                while (!stopNotificationProcessing)
                {
                    // Fixed at 2 here, which gives 2 * 60 * 1000 = 120000 milliseconds of sleep
                    // per pass.
                    var notificationTimeInterval = 2; //In Minutes

                    logger.DebugLvl("EdgeNotificationSummary::ProcessNotificationSummary", 5,
                    "Notification summary thread going to sleep for [{0}] minute(s).", notificationTimeInterval);
                    // The sleep comes before the work, so the first pass runs two minutes after
                    // the loop starts, not at once.
                    Thread.Sleep(notificationTimeInterval * 60 * 1000);
                    logger.DebugLvl("EdgeNotificationSummary::ProcessNotificationSummary", 5,
                        "Notification summary thread active to process notifications.");
                    // Take notification summary every x minutes and process
                    detectedNotiCache = detectedNotiCache ?? new CVNotificationDetectectedData((int)clientId);
                    // When this is null or empty the pass sends nothing, deletes nothing and
                    // returns to sleep.
                    var notificationSummaryList = detectedNotiCache.GetNotificationSummary();
                    if (notificationSummaryList != null && notificationSummaryList.Count > 0)
                    {
                        // IDs are only gathered here and deleted after every summary is handled.
                        // If sending throws, the pass ends before the delete, so those records
                        // remain in the cache for the next pass.
                        var detectedNotificationIdsForDeletion = new List<int>();
                        // Sends older groups first: summaries with minCreatedTime 300 and 100 are
                        // handled in the order 100, then 300.
                        notificationSummaryList = notificationSummaryList.OrderBy(o => o.minCreatedTime).ToList();
                        foreach (var notificationSummary in notificationSummaryList)
                        {
                            var itemGUID = string.Empty;
                            // Summaries failing this check are neither sent nor collected for
                            // deletion, so they stay in the cache and are read again on every
                            // later pass; only the first record's XML is tested here, the others
                            // are decoded below.
                            if (notificationSummary != null && notificationSummary.detectedNotificationList != null &&
                              notificationSummary.detectedNotificationList.Count > 0 && !string.IsNullOrWhiteSpace(notificationSummary.detectedNotificationList[0].edgeActivityXml))
                            {
                                logger.DebugLvl("EdgeNotificationSummary::ProcessNotificationSummary", 5,
                                  "Processing notification summary for shareId [{0}] , activityType [{1}] with activity count [{2}].",
                                  notificationSummary.shareId, notificationSummary.edgeActivityType, notificationSummary.count);
                                var edgeActivityList = new List<EdgeActivity>();
                                var firstNotification = notificationSummary.detectedNotificationList.FirstOrDefault();
                                // Subscribers are taken from the first detected record alone and
                                // used for the whole summary.
                                var subscriberList = firstNotification.subscriptions;

                                // get item guid for this sharing.
                                List<int> sharingIdsList = new List<int>();
                                sharingIdsList.Add(notificationSummary.shareId);
                                // Looks up the share by its id only to find its item GUID, which
                                // the mobile payload uses.
                                var shareSubscriptionCache = new CVShareSubscriptionCache((int)clientId);
                                var shareInfo = shareSubscriptionCache.GetShareInfoForIds(sharingIdsList);
                                if (shareInfo != null)
                                {
                                    // If the lookup is null or returns no rows, itemGUID keeps its
                                    // empty string.
                                    itemGUID = shareInfo.Count() > 0 ? shareInfo.FirstOrDefault().itemGuid : itemGUID;
                                }

                                logger.DebugLvl("EdgeNotificationSummary::ProcessNotificationSummary", 5,
                                    "There are [{0}] subscribers for  shareId [{1}] , itemGUID [{2}] activityType [{3}].",
                                    subscriberList.Count, notificationSummary.shareId, itemGUID, notificationSummary.edgeActivityType);

                                // Build notification payload
                                foreach (var notification in notificationSummary.detectedNotificationList)
                                {
                                    var edgeActivityStruct = new EdgeActivity();
                                    // Fills the new EdgeActivity from the stored XML; the list
                                    // keeps the order of detectedNotificationList, so
                                    // edgeActivityList[0] below is the first record.
                                    XmlManagedMsg.XMLDecoder.ReadXml(notification.edgeActivityXml, edgeActivityStruct);
                                    edgeActivityList.Add(edgeActivityStruct);
                                }
                                // The message header is built from the first activity only,
                                // together with the number of records in the summary.
                                var shareNotificationMsg =
                                  EdgeDriveNotificationHelper.GetShareNotificationMsg(edgeActivityList[0], firstNotification.shareName, true,
                                    notificationSummary.detectedNotificationList.Count);
                                // add sharing specific data
                                shareNotificationMsg.shareData = new ShareNotificationData()
                                {
                                    shareName = firstNotification.shareName,
                                    shareId = firstNotification.shareId,
                                    browseUrl = firstNotification.browseUrl,
                                    activityType = firstNotification.edgeActivityType,
                                    activities = edgeActivityList.Select(p => new ShareActivity()
                                    {
                                        fileName = p.fileName,
                                        itemGuid = p.itemGuid,
                                        userDisplayName = p.userDisplayName,
                                        userName = p.userName,
                                        created = p.createdTime,
                                        parentName = p.parentName
                                    }).ToList()
                                };

                                // The same message object, with its share data and batch option,
                                // is used for every subscriber in the loop below.
                                shareNotificationMsg.notificationOption = NotificationOption.BATCH_ACTIVITY_NOTIFICATION;
                                // Collect IDs to delete from cache
                                detectedNotificationIdsForDeletion.AddRange(notificationSummary.detectedNotificationList.Select(x => x._id));

                                // Send notification to all subscribers
                                foreach (var notificationSubscriber in subscriberList)
                                {
                                    // For Edge drive no need to send anything to mac.
                                    if (notificationSubscriber.consoleType != DM2ClientType.ccClientDM2ConsoleMAC && notificationSubscriber.consoleType != DM2ClientType.ccClientDM2ConsoleICAP
                                      && notificationSubscriber.consoleType != DM2ClientType.ccClientDM2ConsoleIOS && notificationSubscriber.consoleType != DM2ClientType.ccClientDM2ConsoleANDROID)
                                    {
                                        // Encoded inside the loop, so every qualifying subscriber
                                        // gets an identical encoded copy of the same message.
                                        var msgStr = XmlManagedMsg.XMLEncoder.encode(shareNotificationMsg);
                                        // Subscribers with console type FILEITWEBACCES are
                                        // addressed as CURL; every other console type passes
                                        // through unchanged.
                                        var subscription = new NotifierSubscription()
                                        {
                                            qClientId = notificationSubscriber.qClientId,
                                            subscriberId = notificationSubscriber.subscriberId,
                                            subscriptionId = notificationSubscriber.subscriptionId,
                                            type = SubscriptionType.acShareNotifyMsg,
                                            userId = notificationSubscriber.userId,
                                            ConsoleType = notificationSubscriber.consoleType ==
                                                          DM2ClientType.ccClientDM2ConsoleFILEITWEBACCES
                                                ? DM2ClientType.ccClientDM2ConsoleCURL
                                                : notificationSubscriber.consoleType
                                        };

                                        // The encoded share message is wrapped with its
                                        // subscription and encoded a second time, and this outer
                                        // text is what gets sent.
                                        var subscriberNotification = XmlManagedMsg.XMLEncoder.encode(new PushNotification()
                                        {
                                            message = msgStr,
                                            subscription = subscription
                                        });

                                        logger.DebugLvl("EdgeNotificationSummary::ProcessNotificationSummary", 5,
                                                 "Preparing to send message:[{2}] for type: [{0}] and console type:[{1}] to client:[{3}] and userId:[{4}]",
                                                 subscription.type, subscription.ConsoleType, msgStr, notificationSubscriber.qClientId, subscription.userId);

                                        // Used only in the log line below; SendPushMessage
                                        // receives the client id, subscription type and console
                                        // type separately.
                                        var destination = $"{subscription.ConsoleType.ToString()}.{QEnumCache.Instance.GetStringForType(subscription.type)}";
                                        logger.DebugLvl("EdgeNotificationSummary::ProcessNotificationSummary", 1,
                                         "SubscriptionId:[{0}], userId:[{3}] subsystem type:[{1}], destination topic:[{2}]",
                                         subscription.subscriptionId, subscription.type, destination, subscription.userId);

                                        // Called once per subscriber that passed the console
                                        // check, with the queue client id and the mapped console
                                        // type selecting the recipient.
                                        PushMessageCommunicator.SendPushMessage(notificationSubscriber.qClientId,
                                                                         subscription.type,
                                                                         subscription.ConsoleType,
                                                                         subscriberNotification,
                                                                         10d);
                                    }
                                }

                                // Process mobile subscription - Push requests to Mobile app
                                ProcessMobileNotificationSummary(subscriberList, notificationSummary,
                                  edgeActivityList, firstNotification, itemGUID);

                            }
                        }

                        // Delete from database all processed notifications.
                        if (detectedNotificationIdsForDeletion.Count > 0)
                        {
                            // RemoveDetectedNotifications is called as an argument of this log
                            // call, so the deletion and the logged count both depend on this
                            // statement; e.g. summaries of 3 and 2 records give 5 IDs removed in
                            // one call.
                            logger.DebugLvl("EdgeNotificationSummary::ProcessNotificationSummary", 1,
                            "Successfully deleted [{0}] detected notifications from cache after processing.",
                            detectedNotiCache.RemoveDetectedNotifications(detectedNotificationIdsForDeletion));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The pass ends here, so IDs collected in it are not deleted; the outer loop then
                // re-enters the inner loop.
                logger.LogException("EdgeNotificationSummary::ProcessNotificationSummary", ex);
            }
        }

        /// <summary>
        /// Handles exactly the four console types the desktop loop skips, so each subscriber gets
        /// one kind of message. Its own catch means a failed mobile send ends the remaining mobile
        /// sends for this summary but does not stop the pass or the deletion of its records.
        /// </summary>
        private void ProcessMobileNotificationSummary(List<CVEdgeNotification.Model.NotificationSubscription> subscriberList, CVEdgeNotification.Model.NotificationSummary notificationSummary, List<EdgeActivity> activityList, CVEdgeNotification.Model.DetectedNotificationsInfo firstNotification, string itemGUID)
        {
            try
            {
                logger.DebugLvl("EdgeNotificationSummary::ProcessMobileNotificationSummary", 5,
                      "Processing [Mobile] notification summary for shareId [{0}] , activityType [{1}] with activity count [{2}].",
                      notificationSummary.shareId, notificationSummary.edgeActivityType, notificationSummary.count);

                // Send notification to all mobile subscribers
                foreach (var notificationSubscriber in subscriberList)
                {
                    // For Edge drive send anything only to mac and mobiles.
                    if (notificationSubscriber.consoleType == DM2ClientType.ccClientDM2ConsoleMAC || notificationSubscriber.consoleType == DM2ClientType.ccClientDM2ConsoleICAP
                        || notificationSubscriber.consoleType == DM2ClientType.ccClientDM2ConsoleIOS || notificationSubscriber.consoleType == DM2ClientType.ccClientDM2ConsoleANDROID)
                    {
                        // Get User entity who has subscribed.
                        var usersList = new List<UserEntity>();
                        // Each request names one user, and only userId is set on that entity.
                        usersList.Add(new UserEntity() { userId = notificationSubscriber.userId });

                        SendMessageToMobileAppReq pushReqMsg = new SendMessageToMobileAppReq();
                        pushReqMsg.users = usersList;
                        // Every batch summary is pushed with low priority, and appType repeats the
                        // subscriber's console type.
                        pushReqMsg.msgPriority = MobileAppPushNotificationPriority.LOW_PRIORITY_NOTIFICATION;
                        pushReqMsg.appType = notificationSubscriber.consoleType;
                        // The title is built from the first activity alone, like the desktop
                        // message header.
                        pushReqMsg.title = EdgeDriveNotificationHelper.GetShareNotificationTitleString(activityList[0],
                                  NotificationOption.BATCH_ACTIVITY_NOTIFICATION);

                        MobileAppNotificationDataPayload mobileDataPayload = new MobileAppNotificationDataPayload();
                        mobileDataPayload._type = SubscriptionType.acShareNotifyMsg;
                        // A new message is built for each mobile subscriber rather than reusing
                        // the desktop one, and it carries the item GUID found by the share lookup.
                        mobileDataPayload.shareDataPayload = EdgeDriveNotificationHelper.GetShareNotificationMsg(activityList[0], firstNotification.shareName,
                            true, notificationSummary.detectedNotificationList.Count);
                        mobileDataPayload.shareDataPayload.shareData = new ShareNotificationData()
                        {
                            shareName = firstNotification.shareName,
                            shareId = firstNotification.shareId,
                            itemGuid = itemGUID,
                            activityType = firstNotification.edgeActivityType,
                            activities = activityList.Select(p => new ShareActivity()
                            {
                                fileName = p.fileName,
                                userDisplayName = p.userDisplayName,
                                created = p.createdTime
                            }).ToList()
                        };

                        mobileDataPayload.shareDataPayload.notificationOption = NotificationOption.BATCH_ACTIVITY_NOTIFICATION;
                        // Set mobile app push notification payload message string using EdgActivity
                        pushReqMsg.msgStr = mobileDataPayload.shareDataPayload.messageStr;
                        // resetting msg to ignore when converting object to mobile app push message
                        mobileDataPayload.shareDataPayload.messageId = -1;
                        // These resets must follow the copy into pushReqMsg.msgStr above; clearing
                        // first would leave the push text empty.
                        mobileDataPayload.shareDataPayload.messageStr = string.Empty;
                        mobileDataPayload.shareDataPayload.messageParams = null;
                        // Encoded after the reset, so xmlStr holds the share data without message
                        // id, text or parameters, while the text travels separately in msgStr.
                        pushReqMsg.xmlStr = XmlManagedMsg.XMLEncoder.encode(mobileDataPayload);

                        logger.DebugLvl("EdgeNotificationSummary::ProcessMobileNotificationSummary", 5,
                                   "Preparing to send mobile message:[{2}] for type: [{0}] and console type:[{1}] to userId:[{3}]",
                                   SubscriptionType.acShareNotifyMsg, notificationSubscriber.consoleType, pushReqMsg.xmlStr, notificationSubscriber.userId);

                        // The whole request is encoded and sent once per mobile subscriber.
                        MobilePushMsgCommunicator.SendMobilePushMsgToSubscribers(XmlManagedMsg.XMLEncoder.encode(pushReqMsg));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogException("EdgeNotificationSummary::ProcessMobileNotificationSummary", ex);
            }
        }

        /// <summary>
        /// Static, so it works even when no instance was ever created; it therefore uses its own
        /// logger.
        /// </summary>
        public static void StopNotificationProcessing()
        {
            new NotifierLogger().DebugLvl("EdgeNotificationSummary::StopNotificationProcessing", 1,
                            "Stop processing notification thread received!.");

            // Returns at once without waiting; the loop notices the flag only after its current
            // sleep and pass finish.
            stopNotificationProcessing = true;
        }

        #endregion
    }
}
