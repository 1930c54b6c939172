/*
 * Stores the share activities detected for one client in the EdgeDetectedNotification table and
 * reads them back. Each record keeps the activity encoded as XML and its subscriber list as JSON.
 * The summary loads every record of the client, joins them with share names and browse links from
 * CVShareSubscriptionCache, and groups them. Each method opens its own short-lived database
 * context, so the client id is the only state shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using ApiMsg;
using CVEdgeNotification.Model;
using GALLANIX.MQ.Base;
using GALLANIX.WebServer.Services;
using Microsoft.EntityFrameworkCore;
using XmlManagedMsg;

namespace CVEdgeNotification
{
    /// <summary>
    /// The detected share notifications of one client, stored in EdgeDetectedNotification.
    /// </summary>
    public class CVNotificationDetectectedData
    {
        /// <summary>
        /// Limits every insert, query and delete of this instance to this client's records.
        /// </summary>
        private readonly int clientId;

        public CVNotificationDetectectedData(int clientId)
        {
            this.clientId = clientId;
        }

        /// <summary>
        /// Records the activity for this client with its subscribers (stored as JSON). An activity
        /// without a creation time is stamped with the current time (Unix seconds).
        /// </summary>
        public void AddDetectedNotification(EdgeActivity activity, List<NotificationSubscription> subscriptions)
        {
            // A creation time of 0 counts as unset. The stamp is written onto the caller's
            // activity before encoding, so the stored XML and CreatedTime carry the same value.
            if (activity.createdTime == 0)
            {
                activity.createdTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            }
            using (CommServDBORMContext db = new CommServDBORMContext())
            {
                db.EdgeDetectedNotification.Add(new EdgeDetectedNotification()
                {
                    ClientId = clientId,
                    ShareId = activity.shareId,
                    EdgeActivityType = (int)activity.type,
                    EdgeActivityXml = XMLEncoder.encode(activity),
                    Subscriptions = JsonSerializer.Serialize(subscriptions),
                    CreatedTime = activity.createdTime
                });
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Groups this client's records by share and activity type, each group oldest first.
        /// </summary>
        public List<NotificationSummary> GetNotificationSummary()
        {
            List<EdgeDetectedNotification> records;
            using (CommServDBORMContext db = new CommServDBORMContext())
            {
                // ThenBy(Id) gives records stamped in the same second a fixed order. GroupBy below
                // keeps this order, so each group's list comes out oldest first.
                records = db.EdgeDetectedNotification.Where(x => x.ClientId == clientId)
                    .OrderBy(x => x.CreatedTime).ThenBy(x => x.Id).ToList();
            }
            // One lookup covers all distinct share ids. A share that is not found leaves shareName
            // and browseUrl null in its entries below.
            Dictionary<int, ShareInfo> shares = new CVShareSubscriptionCache(clientId)
                .GetShareInfoForIds(records.Select(x => x.ShareId).Distinct().ToList())
                .ToDictionary(x => x.shareId);

            // For example, records of share 5 and type 1 at times 100 and 90 form one group, with
            // count 2, minCreatedTime 90, and the record at 90 listed first.
            return records.GroupBy(x => new { x.ShareId, x.EdgeActivityType })
                .Select(g => new NotificationSummary()
                {
                    shareId = g.Key.ShareId,
                    edgeActivityType = (EdgeActivityType)g.Key.EdgeActivityType,
                    count = g.Count(),
                    minCreatedTime = g.Min(x => x.CreatedTime),
                    detectedNotificationList = g.Select(x => new DetectedNotificationsInfo()
                    {
                        _id = x.Id,
                        shareId = x.ShareId,
                        shareName = shares.ContainsKey(x.ShareId) ? shares[x.ShareId].shareName : null,
                        browseUrl = shares.ContainsKey(x.ShareId) ? shares[x.ShareId].browseUrl : null,
                        edgeActivityType = (EdgeActivityType)x.EdgeActivityType,
                        edgeActivityXml = x.EdgeActivityXml,
                        subscriptions = ReadSubscriptions(x.Subscriptions)
                    }).ToList()
                }).ToList();
        }

        /// <summary>
        /// Deletes this client's records with the given ids and returns how many were deleted.
        /// </summary>
        public int RemoveDetectedNotifications(List<int> ids)
        {
            using (CommServDBORMContext db = new CommServDBORMContext())
            {
                // ExecuteDelete runs a single DELETE in the database without loading the rows. Ids
                // that belong to other clients are neither removed nor counted, and an empty list
                // returns 0.
                return db.EdgeDetectedNotification.Where(x => x.ClientId == clientId && ids.Contains(x.Id)).ExecuteDelete();
            }
        }

        /// <summary>
        /// Decodes the stored subscriber list; unreadable text gives an empty list.
        /// </summary>
        private static List<NotificationSubscription> ReadSubscriptions(string json)
        {
            try
            {
                // Stored text of "null" deserializes to null, which also becomes an empty list.
                return string.IsNullOrEmpty(json) ? new List<NotificationSubscription>()
                    : JsonSerializer.Deserialize<List<NotificationSubscription>>(json) ?? new List<NotificationSubscription>();
            }
            catch (JsonException ex)
            {
                // The bad record is logged and still appears with no subscribers, so one
                // unreadable row does not fail the whole summary.
                new NotifierLogger().LogException("CVNotificationDetectectedData::ReadSubscriptions", ex);
                return new List<NotificationSubscription>();
            }
        }
    }
}
