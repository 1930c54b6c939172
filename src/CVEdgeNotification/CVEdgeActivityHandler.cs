using ApiMsg;

namespace CVEdgeNotification
{
    /// <summary>
    /// Records the activities of an Edge audit request; index requests record nothing.
    /// </summary>
    public class CVEdgeActivityHandler
    {
        public void ProcessEdgeActivity(EdgeAuditRequest request)
        {
            if (request.isIndexOperation || request.activityList == null)
            {
                return;
            }
            CVShareActivityHandler handler = new CVShareActivityHandler();
            foreach (EdgeActivity activity in request.activityList)
            {
                handler.ProcessShareActivity(activity);
            }
        }
    }
}
