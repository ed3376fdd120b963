// Stands in for the device's WebView renderer: fetches nothing, calls the client as a page would.
using Android.OS;
using Android.Views;
using Java.Interop;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xamarin.Essentials;

namespace Android.Webkit
{
    public enum ClientError { HostLookup = -2 }

    public class JavascriptInterfaceAttribute : Attribute
    {
    }

    public interface IWebResourceRequest
    {
        Net.Uri Url { get; }
    }

    public class WebResourceResponse
    {
        /// <summary>
        /// Drops the encoding argument, which Android keeps.
        /// </summary>
        public WebResourceResponse(string mimeType, string encoding, Stream data) => (MimeType, Data) = (mimeType, data);

        public string MimeType { get; }
        public Stream Data { get; }
    }

    public class WebSettings
    {
        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool AllowFileAccess { get; set; }
        public bool AllowContentAccess { get; set; }
    }

    public class WebChromeClient : Java.Lang.Object
    {
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl)
        {
        }

        public virtual WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request) => ShouldInterceptRequest(view, request.Url.ToString());

        public virtual WebResourceResponse ShouldInterceptRequest(WebView view, string url) => null;

        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;

        public virtual void OnPageStarted(WebView view, string url, Graphics.Bitmap favicon)
        {
        }

        public virtual void OnPageFinished(WebView view, string url)
        {
        }
    }

    public class WebView : View
    {
        private readonly List<string> history = new List<string>();
        private readonly Dictionary<string, object> scripts = new Dictionary<string, object>();
        private WebViewClient client = new WebViewClient();

        public WebSettings Settings { get; } = new WebSettings();
        public string Url => history.LastOrDefault();

        public void SetWebChromeClient(WebChromeClient client)
        {
        }

        public void SetWebViewClient(WebViewClient client) => this.client = client;

        public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName) => scripts[interfaceName] = obj;

        public bool CanGoBack() => history.Count > 1;

        /// <summary>
        /// Removes the history entry at once; no page loads and the client gets no callbacks,
        /// unlike Android.
        /// </summary>
        public void GoBack() => history.RemoveAt(history.Count - 1);

        public void LoadUrl(string url)
        {
            history.Add(url);
            Looper.Post(() =>
            {
                client.OnPageStarted(this, url, null);
                Request(url);
                // Nothing is fetched: the request goes only to the client, and the failure is
                // decided by Connectivity alone.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    client.OnReceivedError(this, ClientError.HostLookup, "net::ERR_INTERNET_DISCONNECTED", url);
                }
                client.OnPageFinished(this, url);
            });
        }

        public WebResourceResponse Request(string url) => client.ShouldInterceptRequest(this, new ResourceRequest { Url = Net.Uri.Parse(url) });

        public void FollowLink(string url)
        {
            if (!client.ShouldOverrideUrlLoading(this, url))
            {
                LoadUrl(url);
            }
        }

        public void CallScript(string objectDotMethod)
        {
            var call = objectDotMethod.Split('.');
            scripts[call[0]].GetType().GetMethods()
                .First(m => m.GetCustomAttribute<ExportAttribute>()?.Name == call[1] && m.IsDefined(typeof(JavascriptInterfaceAttribute)))
                .Invoke(scripts[call[0]], null);
        }

        private class ResourceRequest : IWebResourceRequest
        {
            public Net.Uri Url { get; set; }
        }
    }
}
