// Stand-in for ZXing.Net.Mobile's ZXing.Mobile scanner (MobileBarcodeScanner,
// MobileBarcodeScanningOptions). The camera is the device's `scan TEXT [FORMAT]` command: the barcode
// is drawn with ZXing.Net and decoded with ZXing.Net, limited to the options' PossibleFormats.
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Host;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; }

        public static MobileBarcodeScanningOptions Default => new MobileBarcodeScanningOptions();
    }

    public class MobileBarcodeScanner
    {
        public MobileBarcodeScanner() { }

        public bool UseCustomOverlay { get; set; }
        public string TopText { get; set; }
        public string BottomText { get; set; }

        /// <summary>Opens the scanner over the app; completes with the decoded barcode, or null when cancelled (Back).</summary>
        public Task<Result> Scan(MobileBarcodeScanningOptions options) => Phone.OpenScanner(this, options ?? MobileBarcodeScanningOptions.Default);
    }
}
