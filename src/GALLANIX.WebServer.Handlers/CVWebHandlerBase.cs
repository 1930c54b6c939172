namespace GALLANIX.WebServer.Handlers
{
    /// <summary>
    /// Base of the push notification matchers.
    /// </summary>
    public abstract class CVWebHandlerBase
    {
    }
}
