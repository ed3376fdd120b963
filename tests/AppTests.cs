/*
 * Drives the app through the stub device. Each test calls Launch, which clears the static stub
 * state, then advances the virtual main loop with Looper.Run and checks views, toasts, ads, web
 * view responses and the error log. The loop queue, toasts, latest interstitial and exception
 * handlers all live in static fields, so Launch comes first in every test. Nothing queued during
 * launch runs until a test runs the loop.
 */
using Android.App;
using Android.Content.PM;
using Android.Gms.Ads;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xunit;

namespace SubwayClashRemastered.Tests
{
    public class AppTests
    {
        /// <summary>
        /// The page the app should load; it also serves as a URL that must not be blocked.
        /// </summary>
        private const string Game = "https://files.crazygames.com/subway-clash-remastered/5/index.html";
        private const string InternetError = "There is an error, make sure to connect to the Internet";
        /// <summary>
        /// Collects what the stub Log.Error writes to standard error, for AssertCrashReported to
        /// read.
        /// </summary>
        private readonly StringWriter log = new StringWriter();
        private MainActivity activity;

        private WebView WebView => activity.FindViewById<WebView>(Resource.Id.webView);

        private void Launch(NetworkAccess network = NetworkAccess.Internet)
        {
            Instrumentation.Reset();
            // Must follow Reset, which puts the network back online, and precede
            // Instrumentation.Launch so that OnCreate sees it.
            Connectivity.NetworkAccess = network;
            // Set before launching so that errors logged during OnCreate are captured too.
            Console.SetError(log);
            activity = (MainActivity)Instrumentation.Launch(typeof(MyApp).Assembly);
        }

        [Fact]
        public void LaunchShowsTheGamePageFullScreenOnceItHasLoaded()
        {
            Launch();
            var spinner = activity.FindViewById(Resource.Id.spinner);
            Assert.False(activity.SupportActionBar.IsShowing);
            Assert.Equal(WindowManagerFlags.Fullscreen, activity.Window.Flags);
            Assert.True(WebView.Settings.JavaScriptEnabled && WebView.Settings.DomStorageEnabled && WebView.Settings.AllowFileAccess && WebView.Settings.AllowContentAccess);
            Assert.Equal(ViewStates.Visible, spinner.Visibility);
            // Launch only queues the page load and ad loads; a zero-length run executes them at
            // time 0.
            Looper.Run();
            Assert.Equal(Game, WebView.Url);
            Assert.Equal(ViewStates.Visible, WebView.Visibility);
            Assert.Equal(ViewStates.Gone, spinner.Visibility);
            Assert.Equal(ViewStates.Gone, activity.FindViewById(Resource.Id.fab).Visibility);
            Assert.True(activity.FindViewById<AdView>(Resource.Id.adView).IsLoaded);
        }

        [Fact]
        public void OfflineLaunchFinishesAndHidesThePageThatFailed()
        {
            Launch(NetworkAccess.None);
            // This toast comes during OnCreate, before the loop runs; the second one comes from
            // the failed page load once the loop runs.
            Assert.Equal(new[] { "Make sure to connect to the Internet" }, Toast.Shown);
            Assert.True(activity.IsFinishing);
            Looper.Run();
            Assert.Equal(InternetError, Toast.Shown[1]);
            Assert.Equal(ViewStates.Gone, WebView.Visibility);
        }

        [Fact]
        public void PageRequestsToAdHostsAreBlockedAndThePreloaderServedFromAssets()
        {
            Launch();
            // The sub-domain is caught by the parent-domain walk, and the repeated URL checks that
            // asking twice gives the same answer.
            foreach (var url in new[] { "https://doubleclick.net/ad.js", "https://pubads.g.doubleclick.net/gpt.js", "https://pubads.g.doubleclick.net/gpt.js" })
            {
                var response = WebView.Request(url);
                Assert.Equal("text/plain", response.MimeType);
                Assert.Equal(0, response.Data.Length);
            }
            // These requests pass through untouched, so the client returns null and the page would
            // fetch them itself.
            foreach (var url in new[] { Game, "https://notdoubleclick.net/ad.js", "https://notdoubleclick.net/ad.js", "http://[doubleclick.net/", "" })
                Assert.Null(WebView.Request(url));
            // A .jpg request is answered with the preloader.png asset as image/png.
            var preloader = WebView.Request("https://files.crazygames.com/subway-clash-remastered/5/preloader.jpg");
            Assert.Equal("image/png", preloader.MimeType);
            Assert.EndsWith("Assets/preloader.png", ((FileStream)preloader.Data).Name);
        }

        [Fact]
        public void LinksThePageFollowsAreCancelled()
        {
            Launch();
            // Goes through ShouldOverrideUrlLoading first; after the loop the page is still the
            // game, so the link was never loaded.
            WebView.FollowLink("https://example.com/");
            Looper.Run();
            Assert.Equal(Game, WebView.Url);
        }

        [Fact]
        public void BackWithoutPageHistoryFinishes()
        {
            Launch();
            // No navigation has happened since launch, so the key is expected to be consumed
            // (true) and the activity finished.
            Assert.True(activity.OnKeyDown(Keycode.Back, new KeyEvent(KeyEventActions.Down, Keycode.Back)));
            Assert.True(activity.IsFinishing);
        }

        [Fact]
        public void InterstitialIsShownOnceThirtySecondsAfterLaunch()
        {
            Launch();
            // Run executes tasks due at or before its end, so nothing exists at 29900 ms, but
            // 29900 + 100 = 30000 ms brings the interstitial.
            Looper.Run(29900);
            Assert.Null(InterstitialAd.Last);
            Looper.Run(100);
            var ad = InterstitialAd.Last;
            Assert.Equal("ca-app-pub-3940256099942544/1033173712", ad.AdUnitId);
            // A further minute keeps the same instance with one show, so the ad is neither
            // recreated nor shown again.
            Looper.Run(60000);
            Assert.Same(ad, InterstitialAd.Last);
            Assert.Equal(1, ad.Shows);
        }

        [Fact]
        public void LifecycleResumesAndDestroysTheAds()
        {
            Launch();
            var banner = activity.FindViewById<AdView>(Resource.Id.adView);
            // Lets the interstitial be created, so that destroy has one to dispose.
            Looper.Run(30000);
            Instrumentation.CallActivityOnPause(activity);
            Instrumentation.CallActivityOnResume(activity);
            // One resume comes from the OnResume in Launch and one from the explicit resume.
            Assert.Equal(2, banner.Resumes);
            Instrumentation.CallActivityOnDestroy(activity);
            Assert.True(banner.Destroyed);
            Assert.True(InterstitialAd.Last.Disposed);
        }

        [Fact]
        public void PageScriptClickPlayHidesTheLoadButtonOnTheUiThread()
        {
            Launch();
            var button = activity.FindViewById(Resource.Id.fulllygameloadbtn);
            var anchor = (CoordinatorLayout.LayoutParams)button.LayoutParameters;
            WebView.CallScript("app.clickPlay");
            Assert.Equal(ViewStates.Visible, button.Visibility);
            // The script call itself returns at once; the hide is posted to the UI thread, so only
            // the loop run applies it.
            Looper.Run();
            Assert.Equal(ViewStates.Gone, button.Visibility);
            // -1 is View.NoId, so the button ends up anchored to nothing.
            Assert.Equal(-1, anchor.AnchorId);
        }

        [Fact]
        public void TappingTheFabOpensTheAppsDialog()
        {
            Launch();
            activity.FindViewById(Resource.Id.fab).PerformClick();
            Assert.IsType<AppsFragment>(activity.FragmentManager.FindFragmentByTag("Apps_tag"));
        }

        [Fact]
        public void ExceptionOnTheMainLoopIsReported()
        {
            Launch();
            Looper.Post(() => throw new InvalidOperationException("broken callback"));
            // The exception still escapes Run, which the stub allows only when the handler leaves
            // Handled false, yet the crash must have been reported first.
            Assert.Throws<InvalidOperationException>(() => Looper.Run());
            AssertCrashReported("broken callback");
        }

        [Fact]
        public void UnobservedTaskExceptionIsReported()
        {
            Launch();
            FaultTaskNobodyObserves();
            // Collecting and then waiting for finalizers lets the runtime notice the dropped
            // faulted task and raise TaskScheduler.UnobservedTaskException.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            AssertCrashReported("faulted task");
        }

        [Fact]
        public void PermissionResultsReachEssentials()
        {
            Launch();
            // The stub Platform stores its last call, so the equality shows the activity forwarded
            // the code, names and results unchanged.
            var result = (7, new[] { "android.permission.INTERNET" }, new[] { Permission.Granted });
            activity.OnRequestPermissionsResult(result.Item1, result.Item2, result.Item3);
            Assert.Equal(result, Platform.PermissionsResult);
        }

        /// <summary>
        /// Kept out of line so that the task is not held by the test method's frame and can be
        /// collected.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void FaultTaskNobodyObserves() => Task.FromException(new InvalidOperationException("faulted task"));

        private void AssertCrashReported(string cause)
        {
            Assert.Contains(InternetError, Toast.Shown);
            Assert.True(activity.IsFinishing);
            // Expects an Error log with the tag "Crash Report" as the first thing written to
            // standard error.
            Assert.StartsWith("E/Crash Report: ", log.ToString());
            Assert.Contains(cause, log.ToString());
        }
    }
}
