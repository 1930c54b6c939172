/*
 * Consumes Edge audit queue messages itself instead of pushing them to subscribers.
 * GetSubscriptions always yields an empty list, and ProcessMQMessage decodes the payload by its
 * sub-operation type, logs a one-line summary and hands the decoded object to an activity handler.
 * Share activity goes to CVShareActivityHandler, while audit and CVFS indexing requests go to
 * CVEdgeActivityHandler; other sub-types are ignored. The single instance is created lazily under
 * a lock, and Comet context pushes are rejected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ApiMsg;
using GALLANIX.MQ.Base;
using CVEdgeNotification;
using XmlManagedMsg;

namespace GALLANIX.MQ.Processor
{
    /// <summary>
    /// Sample implementation of the Object that decides which incoming queue message
    /// (NMS) should be pushed to which Comet Context
    /// </summary>
    internal class EdgeAuditQueueMatcher : PushNotificationMatcher
    {
        private static readonly object LockObj = new object();
        private static EdgeAuditQueueMatcher _matcher;
        private readonly NotifierLogger _logger;

        private EdgeAuditQueueMatcher() :
            base(ProducerTopics.CVMQTOPIC_EDGE_AUDIT, SubscriptionType.SUBTYPE_EDGE_AUDIT)
        {
            _logger = new NotifierLogger();
        }

        /// <summary>
        /// The instance is built on first access, with a second check of _matcher inside the lock.
        /// A constructor failure is logged and returns null, and the next read tries again.
        /// </summary>
        public static EdgeAuditQueueMatcher Matcher
        {
            get
            {
                if (_matcher == null)
                {
                    lock (LockObj)
                    {
                        if (_matcher == null)
                        {
                            try
                            {
                                _matcher = new EdgeAuditQueueMatcher();
                            }
                            catch (Exception e1)
                            {
                                _matcher = null;
                                var logger = new NotifierLogger();
                                logger.LogException("EdgeAuditQueueMatcher::Matcher", e1);
                            }
                        }
                    }
                }

                return _matcher;
            }
        }

        /// <summary>
        /// No subscriber is ever matched. The message is still acted on in ProcessMQMessage, which
        /// ignores its subscriptions argument.
        /// </summary>
        protected override List<NotifierSubscription> GetSubscriptions(PushMessage message, bool isLocalizationSupported)
        {
            return new List<NotifierSubscription>();
        }

        protected override void ProcessMQMessage(PushMessage message, List<NotifierSubscription> subscriptions)
        {
            // Any exception from decoding, logging or a handler is logged here and not rethrown,
            // so one bad message does not propagate to the caller.
            try
            {
                if (message.subOpType == SubscriptionSubType.EDGE_ACTIVITY)
                {
                    var edgeActivity = new EdgeActivity();

                    // An empty body, or a decode that returns null, skips the message with no log
                    // line and no handling.
                    if (!string.IsNullOrEmpty(message.messageStr) &&
                        XMLDecoder.ReadXml(message.messageStr, edgeActivity) != null)
                    {
                        // The item count is fixed at 1, and shareId is passed only on this path.
                        LogMessage(message.opType, message.subOpType, edgeActivity.appId, 1, edgeActivity.itemGuid, edgeActivity.itemPath,
                            edgeActivity.type.ToString(), edgeActivity.userName, edgeActivity.shareId);
                        new CVShareActivityHandler().ProcessShareActivity(edgeActivity);
                    }
                }
                else if (message.subOpType == SubscriptionSubType.EDGE_AUDIT || message.subOpType == SubscriptionSubType.CVFS_INDEXING)
                {
                    var edgeAuditRequest = new EdgeAuditRequest();

                    if (!string.IsNullOrEmpty(message.messageStr) &&
                        XMLDecoder.ReadXml(message.messageStr, edgeAuditRequest) != null)
                    {
                        // Index operations summarize the first index item and use its subclient id
                        // as the app id. Other requests summarize the first entry of activityList.
                        // Missing parts log as 0 or blank; for example, a request with no index
                        // items logs ItemCount:0 with an empty guid and path.
                        if (edgeAuditRequest.isIndexOperation)
                        {
                            var itemCount = edgeAuditRequest.indexRequest?.indexItems?.Count ?? 0;
                            var item = edgeAuditRequest.indexRequest?.indexItems?.FirstOrDefault();

                            LogMessage(message.opType, message.subOpType, edgeAuditRequest.indexRequest?.appId?.subclientId ?? 0, itemCount,
                                item?.guid, item?.itemPath, edgeAuditRequest.opType.ToString(), edgeAuditRequest.sessionInfo?.userInfo?.userName);
                        }
                        else
                        {
                            var itemCount = edgeAuditRequest.activityList?.Count ?? 0;
                            var firstActivity = edgeAuditRequest.activityList?.FirstOrDefault();

                            LogMessage(message.opType, message.subOpType, firstActivity?.appId ?? 0, itemCount,
                                firstActivity?.itemGuid, firstActivity?.itemPath, firstActivity?.type.ToString(), edgeAuditRequest.sessionInfo?.userInfo?.userName);
                        }

                        // Index and activity requests both go to this handler once logging is
                        // done.
                        new CVEdgeActivityHandler().ProcessEdgeActivity(edgeAuditRequest);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogException("EdgeAuditQueueMatcher::ProcessMQMessage", ex);
            }
        }

        /// <summary>
        /// Writes one debug line at level 1. shareId defaults to 0 when the caller passes none, as
        /// the audit and indexing paths do.
        /// </summary>
        private void LogMessage(SubscriptionType opType, SubscriptionSubType subOpType, int appId, int itemCount, string itemGuid, string itemPath, string activityType, string userName, int shareId = 0)
        {
            _logger.DebugLvl("ProcessMQMessage", 1,
                $"Topic:{opType.ToString()} SubTopic:{subOpType.ToString()} AppId:{appId} ItemCount:{itemCount} ItemGuid:{itemGuid} ItemPath:{itemPath} Type:{activityType} User:{userName} shareId:{shareId} ");
        }

        protected override void ProcessCometContextPushMessage(ref string message, NotifierSubscription subscription)
        {
            // Comet contexts are not served for this queue, so calls throw NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
