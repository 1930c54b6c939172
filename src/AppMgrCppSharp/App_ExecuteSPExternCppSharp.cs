/*
 * Answers one procedure id by reading the distinct qclient ids of ServiceCommCell_Properties_List
 * subscriptions and returning them as XML. One database context lives as long as the object, so
 * callers dispose of it when done.
 */
using System;
using System.Linq;
using ApiMsg;
using GALLANIX.MQ.Base;
using GALLANIX.WebServer.Services;
using XmlManagedMsg;

namespace AppMgrCppSharp
{
    /// <summary>
    /// Runs the named procedures against the CommServ database through its own context.
    /// </summary>
    public class App_ExecuteSPExternCppSharp : IDisposable
    {
        private readonly CommServDBORMContext db = new CommServDBORMContext();

        /// <summary>
        /// Runs the procedure and puts its XML answer in responseXml; returns an Error_Code.
        /// </summary>
        public int executeStoredProcedure(uint proc, string requestXml, ref string responseXml)
        {
            // Any other id returns at once without touching the database, leaving responseXml as
            // passed.
            if (proc != (uint)EVX_Proc_Definitions.TMMGR_GET_WEBCONSOLES_SUPPORTING_SERVICE_COMMCELL_PROPERTIES)
            {
                return (int)Error_Code.ERR_UNKNOWN_PROCEDURE;
            }
            try
            {
                GetServiceCommcellPropertiesSubscriptionResponse response = new GetServiceCommcellPropertiesSubscriptionResponse();
                // Distinct keeps one entry per qclient, so rows for 5, 5 and 8 give [5, 8].
                response.qClientIdList = db.AppNotificationSubscription
                    .Where(x => x.Type == (int)SubscriptionType.ServiceCommCell_Properties_List)
                    .Select(x => x.QclientId).Distinct().ToList();
                responseXml = XMLEncoder.encode(response);
                return (int)Error_Code.ERR_SUCCESS;
            }
            catch (Exception ex)
            {
                // A database or encoding failure is logged and leaves responseXml unchanged.
                new NotifierLogger().LogException("App_ExecuteSPExternCppSharp::executeStoredProcedure", ex);
                return (int)Error_Code.ERR_DATABASE_FAILURE;
            }
        }

        public void Dispose()
        {
            db.Dispose();
        }
    }
}
