/*
 * Reads ad host names from an asset into a static set once, then checks a URL by testing its host
 * and each parent domain against that set. An empty text response is provided for callers to
 * return in place of a blocked request. Before init runs, the set is empty and no URL counts as an
 * ad.
 */
using Android.Content;
using Android.Webkit;
using System;
using System.Collections.Generic;
using System.IO;

namespace SubwayClashRemastered
{
    /// <summary>
    /// Tells requests to the ad hosts listed in the asset ad_hosts.txt, or their sub-domains.
    /// </summary>
    public static class AdBlocker
    {
        private static readonly HashSet<string> AdHosts = new HashSet<string>();

        public static void init(Context context)
        {
            if (AdHosts.Count > 0)
                return;
            using (var reader = new StreamReader(context.Assets.Open("ad_hosts.txt")))
            {
                string host;
                while ((host = reader.ReadLine()) != null)
                    AdHosts.Add(host.Trim());
            }
        }

        public static bool isAd(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
                return false;
            // The host, then each parent domain: "a.b.example.com", "b.example.com", "example.com", "com".
            var host = uri.Host;
            while (!AdHosts.Contains(host))
            {
                // Whole labels are dropped, so "notdoubleclick.net" steps to "net" and never
                // matches "doubleclick.net".
                var dot = host.IndexOf('.');
                if (dot < 0)
                    return false;
                host = host.Substring(dot + 1);
            }
            return true;
        }

        public static WebResourceResponse createEmptyResource()
        {
            return new WebResourceResponse("text/plain", "utf-8", new MemoryStream());
        }
    }
}
