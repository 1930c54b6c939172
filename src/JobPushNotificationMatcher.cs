/*
 * Decides which subscribers receive a job push message and trims the job list to what each one
 * asked for. One lazily built instance, reached through Matcher, is given the jobs topic and jobs
 * subscription type by its base constructor. ProcessMQMessage gives each NEW_COMET subscription
 * its own copy of the payload and passes it through DoesSubscriptionMatchPushMessage. That check
 * applies, in order, an entity-id filter, a job-history subtype check, and job-type and client
 * filters, and the last may re-encode the payload with only the matching jobs.
 * ProcessCometContextPushMessage stamps each job summary with the subscription's commcell id and,
 * where blank, its name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GALLANIX.MQ.Base;
using XmlManagedMsg;

namespace GALLANIX.MQ.Processor
{
    public class JobPushNotificationMatcher: PushNotificationMatcher
    {
        private static JobPushNotificationMatcher matcher = null;
        private static Object lockObj = new Object();
        private NotifierLogger logger;
        /// <summary>
        /// Private constructor used only by Matcher; it registers Android and iOS as target mobile
        /// apps and enables localization.
        /// </summary>
        private JobPushNotificationMatcher() : base(ApiMsg.ProducerTopics.JOBS, ApiMsg.SubscriptionType.JOBS)
        {
            logger = new NotifierLogger();
            targetMobileAppsForMatcher.Add(ApiMsg.DM2ClientType.ANDROID);
            targetMobileAppsForMatcher.Add(ApiMsg.DM2ClientType.IOS);
            isLocalizationSupported = true;
        }
        /// <summary>
        /// Double-checked locking creates the single instance once; a failed construction is
        /// logged, null is returned, and the next access retries.
        /// </summary>
        public static JobPushNotificationMatcher Matcher
        {
            get
            {
                if (matcher == null)
                {
                    lock (lockObj)
                    {
                        if (matcher == null)
                        {
                            try
                            {
                                matcher = new JobPushNotificationMatcher(); 
                            }
                            catch (Exception ex)
                            {
                                matcher = null;
                                new NotifierLogger().LogException("JobPushNotificationMatcher::Matcher",ex);
                            }
                        }
                    }
                }
                return matcher;
            }
        }
        protected override void ProcessMQMessage(ApiMsg.PushMessage message, List<NotifierSubscription> subscriptions)
        {
            if (subscriptions != null && subscriptions.Count() > 0)
            {
              string messageForPushNotification = message.messageStr;
                foreach (NotifierSubscription sub in subscriptions)
                {
                    if (sub.targetConsoleType == ApiMsg.NotificationTargetConsoleType.NEW_COMET) 
                    {
                        // Each subscriber starts from the original payload, so a job list trimmed
                        // for one subscription never leaks into the next.
                        string messageForConsumer = messageForPushNotification;
                        if (DoesSubscriptionMatchPushMessage(message, sub, ref messageForConsumer)) //If push message is global or if it matches subscription filters
                        {
                            int qClientId = sub.qClientId;
                            logger.DebugLvl("ProcessJobMessage", 5, "Preparing to send update for jobId:[{0}] to subscription:[{1}]",
                                        message.entityId, sub.subscriptionId);
                            PrepareAndSendToConsumers(qClientId, messageForConsumer, sub);
                        }
                    }
                }
            }
        }
        protected override void ProcessMobileMQMessage(ApiMsg.PushMessage message, List<NotifierSubscription> mobileSubscriptions)
        {
            return;
        }

        
        protected bool DoesSubscriptionMatchPushMessage(ApiMsg.PushMessage message, NotifierSubscription subscription, ref string messageForPushNotification)
        {
            string methodName = "DoesSubscriptionMatchPushMessage";
            int msgEntityId = message.entityId;
            // The entity-id filter applies only when the message carries no positive subscription
            // id.
            bool isSubscriptionIdSet = message.issubscriptionIdSet; // message from jobManger with subscriptionId, will not be considered for EntityIds but based on IDx5 filter conditions
            // For example, a subscription with entity ids 101 and 102 rejects a message for entity
            // 205 that has no subscription id, but accepts it if the message carries subscription
            // id 9.
            if (!isSubscriptionIdSet || (isSubscriptionIdSet && message.subscriptionId <= 0))
            {
                if (subscription.filter != null && subscription.filter.filterIds != null && subscription.filter.filterIds.entityIds != null &&
                                    subscription.filter.filterIds.entityIds.Count > 0 && !subscription.filter.filterIds.entityIds.Contains(msgEntityId)) //no match
                {
                    return false;
                }
            }
            // Job-history messages reach only subscriptions whose filter asks for job history, and
            // the next block keeps job-history subscriptions away from all other messages.
            if (message.subOpType == ApiMsg.SubscriptionSubType.SUB_V5_NAV_JOB_HISTORY)
            {
                if (subscription.filter == null || subscription.filter.subType != ApiMsg.SubscriptionSubType.SUB_V5_NAV_JOB_HISTORY)
                {
                    return false;
                }
            }
            if (message.subOpType != ApiMsg.SubscriptionSubType.SUB_V5_NAV_JOB_HISTORY)
            {
                if (subscription.filter != null && subscription.filter.subType == ApiMsg.SubscriptionSubType.SUB_V5_NAV_JOB_HISTORY)
                {
                    return false;
                }

                // Register-with-notifier messages and subscriptions without a filter skip
                // job-level filtering and match.
                if (message.subOpType != ApiMsg.SubscriptionSubType.SUB_V5_REGISTER_WITH_NOTIFER && subscription.filter != null)
                {

                    bool jobTypeFilterAvail = (subscription.filter.jobNotificationFilter != null && subscription.filter.jobNotificationFilter.jobTypeList != null &&
                                                                    subscription.filter.jobNotificationFilter.jobTypeList.Count() > 0);
                    bool clientFilterAvail = subscription.filter.client != null;
                    // Without a job-type list or a client, the subscription takes every job and
                    // the payload stays unchanged.
                    if (!jobTypeFilterAvail && !clientFilterAvail)
                    {
                        return true; //no filters supplied
                    }
                    try
                    {
                        JobManagerMsg.JobListResponse jobListResponse = new JobManagerMsg.JobListResponse();
                        XMLDecoder.ReadXml(messageForPushNotification, jobListResponse);
                        var matchingJobListResponse = new JobManagerMsg.JobListResponse
                        {
                            jobs = new List<JobManagerMsg.Job>()
                        }; 
                        // An empty or missing job list falls through to a match with the payload
                        // unchanged.
                        if (jobListResponse.jobs != null && jobListResponse.jobs.Count() > 0) //filter
                        {
                            foreach (JobManagerMsg.Job job in jobListResponse.jobs)
                            {
                                // With job types {4} and client 7, jobs of type 4 on client 7 are
                                // kept, while type 4 on client 9 and type 2 on client 7 are
                                // dropped.
                                if (!jobTypeFilterAvail || (job?.jobSummary != null && subscription.filter.jobNotificationFilter.jobTypeList.Contains(job.jobSummary.opType))) //either no jobType filters or job opType is filtered
                                {
                                    if (clientFilterAvail)
                                    {
                                        // When a client filter is set, a job with no subclient is
                                        // dropped along with jobs from other clients.
                                        if (job?.jobSummary?.subclient == null || job.jobSummary.subclient.clientId != subscription.filter.client.clientId)
                                        {
                                            continue;
                                        }
                                    }

                                    matchingJobListResponse.jobs.Add(job);
                                }
                            }
                            if (matchingJobListResponse.jobs.Count() > 0)
                            {
                                // The payload for this subscriber becomes only the matching jobs.
                                messageForPushNotification = XMLEncoder.encode(matchingJobListResponse);
                                logger.DebugLvl(methodName, 5, "Job list response [{0}] sent for subscription:[{1}]", messageForPushNotification, subscription.subscriptionId);
                            }
                            else //no match
                            {
                                logger.DebugLvl(methodName, 5, "Not matching job list response [{0}] sent for subscription:[{1}]", messageForPushNotification, subscription.subscriptionId);
                                return false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any decode or encode failure is logged and treated as no match.
                        logger.DebugLvl(methodName, 1, "Error in serializing job list response [{0}] for subscription:[{1}]", messageForPushNotification, subscription.subscriptionId);
                        logger.LogException(methodName, ex);
                        return false;
                    }
                }

            }
            return true;
        }


        protected override void ProcessCometContextPushMessage(ref string message, NotifierSubscription subscription)
        {
            var commcellEntity = this.GetCommcellEntityForComet(subscription);

            JobManagerMsg.JobListResponse jobListResponse = new JobManagerMsg.JobListResponse();
            jobListResponse = (JobManagerMsg.JobListResponse)XMLDecoder.ReadXml(message, jobListResponse);


            // Jobs with no summary are dropped because the loop below writes into each summary.
            jobListResponse?.jobs?.RemoveAll(x => x == null || x.jobSummary == null);
            jobListResponse?.jobs?.ForEach(x =>
            {
                // The commcell id is always overwritten; the name is filled in only when it is
                // blank.
                x.jobSummary.commcellId = commcellEntity.commCellId;

                x.jobSummary.commcellName = string.IsNullOrWhiteSpace(x.jobSummary.commcellName) ? commcellEntity.commCellName : x.jobSummary.commcellName;
            }
            );

            message = XMLEncoder.encode(jobListResponse);
        }
    }
}
