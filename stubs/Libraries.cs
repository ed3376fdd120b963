// Stands in for the device: the support libraries, Google Mobile Ads (fetches nothing), Essentials.
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.Support.V7.App
{
    public class ActionBar
    {
        public bool IsShowing { get; private set; } = true;

        public void Hide() => IsShowing = false;
    }

    public class AppCompatActivity : Activity
    {
        public ActionBar SupportActionBar { get; } = new ActionBar();
    }
}

namespace Android.Support.Design.Widget
{
    public class CoordinatorLayout : ViewGroup
    {
        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public int AnchorId { get; set; }
        }
    }

    public class FloatingActionButton : View
    {
    }
}

namespace Android.Gms.Ads
{
    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdListener : Java.Lang.Object
    {
        public virtual void OnAdLoaded()
        {
        }

        public virtual void OnAdClosed()
        {
        }
    }

    public class AdView : View
    {
        public bool IsLoaded { get; private set; }
        public int Resumes { get; private set; }
        public bool Destroyed { get; private set; }

        /// <summary>
        /// Marks the banner loaded on the next loop pass without fetching anything, and it never
        /// fails.
        /// </summary>
        public void LoadAd(AdRequest request) => Looper.Post(() => IsLoaded = true);

        public void Resume() => Resumes++;

        public void Destroy() => Destroyed = true;
    }

    public class InterstitialAd : Java.Lang.Object
    {
        public InterstitialAd(Context context) => Last = this;

        public static InterstitialAd Last { get; internal set; }
        public string AdUnitId { get; set; }
        public AdListener AdListener { get; set; }
        public bool IsLoaded { get; private set; }
        public int Shows { get; private set; }

        public void LoadAd(AdRequest request) => Looper.Post(() =>
        {
            IsLoaded = true;
            AdListener?.OnAdLoaded();
        });

        /// <summary>
        /// Only counts calls: nothing is displayed, and OnAdClosed is never called.
        /// </summary>
        public void Show() => Shows++;
    }
}

namespace Xamarin.Essentials
{
    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public static class Connectivity
    {
        /// <summary>
        /// Settable here, whereas it is read-only in Xamarin.Essentials.
        /// </summary>
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }

    public static class Platform
    {
        public static (int RequestCode, string[] Permissions, Permission[] GrantResults)? PermissionsResult { get; internal set; }

        public static void Init(Activity activity, Bundle bundle)
        {
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) =>
            PermissionsResult = (requestCode, permissions, grantResults);
    }
}
