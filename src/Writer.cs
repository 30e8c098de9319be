using System;

namespace Drarivan.BarcodeXpressSdk
{
    //! Writer class belongs to a BarcodeXpress component; this library only reads barcodes.
    public class Writer : IDisposable
    {
        private BarcodeXpress barcodeXpress;

        internal Writer(BarcodeXpress parent)
        {
            barcodeXpress = parent;
        }

        public void Dispose()
        {
            barcodeXpress = null;
        }
    }
}
