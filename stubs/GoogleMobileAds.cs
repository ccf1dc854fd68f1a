// Stand-in for the Google Mobile Ads plug-in (GoogleMobileAds.Api): no ad network is reached. A
// request logs its extras, a load completes a moment later, and showing an ad logs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class AdSize
    {
        public static readonly AdSize SmartBanner = new AdSize();
    }

    public enum AdPosition { Bottom }

    public class AdRequest
    {
        private readonly Dictionary<string, string> extras = new Dictionary<string, string>();

        public override string ToString() { return string.Join(" ", extras.Select(e => e.Key + "=" + e.Value)); }

        public class Builder
        {
            private readonly AdRequest request = new AdRequest();
            public Builder AddExtra(string key, string value) { request.extras[key] = value; return this; }
            /// <summary>
            /// Ignored here, whereas the real builder marks the device to receive test ads.
            /// </summary>
            public Builder AddTestDevice(string deviceId) { return this; }
            public AdRequest Build() { return request; }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message;
    }

    public class BannerView
    {
        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position) { }

        public void LoadAd(AdRequest request)
        {
            Debug.Log("BannerView.LoadAd " + request);
            // A load here always succeeds after about 200 ms and OnAdFailedToLoad is never raised.
            Task.Delay(200).ContinueWith(_ => OnAdLoaded?.Invoke(this, EventArgs.Empty));
        }

        public void Show() { Debug.Log("BannerView.Show"); }
    }

    public class InterstitialAd
    {
        private volatile bool loaded;

        public InterstitialAd(string adUnitId) { }

        public void LoadAd(AdRequest request)
        {
            Debug.Log("InterstitialAd.LoadAd " + request);
            Task.Delay(200).ContinueWith(_ => loaded = true);
        }

        public bool IsLoaded() { return loaded; }

        public void Show()
        {
            Debug.Log("InterstitialAd.Show");
            loaded = false;
        }
    }
}
