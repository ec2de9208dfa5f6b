/*
 * Platform hook that opens the native barcode scanner and passes the scanned text to the given
 * handler.
 */
using System;

namespace FSMobileApp.Helpers
{
    public interface IBarcodeScanner
    {
        void openNativeScanner(EventHandler<string> OnScanSuccess);
    }
}
