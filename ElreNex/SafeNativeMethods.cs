using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace ElreNex
{
    /// <summary>
    /// Imported with CharSet.Unicode, so it binds to the wide-character GetPrivateProfileStringW;
    /// size is the StringBuilder capacity in characters, and the returned count excludes the
    /// terminator.
    /// </summary>
    internal static class SafeNativeMethods
    {
        /// <summary>
        /// Retrieves a string from the specified section in an initialization file.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString", CharSet = CharSet.Unicode)]
        //Puts the Unicode char set marshaling on the DLL entry points that are called. 
        internal static extern int GetPrivateProfileString(
         string section,
         string key,
         string def,
         System.Text.StringBuilder retVal,  //Out param
         int size,
         string filePath);
    }
}
