/*
 * Initialises AdBlocker once, when the app process starts and before any activity runs, so its URL
 * checks are ready for the WebView client.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace SubwayClashRemastered
{

    [Application]
    public class MyApp : Application
    {
        /// <summary>
        /// Xamarin requires this JNI constructor to create the managed Application instance.
        /// </summary>
        public MyApp(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
          : base(handle, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();

            AdBlocker.init(this);
        }
    }

}
