using System;

namespace GALLANIX.MQ.Base
{
    /// <summary>
    /// Writes log lines to standard output. Debug lines are written when their level is at most
    /// the DebugLevel setting (1 when unset), read again on each call.
    /// </summary>
    public class NotifierLogger
    {
        private const int DEFAULT_DEBUG_LEVEL = 1;

        public void DebugLvl(string tag, int level, string format, params object[] args)
        {
            if (level > GetDebugLevel())
            {
                return;
            }
            // A text with no arguments is written as it is, so braces in it do no harm.
            string text = (args == null || args.Length == 0) ? format : String.Format(format, args);
            Write(tag, text);
        }

        public void LogException(string tag, Exception e)
        {
            Write(tag, "Exception: " + e);
        }

        private static int GetDebugLevel()
        {
            int level;
            return int.TryParse(ProcessorSettings.Get("DebugLevel"), out level) ? level : DEFAULT_DEBUG_LEVEL;
        }

        private static void Write(string tag, string text)
        {
            Console.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}", DateTime.Now, Environment.CurrentManagedThreadId, tag, text);
        }
    }
}
