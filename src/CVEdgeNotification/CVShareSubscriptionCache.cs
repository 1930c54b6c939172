using System.Collections.Generic;
using System.Linq;
using CVEdgeNotification.Model;
using GALLANIX.WebServer.Services;

namespace CVEdgeNotification
{
    /// <summary>
    /// Looks up the Edge Drive shares of one client.
    /// </summary>
    public class CVShareSubscriptionCache
    {
        private readonly int clientId;

        public CVShareSubscriptionCache(int clientId)
        {
            this.clientId = clientId;
        }

        /// <summary>
        /// Returns the shares of this client with the given ids.
        /// </summary>
        public List<ShareInfo> GetShareInfoForIds(List<int> shareIds)
        {
            using (CommServDBORMContext db = new CommServDBORMContext())
            {
                return db.EdgeShare
                    .Where(s => s.ClientId == clientId && shareIds.Contains(s.ShareId))
                    .Select(s => new ShareInfo() { shareId = s.ShareId, shareName = s.ShareName, itemGuid = s.ItemGuid, browseUrl = s.BrowseUrl })
                    .ToList();
            }
        }
    }
}
