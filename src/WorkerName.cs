/*
 * Builds the file name of the native worker library for the current OS and process width. For
 * example, 64-bit Windows gives Drarivan.BarcodeXpress14.WorkerExports64.ssm, and a 32-bit process
 * elsewhere gives Drarivan.BarcodeXpress14.WorkerExportsNetCore.ssm.
 */
using Drarivan.Loader.Net;

namespace Drarivan.Common
{
    internal class WorkerName
    {
        private const int majorVersion = 14;
        private const string libExtension = ".ssm";

        private WorkerName()
        {
        }

        private static string archString
        {
            get
            {
                // IntPtr.Size is 8 only in a 64-bit process, so only then is "64" added to the
                // name.
                if ((8) == System.IntPtr.Size)
                {
                    return "64";
                }
                return "";
            }
        }
        internal static string workerDLL
        {
            get
            {
                if (NativeOS.IsWindows)
                    return "Drarivan.BarcodeXpress" + majorVersion + ".WorkerExports" + archString + libExtension;
                else
                    return "Drarivan.BarcodeXpress" + majorVersion + ".WorkerExportsNetCore" + archString + libExtension;
            }
        }
    }

} // namespace Drarivan.Common
