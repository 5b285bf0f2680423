/*
 * Holds the string passed to Init and returns it to assembly code on request.
 */
namespace TelreNo
{
    public static class Util
    {
        static string cfg;
        public static void Init(string configStr)
        {
            cfg = configStr;
        }
       internal static string GetSettedConfigString()
        {
            return cfg;
        }
    }
}
