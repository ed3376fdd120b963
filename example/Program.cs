/*
 * Launches the app once, then treats each input line as one device event, where the first word
 * picks the event and the rest is its argument. After a valid event it drains the work now due on
 * the virtual main loop. It then prints every view's visibility, the page, the open dialog tags,
 * the banner, the latest interstitial and whether the activity is finishing. A bad line prints
 * only the usage list, while an exception the loop rethrows still prints the screen and then
 * leaves Main.
 */
using Android.App;
using Android.Gms.Ads;
using Android.OS;
using Android.Views;
using Android.Webkit;
using System;
using Xamarin.Essentials;

namespace SubwayClashRemastered.Example
{
    // Does the device's part: launches the app, plays the events read from standard input, prints the screen.
    public static class Program
    {
        public static void Main()
        {
            var activity = (MainActivity)Instrumentation.Launch(typeof(MyApp).Assembly);
            var webView = activity.FindViewById<WebView>(Resource.Id.webView);
            // Starting from the empty string gives one pass with no event, so the screen right
            // after launch is printed first; the loop ends when ReadLine returns null at end of
            // input.
            for (var line = ""; line != null; line = Console.ReadLine())
            {
                // Splits into at most two parts: "wait 500" gives ["wait", "500"], while "wait"
                // alone gives one part, so arg[1] throws and the catch below handles it.
                var arg = line.Split(' ', 2);
                try
                {
                    switch (arg[0])
                    {
                        case "": break;
                        case "request": Console.WriteLine("answer: " + (webView.Request(arg[1])?.MimeType ?? "none")); break;
                        case "navigate": webView.FollowLink(arg[1]); break;
                        case "js": webView.CallScript(arg[1]); break;
                        // Advances the virtual clock by the given milliseconds and runs every task
                        // due up to then, for example "wait 30000".
                        case "wait": Looper.Run(long.Parse(arg[1])); break;
                        case "back": activity.OnKeyDown(Keycode.Back, new KeyEvent(KeyEventActions.Down, Keycode.Back)); break;
                        // The ID is a field name of Resource.Id found by reflection, as in "tap
                        // fab"; an unknown name makes GetField return null, so the call throws.
                        case "tap": activity.FindViewById((int)typeof(Resource.Id).GetField(arg[1]).GetValue(null)).PerformClick(); break;
                        case "offline": Connectivity.NetworkAccess = NetworkAccess.None; break;
                        case "online": Connectivity.NetworkAccess = NetworkAccess.Internet; break;
                        case "pause": Instrumentation.CallActivityOnPause(activity); break;
                        case "resume": Instrumentation.CallActivityOnResume(activity); break;
                        case "destroy": Instrumentation.CallActivityOnDestroy(activity); break;
                        // Only queues the throw, which happens in Looper.Run below.
                        case "crash": Looper.Post(() => throw new Exception("crash")); break;
                        default: throw new ArgumentException();
                    }
                }
                catch (Exception)
                {
                    // Any exception from a bad line or from the event itself lands here, and
                    // continue skips both the loop run and the printout.
                    Console.WriteLine("events: request URL, navigate URL, js app.clickPlay, wait MS, back, tap ID, offline, online, pause, resume, destroy, crash");
                    continue;
                }
                try
                {
                    // With no argument, only tasks due at the current time run, including those
                    // the event just queued.
                    Looper.Run();
                }
                finally
                {
                    // Sits in finally, so the state is printed even when a task throws out of the
                    // loop.
                    foreach (var id in typeof(Resource.Id).GetFields())
                        Console.Write($"{id.Name}: {activity.FindViewById((int)id.GetValue(null)).Visibility}  ");
                    var banner = activity.FindViewById<AdView>(Resource.Id.adView);
                    var ad = InterstitialAd.Last;
                    Console.WriteLine($"\npage: {webView.Url}\ndialogs: {string.Join(", ", activity.FragmentManager.Fragments.Keys)}\n" +
                        $"banner: loaded {banner.IsLoaded}, resumed {banner.Resumes}x, destroyed {banner.Destroyed}\ninterstitial: " +
                        (ad == null ? "none" : $"{ad.AdUnitId}, loaded {ad.IsLoaded}, shown {ad.Shows}x, disposed {ad.Disposed}") + $"\nfinishing: {activity.IsFinishing}\n");
                }
            }
        }
    }
}
