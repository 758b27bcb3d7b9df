/*
 * P/Invoke declarations for reading a value from an INI file and for asking WinINet whether the
 * machine is connected.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Custom.Utils
{
    public static class WinApi
    {
        /// <summary>
        /// Flag bits of InternetGetConnectedState's output; only two are named.
        /// </summary>
        [System.Flags]
        public enum InternetConnectionState_e : int
        {
            INTERNET_CONNECTION_LAN = 0x02,
            INTERNET_CONNECTION_OFFLINE = 0x20
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        [DllImport("wininet.dll")]
        public static extern bool InternetGetConnectedState(ref InternetConnectionState_e lpdwFlags, int dwReserved);
    }
}
