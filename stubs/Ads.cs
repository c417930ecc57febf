// Stand-ins for the ad SDKs: Unity Ads (UnityEngine.Advertisements) and Google Mobile Ads with its
// Vungle mediation (GoogleMobileAds.Api). No ad is fetched: a requested ad loads on a later frame
// while there is a network, a shown interstitial closes, and a shown rewarded ad is watched to its
// end. Each load and show is printed.
using System;
using UnityEngine;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        /// <summary>The SDK keeps its placements loaded while there is a network.</summary>
        public static bool IsReady(string placementId) => Application.internetReachability != NetworkReachability.NotReachable;

        public static void Show(string placementId) => Show(placementId, new ShowOptions());

        public static void Show(string placementId, ShowOptions showOptions)
        {
            Engine.Print("ad: unity ads " + placementId + " shown");
            Engine.Later(() => showOptions.resultCallback?.Invoke(ShowResult.Finished));
        }
    }
}

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static void Initialize(string appId) { }
    }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize();
    }

    public enum AdPosition { Bottom }

    public class AdRequest
    {
        public class Builder
        {
            public Builder TagForChildDirectedTreatment(bool tagForChildDirectedTreatment) => this;
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs { }

    public class Reward : EventArgs { }

    /// <summary>What the banner, interstitial and rewarded video share: loading and its events.</summary>
    public abstract class AdmobAd
    {
        readonly string m_kind;
        bool m_loaded;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdClosed;

        protected AdmobAd(string kind) { m_kind = kind; }

        public bool IsLoaded() => m_loaded;

        public void LoadAd(AdRequest request)
        {
            Engine.Later(() =>
            {
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    Engine.Print("ad: admob " + m_kind + " failed to load (no network)");
                    OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs());
                    return;
                }
                m_loaded = true;
                Engine.Print("ad: admob " + m_kind + " loaded");
                OnAdLoaded?.Invoke(this, EventArgs.Empty);
            });
        }

        /// <summary>Releases the ad: it is no longer loaded and raises no more events.</summary>
        public void Destroy()
        {
            m_loaded = false;
            OnAdLoaded = null;
            OnAdFailedToLoad = null;
            OnAdClosed = null;
            Engine.Print("ad: admob " + m_kind + " destroyed");
        }

        /// <summary>Shows a loaded ad, which is used up, then raises its end on a later frame.</summary>
        protected void Present(Action watched)
        {
            if (!m_loaded)
                return;
            m_loaded = false;
            Engine.Print("ad: admob " + m_kind + " shown");
            Engine.Later(() =>
            {
                watched();
                OnAdClosed?.Invoke(this, EventArgs.Empty);
            });
        }
    }

    public class BannerView : AdmobAd
    {
        public BannerView(string adUnitId, AdSize adSize, AdPosition position) : base("banner") { }
        public void Show() => Engine.Print("ad: banner shown");
        public void Hide() => Engine.Print("ad: banner hidden");
    }

    public class InterstitialAd : AdmobAd
    {
        public InterstitialAd(string adUnitId) : base("interstitial") { }
        public void Show() => Present(() => { });
    }

    public class RewardBasedVideoAd : AdmobAd
    {
        internal static RewardBasedVideoAd s_instance;

        public static RewardBasedVideoAd Instance => s_instance ??= new RewardBasedVideoAd();

        public event EventHandler<Reward> OnAdRewarded;

        RewardBasedVideoAd() : base("rewarded video") { }

        public void LoadAd(AdRequest request, string adUnitId) => LoadAd(request);

        public void Show() => Present(() => OnAdRewarded?.Invoke(this, new Reward()));
    }
}

namespace GoogleMobileAds.Api.Mediation.Vungle
{
    public enum VungleConsent { ACCEPTED }

    public static class Vungle
    {
        public static void UpdateConsentStatus(VungleConsent consentStatus, string consentMessageVersion) { }
    }
}
