using System;
using System.IO;
using Microsoft.Extensions.Configuration;

namespace GALLANIX.MQ.Base
{
    /// <summary>
    /// Reads appsettings.json beside the program, with environment variables (Section__Key)
    /// overriding it. The file is read again on each call, so a changed value is seen at once.
    /// </summary>
    public static class ProcessorSettings
    {
        public static string Get(string key)
        {
            return new ConfigurationBuilder()
                .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"), optional: true, reloadOnChange: false)
                .AddEnvironmentVariables()
                .Build()[key];
        }
    }
}
