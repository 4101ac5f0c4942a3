using System;
using System.Collections.Concurrent;

namespace Server.Management
{
    /// <summary>
    /// Codes handed out by api/Auth; each one is good for a single verification.
    /// </summary>
    public static class OnetimeCodeManage
    {
        private static readonly ConcurrentDictionary<string, DateTime> codes = new ConcurrentDictionary<string, DateTime>();

        public static string GenerateCode()
        {
            string code = Guid.NewGuid().ToString("N");
            codes[code] = DateTime.Now;
            return code;
        }

        public static bool Verify(string code)
        {
            DateTime issued;
            return code != null && codes.TryRemove(code, out issued);
        }
    }
}
