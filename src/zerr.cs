using System;

namespace util
{
    /// <summary>
    /// Error log: writes to standard error.
    /// </summary>
    static class zerr
    {
        public static void err(string message, Exception e)
        {
            Console.Error.WriteLine("{0}: {1}", message, e);
        }
    }
}
