using GALLANIX.WebServer.Services;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using XmlManagedMsg;
using ApiMsg;
using GALLANIX.MQ.Base;

namespace GALLANIX.MQ.Processor
{
    /// <summary>
    /// This is a helper class to match the push notifications subscribers.
    /// </summary>
    class SubscriptionManager : MQMatcherService
    {
        private EventWaitHandle refreshEvent;
        private const string _EventName = "SubscriptionRefreshActionEvent";

        /// <summary>
        /// Lock object for subscription cache refresh
        /// </summary>
        protected static object lockObjForSubscriptionRef = new object();

        /// <summary>
        /// Locking object for refresh interval initialization 
        /// </summary>
        private static object lockObjForRefreshInterval = new object();

        /// <summary>
        /// Last time subscription cache was updated
        /// </summary>
        private DateTime lastCacheUpdateTime = DateTime.MinValue;

        /// <summary>
        /// Cache which will store the subscriptions retrieved from the database.
        /// Cache will be cleared out in the following cases:
        /// 1. Cache refresh freq elapsed
        /// 2. DB changes will be notified by SPs to refresh the cache
        /// </summary>
        protected ConcurrentDictionary<int, ConcurrentDictionary<NotificationTargetConsoleType, ConcurrentBag<NotifierSubscription>>> subscriptionCache = new ConcurrentDictionary<int, ConcurrentDictionary<NotificationTargetConsoleType, ConcurrentBag<NotifierSubscription>>>();

        /// <summary>
        /// Map of subscriptionId to subscription info
        /// </summary>
        protected ConcurrentDictionary<int, NotifierSubscription> subscriptionIDKeyCache = new ConcurrentDictionary<int, NotifierSubscription>();

        /// <summary>
        /// Logger
        /// </summary>
        protected NotifierLogger logger  = new NotifierLogger();

        /// <summary>
        /// Flag to indicate the refresh interval has been read from the global parameter
        /// </summary>
        static bool isCacheRefreshFreqRead = false;

        /// <summary>
        /// Holds the minimum interval before refreshing the cache
        /// </summary>
        static int cacheRefreshFreq = 30; 
        
        internal SubscriptionManager(): base(null, null)
        {
        }

        /// <summary>
        /// Helper method that refreshes the subscriptions based on the type of notification
        /// </summary>
        virtual internal void RefreshSubscriptionCache(SubscriptionType subscriptionType)
        {
            // The refresh interval is read from the global parameter once per process; later calls
            // skip the lookup.
            UpdateCacheFreqInterval();
            // The named event is looked up only until it is found; if it does not exist yet, the
            // lookup is retried on every call.
            if (refreshEvent == null)
            {
                StringBuilder eventName = new StringBuilder();
                eventName.Append(_EventName);
                eventName.Append(subscriptionType);
                try
                {
                    // The event name is the fixed prefix followed by the subscription type, so
                    // each subscription type has its own refresh signal.
                    EventWaitHandle.TryOpenExisting(eventName.ToString(), out refreshEvent);
                }
                catch (WaitHandleCannotBeOpenedException)
                {
                    refreshEvent = null;
                }
                catch (Exception)
                {
                    refreshEvent = null;
                }
            }
            // A signalled event forces a refresh even inside the interval. The 1 ms wait keeps the
            // check from blocking the message path.
            bool isRefreshRequested = (refreshEvent != null) && refreshEvent.WaitOne(1);
            if (!isRefreshRequested)
            {
                // Inside the interval this returns before the lock; lookups hold it already.
                if ((DateTime.UtcNow - lastCacheUpdateTime).TotalSeconds <= cacheRefreshFreq)
                    return;
            }
            // The lock is static, so only one refresh runs at a time across all instances.
            lock (lockObjForSubscriptionRef)
            {                
                // The interval is checked again under the lock so threads that queued behind a
                // refresh do not repeat it.
                if (!isRefreshRequested)
                {
                    if ((DateTime.UtcNow - lastCacheUpdateTime).TotalSeconds <= cacheRefreshFreq)
                        return;
                }
                logger.DebugLvl("SubscriptionManager::RefreshSubscriptionCache", 4, "Refreshing user subscription cache");
                // Both caches are cleared before the reload. Readers take the same lock, so they
                // never see them empty or partly filled.
                subscriptionCache.Clear();
                subscriptionIDKeyCache.Clear();

                try
                {
                    //web and commcell console subscriptions
                    var notification = from u in DBContext.AppNotificationSubscription
                                       join session in DBContext.Umqsdksessions on u.SessionId equals session.Id
                                                               select new { Subscription = u,
                                                               UserId = session.UserId,
                                                               Type = session.ConsoleType,
                                                               Username = session.UserName
                                                               }
                                                               into joinResult
                                                               where joinResult.Subscription.Type == (int)subscriptionType
                                                               select joinResult;

                    // The query runs against the database here, and again for the Count in the log
                    // below.
                    foreach (var sub in notification)
                    {
                        if (string.IsNullOrEmpty(sub.Subscription.Filter))
                        {
                            // An empty filter is treated as an empty filter element, so
                            // subscriptions without a filter still get a non-null filter object.
                            sub.Subscription.Filter = "<ApiMsg_NotificationFilter />";
                        }
                        // Malformed XML skips only this subscription; the rest and the mobile
                        // entries still load.
                        XElement filterElement;
                        try
                        {
                            filterElement = XElement.Parse(sub.Subscription.Filter);
                        }
                        catch (System.Xml.XmlException ex)
                        {
                            logger.LogException("SubscriptionManager::RefreshSubscriptionCache", ex);
                            continue;
                        }
                        var notificationFilter = GetNotificationFilterFromXElement(filterElement);
                        if (!subscriptionCache.ContainsKey(sub.UserId))
                        {
                            subscriptionCache.TryAdd(sub.UserId, new ConcurrentDictionary<NotificationTargetConsoleType, ConcurrentBag<NotifierSubscription>>());
                        }

                        if (!subscriptionCache[sub.UserId].ContainsKey(NotificationTargetConsoleType.WebConsole))
                        {
                            subscriptionCache[sub.UserId].TryAdd(NotificationTargetConsoleType.WebConsole, new ConcurrentBag<NotifierSubscription>());
                        }

                        NotifierSubscription newSubscription = new NotifierSubscription()
                        {
                            qClientId = sub.Subscription.QclientId,
                            subscriberId = sub.Subscription.SubscriberId,
                            subscriptionId = sub.Subscription.SubscriptionId,
                            type = (SubscriptionType)sub.Subscription.Type,
                            userId = sub.UserId,
                            ConsoleType = sub.Type == (int)DM2ClientType.REST_UNAUTHENTICATED_API_CLIENT ? DM2ClientType.REST_API_CLIENT : (DM2ClientType)sub.Type,
                            filter = notificationFilter,
                            targetConsoleType = NotificationTargetConsoleType.WebConsole,
                            username  = sub.Username,
                            locale = sub.Subscription.LocaleId
                        };

                        subscriptionCache[sub.UserId][NotificationTargetConsoleType.WebConsole].Add(newSubscription);

                        // If a subscription id repeats, the first row wins the id lookup, but
                        // every row is still added to the user's bag.
                        if (!subscriptionIDKeyCache.ContainsKey(newSubscription.subscriptionId))
                        {
                            subscriptionIDKeyCache.TryAdd(newSubscription.subscriptionId, newSubscription);
                        }
                    }
                    logger.DebugLvl("SubscriptionManager::RefreshSubscriptionCache", 5, "Found [{0}] web-based subscriptions", notification.Count());

                    // Mobile entries are added into the same per-user cache, under the MobileApp
                    // key.
                    GetMobileNotificationSubscriptions();
                }
                catch (Exception ex)
                {
                    logger.DebugLvl("SubscriptionManager::RefreshSubscriptionCache", 1, "Error in retrieving subscriptions ");
                    logger.LogException("SubscriptionManager::RefreshSubscriptionCache", ex);
                }                
                // The timestamp is updated even after a failed load, so a database error leaves the
                // cache empty until the next interval or signal.
                lastCacheUpdateTime = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Helper method that parses the given xml element and construct a notification filter object.
        /// </summary>
        protected NotificationFilter GetNotificationFilterFromXElement(XElement xml)
        {
            // This returns null when the element is null. It returns a partly filled filter if
            // decoding throws after construction.
            NotificationFilter filter = null;

            if (xml != null)
            {
                try
                {
                    filter = new NotificationFilter();
                    XMLDecoder.ReadXml(xml.ToString(), filter);
                }
                catch (Exception ex)
                {
                    logger.LogException("CVPushNotification::GetJobIdListFromXElement", ex);
                }
            }

            return filter;
        }

        /// <summary>
        /// Helper method to retrieve the mobile notification subcriptions
        /// </summary>
        protected virtual void GetMobileNotificationSubscriptions()
        {
            try
            {
                // Distinct collapses multiple installs of the same app type for one user into a
                // single entry.
                var notificationMobile = (from u in DBContext.MdmInstalledApp
                                          select new { ActiveUserId = u.ActiveUserId, AppType = u.AppType}).Distinct();                             

                if (notificationMobile != null && notificationMobile.Count() > 0)
                {
                    foreach (var n in notificationMobile)
                    {
                        if (!subscriptionCache.ContainsKey(n.ActiveUserId))
                        {
                            subscriptionCache.TryAdd(n.ActiveUserId, new ConcurrentDictionary<NotificationTargetConsoleType, ConcurrentBag<NotifierSubscription>>());
                        }

                        if (!subscriptionCache[n.ActiveUserId].ContainsKey(NotificationTargetConsoleType.MobileApp))
                        {
                            subscriptionCache[n.ActiveUserId].TryAdd(NotificationTargetConsoleType.MobileApp, new ConcurrentBag<NotifierSubscription>());
                        }

                        // Mobile entries carry no subscription id, client id or locale. They are
                        // found only through the user id.
                        subscriptionCache[n.ActiveUserId][NotificationTargetConsoleType.MobileApp].Add( new NotifierSubscription()
                        {
                            type = SubscriptionType.MOBILE_APP_REGISTERED,
                            ConsoleType = (DM2ClientType)n.AppType,
                            userId = n.ActiveUserId,
                            targetConsoleType = NotificationTargetConsoleType.MobileApp
                        });
                    }
                }
                logger.DebugLvl("CVPushNotification::GetMobileNotificationSubscriptions", 5, "Found [{0}] mobile-based subscriptions", notificationMobile.Count());
            }
            catch (Exception ex)
            {
                logger.DebugLvl("CVPushNotification::GetMobileNotificationSubscriptions", 1, "Error in retrieving mobile subscriptions ");
                logger.LogException("CVPushNotification::GetMobileNotificationSubscriptions", ex);
            }
        }

        /// <summary>
        /// Helper method the gets the subscriptions that has been registered to receive the notifications for the given push notification.
        /// </summary>
        virtual internal List<NotifierSubscription> GetSubscriptions(PushMessage message, SubscriptionType subscriptionType, bool isLocalizationSupported)
        {
            // The result is never null. Any error yields whatever was collected before the
            // exception.
            List<NotifierSubscription> subscription = new List<NotifierSubscription>();
            // The lookup holds the refresh lock, so a reload on another thread is never seen half done.
            lock (lockObjForSubscriptionRef)
            try
            {
                // The cache is refreshed lazily on lookup and is throttled by the interval.
                RefreshSubscriptionCache(subscriptionType);
                // Get web and commcell console subscriptions
                if(message.targetConsole == NotificationTargetConsoleType.EveryConsole || message.targetConsole == NotificationTargetConsoleType.WebConsole) {
                    
                    // Retrieve subscription directly using subscriptionId parameter
                    if (message.subscriptionId > 0 && subscriptionIDKeyCache.ContainsKey(message.subscriptionId))
                    {
                        subscription.Add(subscriptionIDKeyCache[message.subscriptionId]);
                    }
                    // check subscription by userId
                    else 
                    {
                        if (subscriptionCache.ContainsKey(message.userId) 
                            && subscriptionCache[message.userId].ContainsKey(NotificationTargetConsoleType.WebConsole))
                        {
                            subscription.AddRange(subscriptionCache[message.userId][NotificationTargetConsoleType.WebConsole]);
                        }
                    }
                }
                // Get mobile app subscriptions
                if (message.targetConsole == NotificationTargetConsoleType.EveryConsole || message.targetConsole == NotificationTargetConsoleType.MobileApp)
                {
                    if (subscriptionCache.ContainsKey(message.userId)
                        && subscriptionCache[message.userId].ContainsKey(NotificationTargetConsoleType.MobileApp))
                    {
                        subscription.AddRange(subscriptionCache[message.userId][NotificationTargetConsoleType.MobileApp]);
                    }
                }
                // check if localized message needs to be rendered
                if (message.subscriptionId == 0 && isLocalizationSupported && subscription != null && subscription.Count > 0)
                {
                    // Mobile entries have no locale, so the locale filter keeps them. A direct
                    // lookup by subscription id skips this filter.
                    subscription = subscription.Where(x => x.locale == message.locale || x.targetConsoleType == NotificationTargetConsoleType.MobileApp).ToList();
                }
            }
            catch (Exception ex)
            {
                logger.DebugLvl("SubscriptionManager::GetSubscriptions", 1, "Error in retrieving subscriptions for userId:[{0}]", message.userId);
                logger.LogException("SubscriptionManager::GetSubscriptions", ex);
            }

            return subscription;
        }

        /// <summary>
        /// Gets the value corresponding to the key from  MM_CONFIG table
        /// </summary>
        /// <param name="key">KEY whose associated value needs to be retrieved</param>
        /// <returns></returns>
        private static string GetValueFromGlobalParam(string key) 
        {
            // A missing key is read through with a null default; the caller treats null or empty
            // as "keep current value".
            return TMUtilDBContext.getGlobalParamValueString(key, null);
        }

        private static void UpdateCacheFreqInterval()
        {
            // This unlocked check avoids the lock once the interval has been read; the check is
            // repeated under the lock.
            if (isCacheRefreshFreqRead)
                return;

            NotifierLogger logger = new NotifierLogger();
            lock (lockObjForRefreshInterval)
            {
                if (isCacheRefreshFreqRead)
                    return;
                
                // The flag is set before the read, so a failure is not retried. The default stays
                // in effect for the life of the process.
                isCacheRefreshFreqRead = true;
                string MQCacheRefreshFreqKey = "MQSubscriptionCacheRefreshFreq";
                string val;

                try
                {
                    val = GetValueFromGlobalParam(MQCacheRefreshFreqKey);
                    if (!string.IsNullOrEmpty(val))
                    {
                        // If parsing fails, TryParse writes 0, and the check below turns that into
                        // the 30-second default.
                        Int32.TryParse(val, out cacheRefreshFreq);
                    }
                    if (cacheRefreshFreq <= 0)
                    {
                        cacheRefreshFreq = 30;
                    }
                    logger.DebugLvl("UpdateCacheFreqInterval", 1, "Subscription refresh period set to [{0}]", cacheRefreshFreq);
                    
                }
                catch (Exception ex)
                {
                    cacheRefreshFreq = 30;
                    string message = string.Format("Exception in getting global param [{0}]. Using default value of [{1}] ", MQCacheRefreshFreqKey, cacheRefreshFreq);
                    logger.DebugLvl("UpdateCacheFreqInterval", 1, message);
                    logger.LogException("UpdateCacheFreqInterval", ex);
                }
            }
        }
    }
}
