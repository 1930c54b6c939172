using System.Linq;

namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// Reads global parameters from MM_CONFIG, each call through its own short-lived context.
    /// </summary>
    public class CVTaskMgrUtilDBContext : ICVTaskMgrUtilDBContext
    {
        /// <summary>
        /// Returns the MM_CONFIG value of the key, or defaultValue when there is none.
        /// </summary>
        public string getGlobalParamValueString(string key, string defaultValue)
        {
            using (CommServDBORMContext db = new CommServDBORMContext())
            {
                string value = db.MM_CONFIG.Where(x => x.Name == key).Select(x => x.Value).FirstOrDefault();
                return value ?? defaultValue;
            }
        }
    }
}
