/*
 * Accepts a profiling entry and does nothing with it; the body is empty.
 */
namespace Telnetix.Lib.Utilities
{
    public static class Logging
    {
        public static void WriteToProfile(string source, string methodName, long duration, string data)
        {
        }
    }
}
