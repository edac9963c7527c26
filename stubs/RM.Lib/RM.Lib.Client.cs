// Stand-in for the framework library RM.Lib.Client: the sign-in service is not rebuilt.
using System.Diagnostics;

namespace RM.Lib.Client
{
    public static class RMSLoginClient
    {
        // Stand-in: accepts every login and makes the user the session's user.
        public static void LoginWin32(string codUsuario, string password, string connStr, string driver, string workstationId, bool useCache, bool win32)
        {
            RMSSession.CodUsuario = codUsuario;
            Trace.WriteLine(string.Format("LoginWin32: {0}; {1}; {2}; {3}", codUsuario, connStr, driver, workstationId));
        }
    }
}
