/*
 * Runs a web game full-screen in a landscape WebView, with a banner ad and, 30 seconds later, an
 * interstitial ad. OnCreate sets up the view and a nested WebViewClient that swaps the game's
 * preloader image for a bundled asset and blocks requests that AdBlocker marks as ads. It also
 * registers global exception handlers, which log the error and close the activity. The static
 * spinner and fab are shared with the nested client and with the delayed callback. The Back key
 * walks the web history before it closes the activity, and the activity also closes on resume when
 * there is no internet.
 */
using Android.App;
using Android.Content.PM;
using Android.Gms.Ads;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Timer = System.Timers.Timer;

namespace SubwayClashRemastered
{
    /// <summary>
    /// Handling size and orientation changes here stops the activity from being recreated on
    /// rotation, so the WebView and the running game keep their state.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme", MainLauncher = true,
         HardwareAccelerated = true,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Landscape)]
    public class MainActivity : AppCompatActivity
    {
        private Timer timer;


        private AdView adView;

        /// <summary>
        /// Stays null until the delayed callback in OnCreate creates it, which is why OnDestroy
        /// disposes it with a null check.
        /// </summary>
        private InterstitialAd mInterstitialAd;

        /// <summary>
        /// Holds the one-shot 30-second callback posted in OnCreate. OnDestroy clears it so that
        /// callback does not run after the activity is gone.
        /// </summary>
        private Android.OS.Handler backTimer;

       

        private Android.App.FragmentManager fm;

        private AppsFragment apps;

        /// <summary>
        /// Static so the delayed callback can reach it; it is assigned later in OnCreate than that
        /// callback is posted.
        /// </summary>
        public static FloatingActionButton fab;

        /// <summary>
        /// Static because the nested client hides it in OnPageFinished.
        /// </summary>
        public static ProgressBar spinner;


        private WebView webView;
        protected override void OnPause()
        {
            timer.Stop();
            base.OnPause();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // This runs on every resume, including the first one after OnCreate. Without internet
            // access the game cannot load, so the activity shows a toast and finishes.
            if (Xamarin.Essentials.Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                Toast.MakeText(this, $"Make sure to connect to the Internet", ToastLength.Short).Show();
                Finish();
            }
            adView?.Resume();
        }
        protected override void OnDestroy()
        {
            adView?.Destroy();
            backTimer?.RemoveCallbacksAndMessages(null);

            mInterstitialAd?.Dispose();

            base.OnDestroy();
        }



        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            // Only the Down action of Back is handled here. Returning true consumes it, so the
            // base class does not also close the activity.
            if (e.Action == KeyEventActions.Down && keyCode == Keycode.Back)
            {
                if (webView.CanGoBack())
                    webView.GoBack();
                else
                {
                    Finish();
                }
                return true;
            }
            return base.OnKeyDown(keyCode, e);
        }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Xamarin.Essentials must be initialised before its APIs, such as Connectivity in
            // OnResume, are used.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            SupportActionBar.Hide();
            Window.AddFlags(WindowManagerFlags.Fullscreen);

            SetContentView(Resource.Layout.activity_main);


            // These three hooks cover managed, task and Java-side unhandled exceptions, and all of
            // them go to LogUnhandledException.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;
            AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;


            //Circle Progress Bar

            spinner = FindViewById<ProgressBar>(Resource.Id.spinner);
            

            //webView Config
            webView = FindViewById<WebView>(Resource.Id.webView);
            // The game page needs JavaScript and DOM storage, and JavaScript is also needed for
            // the "app" interface added below.
            webView.Settings.JavaScriptEnabled = true;
            webView.Settings.DomStorageEnabled = true;
            webView.SetWebChromeClient(new WebChromeClient());
            webView.Settings.AllowFileAccess = true;
            webView.Settings.AllowContentAccess = true;

            const string siteUrl = "https://files.crazygames.com/subway-clash-remastered/5/index.html";

            // Ad blocking is switched on. mInterstitialAd is still null at this point, because it
            // is created only in the delayed callback.
            webView.SetWebViewClient(new client(siteUrl,mInterstitialAd,this,true));

           

            webView.LoadUrl(siteUrl);

        
            timer = new Timer();

            adView = FindViewById<AdView>(Resource.Id.adView);

            adView.LoadAd(new AdRequest.Builder().Build());

           
            backTimer = new Android.OS.Handler();
            // After 30000 ms this hides the fab and builds and loads the interstitial, whose
            // listener shows it once it has loaded. It then clears and disposes the handler, so
            // the callback runs only once.
            backTimer.PostDelayed(() =>
            {
                RunOnUiThread(() =>
                {
                    fab.Visibility = ViewStates.Gone;
                    mInterstitialAd = new InterstitialAd(this);

                    mInterstitialAd.AdUnitId = GetString(Resource.String.back_admob_key);

                    mInterstitialAd.LoadAd(new AdRequest.Builder().Build());

                    mInterstitialAd.AdListener = new AdListener(this, mInterstitialAd);
                });
                backTimer.RemoveCallbacksAndMessages(null);
                backTimer.Dispose();
                // With the field null, OnDestroy's null-conditional call skips the handler that
                // has already been disposed.
                backTimer = null;
            }, 30000);

            fab = FindViewById<FloatingActionButton>(Resource.Id.fab);
            fab.Click += FabOnClick;
            // The fab starts hidden; clicking it opens the apps fragment.
            fab.Visibility = ViewStates.Gone;


            // Page scripts can call this object under the name "app".
            webView.AddJavascriptInterface(new WebViewJavaScriptInterface(this), "app");

            fm = FragmentManager;
            apps = new AppsFragment();

        }

        /// <summary>
        /// Shows the interstitial as soon as it finishes loading; closing the ad takes no action.
        /// </summary>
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
                _interstitialAd.Show();
            }

            public override void OnAdClosed()
            {
              
            }


        }

        public void AndroidEnvironment_UnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {
            LogUnhandledException(new Exception("AndroidEnvironmentUnhandledExceptionRaiser", e.Exception));
        }
        public void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            LogUnhandledException(new Exception("TaskSchedulerOnUnobservedTaskException", e.Exception));
        }
        public void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            LogUnhandledException(new Exception("CurrentDomainOnUnhandledException", e.ExceptionObject as Exception));
        }
        private void LogUnhandledException(Exception exception)
        {
            try
            {
                // The report combines the time, the full exception, its message and the inner
                // exception. Each handler wraps the original exception as the inner one.
                var content =
                    $"Time: {System.DateTime.Now}" +
                    "\r\nError: Unhandled Exception\r\n" + exception + "\n" + exception.Message + "\n" + exception.InnerException.ToString();



                // Every unhandled error closes the activity. The toast comes last, as it throws on a
                // thread without a looper; any failure is swallowed, so this handler never throws.
                Finish();
                Log.Error("Crash Report", content);
                Toast.MakeText(this, $"There is an error, make sure to connect to the Internet", ToastLength.Long).Show();
            }
            catch (Exception)
            {
                // just suppress any error logging exceptions
            }
        }
        private void FabOnClick(object sender, EventArgs eventArgs)
        {
            apps.Show(fm, "Apps_tag");
        }


        /// <summary>
        /// Both ShouldInterceptRequest overloads apply the same steps, and they share the
        /// mLoadedUrls cache.
        /// </summary>
        private class client : WebViewClient
        {

            private InterstitialAd _interstitialAd;

            private MainActivity _mainActivity;

            string url = "";


            public client(string url, InterstitialAd interstitialAd, MainActivity mainActivity,bool adBlockEnabled)
            {
                this.url = url;
                _interstitialAd = interstitialAd;
                _mainActivity = mainActivity;
                mAdBlockEnabled = adBlockEnabled;
            }

            /// <summary>
            /// The WebView is hidden on a load error, and OnPageFinished then keeps it hidden. The
            /// description and URL are blanked before they are passed to the base class.
            /// </summary>
            public override void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl)
            {
                failingUrl = "";
                description = "";
                view.Visibility = ViewStates.Gone;
                Toast.MakeText(_mainActivity, $"There is an error, make sure to connect to the Internet", ToastLength.Long).Show();




                base.OnReceivedError(view, errorCode, description, failingUrl);
            }

            private readonly bool mAdBlockEnabled;

            /// <summary>
            /// Caches the ad verdict per URL, so AdBlocker.isAd runs once for each distinct
            /// address. It is concurrent, as the web view intercepts requests on several threads.
            /// </summary>
            readonly IDictionary<string, bool> mLoadedUrls = new ConcurrentDictionary<string, bool>();


            /// <summary>
            /// An exact match on the preloader URL is served from the bundled preloader.png with
            /// the MIME type image/png. Otherwise, when blocking is off, loading proceeds as
            /// normal. When blocking is on, the first request for a URL runs AdBlocker.isAd and
            /// caches the verdict, and later requests for the same URL read the cache. A blocked
            /// URL gets AdBlocker's empty resource, and any exception falls back to normal loading.
            /// </summary>
            public override WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request)
            {
                try
                {
                    var url = request.Url.ToString();
                    Console.WriteLine("devlog " + url);

                    if (url == "https://files.crazygames.com/subway-clash-remastered/5/preloader.jpg")
                    {
                        return new WebResourceResponse("image/png", "UTF-8", _mainActivity.Assets.Open("preloader.png"));
                    }

                    if (!mAdBlockEnabled)
                    {
                        return base.ShouldInterceptRequest(view, request);
                    }


                    bool ad;
                    if (!mLoadedUrls.ContainsKey(url))
                    {
                        ad = AdBlocker.isAd(url);
                        mLoadedUrls[url] = ad;
                    }
                    else
                    {
                        // This scans the cache for the key. If the entry is not found, the URL is
                        // treated as not an ad.
                        ad = mLoadedUrls.Where(h => h.Key == url).Count() > 0 ? mLoadedUrls.Where(h => h.Key == url).FirstOrDefault().Value : false;
                    }
                    return ad ? AdBlocker.createEmptyResource() :
                        base.ShouldInterceptRequest(view, request);
                }
                catch (Exception)
                {
                    return base.ShouldInterceptRequest(view, request);
                }



            }

            /// <summary>
            /// The older string-based overload repeats the same preloader, blocking and caching
            /// steps, without the console log.
            /// </summary>
            public override WebResourceResponse ShouldInterceptRequest(WebView view, string url)
            {
                try
                {
                    if (url == "https://files.crazygames.com/subway-clash-remastered/5/preloader.jpg")
                    {
                        return new WebResourceResponse("image/png", "UTF-8", _mainActivity.Assets.Open("preloader.png"));
                    }
                    if (!mAdBlockEnabled)
                    {
                        return base.ShouldInterceptRequest(view, url);
                    }

                    bool ad;
                    if (!mLoadedUrls.ContainsKey(url))
                    {
                        ad = AdBlocker.isAd(url);
                        mLoadedUrls[url] = ad;
                    }
                    else
                    {
                        ad = mLoadedUrls.Where(h => h.Key == url).Count() > 0 ? mLoadedUrls.Where(h => h.Key == url).FirstOrDefault().Value : false;
                    }

                    return ad ? AdBlocker.createEmptyResource() : base.ShouldInterceptRequest(view, url);
                }
                catch (Exception)
                {
                    return base.ShouldInterceptRequest(view, url);
                }
            }

            public override bool ShouldOverrideUrlLoading(WebView view, string url)
            {
                // Returning true makes the WebView skip loading any navigated URL, so links cannot
                // lead away from the game page.
                return true;
            }

            public override void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon)
            {
                // The page stays hidden while it loads and is shown, with the spinner removed,
                // once it finishes, unless OnReceivedError has hidden it.
                view.Visibility = ViewStates.Invisible;
            }

            public override void OnPageFinished(WebView view, string url)
            {
                // The spinner is removed after every page finish, including after an error.
                MainActivity.spinner.Visibility = ViewStates.Gone;
                if (view.Visibility != ViewStates.Gone)
                    view.Visibility = ViewStates.Visible;
                base.OnPageFinished(view, url);
            }


        }


        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Forwarding the results lets permission requests made through Xamarin.Essentials
            // complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }




}
