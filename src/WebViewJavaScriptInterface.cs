/*
 * Lets script running in a WebView hide a floating action button in the hosting activity; the
 * hiding is marshalled onto the UI thread. A nested ad listener shows its interstitial as soon as
 * it loads.
 */
using Android.Webkit;
using Java.Interop;
using Android.Support.Design.Widget;
using Android.Gms.Ads;

namespace SubwayClashRemastered
{
    public class WebViewJavaScriptInterface : Java.Lang.Object
    {

        private MainActivity activity;
        public WebViewJavaScriptInterface(MainActivity activity)
        {
            this.activity = activity;
        }
        /// <summary>
        /// These attributes expose clickPlay to page script under that name; WebView calls it on a
        /// background thread, hence RunOnUiThread.
        /// </summary>
        [JavascriptInterface]
        [Export("clickPlay")]
        public void clickPlay() {

                activity.RunOnUiThread(() =>
                {
                    var btn = activity.FindViewById<FloatingActionButton>(Resource.Id.fulllygameloadbtn);
                    // The cast assumes the button's parent is a CoordinatorLayout and throws
                    // otherwise.
                    CoordinatorLayout.LayoutParams p = (CoordinatorLayout.LayoutParams)btn.LayoutParameters;
                    // Clearing the anchor first stops the CoordinatorLayout from re-placing the
                    // button beside its anchor.
                    p.AnchorId = Android.Views.View.NoId;
                    // Reassigning the parameters makes the view apply the cleared anchor.
                    btn.LayoutParameters = p;
                    btn.Visibility = Android.Views.ViewStates.Gone;
                });
            
        }
        private class AdListener : Android.Gms.Ads.AdListener
        {
            private MainActivity that;
            private InterstitialAd _interstitialAd;
            public AdListener(MainActivity activity, InterstitialAd interstitialAd)
            {
                that = activity;
                _interstitialAd = interstitialAd;
            }
            public override void OnAdLoaded()
            {
                base.OnAdLoaded();
                // Showing inside the load callback displays the ad immediately, without a separate
                // trigger.
                _interstitialAd.Show();
            }

            public override void OnAdClosed()
            {

            }
        }

    }
}
