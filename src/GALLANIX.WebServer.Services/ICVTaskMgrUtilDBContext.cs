namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// Reads global parameters.
    /// </summary>
    public interface ICVTaskMgrUtilDBContext
    {
        string getGlobalParamValueString(string key, string defaultValue);
    }
}
