/*
 * Maps the AdHelper calls onto Unity Ads placements: interstitials use the "video" placement and
 * rewarded ads use "rewardedVideo". A rewarded show stores the two callbacks and passes
 * HandleShowRewardedResult to Advertisement.Show. That handler calls the success callback when the
 * video finished, and the failure callback when it was skipped or failed.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class UnityAdsHelper : AdHelper 
{
    private const string interstitialAdName = "video";
    System.Action m_succesFunc;
    System.Action m_failedFunc;

    public UnityAdsHelper()
    { }

    public override bool IsInterstitialLoaded()
    {
        return Advertisement.IsReady(UnityAdsHelper.interstitialAdName);
    }

    public override void ShowInterstitialAd()
    {
        // Does nothing when the placement is not ready.
        if (IsInterstitialLoaded()) {
            Advertisement.Show(UnityAdsHelper.interstitialAdName);                        
        }
    }

    public override bool IsRewardedLoaded()
    {
        return Advertisement.IsReady("rewardedVideo");
    }

    public override void ShowRewardedAd(System.Action succesFunc, System.Action failedFunc)
    {
        // Each call replaces the stored callbacks, so the result handler runs those of the latest
        // request.
        m_succesFunc = succesFunc;
        m_failedFunc = failedFunc;

        ShowOptions options = new ShowOptions();
        options.resultCallback = HandleShowRewardedResult;
        Advertisement.Show("rewardedVideo", options);
    }

    private void HandleShowRewardedResult(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                {
                    // Null callbacks are skipped, so either one may be passed as null.
                    if(m_succesFunc != null)
                    {
                        m_succesFunc.Invoke();
                    }}
                break;
            case ShowResult.Skipped:
                {
                    if (m_failedFunc != null)
                    {
                        m_failedFunc.Invoke();
                    }
                }
                break;
            case ShowResult.Failed:
                {
                    if (m_failedFunc != null)
                    {
                        m_failedFunc.Invoke();
                    }
                }
                break;
        }
    }
}
