/*
 * Reads the CommCell name and ids from ProcessorSettings; the constructor ignores its clientId.
 */
using GALLANIX.MQ.Base;

namespace AppMgrCppSharp
{
    /// <summary>
    /// CommCell and client details, read from the settings (CommCellName, CommCellId, LocalClientId).
    /// </summary>
    public class CVClientCppSharp
    {
        public CVClientCppSharp(int clientId)
        {
        }

        public void getCommcellName(ref string name)
        {
            name = ProcessorSettings.Get("CommCellName") ?? string.Empty;
        }

        public void getCommCellId(ref uint id)
        {
            // A missing or non-numeric setting makes TryParse write 0 over the caller's value;
            // GetLocalClientId does the same.
            uint.TryParse(ProcessorSettings.Get("CommCellId"), out id);
        }

        public static void GetLocalClientId(ref uint id)
        {
            uint.TryParse(ProcessorSettings.Get("LocalClientId"), out id);
        }
    }
}
