/*
 * Receives push messages from an ActiveMQ virtual-topic queue, works out which subscriptions want
 * each one, and forwards it to console consumers, mobile apps or both. A matcher connects its
 * queue subscriber while it is being constructed. A timer then rechecks the broker address every
 * five minutes and rebuilds the subscriber when the address changes. Each incoming message is
 * decoded from XML and matched once through the subscription manager, then routed by its target
 * console; subclasses decide console delivery, typically through PrepareAndSendToConsumers, which
 * picks the comet context, destination and broker for each subscription. Static helpers map a
 * subscription type to its matcher to repair, pause or resume its connection, and a nested factory
 * keeps one generic matcher per topic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;

using Apache.NMS;
using Apache.NMS.Util;
using Apache.NMS.ActiveMQ.Commands;
using GALLANIX.MQ.Base;
using GALLANIX.MQ.Client;
using ApiMsg;
using AppMsg;
using AppMgrCppSharp;
using CvEntitiesMsg;

using System.Xml.Linq;
using System.Timers;

namespace GALLANIX.MQ.Processor {
    /// <summary>
    /// Base for per-topic matchers. Subclasses supply console delivery and comet-context message
    /// rewriting. Because the constructor connects to the broker at once, and SetupMQ rethrows, a
    /// matcher built while the broker address is blank throws from its constructor and never starts
    /// its refresh timer.
    /// </summary>
    public abstract class PushNotificationMatcher : GALLANIX.WebServer.Handlers.CVWebHandlerBase
    {
        private NotifierLogger logger = new NotifierLogger();
        private QueueSubscriber subscriber;

        /// <summary>
        /// Queried once per incoming message by GetSubscriptions, always with this matcher's own
        /// subscription type.
        /// </summary>
        internal SubscriptionManager subscriptionManager = new SubscriptionManager();

        //Since consumers do not provide their ttl, the matcher has to specify it.
        private const int DEFAULT_TIME_TO_LIVE = 10;//seconds
        /// <summary>
        /// Period of the timer whose Elapsed handler is RefreshConnString.
        /// </summary>
        private const int CHECK_MODIFIED_CONNECTION_STRING_TIME_INTERVAL = 300000;  // 5 minutes in miliseconds

        /// <summary>
        /// Last broker address read by SetupMQ. RefreshConnString compares it with a fresh read
        /// ignoring case, and sets it to null after a failed reconnect so the next tick sees a
        /// difference and tries again.
        /// </summary>
        private string ConnectionString { get; set; }
        private Timer timer;

        /// <summary>
        /// Static, so it is read from the native client once per process on first use and shared by
        /// every matcher; it is the commcell returned for any subscription outside the
        /// service-commcell context.
        /// </summary>
        private static readonly Lazy<CommCellEntity> commcell = new Lazy<CommCellEntity>(() => GetCommcellEntity());

        private ProducerTopics _topic { get; set; }
        private SubscriptionType _subscriptionType { get; set; }
        // Set for each message on the thread that sends it, so no other thread or message sees it.
        private readonly System.Threading.ThreadLocal<AppMsg.CometContextType> cometContextType = new System.Threading.ThreadLocal<AppMsg.CometContextType>();
        /// <summary>
        /// Because the value is thread-local, the constructor's assignment affects only the
        /// constructing thread. On any other thread the value stays the enum's default until
        /// PrepareAndSendToConsumers sets it for a message.
        /// </summary>
        protected AppMsg.CometContextType CometContextType { get { return cometContextType.Value; } set { cometContextType.Value = value; } }
        /// <summary>
        /// ProcessMobileMQMessage sends only to subscriptions whose ConsoleType is in this set.
        /// SetupMQ creates it empty, so nothing goes to mobile apps unless a subclass adds client
        /// types.
        /// </summary>
        protected HashSet<ApiMsg.DM2ClientType> targetMobileAppsForMatcher;
        /// <summary>
        /// Passed to GetSubscriptions for every message received.
        /// </summary>
        internal bool isLocalizationSupported = false;

        /// <summary>
        /// Order matters: the topic and subscription type must be stored before SetupMQ and
        /// GetSubscriptions use them, and the timer is started only after the first SetupMQ
        /// succeeds.
        /// </summary>
        protected PushNotificationMatcher(ProducerTopics topic, SubscriptionType subscriptionType)
        {
            CometContextType = AppMsg.CometContextType.DEFAULT;
            this._topic = topic;
            _subscriptionType = subscriptionType;
            timer = new Timer(CHECK_MODIFIED_CONNECTION_STRING_TIME_INTERVAL);
            SetupMQ(_topic);
            CheckConnStringChanges();
        }

        /// <summary>
        /// Asks the native client for the commcell name and id through ref parameters; the unsigned
        /// id is cast to int when building the entity.
        /// </summary>
        private static CommCellEntity GetCommcellEntity()
        {
            string name = string.Empty;
            uint id = 0;
            CVClientCppSharp clientObj = new CVClientCppSharp(2);
            clientObj.getCommcellName(ref name);
            clientObj.getCommCellId(ref id);
            return new CommCellEntity()
            {
                commCellId = (int)id,
                commCellName = name,
                _type_ = EntityType.COMMCELL
            };
        }

        /// <summary>
        /// With AutoReset true, Elapsed fires every interval until the timer is stopped.
        /// System.Timers raises it on a thread-pool thread, so a refresh can overlap message
        /// handling.
        /// </summary>
        private void CheckConnStringChanges()
        {
            timer.AutoReset = true;
            timer.Elapsed += RefreshConnString;
            timer.Start();
        }

        /// <summary>
        /// Does nothing when the freshly read address equals the stored one apart from letter case.
        /// Otherwise it closes the current subscriber and lets SetupMQ build a new one.
        /// </summary>
        private void RefreshConnString(Object sender, ElapsedEventArgs args)
        {
            logger.DebugLvl("PushNotificationMatcher::RefreshConnString", 2, "Checking if ActiveMQ Connection String Changed");
            string url = PushMessageCommunicator.GetActiveMQAddress();
            if (!String.Equals(url, ConnectionString, StringComparison.CurrentCultureIgnoreCase))
            {
                try
                {
                    // ConnectionString is set before reconnecting so the log shows the new
                    // address. If reconnecting throws, the catch clears it, since the old
                    // subscriber may be closed already, so the next tick connects again.
                    ConnectionString = url;
                    logger.DebugLvl("PushNotificationMatcher::RefreshConnString", 2, "ActiveMQ Connection String Changed to : {0}", ConnectionString);
                    // The old subscriber is closed before SetupMQ replaces the field. SetupMQ
                    // re-reads the address itself, so ConsoleString ends up holding whatever that
                    // second read returns.
                    subscriber.CloseConnection();
                    SetupMQ(_topic);
                }
                catch (Exception e)
                {
                    logger.LogException("PushNotificationMatcher::RefreshConnString", e);
                    ConnectionString = null;
                }
            }
        }

        /// <summary>
        /// Builds the subscriber for a topic following the ActiveMQ virtual-topic convention, where
        /// a queue named Consumer.&lt;name&gt;.VirtualTopic.&lt;topic&gt; receives its own copy of
        /// every message published to VirtualTopic.&lt;topic&gt;. For PUSH_NOTIFIER the id is
        /// PUSH_NOTIFIERMatcher and the queue is
        /// Consumer.PUSH_NOTIFIERMatcher.VirtualTopic.PUSH_NOTIFIER.
        /// </summary>
        private void SetupMQ(ProducerTopics topic)
        {
            try
            {
                ConnectionString = PushMessageCommunicator.GetActiveMQAddress();

                if (! string.IsNullOrWhiteSpace(ConnectionString))
                {
                    String matcherId = String.Format("{0}Matcher", topic.ToString());
                    String destination = String.Format("Consumer.{0}.VirtualTopic.{1}", matcherId, topic.ToString());
                    subscriber = new QueueSubscriber(destination, ConnectionString, matcherId);
                    // Every message arriving on the new subscriber goes through
                    // Subscriber_OnMessageReceived.
                    subscriber.OnMessageReceived += new QMessageReceivedDelegate(Subscriber_OnMessageReceived);
                    // The mobile target set is created once and kept across reconnects.
                    targetMobileAppsForMatcher = targetMobileAppsForMatcher ?? new HashSet<ApiMsg.DM2ClientType>();
                }
                else
                {
                    string errMsg = "Connection string to activeMQ is empty string";
                    logger.DebugLvl("PushNotificationMatcher::SetupMQ", 1, errMsg);
                    // A blank or whitespace address is treated as a failure rather than skipped.
                    // The catch below logs it and rethrows, so the constructor, RefreshConnString
                    // and InitializeMatcher all see it.
                    throw new InvalidOperationException(errMsg);
                }               
            }
            catch (Exception ex)
            {
                logger.LogException("PushNotificationMatcher::SetupMQ", ex);
                // Logged here and passed on to the caller.
                throw ex;
            }
        }

        /// <summary>
        /// Called when a push message arrives on the matcher queue.
        /// </summary>
        /// <param name="message">serialized push message</param>
        private void Subscriber_OnMessageReceived(String message)
        {
            string logTag = "PushNotificationMatcher::Subscriber_OnMessageReceived";
            try
            {
                // Filled in place by the XML decoder; malformed XML throws and ends up in the
                // catch below.
                PushMessage pushMessage = new PushMessage();
                //Deserialize message
                XmlManagedMsg.XMLDecoder.ReadXml(message, pushMessage);  // deserialize message into PushMesage

                // Send the actual message to the consumers (1 way)
                // Do all the subscriber related stuff, like who needs this push message, and who does not need it (2 way)
                List<NotifierSubscription> subscriptions = GetSubscriptions(pushMessage, isLocalizationSupported);
                // Subscriptions are fetched once and shared by both branches. ALL runs both
                // handlers, CONSOLE and MOBILEAPP run one each, and any other target runs neither.
                // Each handler filters the list again by the subscription's own targetConsoleType.
                if (pushMessage.targetConsole == NotificationTargetConsoleType.ALL ||
                     pushMessage.targetConsole == NotificationTargetConsoleType.CONSOLE)
                {
                    ProcessMQMessage(pushMessage, subscriptions);
                }
                if (pushMessage.targetConsole == NotificationTargetConsoleType.ALL ||
                     pushMessage.targetConsole == NotificationTargetConsoleType.MOBILEAPP)
                {
                    ProcessMobileMQMessage(pushMessage, subscriptions);
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and not rethrown, so one bad message does not escape the
                // subscriber callback; the remaining subscriptions of that message are not
                // processed.
                logger.LogException(logTag, e);
            }
        }

        /// <summary>
        /// The message that we got back from activeMQ wants to come to you.  Are you 
        /// the window, the system tray,  or someone else?
        /// </summary>
        protected abstract void ProcessMQMessage(PushMessage message, List<NotifierSubscription> subscriptions);

        /// <summary>
        /// For each subscription aimed at MOBILEAPP whose app type is in
        /// targetMobileAppsForMatcher, it sends one request to the message's user with NORMAL
        /// priority, the operation type's name as title and an empty body. Two matching
        /// subscriptions of the same app type therefore produce two separate sends.
        /// </summary>
        protected virtual void ProcessMobileMQMessage(PushMessage message, List<NotifierSubscription> mobileSubscriptions)
        {
            if (mobileSubscriptions != null && mobileSubscriptions.Count() > 0)
            {
                {
                    foreach (NotifierSubscription subscription in mobileSubscriptions)
                    {
                        if (subscription.targetConsoleType == NotificationTargetConsoleType.MOBILEAPP)
                        {
                            if (targetMobileAppsForMatcher.Contains(subscription.ConsoleType))
                            {
                                ApiMsg.SendMessageToMobileAppReq req = new ApiMsg.SendMessageToMobileAppReq()
                                {
                                    users = new List<UserEntity> { new UserEntity() { userId = message.userId } },
                                    msgPriority = AppMsg.MobileAppPushNotificationPriority.NORMAL,
                                    appType = subscription.ConsoleType,
                                    title = message.opType.ToString(),
                                    msgStr = "",
                                };
                                MobilePushMsgCommunicator.SendMobilePushMsgToSubscribers(XmlManagedMsg.XMLEncoder.encode(req));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when xml is null. The filter object is created before decoding, so if
        /// ReadXml throws, the exception is logged and the new, possibly partly filled, filter is
        /// still returned.
        /// </summary>
        protected NotificationFilter GetNotificationFilterFromXElement(XElement xml)
        {
            NotificationFilter filter = null;
            if (xml != null)
            {
                try
                {
                    filter = new NotificationFilter();
                    XmlManagedMsg.XMLDecoder.ReadXml(xml.ToString(), filter);
                }
                catch (Exception ex)
                {
                    logger.LogException("CVPushNotification::GetJobIdListFromXElement", ex);
                }
            }

            return filter;
        }

        /// <summary>
        /// Reads the thread-local context, so it depends on PrepareAndSendToConsumers having set it
        /// for the current message. In service context the chained expression is null when any link
        /// is missing, ?? turns that into true and it throws; an id flag of false throws too. Only
        /// a set id returns the subscription's service commcell.
        /// </summary>
        protected CommCellEntity GetCommcellEntityForComet(NotifierSubscription subscription)
        {
            if (IsCometServiceContext)
            {
                if (subscription == null || (!subscription?.filter?.IDPInfo?.ServiceCommcell?.iscommCellIdSet ?? true))
                {
                    throw new InvalidOperationException("Service commcell Id not provided in comet subscription.");
                }
                return subscription.filter.IDPInfo.ServiceCommcell;
            }
            return commcell.Value;
        }

        /// <summary>
        /// Called only for subscriptions with a non-DEFAULT IDPInfo type. It may replace the
        /// message text through the ref parameter before it is encoded and sent.
        /// </summary>
        protected abstract void ProcessCometContextPushMessage(ref string message, NotifierSubscription subscription);

        protected bool IsCometServiceContext => CometContextType == AppMsg.CometContextType.SERVICE_COMMCELL;

        /// <summary>
        /// Encodes the message with its subscription and sends it with a ten-second time to live,
        /// either to the IDP broker or through the default client route. Because msg.subscription
        /// is the same object as subscription, the id written into it also changes the caller's
        /// subscription.
        /// </summary>
        protected void PrepareAndSendToConsumers(int clientId, string message, NotifierSubscription subscription)
        {
            // The subscription's own id, replaced by IDPSubscriptionId only in service-commcell
            // context. The subscription is dereferenced here before any null-conditional check, so
            // a null subscription throws at this point.
            int subscriptionId = subscription.subscriptionId;
            // Only a non-DEFAULT IDPInfo type changes the flow. It sets CometContextType for this
            // message and GetCommcellEntityForComet; any other subscription sets it back to DEFAULT.
            if (subscription?.filter?.IDPInfo?.type != null && subscription?.filter?.IDPInfo?.type != AppMsg.CometContextType.DEFAULT)
            {
                CometContextType = subscription.filter.IDPInfo.type;
                if (IsCometServiceContext)
                {
                    subscriptionId = subscription.filter.IDPInfo.IDPSubscriptionId;
                }
                ProcessCometContextPushMessage(ref message, subscription);
            }
            else
            {
                CometContextType = AppMsg.CometContextType.DEFAULT;
            }
            PushNotification msg = new PushNotification();
            msg.message = message;
            msg.subscription = subscription;
            msg.subscription.subscriptionId = subscriptionId;

            String xmlEncoded = XmlManagedMsg.XMLEncoder.encode(msg);

            logger.DebugLvl("PrepareAndSendToConsumers", 5, "Preparing to send message:[{2}] for type: [{0}] and console type:[{1}] to client:[{3}], userId:[{4}] and locale:[{5}]",
                subscription.type, subscription.ConsoleType, message, clientId, subscription.userId, subscription.locale);
            // Example: console type X with a type whose cached string is Y gives X.Y. It is used
            // for the IDP send and for logging; the default send routes by client id, type and
            // console type.
            String destination = String.Format("{0}.{1}",
                                            subscription.ConsoleType.ToString(),
                                            QEnumCache.Instance.GetStringForType(subscription.type));

            logger.DebugLvl("PrepareAndSendToConsumers", 1, "SubscriptionId:[{0}], userId:[{3}] subsystem type:[{1}], destination topic:[{2}]",
                subscription.subscriptionId, subscription.type, destination, subscription.userId);
            // A service-context subscription with a non-blank IDP connection string is sent only
            // to that broker and returns. A blank string falls back to the default route below.
            if (IsCometServiceContext)
            {
                if (!string.IsNullOrWhiteSpace(subscription?.filter?.IDPInfo?.IDPMQConnectionString))
                {
                    PushMessageCommunicator.SendPushMessage(subscription.filter.IDPInfo.IDPMQConnectionString, destination, xmlEncoded, false, DEFAULT_TIME_TO_LIVE, true);
                    return;
                }
            }
            //default flow
            PushMessageCommunicator.SendPushMessage(clientId, subscription.type, subscription.ConsoleType, xmlEncoded, DEFAULT_TIME_TO_LIVE);
        }

        /// <summary>
        /// Virtual so a subclass can change matching. The default delegates to the shared
        /// subscription manager using this matcher's subscription type.
        /// </summary>
        protected virtual List<NotifierSubscription> GetSubscriptions(PushMessage message, bool isLocalizationSupported = false)
        {
            return subscriptionManager.GetSubscriptions(message, _subscriptionType, isLocalizationSupported);
        }

        /// <summary>
        /// Casts without a range check. A value matching no case returns null.
        /// </summary>
        public static PushNotificationMatcher InitializeMatcher(int topicType)
        {
            return InitializeMatcher((SubscriptionType)topicType);
        }

        /// <summary>
        /// Initialises or repairs the matcher for every declared SubscriptionType. Types with no
        /// case produce null, and the returned matchers are discarded.
        /// </summary>
        public static void InitializeAllMatchers()
        {
            Array subscriptionTypes = Enum.GetValues(typeof(SubscriptionType));
            NotifierLogger logger = new NotifierLogger();
            foreach (SubscriptionType subscriptionType in subscriptionTypes)
            {
                logger.DebugLvl("InitializeAllMatchers", 1, "Sending request to initialize matcher for subscriptionType [{0}]", subscriptionType);
                InitializeMatcher(subscriptionType);
            }
        }

        /// <summary>
        /// Maps the type to its matcher and producer topic, then rebuilds the connection if it
        /// looks broken. It returns null for unmapped types, and returns whatever matcher was found
        /// even if the repair threw, because errors are only logged.
        /// </summary>
        public static PushNotificationMatcher InitializeMatcher(SubscriptionType topicType)
        {
            PushNotificationMatcher requiredMatcher = null;
            ProducerTopics producerTopic = ProducerTopics.INVALID_TOPIC;

            NotifierLogger logger = new NotifierLogger();
            try
            {
                switch (topicType)
                {
                    case SubscriptionType.JOB:
                        {
                            requiredMatcher = JobPushNotificationMatcher.Matcher;
                            producerTopic = ProducerTopics.PUSH_NOTIFIER;
                            break;
                        }
                    case SubscriptionType.ALERT:
                        {
                            requiredMatcher = AlertPushNotificationMatcher.Matcher;
                            producerTopic = ProducerTopics.ALERT_NOTIFIER;
                            break;
                        }
                    case SubscriptionType.EVENT:
                        {
                            requiredMatcher = EventPushNotificationMatcher.Matcher;
                            producerTopic = ProducerTopics.EVENT_NOTIFIER;
                            break;
                        }
                    case SubscriptionType.BLR:
                        {
                            requiredMatcher = BLRPushNotificationMatcher.Matcher;
                            producerTopic = ProducerTopics.BLR_NOTIFIER;
                            break;
                        }
                    case SubscriptionType.LIVELOGS:
                        {
                            requiredMatcher = LiveLogsNotificationMatcher.Matcher;
                            producerTopic = ProducerTopics.LIVELOGS_NOTIFIER;
                            break;
                        }
                    case SubscriptionType.ACTIVE_DIRECTORY:
                        {
                            requiredMatcher = GenericPushNotificationMatcherFactory.Factory.GetMatcher(ProducerTopics.ACTIVEDIRECTORY_NOTIFIER, topicType);
                            producerTopic = ProducerTopics.ACTIVEDIRECTORY_NOTIFIER;
                            break;
                        }
                    case SubscriptionType.SERVICE_COMMCELL:
                        {
                            requiredMatcher = ServiceCommCellPushNotificationMatcher.Matcher;
                            producerTopic = ProducerTopics.SERVICE_NOTIFIER;
                            break;
                        }
                    case SubscriptionType.SUBTYPE_EDGE_AUDIT:
                        {
                            requiredMatcher = EdgeAuditQueueMatcher.Matcher;
                            producerTopic = ProducerTopics.CVMQTOPIC_EDGE_AUDIT;
                            break;
                        }
                }

                /**
                 * Handle the case where the activemq connection has gone bad, and needs to be reset 
                 * **/
                if (requiredMatcher != null && requiredMatcher.subscriber != null)
                {
                    // A matcher whose subscriber was never created skips this health check
                    // entirely.
                    IConnection mqConnection = requiredMatcher.subscriber.Connection;
                    Apache.NMS.ActiveMQ.Connection mqCon = null;

                    if (mqConnection != null)
                    {
                        mqCon = mqConnection as Apache.NMS.ActiveMQ.Connection;
                    }

                    // A deliberately paused connection is left alone, so this repair never undoes
                    // PauseOrResumeConnection.
                    if (!(requiredMatcher.subscriber.IsConnectionPaused))
                    {
                        // The connection counts as broken if it is missing, is not an ActiveMQ
                        // connection, has no transport, has a disconnected transport or is not
                        // started. An existing connection is closed before SetupMQ builds a new
                        // subscriber for the same topic.
                        if ((mqConnection == null) || (mqCon == null) || (mqCon.ITransport == null) || (!mqCon.ITransport.IsConnected) || (!mqConnection.IsStarted))
                        {
                            logger.DebugLvl("InitializeMatcher", 1, "Connection for matcher:[{0}] is in faulty state", producerTopic);

                            if (mqConnection != null)
                            {
                                logger.DebugLvl("InitializeMatcher", 1, "Closing connection for matcher:[{0}]", producerTopic);
                                mqConnection.Close();
                            }

                            logger.DebugLvl("InitializeMatcher", 1, "Reinitializing connection for matcher:[{0}]", producerTopic);
                            requiredMatcher.SetupMQ(producerTopic);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.DebugLvl("InitializeMatcher", 1, "Error in initializing matcher for topic: [{0}]", producerTopic);
                logger.LogException("InitializeMatcher", e);
            }
            return requiredMatcher;
        }
        /// <summary>
        /// Uses the same type-to-matcher mapping as InitializeMatcher but has no SUBTYPE_EDGE_AUDIT
        /// case, so that type and any other unmapped value do nothing.
        /// </summary>
        public static void PauseOrResumeConnection(int topicType, bool toPause)
        {
            SubscriptionType t = (SubscriptionType)topicType;
            PushNotificationMatcher requiredMatcher = null;
            NotifierLogger logger = new NotifierLogger();
            logger.DebugLvl("PauseOrResumeConnection", 1, "Request received to reset matcher connection. SubscriptionType[{0}] toPause[{1}]", t.ToString(), toPause);
            switch (t)
            {
                case SubscriptionType.JOB:
                    {
                        requiredMatcher = JobPushNotificationMatcher.Matcher;
                        break;
                    }
                case SubscriptionType.ALERT:
                    {
                        requiredMatcher = AlertPushNotificationMatcher.Matcher;
                        break;
                    }
                case SubscriptionType.EVENT:
                    {
                        requiredMatcher = EventPushNotificationMatcher.Matcher;
                        break;
                    }
                case SubscriptionType.BLR:
                    {
                        requiredMatcher = BLRPushNotificationMatcher.Matcher;
                        break;
                    }
                case SubscriptionType.LIVELOGS:
                    {                   
                        requiredMatcher = LiveLogsNotificationMatcher.Matcher;
                        break;
                    }
                case SubscriptionType.ACTIVE_DIRECTORY:
                    {
                        requiredMatcher = GenericPushNotificationMatcherFactory.Factory.GetMatcher(ProducerTopics.ACTIVEDIRECTORY_NOTIFIER, t);
                        break;
                    }
                case SubscriptionType.SERVICE_COMMCELL:
                    {                    
                        requiredMatcher = ServiceCommCellPushNotificationMatcher.Matcher;
                        break;
                    }
            }

            if (requiredMatcher != null)
            {
                if (toPause)
                {
                    requiredMatcher.subscriber.PauseConnection();
                }
                else
                {
                    requiredMatcher.subscriber.ResumeConnection();
                }
            }
        }
    }

    /// <summary>
    /// Process-wide singleton that creates and caches one generic matcher per producer topic.
    /// </summary>
    public class GenericPushNotificationMatcherFactory
    {
        private ConcurrentDictionary<ProducerTopics, GenericPushNotificationMatcher> genericMatcherHash;
        private NotifierLogger logger;
        private static GenericPushNotificationMatcherFactory factory;
        private static object lockObj = new object();
        
        private GenericPushNotificationMatcherFactory()
        {
            genericMatcherHash = new ConcurrentDictionary<ProducerTopics, GenericPushNotificationMatcher>();
            logger = new NotifierLogger();
        }

        /// <summary>
        /// Created on first access. The second null check inside the lock stops two threads that
        /// both saw null from each building a factory.
        /// </summary>
        public static GenericPushNotificationMatcherFactory Factory
        {
            get
            {
                if (factory == null)
                {
                    lock (lockObj)
                    {
                        if (factory == null)
                        {
                            factory = new GenericPushNotificationMatcherFactory();
                        }
                    }
                }
                return factory;
            }
        }

        /// <summary>
        /// A lock-free lookup serves cached topics. On a miss it locks the shared lockObj and
        /// checks again, so the matcher constructor, which connects to the broker, runs at most
        /// once per topic here. subscriptionType matters only on creation; a later call with the
        /// same topic returns the existing matcher whatever type it passes.
        /// </summary>
        public PushNotificationMatcher GetMatcher(ProducerTopics topic, SubscriptionType subscriptionType)
        {
            GenericPushNotificationMatcher matcher;
            if (!genericMatcherHash.TryGetValue(topic, out matcher))
            {
                lock(lockObj)
                {
                    if (!genericMatcherHash.TryGetValue(topic, out matcher))
                    {
                        matcher = new GenericPushNotificationMatcher(topic, subscriptionType);
                        matcher = genericMatcherHash.GetOrAdd(topic, matcher);
                    }
                }
            }
            return matcher;
        }
        /// <summary>
        /// Generic matcher that delivers only to console subscriptions, forwarding the message text
        /// unchanged. Its comet hook throws NotSupportedException, so a subscription with a
        /// non-DEFAULT IDPInfo type sent through it raises an exception that the receive handler
        /// logs.
        /// </summary>
        private class GenericPushNotificationMatcher : PushNotificationMatcher
        {
            private NotifierLogger logger;
            public GenericPushNotificationMatcher(ProducerTopics topic, SubscriptionType subscriptionType) : base(topic, subscriptionType)
            {
                logger = new NotifierLogger();
            }

            /// <summary>
            /// Each CONSOLE subscription gets the same messageStr through its own qClientId.
            /// MOBILEAPP subscriptions are left to the base class's mobile path.
            /// </summary>
            protected override void ProcessMQMessage(PushMessage message, List<NotifierSubscription> subscriptions)
            {
                if (subscriptions != null && subscriptions.Count() > 0)
                {
                    string messageStr = message.messageStr;
                    foreach (NotifierSubscription subscription in subscriptions)
                    {
                        if (subscription.targetConsoleType == NotificationTargetConsoleType.CONSOLE)
                        {
                            int qClientId = subscription.qClientId;
                            PrepareAndSendToConsumers(qClientId, messageStr, subscription);
                        }
                    }
                }
            }

            protected override void ProcessCometContextPushMessage(ref string message, NotifierSubscription subscription)
            {
                throw new NotSupportedException();
            }
        }
    }
}
