// Stands in for the Android device: app launch, activity lifecycle, a main loop on a virtual clock.
using Android.Gms.Ads;
using Android.Runtime;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xamarin.Essentials;

namespace Android.App
{
    public static class Instrumentation
    {
        private static Assembly app;

        public static Activity Launch(Assembly assembly)
        {
            app = assembly;
            var types = app.GetTypes();
            var application = (Application)Activator.CreateInstance(types.First(t => t.IsDefined(typeof(ApplicationAttribute))), IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            application.OnCreate();
            var activity = (Activity)Activator.CreateInstance(types.First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));
            activity.OnCreate(null);
            activity.OnResume();
            return activity;
        }

        public static void CallActivityOnPause(Activity activity) => activity.OnPause();

        public static void CallActivityOnResume(Activity activity) => activity.OnResume();

        public static void CallActivityOnDestroy(Activity activity) => activity.OnDestroy();

        public static void Reset()
        {
            OS.Looper.Queue.Clear();
            OS.Looper.Now = 0;
            Toast.Shown.Clear();
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            InterstitialAd.Last = null;
            Platform.PermissionsResult = null;
            AndroidEnvironment.Reset();
        }

        internal static string File(string name) => Path.Combine(AppContext.BaseDirectory, name);

        private static Type Resource(string kind) => app.GetTypes().First(t => t.Name == "Resource").GetNestedType(kind);

        internal static int Id(string name) => (int)Resource("Id").GetField(name).GetValue(null);

        internal static string Name(string kind, int id) => Resource(kind).GetFields().First(f => (int)f.GetValue(null) == id).Name;
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    public class Handler : Java.Lang.Object
    {
        public void PostDelayed(Action action, long delayMillis) => Looper.Post(action, delayMillis, this);

        /// <summary>
        /// Drops every callback this handler posted, whatever the token; Android removes all of
        /// them only for a null token, and otherwise just those posted with that token.
        /// </summary>
        public void RemoveCallbacksAndMessages(object token) => Looper.Remove(this);
    }

    public static class Looper
    {
        internal static readonly List<(long Due, Action Run, object Owner)> Queue = new List<(long, Action, object)>();
        internal static long Now;

        public static void Post(Action action, long delay = 0, object owner = null) => Queue.Add((Now + delay, action, owner));

        internal static void Remove(object owner) => Queue.RemoveAll(q => q.Owner == owner);

        public static void Run(long millis = 0)
        {
            var end = Now + millis;
            // Runs due tasks in time order on a virtual clock and then returns; Android's loop
            // blocks and waits in real time.
            while (Queue.Count > 0 && Queue.Min(q => q.Due) <= end)
            {
                var next = Queue.OrderBy(q => q.Due).First();
                Queue.Remove(next);
                Now = next.Due;
                try
                {
                    next.Run();
                }
                catch (Exception e) when (AndroidEnvironment.Raise(e))
                {
                }
            }
            Now = end;
        }
    }
}
