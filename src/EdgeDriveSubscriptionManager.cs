/*
 * Collects the subscriptions for one Edge Drive message after refreshing the shared subscription
 * cache under the base-class lock. Depending on the target console, it takes the desktop
 * subscriptions of every user except the message's own userId and the mobile subscriptions of
 * every user. Errors are logged, and whatever was gathered before the failure is returned.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace GALLANIX.MQ.Processor
{
    using ApiMsg;

    /// <summary>
    /// Subscription manager for Edge Drive Subscription.
    /// </summary>
    class EdgeDriveSubscriptionManager : SubscriptionManager
    {
        /// <summary>
        /// Returns the list of NotifierSubscription for the Edge Drive Targeted Message
        /// </summary>
        internal override List<NotifierSubscription> GetSubscriptions(PushMessage message, SubscriptionType subscriptionType, bool isLocalizationSupported)
        {
            // Created before the lock so it can still be returned when the lookup throws, in which
            // case it may hold a partial result.
            List<NotifierSubscription> listSubscription = new List<NotifierSubscription>();
            // The lookup holds the refresh lock, so a reload on another thread is never seen half done.
            lock (lockObjForSubscriptionRef)
            try
            {
                RefreshSubscriptionCache(subscriptionType);

                if (message.targetConsole == NotificationTargetConsoleType.BOTH || message.targetConsole == NotificationTargetConsoleType.DESKTOP)
                {
                    // The desktop query skips the cache entry whose key equals message.userId; the
                    // mobile query below has no such filter, so with BOTH the sender still
                    // receives mobile subscriptions.
                    var allSubscriptionsWithDesktopType = subscriptionCache.Keys.Where(x => x != message.userId && subscriptionCache[x].ContainsKey(ApiMsg.NotificationTargetConsoleType.DESKTOP)).Select(x => subscriptionCache[x][ApiMsg.NotificationTargetConsoleType.DESKTOP]);

                    // ToList runs the query while the lock is still held, before the per-user
                    // lists are appended.
                    allSubscriptionsWithDesktopType.ToList().ForEach(x => listSubscription.AddRange(x));
                }
                if (message.targetConsole == NotificationTargetConsoleType.BOTH || message.targetConsole == NotificationTargetConsoleType.MOBILE)
                {
                    var allSubscriptionsWithMobiletype = subscriptionCache.Keys.Where(x => subscriptionCache[x].ContainsKey(ApiMsg.NotificationTargetConsoleType.MOBILE)).Select(x => subscriptionCache[x][ApiMsg.NotificationTargetConsoleType.MOBILE]);

                    allSubscriptionsWithMobiletype.ToList().ForEach(x => listSubscription.AddRange(x));
                }
            }
            catch (Exception e)
            {
                logger.DebugLvl("SubscriptionManager::GetSubscriptions", 1, "Error in retrieving subscriptions for userId:[{0}]", message.userId);
                logger.LogException("SubscriptionManager::GetSubscriptions", e);
            }
            return listSubscription;
        }
    }
}
