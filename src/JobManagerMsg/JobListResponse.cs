/*
 * Nests a job list three levels deep: each job's summary carries an operation type, a commcell id
 * and name, and the client id of its subclient.
 */
using System.Collections.Generic;

namespace JobManagerMsg
{
    public class JobListResponse
    {
        public List<Job> jobs { get; set; }
    }

    public class Job
    {
        public JobSummary jobSummary { get; set; }
    }

    public class JobSummary
    {
        public int opType { get; set; }
        public JobSubclient subclient { get; set; }
        public int commcellId { get; set; }
        public string commcellName { get; set; }
    }

    public class JobSubclient
    {
        public int clientId { get; set; }
    }
}
