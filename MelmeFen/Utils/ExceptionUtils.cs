using System;
using log4net;

namespace MelmeFen.Utils
{
    public static class ExceptionUtils
    {
        private static readonly ILog _log = LogManager.GetLogger("MelmeFen");

        public static void LogException(Exception ex, string context = null)
        {
            if (ex == null)
                return;
            _log.Error(context ?? ex.Message, ex);
        }
    }

    public static class ExceptionExtensions
    {
        public static void LogException(this Exception ex, string context = null)
        {
            ExceptionUtils.LogException(ex, context);
        }
    }

    public static class TryCatch
    {
        /// <summary>
        /// Runs the action; an exception is logged, or only swallowed when <paramref name="silent"/> is set.
        /// </summary>
        public static void Run(Action action, bool silent = false)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                if (!silent)
                    ex.LogException();
            }
        }
    }
}
