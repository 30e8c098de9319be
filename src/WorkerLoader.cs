/*
 * Turns a worker name into a file path, loads that file with NativeLibrary and then looks up its
 * exports until it is freed. WorkerLoaderInitialize must run first: it sets extractionNameAndPath,
 * extracts the resource when no DefaultSSMPath is given, checks the file exists and stores the
 * handle. WorkerLoaderGetProcAddress depends on that handle. WorkerLoaderTerminate frees the
 * handle and deletes only a folder this class created, so a DefaultSSMPath folder is left alone.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Drarivan.Loader.Net
{
    /// <summary>
    /// Each property asks RuntimeInformation again on every get; nothing is cached.
    /// </summary>
    internal static class NativeOS
    {
        public static bool IsWindows
        {
            get { return RuntimeInformation.IsOSPlatform(OSPlatform.Windows); }
        }

        public static bool IsLinux
        {
            get { return RuntimeInformation.IsOSPlatform(OSPlatform.Linux); }
        }
    }

    [Serializable]
    public class WorkerLoaderException : Exception
    {
        public WorkerLoaderException(string message) : base(message) { }
        public WorkerLoaderException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Loads the native worker library: from DefaultSSMPath when that is set, else from the embedded
    /// resource of this assembly, written to a folder of its own under the temporary folder.
    /// </summary>
    internal class WorkerLoader
    {
        /// <summary>
        /// IntPtr.Zero means nothing is loaded; WorkerLoaderGetProcAddress and
        /// WorkerLoaderTerminate both test for it.
        /// </summary>
        private IntPtr libraryHandle = IntPtr.Zero;
        private string extractionNameAndPath = "";
        /// <summary>
        /// Stays null when DefaultSSMPath is used, which keeps WorkerLoaderTerminate from deleting
        /// a folder it did not create.
        /// </summary>
        private string extractionFolder;

        /// <summary>
        /// Read only inside WorkerLoaderInitialize, so it must be set before that call; null or
        /// empty selects extraction.
        /// </summary>
        public string DefaultSSMPath { get; set; }

        public void WorkerLoaderInitialize(string workerName, string guid, string resourceName)
        {
            if (!string.IsNullOrEmpty(DefaultSSMPath))
            {
                // For example, "/opt/w" and "libw.so" give "/opt/w/libw.so"; nothing is copied, so
                // the file must already be there.
                extractionNameAndPath = Path.Combine(DefaultSSMPath, workerName);
            }
            else
            {
                // A new folder that only this user can write: no one else can place or swap the file there.
                extractionFolder = Directory.CreateTempSubdirectory(guid).FullName;
                // The guid is only the folder name prefix, and the runtime adds random characters,
                // so two calls with the same guid get different folders.
                extractionNameAndPath = Path.Combine(extractionFolder, workerName);
                ExtractResource(resourceName);
            }
            // Covers both branches, so a missing file fails here with its path instead of inside
            // NativeLibrary.Load.
            if (!File.Exists(extractionNameAndPath))
            {
                throw new WorkerLoaderException("The worker library was not found: " + extractionNameAndPath);
            }
            try
            {
                libraryHandle = NativeLibrary.Load(extractionNameAndPath);
            }
            catch (Exception e) when (e is DllNotFoundException || e is BadImageFormatException)
            {
                // Only these two exception types are wrapped; any other exception from Load
                // propagates unchanged.
                throw new WorkerLoaderException("The worker library could not be loaded: " + extractionNameAndPath, e);
            }
        }

        public void WorkerLoaderInitializeMemory(string workerName, string guid, string resourceName)
        {
            WorkerLoaderInitialize(workerName, guid, resourceName);
        }

        public IntPtr WorkerLoaderGetProcAddress(string name)
        {
            IntPtr address;
            // Because of the short-circuit, TryGetExport is never called with a zero handle.
            if (libraryHandle != IntPtr.Zero && NativeLibrary.TryGetExport(libraryHandle, name, out address))
            {
                return address;
            }
            return IntPtr.Zero;
        }

        public void WorkerLoaderTerminate()
        {
            if (libraryHandle != IntPtr.Zero)
            {
                NativeLibrary.Free(libraryHandle);
                // Resetting the handle makes a second Terminate call skip Free.
                libraryHandle = IntPtr.Zero;
            }
            if (extractionFolder != null && Directory.Exists(extractionFolder))
            {
                // The library is freed first because Windows does not allow a loaded DLL file to
                // be deleted. The recursive delete also removes the extracted file.
                Directory.Delete(extractionFolder, true);
            }
            extractionFolder = null;
        }

        public string GetExtractionNameAndPath()
        {
            return extractionNameAndPath;
        }

        private void ExtractResource(string resourceName)
        {
            // The name must match the manifest name exactly, and a null stream means no resource
            // has that name.
            using (Stream resource = typeof(WorkerLoader).Assembly.GetManifestResourceStream(resourceName))
            {
                if (resource == null)
                {
                    throw new WorkerLoaderException("The worker resource was not found: " + resourceName);
                }
                // File.Create overwrites any file with that name.
                using (FileStream file = File.Create(extractionNameAndPath))
                {
                    resource.CopyTo(file);
                }
            }
        }
    }
}
