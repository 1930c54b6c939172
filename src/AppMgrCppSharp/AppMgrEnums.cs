namespace AppMgrCppSharp
{
    /// <summary>
    /// Codes returned by executeStoredProcedure.
    /// </summary>
    public enum Error_Code
    {
        ERR_SUCCESS = 0,
        ERR_UNKNOWN_PROCEDURE = 1,
        ERR_DATABASE_FAILURE = 2
    }

    /// <summary>
    /// Procedures that executeStoredProcedure runs.
    /// </summary>
    public enum EVX_Proc_Definitions
    {
        TMMGR_GET_WEBCONSOLES_SUPPORTING_SERVICE_COMMCELL_PROPERTIES = 1
    }
}
