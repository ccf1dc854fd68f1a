/*
 * Loads and shows Google Mobile Ads banner and interstitial ads through static methods and shared
 * static state. RequestBanner builds a bottom SmartBanner, loads it and subscribes
 * HandleOnAdLoaded, which sets bannerLoaded and calls ShowBanner to show it once.
 * RequestInterstitial creates and loads an interstitial, and ShowInterstitial shows it only when
 * loaded and then requests the next one.
 */
using System;
using UnityEngine;
using GoogleMobileAds.Api;

public class AdManager : MonoBehaviour {

    /// <summary>
    /// Checked by RequestBanner, ShowBanner, RequestInterstitial and ShowInterstitial; when false,
    /// none of them reach the SDK.
    /// </summary>
    private static bool AdsEnabled = true;

    /// <summary>
    /// Read when each request is built, so set it before requesting: true sends "npa" as "0", false
    /// sends "1".
    /// </summary>
    public static bool EEAConsentResult;

    private static string bannerAdUnitId = "YOUR_BANNER_AD_UNIT_ID";
    private static string interstitialAdUnitId = "YOUR_INTERSTITIAL_AD_UNIT_ID";
    private static string rewardedVideoAdUnitId = "YOUR_REWARDED_VIDEO_AD_UNIT_ID";

    private static InterstitialAd interstitial;
    private static BannerView adView;

    private static bool adShown = false;
    /// <summary>
    /// Set by HandleOnAdLoaded and cleared by ShowBanner, so each completed load leads to at most
    /// one Show call.
    /// </summary>
    private static bool bannerLoaded = false;

    public static bool adsRequested { get; set; }

    public static void RequestBanner() {

        Debug.Log("Entered Request Banner");

        if (AdsEnabled) {
            Debug.Log ("Ads Enabled");
            // Each call builds a new BannerView and replaces adView.
            adView = new BannerView(bannerAdUnitId, AdSize.SmartBanner, AdPosition.Bottom);

            AdRequest request = new AdRequest.Builder()
                                    .AddExtra("npa", EEAConsentResult ? "0" : "1")
                                    .AddTestDevice("YOUR_TEST_DEVICE_ID")
                                    .Build();

            adView.LoadAd(request);
            adView.OnAdLoaded += HandleOnAdLoaded;
            adView.OnAdFailedToLoad += HandleOnAdFailedToLoad;

            Debug.Log ("Banner Requested");
        }
    }

    public static void ShowBanner() {
        
        Debug.Log("Entered Show Banner");

        if (AdsEnabled) {

            Debug.Log ("Ads Enabled");
        
            if (bannerLoaded) {
                Debug.Log ("Banner is loaded");            
                adView.Show();
                Debug.Log ("Banner Shown");
                // After this, ShowBanner does nothing until another load completes.
                bannerLoaded = false;
            }
        }

    }

    public static void HandleOnAdLoaded(object sender, EventArgs args) {
        bannerLoaded = true;
        Debug.Log("Banner Loaded");
        // Calling ShowBanner here shows the banner as soon as loading finishes.
        ShowBanner();
    }

    public static void HandleOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args) {
        Debug.Log ("Ad Failed to Load");
        Debug.Log (args.Message);
    }

    public static void RequestInterstitial() {

        if (AdsEnabled) {

            interstitial = new InterstitialAd(interstitialAdUnitId);

            AdRequest request = new AdRequest.Builder()
                                    .AddExtra("npa", EEAConsentResult ? "0" : "1")
                                    .AddTestDevice("YOUR_TEST_DEVICE_ID")
                                    .Build();
            interstitial.LoadAd(request);

            Debug.Log ("Interstitial Requested");
        }
    }

    public static void ShowInterstitial() {

        if (AdsEnabled && interstitial.IsLoaded()) {

            interstitial.Show();
            // Loading the next interstitial right away means a later ShowInterstitial can find one
            // already loaded.
            RequestInterstitial();
            Debug.Log ("Interstitial Shown");
        }
    }

    /// <summary>
    /// Reports only whether an instance exists, not whether it has loaded.
    /// </summary>
    public static bool existsInterstitial() { return (interstitial != null); }

    /// <summary>
    /// After this, existsInterstitial returns false until RequestInterstitial runs again.
    /// </summary>
    public static void deleteInterstitial() { interstitial = null; }
}
