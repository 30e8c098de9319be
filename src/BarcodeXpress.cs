/*
 * Wraps one native barcode engine instance as a component. The constructor loads the worker
 * library, creates a workspace and a barcode handle inside it, and passes that handle on to the
 * Licensing, Writer and Reader objects it exposes. Each native call returns an int, which is
 * handed to ErrorHandler.HandleBarcodeError when it is non-zero. Dispose destroys the barcode
 * handle, then the workspace, and then unloads the library.
 */
using Drarivan.Common;
using Drarivan.HdibMethods;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
namespace Drarivan.BarcodeXpressSdk
{
    public class BarcodeXpress : Component
    {
        private bool disposed;
        public Writer writer;
        public Reader reader;
        private const int USELESS_PARAM = 17;
        private const int CONTROL_TYPE_DotNetCore = 2;
        private const string barcodeXpressVersion = "BarcodeXpress14";
        private Licensing licensing;
        internal IntPtr BarcodeId;
        private IntPtr WorkspaceId;
        /// <summary>
        /// Held in a field so the delegate given to native code in WorkerInitialize stays
        /// reachable, and is not collected, for as long as this object lives.
        /// </summary>
        internal WorkerImports.DesignRunProc ptrDesignRun;
        public BarcodeXpress() : this(null)
        {
        }
        /// <summary>
        /// The order matters. The library must be loaded before any worker call, and BarcodeId must
        /// exist before Licensing and Reader are built from it; Writer receives this object
        /// instead. These errors are handled without a barcode handle, so a 9011 here gets only the
        /// generic license message.
        /// </summary>
        public BarcodeXpress(string ssmDirectory)
        {
            int result = 0;
            WorkerImports.LoadWorkerDllFromResource(ssmDirectory);
            ptrDesignRun = new WorkerImports.DesignRunProc(OnDesignRun);
            result = WorkerImports.WorkerInitialize(out WorkspaceId, barcodeXpressVersion, CONTROL_TYPE_DotNetCore, ptrDesignRun, IntPtr.Zero);
            if (result != 0)
            {
                ErrorHandler.HandleBarcodeError(result);
            }
            result = WorkerImports.WorkerInitializeBarcode(WorkspaceId, out BarcodeId);
            if (result != 0)
            {
                ErrorHandler.HandleBarcodeError(result);
            }
            licensing = new Licensing(BarcodeId);
            licensing.EvaluationMode = EvaluationMode.Timeout;
            writer = new Writer(this);
            reader = new Reader(BarcodeId);
        }
        ~BarcodeXpress()
        {
            Dispose(false);
        }
        /// <summary>
        /// Native handles are released on both the Dispose path and the finalizer path, but writer
        /// is only touched when disposing, since it is a managed object. BarcodeId is zeroed before
        /// its result is checked, so a destroy that throws is not repeated. The finally block still
        /// marks the object disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                try
                {
                    if (disposing)
                    {
                        if (writer != null)
                        {
                            writer.Dispose();
                            writer = null;
                        }
                    }
                    if (BarcodeId != IntPtr.Zero)
                    {
                        int result = 0;
                        result = WorkerImports.WorkerDestroyBarcode(BarcodeId);
                        BarcodeId = IntPtr.Zero;
                        if (result != 0)
                        {
                            ErrorHandler.HandleBarcodeError(result);
                        }
                        result = WorkerImports.WorkerDestroyWorkspace(WorkspaceId);
                        if (result != 0)
                        {
                            ErrorHandler.HandleBarcodeError(result);
                        }
                    }
                    WorkerImports.UnloadWorkerDll();
                }
                finally
                {
                    base.Dispose(disposing);
                    disposed = true;
                }
                GC.KeepAlive(this);
            }
        }
        [System.Obsolete("This property has been marked for deprecation.")]
        [Browsable(true)]
        public string Performance
        {
            get { return ""; }
        }
        [Browsable(false)]
        public Licensing Licensing
        {
            get
            {
                return licensing;
            }
        }
        /// <summary>
        /// Native callback that returns true only while the component is hosted in a designer.
        /// </summary>
        private bool OnDesignRun(IntPtr dwID)
        {
            if (DesignMode) //.NET Framework Component Designer Mode
            {
                return true;
            }
            return false;
        }
        [Browsable(true)]
        public void ReadFromStream(string streamIn)
        {
            int result = WorkerImports.WorkerBarcodeReadFromStream(BarcodeId, streamIn);
            if (result != 0)
            {
                ErrorHandler.HandleBarcodeError(result);
            }
        }
        [Browsable(true)]
        public string WriteToStream()
        {
            int result;
            IntPtr bStream;
            result = WorkerImports.WorkerBarcodeWriteToStream(BarcodeId, out bStream);
            if (result != 0)
            {
                ErrorHandler.HandleBarcodeError(result);
            }
            // The stream returned by the native call is read as a UTF-16 string.
            return Marshal.PtrToStringUni(bStream);
        }
    }
}
