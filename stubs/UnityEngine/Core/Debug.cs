// Stand-in for Unity's Debug: the log goes to standard error (the host's log).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unity's overloads taking a context object are absent in this stub, as are LogException,
    /// LogFormat and Assert.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message == null ? "Null" : message.ToString());
        }

        public static void LogWarning(object message)
        {
            Console.Error.WriteLine("Warning: " + (message == null ? "Null" : message.ToString()));
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + (message == null ? "Null" : message.ToString()));
        }

        internal static void LogExceptionInternal(Exception e)
        {
            if (e is System.Reflection.TargetInvocationException && e.InnerException != null) e = e.InnerException;
            StandIn.Engine.RecordException(e);
            Console.Error.WriteLine("Exception: " + e);
        }
    }
}
