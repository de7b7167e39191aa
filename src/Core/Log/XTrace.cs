using System;

namespace Pribetix.Core.Log
{
    /// <summary>
    /// 日志: writes what the library catches to standard error.
    /// </summary>
    public static class XTrace
    {
        /// <summary>
        /// Writes the whole exception, its message and stack trace, to standard error.
        /// </summary>
        public static void WriteException(Exception ex)
        {
            Console.Error.WriteLine(ex);
        }
    }
}
