// Stands in for the Android device: the framework classes that the app calls.
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public bool Disposed { get; private set; }

        /// <summary>
        /// Only records that it was disposed; Xamarin.Android would also release the Java peer.
        /// </summary>
        public void Dispose() => Disposed = true;
    }
}

namespace Java.Interop
{
    public class ExportAttribute : Attribute
    {
        public ExportAttribute(string name) => Name = name;

        public string Name { get; }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer }

    public class GeneratedEnumAttribute : Attribute
    {
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public Exception Exception { get; internal set; }

        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        internal static bool Raise(Exception exception)
        {
            var args = new RaiseThrowableEventArgs { Exception = exception };
            UnhandledExceptionRaiser?.Invoke(null, args);
            return args.Handled;
        }

        internal static void Reset() => UnhandledExceptionRaiser = null;
    }
}

namespace Android.Content.PM
{
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }

    public enum ScreenOrientation { Landscape }

    public enum Permission { Denied = -1, Granted }
}

namespace Android.Content
{
    public class AssetManager
    {
        public Stream Open(string fileName) => File.OpenRead(App.Instrumentation.File("Assets/" + fileName));
    }

    public class Context : Java.Lang.Object
    {
        public AssetManager Assets { get; } = new AssetManager();
    }
}

namespace Android.App
{
    public class ApplicationAttribute : Attribute
    {
    }

    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool HardwareAccelerated { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    public class Application : Context
    {
        public Application(IntPtr handle, Runtime.JniHandleOwnership transfer)
        {
        }

        public virtual void OnCreate()
        {
        }
    }

    public class DialogFragment : Java.Lang.Object
    {
        /// <summary>
        /// Stores the fragment under its tag at once; Android commits the transaction later and
        /// puts a dialog on screen.
        /// </summary>
        public void Show(FragmentManager manager, string tag) => manager.Fragments[tag] = this;
    }

    public class FragmentManager
    {
        public Dictionary<string, DialogFragment> Fragments { get; } = new Dictionary<string, DialogFragment>();

        public DialogFragment FindFragmentByTag(string tag) => Fragments.GetValueOrDefault(tag);
    }

    public class Activity : Context
    {
        private readonly List<View> views = new List<View>();

        public Window Window { get; } = new Window();
        public FragmentManager FragmentManager { get; } = new FragmentManager();
        public bool IsFinishing { get; private set; }

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnResume()
        {
        }

        protected internal virtual void OnPause()
        {
        }

        protected internal virtual void OnDestroy()
        {
        }

        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e) => false;

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        /// <summary>
        /// Only sets the flag; Android would go on to pause, stop and destroy the activity, but no
        /// lifecycle call follows here.
        /// </summary>
        public void Finish() => IsFinishing = true;

        /// <summary>
        /// Always queues the action for the loop, even when called from the loop; Android runs it
        /// at once when called on the UI thread.
        /// </summary>
        public void RunOnUiThread(Action action) => Looper.Post(action);

        public string GetString(int resId) => XDocument.Load(Instrumentation.File("Resources/values/strings.xml")).Root.Elements()
            .First(e => (string)e.Attribute("name") == Instrumentation.Name("String", resId)).Value;

        public View FindViewById(int id) => views.FirstOrDefault(v => v.Id == id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public void SetContentView(int layoutResID) =>
            Inflate(XDocument.Load(Instrumentation.File($"Resources/layout/{Instrumentation.Name("Layout", layoutResID)}.xml")).Root, null);

        private void Inflate(XElement element, View parent)
        {
            var view = (View)Activator.CreateInstance(typeof(View).Assembly.GetTypes().First(t => t.Name == element.Name.LocalName.Split('.').Last()));
            view.Id = IdOf(element, "id");
            if (parent is CoordinatorLayout)
            {
                view.LayoutParameters = new CoordinatorLayout.LayoutParams { AnchorId = IdOf(element, "layout_anchor") };
            }
            views.Add(view);
            foreach (var child in element.Elements())
            {
                Inflate(child, view);
            }
        }

        private static int IdOf(XElement element, string attribute) =>
            element.Attributes().FirstOrDefault(a => a.Name.LocalName == attribute)?.Value.Split('/')[1] is string name ? Instrumentation.Id(name) : View.NoId;
    }
}

namespace Android.Views
{
    public enum ViewStates { Visible, Invisible = 4, Gone = 8 }

    public enum WindowManagerFlags { Fullscreen = 1024 }

    public enum Keycode { Back = 4 }

    public enum KeyEventActions { Down }

    public class KeyEvent
    {
        /// <summary>
        /// Drops the key code, which a real KeyEvent keeps.
        /// </summary>
        public KeyEvent(KeyEventActions action, Keycode code) => Action = action;

        public KeyEventActions Action { get; }
    }

    public class Window
    {
        public WindowManagerFlags Flags { get; private set; }

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
    }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;

        public event EventHandler Click;

        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public void PerformClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    public class ViewGroup : View
    {
        public class LayoutParams
        {
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short, Long }

    public class ProgressBar : View
    {
    }

    public class Toast
    {
        public static readonly List<string> Shown = new List<string>();
        private string text;

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };

        public void Show()
        {
            Console.WriteLine("Toast: " + text);
            Shown.Add(text);
        }
    }
}

namespace Android.Util
{
    public static class Log
    {
        /// <summary>
        /// Writes to standard error instead of the device log.
        /// </summary>
        public static void Error(string tag, string msg) => Console.Error.WriteLine($"E/{tag}: {msg}");
    }
}

namespace Android.Graphics
{
    public class Bitmap
    {
    }
}

namespace Android.Net
{
    public class Uri
    {
        private string text;

        public static Uri Parse(string uriString) => new Uri { text = uriString };

        public override string ToString() => text;
    }
}
