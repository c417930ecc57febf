using UnityEngine;
using GoogleMobileAds;
using GoogleMobileAds.Api;
using GoogleMobileAds.Api.Mediation.Vungle;
using System;

public class AdmobAdsHelper : AdHelper 
{
#if UNITY_ANDROID
    private const string APP_ID_ANDROID = "YOUR_ADMOB_APP_ID";
    private const string APP_BANNER_ID_ANDROID = "YOUR_ADMOB_BANNER_UNIT_ID";
    private const string APP_INTERSTITIAL_ID_ANDROID = "YOUR_ADMOB_INTERSTITIAL_UNIT_ID";
    private const string APP_REWARDED_ID_ANDROID = "YOUR_ADMOB_REWARDED_UNIT_ID";
#endif

    private BannerView m_bannerView;
    private InterstitialAd m_interstitialAd;
    private RewardBasedVideoAd m_rewardBasedVideo;

    private bool m_bannerVisible;

    private bool m_bannerAdLoaded;
    private bool m_loadBannerTask;
    private bool m_loadInterstitialTask;
    private bool m_loadRewardedTask;

    System.Action m_succesFunc;
    System.Action m_failedFunc;

    public AdmobAdsHelper()
    {
    }

    public override void InitializeAdService()
    {
        base.InitializeAdService();

#if UNITY_ANDROID
        string appId = AdmobAdsHelper.APP_ID_ANDROID;
        // Initialize the Google Mobile Ads SDK.
        MobileAds.Initialize(appId);

        RequestBanner();
        RequestInterstitial();

        m_rewardBasedVideo = RewardBasedVideoAd.Instance;

        // Called when an ad request failed to load.
        m_rewardBasedVideo.OnAdFailedToLoad += M_rewardBasedVideo_OnAdFailedToLoad;
        // Called when the ad is closed.
        m_rewardBasedVideo.OnAdClosed += M_rewardBasedVideo_OnAdClosed;
        // Called when the user should be rewarded for watching a video.
        m_rewardBasedVideo.OnAdRewarded += M_rewardBasedVideo_OnAdRewarded;

        RequestRewardBasedVideo();

        Vungle.UpdateConsentStatus(VungleConsent.ACCEPTED, "1.0.0");
#else
        // No Ad Supported
#endif
    }

    private void RequestBanner()
    {
#if UNITY_ANDROID
        string adUnitId = AdmobAdsHelper.APP_BANNER_ID_ANDROID;
#else
        string adUnitId = "unexpected_platform";
#endif
        if (m_bannerView != null)
        {
            m_bannerView.Destroy();
        }
        // Create a 320x50 banner at the bottom of the screen.
        m_bannerView = new BannerView(adUnitId, AdSize.Banner, AdPosition.Bottom);

        // Create an ad request.
        AdRequest request = new AdRequest.Builder().TagForChildDirectedTreatment(true).Build();

        // Load the banner with the request.
        m_bannerView.LoadAd(request);

        m_bannerView.OnAdLoaded += M_bannerView_OnAdLoaded;
        m_bannerView.OnAdFailedToLoad += M_bannerView_OnAdFailedToLoad;
    }

    private void RequestInterstitial()
    {
#if UNITY_ANDROID
        string adUnitId = AdmobAdsHelper.APP_INTERSTITIAL_ID_ANDROID;
#else
        string adUnitId = "unexpected_platform";
#endif

        if (m_interstitialAd != null)
        {
            m_interstitialAd.Destroy();
        }
        // Initialize an InterstitialAd.
        m_interstitialAd = new InterstitialAd(adUnitId);

        m_interstitialAd.OnAdFailedToLoad += M_interstitialAd_OnAdFailedToLoad;
        m_interstitialAd.OnAdClosed += M_interstitialAd_OnAdClosed;

        // Create an ad request.
        AdRequest request = new AdRequest.Builder().TagForChildDirectedTreatment(true).Build();

        // Load the interstitial with the request.
        m_interstitialAd.LoadAd(request);
    }

    private void RequestRewardBasedVideo()
    {
#if UNITY_ANDROID
        string adUnitId = AdmobAdsHelper.APP_REWARDED_ID_ANDROID;
#else
        string adUnitId = "unexpected_platform";
#endif

        // Create an ad request.
        AdRequest request = new AdRequest.Builder().TagForChildDirectedTreatment(true).Build();

        // Load the rewarded video ad with the request.
        m_rewardBasedVideo.LoadAd(request, adUnitId);
    }

    private void M_rewardBasedVideo_OnAdRewarded(object sender, Reward e)
    {
        if(m_succesFunc != null)
        {
            m_succesFunc.Invoke();
        }
        m_failedFunc = null;
    }

    private void M_rewardBasedVideo_OnAdClosed(object sender, EventArgs e)
    {
        if (m_failedFunc != null)
        {
            m_failedFunc.Invoke();
        }
        m_failedFunc = null;
        m_loadRewardedTask = true;
    }

    private void M_rewardBasedVideo_OnAdFailedToLoad(object sender, AdFailedToLoadEventArgs e)
    {
        if (m_failedFunc != null)
        {
            m_failedFunc.Invoke();
        }
        m_loadRewardedTask = true;
    }

    private void M_interstitialAd_OnAdClosed(object sender, EventArgs e)
    {
        m_loadInterstitialTask = true;
    }

    private void M_interstitialAd_OnAdFailedToLoad(object sender, AdFailedToLoadEventArgs e)
    {
        m_loadInterstitialTask = true;
    }

    private void M_bannerView_OnAdFailedToLoad(object sender, AdFailedToLoadEventArgs e)
    {
        m_loadBannerTask = true;
    }

    private void M_bannerView_OnAdLoaded(object sender, EventArgs e)
    {
        m_bannerAdLoaded = true;
    }

    private void BannerUpdate()
    {
        if(m_loadBannerTask)
        {
            RequestBanner();
            m_loadBannerTask = false;
        }

        if (gameController != null && m_bannerView != null && m_bannerAdLoaded)
        {
            if (gameController.IsGamePlaying() && !m_bannerVisible)
            {
                m_bannerView.Show();
                m_bannerVisible = true;
            }
            if (!gameController.IsGamePlaying() && m_bannerVisible)
            {
                m_bannerView.Hide();
                m_bannerVisible = false;
            }
        }
    }

    private void IntersitialUpdate()
    {
        if (m_loadInterstitialTask)
        {
            RequestInterstitial();
            m_loadInterstitialTask = false;
        }
    }

    private void RewardedUpdate()
    {
        if (m_loadRewardedTask)
        {
            RequestRewardBasedVideo();
            m_loadRewardedTask = false;
        }
    }

    public override bool IsInterstitialLoaded()
    {
        if (m_interstitialAd != null)
        {
            return m_interstitialAd.IsLoaded();
        }

        return false;
    }

    public override void ShowInterstitialAd()
    {
        if (m_interstitialAd != null)
        {
            if (IsInterstitialLoaded())
            {
                m_interstitialAd.Show();
            }
        }
    }

    public override bool IsRewardedLoaded()
    {
        return m_rewardBasedVideo.IsLoaded();
    }

    public override void ShowRewardedAd(System.Action succesFunc, System.Action failedFunc)
    {
        m_succesFunc = succesFunc;
        m_failedFunc = failedFunc;
        m_rewardBasedVideo.Show();
    }

    public override void UpdateAds()
    {
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            BannerUpdate();
            IntersitialUpdate();
            RewardedUpdate();
        }
    }
}
